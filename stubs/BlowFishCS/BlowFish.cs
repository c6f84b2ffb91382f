// Stand-in for the third-party BlowFishCS library: Blowfish in ECB mode, handed on to BouncyCastle.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCS
{
    public class BlowFish
    {
        private readonly byte[] key;

        // The key is a hex string; its decoded bytes are the Blowfish key.
        public BlowFish(string hexKey)
        {
            key = Convert.FromHexString(hexKey);
        }

        // Pads with zero bytes to a multiple of 8, then encrypts block by block.
        public byte[] Encrypt_ECB(byte[] data)
        {
            var padded = new byte[(data.Length + 7) / 8 * 8];
            Array.Copy(data, padded, data.Length);
            return Run(true, padded);
        }

        // Decrypts block by block and removes trailing zero bytes.
        public byte[] Decrypt_ECB(byte[] data)
        {
            var plain = Run(false, data);
            int n = plain.Length;
            while (n > 0 && plain[n - 1] == 0) n--;
            Array.Resize(ref plain, n);
            return plain;
        }

        private byte[] Run(bool encrypt, byte[] data)
        {
            var engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(key));
            var result = new byte[data.Length / 8 * 8];
            for (int i = 0; i < result.Length; i += 8)
                engine.ProcessBlock(data, i, result, i);
            return result;
        }
    }
}
