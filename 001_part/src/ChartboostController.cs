/*
 * Wraps the Chartboost SDK's static events so that interstitial and rewarded-video requests each
 * report to one pending callback. The constructor subscribes the handlers and starts caching a
 * rewarded video; show calls store the caller's callback, and the SDK events later call it once
 * and clear it. Music is paused while an ad plays and resumed when it closes or fails.
 */
using System;
using ChartboostSDK;
using UnityEngine;

public class ChartboostController : IFSAdsProvider, IVideoAdsProvider {

	Action<CBLocation, int> successDelegate;
	Action<CBLocation, CBImpressionError> failDelegate;
	Action<CBLocation> willDisplayDelegate;

	Action<CBLocation> closeDelegate;
	Action<CBLocation> closeFSDelegate;

	Action<bool, bool> externalCallback;
	Action externalFSCallback;

	/// <summary>
	/// Set once a video starts displaying, so load failures reported after that do not reach the
	/// caller; cleared before each show.
	/// </summary>
	bool ignoreFail = false;

	public ChartboostController() {
		successDelegate = (CBLocation location, int reward) => {
			// Because CallExternalCallback clears the callback, whichever of completion or close
			// arrives first decides the result and the later event finds nothing to call.
			CallExternalCallback(true, true);
			Chartboost.cacheRewardedVideo(CBLocation.Default);
		};

		failDelegate = (CBLocation location, CBImpressionError error) => {
			if (ignoreFail) {
				return;
			}

			AudioController.inst.ResumeMusic();
			CallExternalCallback(false, false);
		};

		closeDelegate = (CBLocation location) => {
			AudioController.inst.ResumeMusic();
			CallExternalCallback(true, false);
			// A skipped video is replaced too, so the next request has one to show.
			Chartboost.cacheRewardedVideo(CBLocation.Default);
		};

		closeFSDelegate = (CBLocation location) => {
			AudioController.inst.ResumeMusic();
			CallExternalFSCallback();
		};

		willDisplayDelegate = (CBLocation location) => {
			ignoreFail = true;
		};

		Chartboost.didCompleteRewardedVideo += successDelegate;
		Chartboost.didFailToLoadRewardedVideo += failDelegate;
		Chartboost.didCloseRewardedVideo += closeDelegate;
		Chartboost.willDisplayVideo += willDisplayDelegate;

		Chartboost.didCloseInterstitial += closeFSDelegate;
		// A click on the interstitial ends the full-screen flow the same way a close does.
		Chartboost.didClickInterstitial += closeFSDelegate;

		Chartboost.cacheRewardedVideo(CBLocation.Default);
	}

	#region IFSAdsProvider implementation

	public void CacheFSAd (string levelTitle)
	{
		if (!Chartboost.hasInterstitial(CBLocation.Default)) {
			Chartboost.cacheInterstitial(CBLocation.Default);
		}
	}

	public bool ShowFSAd (string levelTitle, System.Action callback)
	{
		// The callback is stored even when nothing is shown; the caller then releases itself or
		// tries another provider.
		externalFSCallback = callback;

		if (!Chartboost.hasInterstitial(CBLocation.Default)) {
			return false;
		}

		AudioController.inst.PauseMusic();
		Chartboost.showInterstitial(CBLocation.Default);

		return true;
	}

	#endregion

	#region IVideoAdsProvider implementation

	public void ShowVideoAd (Action<bool, bool> callback)
	{
		externalCallback = callback;
		if (!Chartboost.hasRewardedVideo(CBLocation.Default)) {
			// This runs synchronously, so AdsController's fallback to another provider happens
			// within the same call.
			CallExternalCallback(false, false);
			// None was loaded (an earlier load failed), so one is cached for the next request.
			Chartboost.cacheRewardedVideo(CBLocation.Default);
		} else {
			ignoreFail = false;
			AudioController.inst.PauseMusic();
			Chartboost.showRewardedVideo(CBLocation.Default);
		}
	}

	#endregion

	/// <summary>
	/// Clearing after the call ensures each request's callback fires at most once.
	/// </summary>
	void CallExternalCallback(bool loaded, bool success) {
		if (externalCallback != null) externalCallback(loaded, success);
		externalCallback = null;
	}

	void CallExternalFSCallback() {
		if (externalFSCallback != null) externalFSCallback();
		externalFSCallback = null;
	}

}
