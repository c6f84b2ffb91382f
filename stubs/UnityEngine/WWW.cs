// Stand-in of Unity's WWW: a real HTTP request (GET, or POST when there is a body). GAME_SERVER,
// when set, takes the place of the scheme and host written in the address. A coroutine that
// yields it resumes once the answer is in.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Task request;
        private byte[] body = new byte[0];

        public WWW(string url) : this(url, null) { }

        public WWW(string url, byte[] postData)
        {
            this.url = Redirect(url);
            request = Send(this.url, postData);
        }

        public string url { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return request.IsCompleted; } }
        public byte[] bytes { get { WaitDone(); return body; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return Texture2D.FromPng(bytes); } }

        internal static string Redirect(string url)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return url;
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        private async Task Send(string address, byte[] postData)
        {
            try
            {
                var response = postData == null
                    ? await client.GetAsync(address).ConfigureAwait(false)
                    : await client.PostAsync(address, new ByteArrayContent(postData)).ConfigureAwait(false);
                body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
                if (string.IsNullOrEmpty(error)) error = "request failed";
            }
        }

        internal void WaitDone() { request.Wait(); }
    }
}
