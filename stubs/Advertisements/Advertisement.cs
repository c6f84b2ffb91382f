// Stand-in of the Unity Ads SDK (UnityEngine.Advertisements): once initialized an ad is loaded
// (ready on the next frame); Show plays it, and a frame later it has been watched to the end
// (Finished) and the next ad is ready.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static bool loaded, showing;

        static Advertisement() { Host.OnReset += () => { isInitialized = loaded = showing = false; }; }

        public static bool isSupported { get { return true; } }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string appId)
        {
            if (isInitialized) return;
            if (string.IsNullOrEmpty(appId)) { Debug.Log("Unity Ads: no app id, not initialized"); return; }
            isInitialized = true;
            Host.Schedule(0, () => loaded = isInitialized);
        }

        public static bool IsReady() { return isInitialized && loaded && !showing; }

        public static void Show(string placementId, ShowOptions options)
        {
            Action<ShowResult> callback = options?.resultCallback;
            if (!IsReady())
            {
                Host.Schedule(0, () => callback?.Invoke(ShowResult.Failed));
                return;
            }
            showing = true;
            Debug.Log("Unity Ads: showing " + (placementId ?? "the default placement"));
            Host.Schedule(0, () =>
            {
                showing = false;
                callback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
