/// <summary>
/// An ad network that shows a banner.
/// </summary>
public interface IBannerAdsPovider {
	void ShowBannerAd();
	void HideBannerAd();
	void StopBannerAd();
}
