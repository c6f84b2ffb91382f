// Stand-in of the Chartboost SDK (ChartboostSDK): caching an ad makes it available on the next
// frame; showing it uses it up and raises the display, completion and close events as the SDK
// does, a frame later. Tests may set NoAdReady so that nothing gets cached (the fallback).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public enum CBImpressionError { NoAdFound }

    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        private readonly string name;

        private CBLocation(string name) { this.name = name; }

        public override string ToString() { return name; }
    }

    public static class Chartboost
    {
        private static readonly HashSet<CBLocation> videos = new HashSet<CBLocation>(), interstitials = new HashSet<CBLocation>();

        private static bool noAdReady;

        /// <summary>Test-only: no ad is ready (cached ones are dropped), so the game falls back to another network.</summary>
        public static bool NoAdReady
        {
            get { return noAdReady; }
            set { noAdReady = value; if (value) { videos.Clear(); interstitials.Clear(); } }
        }

        public static event Action<CBLocation> willDisplayVideo, didCloseRewardedVideo, didCloseInterstitial, didClickInterstitial;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        static Chartboost()
        {
            Host.OnReset += () =>
            {
                videos.Clear();
                noAdReady = false;
                interstitials.Clear();
                willDisplayVideo = didCloseRewardedVideo = didCloseInterstitial = didClickInterstitial = null;
                didCompleteRewardedVideo = null;
                didFailToLoadRewardedVideo = null;
            };
        }

        public static void cacheRewardedVideo(CBLocation location) { if (!NoAdReady) Host.Schedule(0, () => videos.Add(location)); }

        public static bool hasRewardedVideo(CBLocation location) { return videos.Contains(location); }

        public static void showRewardedVideo(CBLocation location)
        {
            if (!videos.Remove(location))
            {
                Host.Schedule(0, () => didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound));
                return;
            }
            Debug.Log("Chartboost: showing a rewarded video at " + location);
            willDisplayVideo?.Invoke(location);
            Host.Schedule(0, () =>
            {
                didCompleteRewardedVideo?.Invoke(location, 1);
                didCloseRewardedVideo?.Invoke(location);
            });
        }

        public static void cacheInterstitial(CBLocation location) { if (!NoAdReady) Host.Schedule(0, () => interstitials.Add(location)); }

        public static bool hasInterstitial(CBLocation location) { return interstitials.Contains(location); }

        public static void showInterstitial(CBLocation location)
        {
            if (!interstitials.Remove(location)) { Debug.Log("Chartboost: no interstitial cached at " + location); return; }
            Debug.Log("Chartboost: showing an interstitial at " + location);
            Host.Schedule(0, () => didCloseInterstitial?.Invoke(location));
        }
    }
}
