using System;
using Tizen.AdLib;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Tizen.AdLib
{
    /// <summary>
    /// AdProvider class is used to initialise Tizen AdLib App and request ads.
    /// </summary>
    public class AdProvider
    {
        /// <summary>
        /// The single instance is created lazily in Instance and never replaced, so the callback
        /// delegates it owns last for the whole process.
        /// </summary>
        private static AdProvider _instance;

        /// <summary>
        /// Gets the instance of the Tizen.AdLib.AdProvider class.
        /// </summary>
        /// <returns>The adProvider instance.</returns>
        public static AdProvider Instance
        {
            get
            {
                // The first access runs the private constructor, which builds the callback
                // delegates and the banner listener map; every later access returns that same
                // object.
                if (_instance == null)
                {
                    _instance = new AdProvider();
                }
                return _instance;
            }
        }

        /// <summary>
        /// These delegates are kept in fields so the garbage collector cannot reclaim them while
        /// the native library still holds function pointers made from them. Creating a new delegate
        /// per request and letting it go out of scope would leave the native side calling into
        /// freed code.
        /// </summary>
        private Ad_PluginBannerCallback pluginBannerCallback;
        private Ad_PluginInterstitialCallback pluginInterstitialCallback;

        /// <summary>
        /// Maps each native banner handle to the app listener that receives its events, so one
        /// shared callback can serve any number of banners.
        /// </summary>
        private Dictionary<IntPtr, BannerAdListener> banneradListeners;
        /// <summary>
        /// Interstitial events carry no per-ad routing here, so a single listener receives all of
        /// them.
        /// </summary>
        private InterstitialAdListener myInterstitialListener;

        /// <summary>
        /// Required AdLib Library method to initialize the Tizen AdLib Library.
        /// This API should be called before any event registration.
        /// All the Tizen AdLib library object creation and
        /// function calls should be after this call.
        /// </summary>
        [DllImport("adlib", EntryPoint = "init_adlib", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_initadlib(string siteId, string js_namespace,
                                              string src_url, string conf_str);

        /// <summary>
        /// Tears down what Plugin_initadlib set up; AdProvider.DeinitAdlib drops the managed banner
        /// listeners before calling it.
        /// </summary>
        [DllImport("adlib", EntryPoint = "deinit_adlib", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_deinitadlib();

        /// <summary>
        /// Age is passed as a plain int; the targeting setters below pass strings unchanged, and
        /// CharSet.Auto lets the runtime choose the string encoding for the platform.
        /// </summary>
        [DllImport("adlib", EntryPoint = "adlib_set_age_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setage(int age);

        [DllImport("adlib", EntryPoint = "adlib_set_gender_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setgender(GenderPreference gender);

        [DllImport("adlib", EntryPoint = "adlib_set_dob_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setdateofbirth(string dob);

        [DllImport("adlib", EntryPoint = "adlib_set_location_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setlocation(string location);

        [DllImport("adlib", EntryPoint = "adlib_set_income_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setincome(string income);

        [DllImport("adlib", EntryPoint = "adlib_set_education_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_seteducation(string education);

        [DllImport("adlib", EntryPoint = "adlib_set_ethnicity_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setethnicity(string ethnicity);

        [DllImport("adlib", EntryPoint = "adlib_set_postal_code_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setpostalcode(string postalcode);

        [DllImport("adlib", EntryPoint = "adlib_set_area_code_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setareacode(string areacode);

        [DllImport("adlib", EntryPoint = "adlib_set_interests_pref", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_setinterests(string interests);


        /// <summary>
        /// Set the BannerAd Listener Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_ad_setListener", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_ad_setListener(IntPtr handle, ref Ad_BannerPluginRequest req);

        /// <summary>
        /// Add a BannerAd Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_add", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Plugin_add_banner_ad(int size, IntPtr handle, ref Ad_PluginResponse response);

        /// <summary>
        /// Loads an Banner Ad Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_load", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_load(IntPtr handle);

        /// <summary>
        /// Set the visibility of an Banner Ad Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_setvisibility", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_setvisibility(IntPtr handle, bool value);

        /// <summary>
        /// Enable/Disable Auto refresh of an Banner Ad Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_enable_auto_refresh", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_enable_auto_refresh(IntPtr handle, bool value);

        /// <summary>
        /// Set the refresh interval of an Banner Ad Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_set_refresh_duration", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_set_refresh_interval(IntPtr handle, int duration);

        /// <summary>
        /// Set the position of an Banner Ad Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_ad_set_position", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_ad_set_position(IntPtr handle, BannerAdPosition pos);

        /// <summary>
        /// Move an Banner Ad Object to the location in x,y coordinates.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_adview_ad_move", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_ad_move(IntPtr handle, int x_pos, int y_pos);
        /// <summary>
        /// The banner_ad_destroy() function destroys created objects.
        /// </summary>
        [DllImport("adlib", EntryPoint = "banner_ad_destroy", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_banner_ad_destroy(IntPtr handle);

        /// <summary>
        /// Add a InterstitialAd Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "interstitial_adview_add", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_add_interstitial_ad(IntPtr window);

        /// <summary>
        /// Set the interstitialAd Listener Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "interstitial_ad_setListener", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_interstitial_ad_setListener(ref Ad_InterstitialPluginRequest req);

        /// <summary>
        /// Loads an InterstitialAd Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "interstitial_adview_load", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_interstitial_ad_load();

        /// <summary>
        /// Shows an InterstitialAd Object.
        /// </summary>
        [DllImport("adlib", EntryPoint = "interstitial_adview_show", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern ErrorType Plugin_interstitial_ad_show();       

        /// <summary>
        /// Private so that Instance is the only way to obtain an AdProvider.
        /// </summary>
        private AdProvider()
        {
            Debug.Log("Entered in to constructor");
            // Each delegate is built once, so every listener registration passes the native side
            // the same callback.
            pluginBannerCallback = new Ad_PluginBannerCallback(PluginBannerCallbackHandler);
            pluginInterstitialCallback = new Ad_PluginInterstitialCallback(PluginInterstitialCallbackHandler);
            banneradListeners = new Dictionary<IntPtr, BannerAdListener>();

        }

        //Callback method for banner ad
        internal void PluginBannerCallbackHandler(Ad_PluginResponse pgResponse)
        {

            // All banners share this one handler; the handle in the response decides which app
            // listener is told.
            Debug.Log("Entered in to BannerCallbackhandler");
            BannerAdListener bannerad;
            // The handle must have been registered through SetBannerAdListener for a listener to
            // be found here.
            banneradListeners.TryGetValue(pgResponse.handle, out bannerad);
            // Banner response codes are 1 for load succeeded, 2 for load failed and 3 for clicked.
            // Any other code is ignored.
            if (pgResponse.responsecode == 1)
            {
                Debug.Log("Banner response code AdLoadSucceeded");
                bannerad.OnAdLoadSucceeded(pgResponse.handle);
            }
            else if (pgResponse.responsecode == 2)
            {
                Debug.Log("Banner response code AdLoadFailed");
                // Only the failure path passes the native error value on to the listener.
                bannerad.OnAdLoadFailed(pgResponse.handle, pgResponse.error);
            }
            else if (pgResponse.responsecode == 3)
            {
                Debug.Log("Banner response code AdClicked");
                bannerad.OnAdClicked(pgResponse.handle);
            }

        }

        //Callback method for Interstitial ad
        internal void PluginInterstitialCallbackHandler(Ad_PluginResponse pgResponse)
        {
            Debug.Log("Entered in to Interstitial Callbackhandler");
            // Interstitial response codes are 1 for load succeeded, 2 for load failed, 3 for
            // opened and 4 for closed. Any other code is ignored.
            if (pgResponse.responsecode == 1)
            {
                Debug.Log("Interstitial response code AdLoadSuccess");
                // Events go to whichever listener was set most recently by
                // SetInterstitialAdListener.
                this.myInterstitialListener.OnAdLoadSucceeded(pgResponse.handle);
            }
            else if (pgResponse.responsecode == 2)
            {
                Debug.Log("Interstitial response code AdLoadFailed");
                this.myInterstitialListener.OnAdLoadFailed(pgResponse.handle,pgResponse.error);
            }
            else if (pgResponse.responsecode == 3)
            {
                Debug.Log("Interstitial response code AdOpened");
                this.myInterstitialListener.OnAdOpened(pgResponse.handle);
            }
            else if (pgResponse.responsecode == 4)
            {
                Debug.Log("Interstitial response code AdClosed");
                this.myInterstitialListener.OnAdClosed(pgResponse.handle);
            }
        }

        /// <summary>
        /// The InitAdlib(string siteId, string js_namespace, string js_src_url, string conf_str)
        /// API can be used to initialize the Tizen AdLib App.
        /// </summary>
        /// <param name="siteId"> Attribute to set App id.</param>
        /// <param name="js_namespace"> Attribute to set js namespace. </param>
        /// <param name="js_src_url"> Attribute to set js url.</param>
        /// <param name="conf_str"> Attribute to set config parameter.</param>
        public ErrorType InitAdlib(string siteId, string js_namespace,
                                              string js_src_url, string conf_str)
        {
            Debug.Log("Entered in to initadlib");
            try
            {
                // The native return value is passed through unchanged. Per the import's summary,
                // this must run before any listener registration or ad creation.
                return Plugin_initadlib(siteId, js_namespace, js_src_url, conf_str);
            }
            catch (Exception e)
            {
                // A failure to reach the native library surfaces as an exception here rather than
                // as an error code.
                Debug.LogError(e.Message);
                // Any exception is reported as not initialized, since the native init did not
                // complete.
                return ErrorType.ADLIB_AD_ADLIB_NOT_INITIALIZED;
            }
        }

        /// <summary>
        /// The DeinitAdlib()
        /// API Can be used to De-Initialize the Tizen AdLib App.
        /// </summary>
        public ErrorType DeinitAdlib()
        {
            Debug.Log("Entered in to deinitadlib");
            try
            {
                // Listener registrations are dropped before the native library is torn down. An
                // empty map takes their place, so a later init can register banners again.
                banneradListeners.Clear();
                banneradListeners = new Dictionary<IntPtr, BannerAdListener>();
                // The native deinit result is returned as is. An exception from the clear or from
                // the call becomes ADLIB_AD_INTERNAL_ERROR.
                return Plugin_deinitadlib();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }
        /// <summary>
        /// The SetGender(GenderPreference gender)
        /// API Can be used to Set Gender Preference.
        /// </summary>
        /// <param name="gender"> Attribute to set Gender.</param>
        public void SetGender(GenderPreference gender)
        {
            // Each targeting setter below forwards its value unchanged and only logs failures.
            // None of them returns a status, so a caller cannot tell whether the preference was
            // applied.
            Debug.Log("Entered in to SetGender");
            try
            {
                Plugin_setgender(gender);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetEthnicity(string ethnicity)
        /// API Can be used to Set Ethnicity Preference.
        /// </summary>
        /// <param name="ethnicity"> Attribute to set Ethinicity.</param>
        public void SetEthnicity(string ethnicity)
        {
            Debug.Log("Entered in to SetEthnicity");
            try
            {

                Plugin_setethnicity(ethnicity);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetAge(int age)
        /// API Can be used to Set Age Preference.
        /// </summary>
        /// <param name="age"> Attribute to set Age.</param>
        public void SetAge(int age)
        {
            Debug.Log("Entered in to SetAge");
            try
            {
                // The age is not range-checked on this side; any int reaches the native library.
                Plugin_setage(age);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetDateOfBirth(string dob)
        /// API Can be used to Set Date of Birth Preference.
        /// </summary>
        /// <param name="dob"> Attribute to set DOB.</param>
        public void SetDateOfBirth(string dob)
        {
            Debug.Log("Entered in to SetDateOfBirth");
            try
            {
                Plugin_setdateofbirth(dob);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetIncome(string income)
        /// API Can be used to Set Income Group Preference.
        /// </summary>
        /// <param name="income"> Attribute to set Income.</param>
        public void SetIncome(string income)
        {
            Debug.Log("Entered in to SetIncomeGroup");
            try
            {
                Plugin_setincome(income);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetEducation(string education)
        /// API Can be used to Set Education Preference.
        /// </summary>
        /// <param name="education"> Attribute to set Education.</param>
        public void SetEducation(string education)
        {
            Debug.Log("Entered in to SetEducation");
            try
            {
                Plugin_seteducation(education);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetLocation(string location)
        /// API Can be used to Set Location Preference.
        /// </summary>
        /// <param name="location"> Attribute to set Location.</param>
        public void SetLocation(string location)
        {
            Debug.Log("Entered in to SetLocation");
            try
            {
                Plugin_setlocation(location);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetInterests(string interests)
        /// API Can be used to Set Interests Preference.
        /// </summary>
        /// <param name="interests"> Attribute to set Interests.</param>
        public void SetInterests(string interests)
        {
            Debug.Log("Entered in to SetInterests");
            try
            {
                Plugin_setinterests(interests);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetPostalcode(string postalcode)
        /// API Can be used to Set Postal Code Preference.
        /// </summary>
        /// <param name="postalcode"> Attribute to set PostalCode.</param>
        public void SetPostalcode(string postalcode)
        {
            Debug.Log("Entered in to SetPostalcode");
            try
            {
                Plugin_setpostalcode(postalcode);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// The SetAreaCode(string areacode)
        /// API Can be used to Set Area Code Preference.
        /// </summary>
        /// <param name="areacode"> Attribute to set areacode.</param>
        public void SetAreaCode(string areacode)
        {
            Debug.Log("Entered in to SetAreaCode");
            try
            {
                Plugin_setareacode(areacode);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Set the Ad Available Listener.
        /// </summary>
        /// <param name="handle">Banner Ad handle.</param>
        /// <param name="appListener">App Ad C# Instance.</param>
        /// <returns>0 on Success and Non-zero error types on failure.</returns>
        public ErrorType SetBannerAdListener(IntPtr handle, BannerAdListener appListener)
        {
            Debug.Log("Entered in to Setbannerlistener");
            // Registering before the native call means the listener is already in the map when the
            // native side starts calling back. Dictionary.Add throws ArgumentException if the
            // handle is already registered, and this method has no try/catch, so that exception
            // reaches the caller.
            banneradListeners.Add(handle, appListener);
            // The request carries the shared banner delegate and an empty response; it is passed
            // by ref for the duration of the native call.
            Ad_BannerPluginRequest req = new Ad_BannerPluginRequest();
            req.CallbackHandler = this.pluginBannerCallback;
            req.CallbackResponse = new Ad_PluginResponse();
            return Plugin_banner_ad_setListener(handle, ref req);
        }

        /// <summary>
        /// The AddBannerAd()
        /// API Can be used to Add BannerAd.
        /// </summary>
        public ErrorType AddBannerAd(BannerAdSize size, out IntPtr adhandle)
        {
            Ad_PluginResponse response = new Ad_PluginResponse();
            Debug.Log("Entered in to Add banner ad");
            try
            {
                // The size enum is cast to int for the native side, and the banner is attached to
                // Unity's Tizen window. The native code fills response with both the new handle
                // and the status.
                Plugin_add_banner_ad((int)size, UnityEngine.Tizen.Window.windowHandle, ref response);
                Debug.Log("Handle value:" + response.handle);
                Debug.Log("Error value:" + response.error);
                // The handle is copied out even when response.error reports a failure, so callers
                // should check the returned error before using it.
                adhandle = response.handle;
                return response.error;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                // The out parameter must be assigned on every path, so a zero handle is returned
                // alongside the internal error.
                adhandle = new IntPtr(0);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The AdProvider.BannerAdLoad()
        /// Method can be used to Load Banner ad.
        /// </summary>
        /// <param name="handle">Banner Ad Object to be loaded.</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdLoad(IntPtr handle)
        {
            Debug.Log("Entered in to Banner load");
            try
            {
                // The handle is the one returned by AddBannerAd; load results arrive later through
                // the registered BannerAdListener rather than through this return value.
                return Plugin_banner_load(handle);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The AdProvider.BannerAdSetPosition(BannerAdPosition pos)
        /// Method can be used to set position of the Banner Ad.
        /// </summary>
        /// <param name="handle">Banner Ad Object.</param>
        /// <param name="pos">Banner Ad position.</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdSetPosition(IntPtr handle, BannerAdPosition pos)
        {
            Debug.Log("Entered in to BannerAdSetPosition");
            try
            {
                // A preset position; BannerAdMove places the banner by x,y coordinates instead.
                return Plugin_banner_ad_set_position(handle, pos);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The AdProvider.BannerAdMove(int xpos, int ypos)
        /// Method can be used to move an Banner Ad to a specific location.
        /// </summary>
        /// <param name="handle">Banner Ad Object.</param>
        /// <param name="xpos">value of the X position.</param>
        /// <param name="ypos">value of the Y position</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdMove(IntPtr handle, int xpos, int ypos)
        {
            Debug.Log("Entered in to Banner ad move");
            try
            {
                return Plugin_banner_ad_move(handle, xpos, ypos);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The AdProvider.BannerAdSetVisibility(bool value)
        /// Method can be used to Set Banner Ad visibiliy.
        /// </summary>
        /// <param name="handle">Banner Ad Object to be set.</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdSetVisibility(IntPtr handle, bool value)
        {
            Debug.Log("Entered in to Banner SetVisibility" + handle);
            try
            {
                // The handle is included in the log line so visibility changes can be matched to a
                // specific banner.
                return Plugin_banner_setvisibility(handle, value);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The BannerAdDestroy()
        /// Method to Destroy Banner Ad.
        /// </summary>
        /// <param name="handle"> Banner Ad to be destroyed.</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdDestroy(IntPtr handle)
        {
            Debug.Log("Entered in to BannerAdDestroy" + handle);
            try
            {
                // The listener is removed before the native object is destroyed. Dictionary.Remove
                // returns false without throwing when the handle was never registered, so
                // destroying an unregistered banner still reaches the native call.
                banneradListeners.Remove(handle);
                return Plugin_banner_ad_destroy(handle);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The BannerAdEnableAutoRefresh(bool value)
        /// Method to Enable/Disable auto refresh of Banner Ad.
        /// </summary>
        /// <param name="handle"> Banner Ad handle.</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdEnableAutoRefresh(IntPtr handle, bool value)
        {
            Debug.Log("Entered in to BannerAdEnableAutoRefresh");
            try
            {
                // Auto refresh is switched on or off per banner handle; BannerAdSetRefreshInterval
                // sets how often it fires.
                return Plugin_banner_enable_auto_refresh(handle, value);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The BannerAdSetRefreshInterval(int duration)
        /// Method can be used to Set Auto-Refresh duration of Banner Ad.
        /// </summary>
        /// <param name="handle"> Banner Ad handle.</param>
        /// <param name="duration"> Auto-Refresh duration in seconds.</param>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType BannerAdSetRefreshInterval(IntPtr handle, int duration)
        {
            Debug.Log("Entered in to refresh interval set");
            try
            {
                // The duration is in seconds, as the summary states, and is passed to the native
                // side without validation.
                return Plugin_banner_set_refresh_interval(handle, duration);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }


        /// <summary>
        /// The AddInterstitialAd()
        /// API Can be used to Add InterstitialAd.
        /// </summary>
        public ErrorType AddInterstitialAd()
        {
            Debug.Log("Entered in to add interstitial ad");
            try
            {
                // Interstitials are attached to the same Unity window handle as banners but get no
                // handle back; later load and show calls address the single native interstitial.
                return Plugin_add_interstitial_ad(UnityEngine.Tizen.Window.windowHandle);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// Set the Ad Available Listener.
        /// </summary>
        /// <param name="appListener">App Ad C# Instance.</param>
        /// <returns>Non-zero On failure.</returns>
        public ErrorType SetInterstitialAdListener(InterstitialAdListener appListener)
        {
            Debug.Log("Entered in to setlistener for interstitial");
            // Replaces any earlier interstitial listener; only the latest one receives events.
            myInterstitialListener = appListener;
            Ad_InterstitialPluginRequest req = new Ad_InterstitialPluginRequest();
            // The same delegate instance is reused on every registration, which keeps the pointer
            // held by native code valid.
            req.CallbackHandler = pluginInterstitialCallback;
            req.CallbackResponse = new Ad_PluginResponse();
            // This call has no try/catch, so any exception from the native call reaches the caller
            // instead of being turned into an ErrorType.
            return Plugin_interstitial_ad_setListener(ref req);
        }

        /// <summary>
        /// The AdProvider.InterstitialAdLoad()
        /// Method can be used to Load Interstitial ad Object.
        /// </summary>
        /// <returns> This method will return 0 on success and Non-zero error types on failure..</returns>
        public ErrorType InterstitialAdLoad()
        {
            Debug.Log("Entered in to interstitial load");
            try
            {
                // A zero result only means the load request was accepted; success or failure is
                // reported later through the listener's OnAdLoadSucceeded or OnAdLoadFailed.
                return Plugin_interstitial_ad_load();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// The AdProvider.InterstitialAdShow()
        /// Method to show Interstitial Ad.
        /// </summary>
        /// <returns> This method will return 0 on success and Non-zero error types on failure.</returns>
        public ErrorType InterstitialAdShow()
        {
            Debug.Log("Entered in to interstitial show");
            try
            {
                // Opening and closing are reported through the listener as response codes 3 and 4.
                return Plugin_interstitial_ad_show();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return ErrorType.ADLIB_AD_INTERNAL_ERROR;
            }
        }
    }
}
