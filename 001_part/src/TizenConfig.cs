/// <summary>
/// Tizen configuration: its own platform id, server config and store link; analytics,
/// synchronization, notifications, video hints, sharing, progress transfer and the recommendation
/// banner turned off, and seven starting hints instead of five.
/// </summary>
public class TizenConfig : BuildConfigurator {
	public const string BundleId = "com.bravinor.hex.nd";
	public const string InAppGroupId = "YOUR_INAPP_GROUP_ID";

	public TizenConfig() {
		CurrentBuildType = BuildType.Tizen;

		Common.PlatformId = "6";
		Common.ServerConfigUrl = "https://games.example/services/projects/hex.nd/data/v1/config/tizen/config.json";
		Common.FlurryAnalyticsEnabled = false;
		Common.GoogleAnalyticsEnabled = false;
		Common.UnityAnalyticsEnabled = false;
		Common.RateUri = "tizenstore://ProductDetail/com.bravinor.hex.nd";
		Common.ShowRecomendationBanner = false;
		Common.SynchronizationDisabled = true;
		Common.NotificationsDisabled = true;

		Common.TransferProgress = false;

		Ads.HintForVideoEnabled = false;
		Ads.InMobiAppId = "YOUR_INMOBI_APP_ID";

		Social.SharingEnabled = false;
		Social.FacebookAppLink = "http://facebook.com/sample.games";
		
		Hints.StartHints = 7;
	}

	public override string GetBundleId() {
		return BundleId;
	}
}
