/// <summary>
/// Amazon Underground uses the shared defaults and sets only its rate link.
/// </summary>
public class AmazonUndergroundConfig : BuildConfigurator {
	public const string BundleId = "com.bravinor.hex.nd";

	public AmazonUndergroundConfig() {
		CurrentBuildType = BuildType.AmazonUnderground;

		Common.RateUri = "amzn://apps/android?p=com.bravinor.hex.nd";
	}

	public override string GetBundleId() {
		return BundleId;
	}
}
