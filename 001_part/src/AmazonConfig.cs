/// <summary>
/// Amazon Appstore uses the shared defaults and sets only its rate link.
/// </summary>
public class AmazonConfig : BuildConfigurator {
	public const string BundleId = "com.bravinor.hex.nd";

	public AmazonConfig() {
		CurrentBuildType = BuildType.Amazon;

		Common.RateUri = "amzn://apps/android?p=com.bravinor.hex.nd";
	}

	public override string GetBundleId() {
		return BundleId;
	}
}
