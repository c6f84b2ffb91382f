// Tests of the Tizen AdLib wrapper (AdProvider) over the native stand-in (stubs/adlib/adlib.c):
// a loaded banner reaches its listener, a loaded and shown interstitial reports loaded, opened,
// closed; after a deinit, a new init serves banners again.
using System;
using System.Collections.Generic;
using Tizen.AdLib;
using Xunit;

namespace Tests
{
    public class TizenAdLibTests
    {
        /// <summary>
        /// Stores each callback as a string in call order, so a test can compare the whole list; a
        /// failure also records its error value.
        /// </summary>
        private class Recorder : BannerAdListener, InterstitialAdListener
        {
            public readonly List<string> Events = new List<string>();

            public void OnAdLoadSucceeded(IntPtr handle) { Events.Add("loaded"); }
            public void OnAdLoadFailed(IntPtr handle, ErrorType error) { Events.Add("failed " + error); }
            public void OnAdClicked(IntPtr handle) { Events.Add("clicked"); }
            public void OnAdOpened(IntPtr handle) { Events.Add("opened"); }
            public void OnAdClosed(IntPtr handle) { Events.Add("closed"); }
        }

        private static AdProvider Init()
        {
            // Instance is shared by both tests, so each begins with its own init.
            AdProvider ads = AdProvider.Instance;
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.InitAdlib("test-site", "adlib", "https://ads.example/adlib.js", ""));
            return ads;
        }

        [Fact]
        public void LoadedBannerReachesItsListener()
        {
            // The first init is undone at once, so the banner below is served after a deinit and a
            // second init.
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, Init().DeinitAdlib());
            AdProvider ads = Init();
            var recorder = new Recorder();
            IntPtr banner;
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.AddBannerAd(BannerAdSize.BANNER_AD_SIZE_BIG, out banner));
            // A banner handle of zero would mean no banner was made.
            Assert.NotEqual(IntPtr.Zero, banner);
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.SetBannerAdListener(banner, recorder));

            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.BannerAdLoad(banner));

            // The list is checked right after the load with no wait, so the callback has to run
            // before BannerAdLoad returns.
            Assert.Equal(new[] { "loaded" }, recorder.Events);
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.BannerAdDestroy(banner));
        }

        [Fact]
        public void ShownInterstitialIsLoadedOpenedAndClosed()
        {
            AdProvider ads = Init();
            var recorder = new Recorder();
            // The interstitial takes no handle; its listener is set once for the provider.
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.AddInterstitialAd());
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.SetInterstitialAdListener(recorder));

            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.InterstitialAdLoad());
            Assert.Equal(ErrorType.ADLIB_AD_NO_ERROR, ads.InterstitialAdShow());

            // Load and show together produce exactly these three events, in this order, and
            // nothing else.
            Assert.Equal(new[] { "loaded", "opened", "closed" }, recorder.Events);
        }
    }
}
