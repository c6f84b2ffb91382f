// Stand-in of the VK plug-in (com.playGenesis.VkUnityPlugin) and the VK API behind it, in memory:
// login succeeds; photos.getWallUploadServer, the photo upload, photos.saveWallPhoto and
// wall.post answer with the API's JSON on the next frame. A failed call answers a null response.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    /// <summary>
    /// Keeps a VK session in memory behind one instance that Host.OnReset drops. Login and every
    /// answer arrive through Host.Schedule(0, …); a call made before login, or one that fails a
    /// check, answers a null response. The calls chain through one shared counter, lastId:
    /// getWallUploadServer registers a server id, an upload to that server's URL records a photo
    /// and hash, saveWallPhoto consumes that record for a photo id, and wall.post accepts only an
    /// attachment naming UserId and a saved photo.
    /// </summary>
    public class ErrorInfo : EventArgs { }

    public class VkResponseRaw
    {
        /// <summary>The raw JSON text of the answer; null when the call failed.</summary>
        public string response;
    }

    public class VkApi
    {
        public const long UserId = 100001;
        private const string UploadUrl = "memory://vk-upload/";

        private static VkApi instance;
        private readonly HashSet<int> servers = new HashSet<int>();
        private readonly List<(int server, string photo, string hash)> uploads = new List<(int, string, string)>();
        private readonly HashSet<int> photos = new HashSet<int>();
        private readonly List<(string message, string attachments)> wall = new List<(string, string)>();
        private int lastId;

        public event Action LoggedIn;
        public event EventHandler<ErrorInfo> AccessDenied;

        static VkApi() { Host.OnReset += () => instance = null; }

        public static VkApi VkApiInstance { get { return instance ?? (instance = new VkApi()); } }

        public bool isUserLoggedIn { get; private set; }

        /// <summary>The wall posts made, for tests and the host to see.</summary>
        public IReadOnlyList<(string message, string attachments)> WallPosts { get { return wall; } }

        public void Login()
        {
            Host.Schedule(0, () =>
            {
                isUserLoggedIn = true;
                LoggedIn?.Invoke();
            });
        }

        public void Call(string methodWithQuery, Action<VkResponseRaw, object[]> callback)
        {
            string text = isUserLoggedIn ? Answer(methodWithQuery) : Error(5, "User authorization failed");
            Host.Schedule(0, () => callback?.Invoke(new VkResponseRaw { response = text }, new object[0]));
        }

        public void UploadPhotoCall(string url, Texture2D image, Action<VkResponseRaw, object[]> callback)
        {
            string text = null;
            if (image != null && url != null && url.StartsWith(UploadUrl) && int.TryParse(url.Substring(UploadUrl.Length), out int server) && servers.Contains(server))
            {
                var upload = (server, Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N").Substring(0, 18));
                uploads.Add(upload);
                text = JsonConvert.SerializeObject(new { server, photo = upload.Item2, hash = upload.Item3 });
            }
            else Debug.Log("VK: upload to " + url + " refused");
            Host.Schedule(0, () => callback?.Invoke(new VkResponseRaw { response = text }, new object[0]));
        }

        private string Answer(string methodWithQuery)
        {
            int q = methodWithQuery.IndexOf('?');
            string method = q < 0 ? methodWithQuery : methodWithQuery.Substring(0, q);
            var args = (q < 0 ? "" : methodWithQuery.Substring(q + 1)).Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : "");
            string Arg(string name) { return args.TryGetValue(name, out var v) ? v : null; }
            switch (method)
            {
                case "photos.getWallUploadServer":
                    servers.Add(++lastId);
                    return Ok(new { upload_url = UploadUrl + lastId, album_id = -14, user_id = UserId });
                case "photos.saveWallPhoto":
                    int index = uploads.FindIndex(u => u.photo == Arg("photo") && u.hash == Arg("hash") && u.server.ToString() == Arg("server"));
                    if (index < 0) return Error(100, "One of the parameters specified was missing or invalid: photo");
                    uploads.RemoveAt(index);
                    photos.Add(++lastId);
                    return Ok(new[] { new { id = lastId, owner_id = UserId } });
                case "wall.post":
                    var match = Regex.Match(Arg("attachments") ?? "", @"photo(-?\d+)_(\d+)");
                    if (!match.Success || match.Groups[1].Value != UserId.ToString() || !photos.Contains(int.Parse(match.Groups[2].Value)))
                        return Error(100, "One of the parameters specified was missing or invalid: attachments");
                    wall.Add((Arg("message"), Arg("attachments")));
                    return Ok(new { post_id = ++lastId });
                default:
                    return Error(3, "Unknown method passed: " + method);
            }
        }

        private static string Ok(object response) { return JsonConvert.SerializeObject(new { response }); }

        private static string Error(int code, string message)
        {
            Debug.Log("VK: error " + code + ": " + message);
            return null;
        }
    }
}
