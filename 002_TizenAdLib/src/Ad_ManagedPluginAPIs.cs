/*
 * Declares the enums, listener interface and interop structs shared with a native ad plugin. Each
 * request struct pairs a callback delegate, marshalled as a function pointer, with a sequentially
 * laid out response struct. The callback receives that response by value, holding a handle, a
 * response code and an ErrorType.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Tizen.AdLib
{
    public enum GenderPreference
    {
        ADLIB_GENDER_FEMALE = 0,
        ADLIB_GENDER_MALE = 1
    }

    public enum BannerAdPosition
    {
        BANNER_AD_POS_TOP_LEFT = 0,
        BANNER_AD_POS_TOP_CENTER = 1,
        BANNER_AD_POS_TOP_RIGHT = 2,
        BANNER_AD_POS_CENTER = 3,
        BANNER_AD_POS_BOTTOM_LEFT = 4,
        BANNER_AD_POS_BOTTOM_CENTER = 5,
        BANNER_AD_POS_BOTTOM_RIGHT = 6
    }

    public enum BannerAdSize
    {
        /// <summary>
        /// Explicit numbers rather than 0 and 1, so renumbering changes the integers that cross the
        /// interop boundary.
        /// </summary>
        BANNER_AD_SIZE_BIG = 10,
        BANNER_AD_SIZE_SMALL = 15
    }

    public enum ErrorType
    {
        ADLIB_AD_NO_ERROR = 0,
        ADLIB_AD_INTERNAL_ERROR = 1,
        ADLIB_AD_ADLIB_NOT_INITIALIZED = 2,
        ADLIB_AD_INVALID_AD_HANDLE = 3,
        ADLIB_AD_INVALID_PARAMETERS = 4,
        ADLIB_AD_INVALID_REQUEST = 5,
        ADLIB_AD_NETWORK_ERROR = 6,
        ADLIB_AD_NO_FILL_ERROR = 7
    }

    public interface InterstitialAdListener
    {
        void OnAdLoadSucceeded(IntPtr handle);

        void OnAdLoadFailed(IntPtr handle, ErrorType error);

        void OnAdOpened(IntPtr handle);

        void OnAdClosed(IntPtr handle);
    }

    [StructLayout(LayoutKind.Sequential)]
    struct Ad_PluginResponse
    {
        public IntPtr handle;
        public int responsecode;
        /// <summary>
        /// Marshalled as the enum's underlying int, so native codes must match these numeric
        /// values.
        /// </summary>
        public ErrorType error;
    }

    /// <summary>
    /// Cdecl is set here, while Ad_PluginInterstitialCallback below carries no such attribute and
    /// uses the platform default convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto)]
    internal delegate void Ad_PluginBannerCallback(Ad_PluginResponse pgResponse);

    [StructLayout(LayoutKind.Sequential)]
    struct Ad_BannerPluginRequest
    {
        /// <summary>
        /// The delegate must stay referenced on the managed side while native code may call it, or
        /// the garbage collector can reclaim it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public Ad_PluginBannerCallback CallbackHandler;

        [MarshalAs(UnmanagedType.Struct)]
        public Ad_PluginResponse CallbackResponse;
    }

    internal delegate void Ad_PluginInterstitialCallback(Ad_PluginResponse pgResponse);

    [StructLayout(LayoutKind.Sequential)]
    struct Ad_InterstitialPluginRequest
    {
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public Ad_PluginInterstitialCallback CallbackHandler;

        [MarshalAs(UnmanagedType.Struct)]
        public Ad_PluginResponse CallbackResponse;
    }
}
