// The Tizen AdLib library's short example (`dotnet run --project example -- adlib`): init, a
// banner with a listener, an interstitial loaded and shown, then clean-up. It prints each call's
// ErrorType and every event the listeners hear.
using System;
using System.IO;
using Tizen.AdLib;

namespace Example
{
    /// <summary>
    /// Calls the AdProvider singleton in one fixed order and writes each ErrorType through Print,
    /// while two nested listeners write their events to the same TextWriter. The banner handle that
    /// AddBannerAd fills through its out parameter is the only state carried between calls, and the
    /// listener, position, load and destroy calls each take it. No result is checked, so each call
    /// runs even after an earlier one has failed.
    /// </summary>
    public static class TizenAdLibExample
    {
        public static void Run(TextWriter output)
        {
            AdProvider ads = AdProvider.Instance;

            Print(output, "InitAdlib", ads.InitAdlib("example-site", "adlib", "https://ads.example/adlib.js", ""));

            IntPtr banner;
            Print(output, "AddBannerAd", ads.AddBannerAd(BannerAdSize.BANNER_AD_SIZE_SMALL, out banner));
            Print(output, "SetBannerAdListener", ads.SetBannerAdListener(banner, new BannerListener(output)));
            Print(output, "BannerAdSetPosition", ads.BannerAdSetPosition(banner, BannerAdPosition.BANNER_AD_POS_BOTTOM_CENTER));
            Print(output, "BannerAdLoad", ads.BannerAdLoad(banner));

            Print(output, "AddInterstitialAd", ads.AddInterstitialAd());
            Print(output, "SetInterstitialAdListener", ads.SetInterstitialAdListener(new InterstitialListener(output)));
            Print(output, "InterstitialAdLoad", ads.InterstitialAdLoad());
            // Show follows Load at once, and nothing here waits for the listener's loaded event
            // before calling it.
            Print(output, "InterstitialAdShow", ads.InterstitialAdShow());

            Print(output, "BannerAdDestroy", ads.BannerAdDestroy(banner));
            Print(output, "DeinitAdlib", ads.DeinitAdlib());
        }

        /// <summary>
        /// The ErrorType is turned into text by string concatenation, so each line holds the call
        /// name, a colon and the value's enum name.
        /// </summary>
        private static void Print(TextWriter output, string call, ErrorType result)
        {
            output.WriteLine(call + ": " + result);
        }

        /// <summary>
        /// The handle passed to each event is never printed, so lines from different banners would
        /// look alike.
        /// </summary>
        private class BannerListener : BannerAdListener
        {
            private readonly TextWriter output;

            public BannerListener(TextWriter output) { this.output = output; }

            public void OnAdLoadSucceeded(IntPtr handle) { output.WriteLine("banner: loaded"); }

            public void OnAdLoadFailed(IntPtr handle, ErrorType error) { output.WriteLine("banner: failed, " + error); }

            public void OnAdClicked(IntPtr handle) { output.WriteLine("banner: clicked"); }
        }

        /// <summary>
        /// Built like BannerListener, with extra lines for the interstitial opening and closing.
        /// </summary>
        private class InterstitialListener : InterstitialAdListener
        {
            private readonly TextWriter output;

            public InterstitialListener(TextWriter output) { this.output = output; }

            public void OnAdLoadSucceeded(IntPtr handle) { output.WriteLine("interstitial: loaded"); }

            public void OnAdLoadFailed(IntPtr handle, ErrorType error) { output.WriteLine("interstitial: failed, " + error); }

            public void OnAdOpened(IntPtr handle) { output.WriteLine("interstitial: opened"); }

            public void OnAdClosed(IntPtr handle) { output.WriteLine("interstitial: closed"); }
        }
    }
}
