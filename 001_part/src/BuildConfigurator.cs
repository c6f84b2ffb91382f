/// <summary>
/// Per-platform build settings. BuildConfigurator holds default common, ads, social and hint
/// values, and each platform subclass overwrites some of them in its constructor, which runs after
/// the base constructor has created the setting objects. Instance builds one subclass on first
/// read, choosing it from the BuildTypeSettings singleton. This subclass sets the Apple platform
/// id, server config address, analytics keys, rating link and ad ids, and turns off progress
/// transfer.
/// </summary>
public class AppleStoreConfig : BuildConfigurator {
	public const string BundleId = "com.bravinor.hex.nd";

	public AppleStoreConfig() {
		CurrentBuildType = BuildType.AppleStore;

		Common.PlatformId = "1";
		Common.ServerConfigUrl = "https://games.example/services/projects/hex.nd/data/v1/config/ios/config.json";
		Common.FlurryApiKey = "YOUR_IOS_FLURRY_API_KEY";
		Common.GoogleAnalyticsApiKey = "YOUR_GOOGLE_ANALYTICS_ID";
		Common.RateUri = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
		Common.TransferProgress = false;

		Ads.AdmobBannerId = "YOUR_IOS_ADMOB_BANNER_ID";
		Ads.AdmobFSId = "YOUR_IOS_ADMOB_FULLSCREEN_ID";
		Ads.UnityAppId = "YOUR_IOS_UNITY_APP_ID";

		Social.FacebookAppLink = "fb://profile/YOUR_FACEBOOK_PAGE_ID";		
	}

	public override string GetBundleId() {
		return BundleId;
	}
}

public class BuildConfigurator {
	public enum BuildType {
		GooglePlay,
		AppleStore,
		Amazon,
		AmazonUnderground,
		Tizen
	}

	/// <summary>
	/// Defaults used by a platform unless its subclass constructor replaces them.
	/// </summary>
	public class CommonSettings {
		public bool OffersDisabled = false;
		public bool SynchronizationDisabled = false;
		public bool NotificationsDisabled = false;

		public string PlatformId = "2";

		public string ServerConfigUrl = "https://games.example/services/projects/hex.nd/data/v1/config/gp/config.json";
		public bool FlurryAnalyticsEnabled = true;
		public bool GoogleAnalyticsEnabled = true;
		public bool UnityAnalyticsEnabled = true;
		public string FlurryApiKey = "YOUR_FLURRY_API_KEY";
		public string GoogleAnalyticsApiKey = "YOUR_GOOGLE_ANALYTICS_ID";
		public string ContactMail = "support@games.example";
		public string RateUri = "market://details?id=com.bravinor.hex.nd";
		public bool ShowRatePopup = true;
		public bool ShowRecomendationBanner = true;

		public bool TransferProgress = true;
	}

	public class AdsSettings {
		public bool AdsEnabled = true;
		public bool HintForVideoEnabled = true;
		public string AdmobBannerId = "YOUR_ADMOB_BANNER_ID";
		public string AdmobFSId = "YOUR_ADMOB_FULLSCREEN_ID";
		public string InMobiAppId = string.Empty;
		public string UnityAppId = "YOUR_UNITY_APP_ID";
	}

	public class SocialSettings {
		public bool ShowSocialBlock = true;
		public bool ShowVK = true;

		public string FacebookPageLink = "http://facebook.com/sample.games";
		public string FacebookAppLink = "fb://page/YOUR_FACEBOOK_PAGE_ID";

		public string TwitterPageLink = "http://twitter.com/sample_games";
		public string TwitterAppLink = "twitter://user?id=YOUR_TWITTER_USER_ID";

		public string VKPageLink = "http://vk.com/sample_games";
		public string VKAppLink = "vk://vk.com/publicYOUR_VK_GROUP_ID";

		public bool SharingEnabled = true;
		
		public bool FacebookSharingEnabled = true;
		public bool TwitterSharingEnabled = true;
		public bool VKSharingEnabled = true;
		public bool InstagrammSharingEnabled = true;
		public string GameWebLink = "https://games.example/crystalux";
	}

	public class HintsSettings {
		/// <summary>
		/// Hints granted at start; TizenConfig raises this to 7.
		/// </summary>
		public int StartHints = 5;
		public int UpgradeHints = 1;
		public int VideoHints = 1;
		public int NotificationHints = 2;
		public int BossHints = 1;

		/// <summary>
		/// Maps a purchasable item to the number of hints it grants, e.g. HintsPack4 gives 200 and
		/// OfferPack1 gives 10; any item not listed yields 0.
		/// </summary>
		public int GetHintsCount(InAppController.InAppItem item) {
			switch (item) {
			case InAppController.InAppItem.HintsPack1:
				return HintsPack1Count;
			case InAppController.InAppItem.HintsPack2:
				return HintsPack2Count;
			case InAppController.InAppItem.HintsPack3:
				return HintsPack3Count;
            case InAppController.InAppItem.HintsPack4:
                return HintsPack4Count;
			case InAppController.InAppItem.OfferPack1:
				return OfferPack1Count;
			case InAppController.InAppItem.OfferPack2:
				return OfferPack2Count;
			case InAppController.InAppItem.HintsPack1_1:
				return HintsPack1_1Count;
			default:
				return 0;
			}
		}

		private const int HintsPack1Count = 8;
		private const int HintsPack1_1Count = 10;
		private const int HintsPack2Count = 20;
		private const int HintsPack3Count = 40;
		private const int HintsPack4Count = 200;
		private const int OfferPack1Count = 10;
		private const int OfferPack2Count = 20;
	}

	/// <summary>
	/// Set only by subclass constructors through the protected setter.
	/// </summary>
	public BuildType CurrentBuildType {
		get;
		protected set;
	}

	/// <summary>
	/// The base returns an empty string; the shown subclasses return their own BundleId constant.
	/// </summary>
	public virtual string GetBundleId() {
		return string.Empty;
	}

	public CommonSettings Common { get; protected set; }
	public AdsSettings Ads { get; protected set; }
	public SocialSettings Social { get; protected set; }
    public HintsSettings Hints { get; protected set; }

	/// <summary>
	/// Protected, so only subclasses are built; their constructors run after this one and edit
	/// these four objects in place.
	/// </summary>
	protected BuildConfigurator() {
		Common = new CommonSettings();
		Ads = new AdsSettings();
		Social = new SocialSettings();
		Hints = new HintsSettings();
	}

	/// <summary>
	/// The lock makes concurrent first reads build a single configurator; later reads return the
	/// same cached object.
	/// </summary>
	public static BuildConfigurator Instance {
		get {
			lock (_lock) {
				if (instance == null) {
					instance = createConfigurator();
				}
				return instance;
			}
		}
	}

	private static BuildConfigurator instance;
	private static System.Object _lock = new System.Object();

	/// <summary>
	/// Without OverridePlatfrom, every type except Amazon and AmazonUnderground is forced to
	/// GooglePlay, so AppleStore or Tizen is chosen only when the override is set; for example
	/// BuildType Tizen with the flag off yields GooglePlayConfig. Values outside the switch also
	/// fall to GooglePlayConfig.
	/// </summary>
	private static BuildConfigurator createConfigurator() {
		BuildType currentBuildType = Singleton<BuildTypeSettings>.inst.BuildType;
		if (!Singleton<BuildTypeSettings>.inst.OverridePlatfrom &&
			currentBuildType != BuildType.Amazon &&
			currentBuildType != BuildType.AmazonUnderground) {
			currentBuildType = BuildType.GooglePlay;
		}
		switch (currentBuildType) {
		case BuildType.AppleStore:
			return new AppleStoreConfig();
		case BuildType.Amazon:
			return new AmazonConfig();
		case BuildType.AmazonUnderground:
			return new AmazonUndergroundConfig();
		case BuildType.Tizen:
			return new TizenConfig();
		case BuildType.GooglePlay:
		default:
			return new GooglePlayConfig();
		}
	}
}

/// <summary>
/// Singleton holding the build type and run-time switches; createConfigurator reads BuildType and
/// OverridePlatfrom from it.
/// </summary>
public class BuildTypeSettings : Singleton<BuildTypeSettings> {
	public BuildConfigurator.BuildType BuildType;
	public bool OverridePlatfrom;
	public bool LevelsUnlocked = false;
	public bool UnlimitedHints = false;
	public bool TestButtonEnabled = false;
	public bool StatisticsCollection = true;
	public bool CrashesCollection = true;

	public string AdvancedLastLevel = "2-121";
	public string MasterLastLevel = "3-45";

	public int LevelsAvailable = 2;
	public int PurchasesTracking = 10;
	public int VideoTreasureCount = 10;
	public int CircleTreasureScores = 100;
	public string CircleLaunchTreasureId = "tr6";
	public int SyncDeltaHints = 2;
}
