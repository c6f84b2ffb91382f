/*
 * Shows Unity Ads videos and maps the show result onto the shared (loaded, success) callback,
 * pausing music while a video plays.
 */
using System;
using UnityEngine.Advertisements;

public class UnityAdsController : IVideoAdsProvider {

	public UnityAdsController() {
		if (Advertisement.isSupported && !Advertisement.isInitialized) {
			Advertisement.Initialize(BuildConfigurator.Instance.Ads.UnityAppId);
		}
	}

	#region IVideoAdsProvider implementation

	public void ShowVideoAd (Action<bool, bool> callback)
	{
		// Nothing ready reports not loaded, which lets AdsController try another provider.
		if (Advertisement.IsReady() == false) {
			if (callback != null) callback(false, false);
			return;
		}

		ShowOptions options = new ShowOptions();
		// Failed maps to (false, false), Skipped to (true, false) and Finished to (true, true).
		options.resultCallback = (result) => {
			AudioController.inst.ResumeMusic();
			switch(result) {
				case ShowResult.Failed:
					if (callback != null) callback(false, false);
					break;
				case ShowResult.Skipped:
					if (callback != null) callback(true, false);
					break;
				case ShowResult.Finished:
					if (callback != null) callback(true, true);
					break;
			}
		};

		AudioController.inst.PauseMusic();
		Advertisement.Show(null, options);
	}

	#endregion
}
