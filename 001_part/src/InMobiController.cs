using System;

#if UNITY_ANDROID
public class InMobiController : IBannerAdsPovider, IFSAdsProvider {

	private Action externalFSCallback;
	private Action<bool, bool> externalCallback;

	public InMobiController() {
	}

	#region IBannerAdsPovider implementation

	public void ShowBannerAd ()
	{
	}

	public void HideBannerAd ()
	{
	}

	public void StopBannerAd() {
		HideBannerAd();
	}

	#endregion

	#region IFSAdsProvider implementation

	public void CacheFSAd (string levelTitle)
	{
	}

	public bool ShowFSAd (string levelTitle, System.Action callback)
	{
		externalFSCallback = callback;
		return false;
	}

	#endregion

	void LoadBanner() {
	}

	void UpdateBannerVisibility() {
	}

	void CallExternalFSCallback() {
	}

	void CallExternalCallback(bool loaded, bool success) {
	}
}
#endif
