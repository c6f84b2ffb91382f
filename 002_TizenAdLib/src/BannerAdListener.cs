using System;

namespace Tizen.AdLib
{
    /// <summary>
    /// The BannerAdlistener class is used ot listen for ad live events(like
    /// ad load success, ad clicked, etc.).
    /// </summary>
    public interface BannerAdListener
    {
        /// <summary>
        /// The onAdLoadSucceeded event will be triggered, If the Banner Ad was successfully loaded.
        /// </summary>
        /// <param name="handle"> Banner handle </param>
        void OnAdLoadSucceeded(IntPtr handle);

        /// <summary>
        /// The onAdLoadFailed event will be triggered, If the Banner Ad was not loaded successfully.
        /// </summary>
        /// <param name="handle"> Banner handle. </param>
        /// <param name="error"> Failed attribute. </param>
        void OnAdLoadFailed(IntPtr handle, ErrorType error);

        /// <summary>
        /// The onAdClicked event will be triggered, If the user clicks on the banner Ad.
        /// </summary>
        /// <param name="handle"> Banner handle</param>
        void OnAdClicked(IntPtr handle);
    }
}
