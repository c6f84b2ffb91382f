using System;

/// <summary>
/// An ad network that shows a rewarded video. The callback gets (loaded, success): whether a video
/// was shown and whether it was watched to the end.
/// </summary>
public interface IVideoAdsProvider {
	void ShowVideoAd(Action<bool, bool> callback);
}
