/// <summary>
/// Google Play configuration: keeps the base defaults apart from build type and rating link.
/// </summary>
public class GooglePlayConfig : BuildConfigurator {
	public const string BundleId = "com.bravinor.hex.nd";

	public GooglePlayConfig() {
		CurrentBuildType = BuildType.GooglePlay;

		Common.RateUri = "market://details?id=com.bravinor.hex.nd";
	}

	public override string GetBundleId() {
		return BundleId;
	}
}
