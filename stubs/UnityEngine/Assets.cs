// Stand-in of Unity's art assets: Sprite, Texture2D, Font and Material hold their sizes and
// values; there is no renderer, so textures are blank and a screen capture reads nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>Reads the PNG header's size; the pixels stay blank.</summary>
        internal static Texture2D FromPng(byte[] png)
        {
            if (png.Length < 24 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G') return new Texture2D(8, 8);
            return new Texture2D(BigEndian(png, 16), BigEndian(png, 20));
        }

        private static int BigEndian(byte[] b, int i) { return b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }

        /// <summary>No frame buffer here: the capture stays blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, textureRect = rect, name = texture.name };
        }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }

        public void SetFloat(string property, float value) { values[property] = value; }

        public void SetColor(string property, Color value) { values[property] = value; }
    }
}
