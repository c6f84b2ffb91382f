using System;

/// <summary>
/// An ad network that shows a full-screen ad between levels. ShowFSAd returns false when it has
/// nothing to show; when it returns true, it calls the callback once the ad is closed.
/// </summary>
public interface IFSAdsProvider {
	void CacheFSAd(string levelTitle);
	bool ShowFSAd(string levelTitle, Action callback);
}
