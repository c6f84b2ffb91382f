/*
 * Routes banner, full-screen and video ad requests to one preferred provider per ad kind and falls
 * back to the other providers when it has nothing to show. Start creates the provider instances
 * with fixed defaults, then replaces the full-screen and video choices by a weighted random draw
 * once the server config is loaded. Full-screen ads are shown only on levels the config lists and
 * only while ads are enabled; callers' callbacks are handed to the provider that shows the ad, or
 * called here when none does.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AdsController : Singleton<AdsController>, IBannerAdsPovider, IFSAdsProvider, IVideoAdsProvider {

	IBannerAdsPovider preferedBannerAdProvider;
	IFSAdsProvider preferedFSAdProvider;
	IVideoAdsProvider preferedVideoAdProvider;

	List<IBannerAdsPovider> bannerAdProviders = new List<IBannerAdsPovider>();
	List<IFSAdsProvider> fsAdProviders = new List<IFSAdsProvider>();
	List<IVideoAdsProvider> videoAdProviders = new List<IVideoAdsProvider>();

	AdmobController admobController;
	ChartboostController chartboostController;
	UnityAdsController unityAdsController;

	/// <summary>
	/// Ads run only if they have not been removed for this player and the build allows them.
	/// </summary>
	public bool AdsEnabled {
		get {
			return !PlayerProgressManager.inst.IsRemovedAds && BuildConfigurator.Instance.Ads.AdsEnabled;
		}
	}

	void Start () {
		PrepareAdProviders();
		if (ServerConfig.inst.ConfigUpdated) {
			SetPrefferedProviders();
		} else {
			ServerConfig.inst.OnConfigUpdated += SetPrefferedProviders;
		}
	}

	void PrepareAdProviders() {
		admobController = new AdmobController();
		chartboostController = new ChartboostController();
		unityAdsController = new UnityAdsController();

		PrepareBannerAdProviders();
		PrepareFSAdProviders();
		PrepareVideoAdProviders();
	}

	void SetPrefferedProviders() {
		ServerConfig.ServerConfigDO config = ServerConfig.inst.Config;

		// The two config weights split the draw: with the defaults 100 and 100, Range gives 0 to
		// 199, and values below 100 pick Admob, so each provider is preferred about half the time.
		int total = config.aFSAc + config.aFSCc;
		int random = UnityEngine.Random.Range(0, total);
		if (random < config.aFSAc) {
			preferedFSAdProvider = admobController;
		} else {
			preferedFSAdProvider = chartboostController;
		}

		total = config.aVCc + config.aVUc;
		random = UnityEngine.Random.Range(0, total);
		// Here the Unity Ads weight is compared first, so aVUc is the Unity share of the total.
		if (random < config.aVUc) {
			preferedVideoAdProvider = unityAdsController;
		} else {
			preferedVideoAdProvider = chartboostController;
		}

		// Unsubscribing makes the draw happen once; when this ran directly rather than from the
		// event, the removal does nothing.
		ServerConfig.inst.OnConfigUpdated -= SetPrefferedProviders;
	}

	void PrepareBannerAdProviders() {
		bannerAdProviders.Add(admobController);
		preferedBannerAdProvider = admobController;
	}

	void PrepareFSAdProviders() {
		fsAdProviders.Add(admobController);
		fsAdProviders.Add(chartboostController);

		preferedFSAdProvider = chartboostController;
	}

	void PrepareVideoAdProviders() {
		videoAdProviders.Add(chartboostController);
		videoAdProviders.Add(unityAdsController);

		preferedVideoAdProvider = chartboostController;
	}

	#region IBannerAdsPovider implementation

	public void ShowBannerAd ()
	{
		if (AdsEnabled && preferedBannerAdProvider != null) {
			preferedBannerAdProvider.ShowBannerAd();
		}
	}

	public void HideBannerAd ()
	{
		// Hiding and stopping are not gated by AdsEnabled, so a banner can still be removed after
		// ads are turned off.
		if (preferedBannerAdProvider != null) {
			preferedBannerAdProvider.HideBannerAd();
		}
	}

	public void StopBannerAd () {
		if (preferedBannerAdProvider != null) {
			preferedBannerAdProvider.StopBannerAd();
		}
	}

	#endregion

	#region IFSAdsProvider implementation

	public void CacheFSAd (string levelTitle)
	{
		if (!AdsEnabled || !ServerConfig.inst.IsLevelWithFS(levelTitle)) {
			return;
		}

		// The preferred provider caches first, and the loop skips it so it is not asked twice.
		if (preferedFSAdProvider != null) preferedFSAdProvider.CacheFSAd(levelTitle);
		foreach(IFSAdsProvider fsAdProvider in fsAdProviders) {
			if (fsAdProvider == preferedFSAdProvider) {
				continue;
			}

			fsAdProvider.CacheFSAd(levelTitle);
		}
	}

	public bool ShowFSAd (string levelTitle, Action callback)
	{
		if (!AdsEnabled || !ServerConfig.inst.IsLevelWithFS(levelTitle)) {
			if (callback != null) callback();
			return false;
		}

		// The recommendation popup, when it shows, takes the place of the ad and receives the
		// callback.
		if (RecomendationPopup.inst.ShowPopup(callback)) {
			return true;
		}

		if (Application.isEditor) {
			if (callback != null) callback();
			return false;
		}

		AnalyticsController.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "FSAdTry");
		if (preferedFSAdProvider != null && preferedFSAdProvider.ShowFSAd(levelTitle, callback)) {
			AnalyticsController.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "FSAdShowed");
			return true;
		}

		// Fallback providers are tried in list order; the first that reports a shown ad takes over
		// the callback.
		foreach(IFSAdsProvider fsAdProvider in fsAdProviders) {
			if (fsAdProvider == preferedFSAdProvider) {
				continue;
			}

			if (fsAdProvider.ShowFSAd(levelTitle, callback)) {
				AnalyticsController.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "FSAdShowed");
				return true;
			}
		}

		// No provider showed anything, so the caller is released here.
		if (callback != null) callback();
		AnalyticsController.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "FSAdFailed");
		return false;
	}

	#endregion

	#region IVideoAdsProvider implementation

	public void ShowVideoAd (Action<bool, bool> callback)
	{
		if (preferedVideoAdProvider != null) {

			preferedVideoAdProvider.ShowVideoAd((loaded, success) => {
				if (loaded) {
					if (callback != null) callback(true, success);
					return;
				}

				// Only the first non-preferred provider is tried, and its result is passed on
				// unchanged; the final false call is reached only when the list holds no other
				// provider.
				foreach(IVideoAdsProvider videoAdProvider in videoAdProviders) {
					if (videoAdProvider == preferedVideoAdProvider) {
						continue;
					}

					videoAdProvider.ShowVideoAd((loaded1, success1) => {
						if (callback != null) callback(loaded1, success1);
						return;
					});
					return;
				}

				if (callback != null) callback(false, false);
			});
		} else if (callback != null) {
			callback(false, false);
		}
	}

	#endregion
}
