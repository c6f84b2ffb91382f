/*
 * Loads the remote game config at start, keeps the last good copy in PlayerPrefs, and tells
 * subscribers when a config is ready. Ad routing, full-screen level selection and A/B tests read
 * its fields. Readers either check ConfigUpdated or wait for OnConfigUpdated, which fires after
 * every load attempt, including a failed one, so they always receive at least the defaults. A
 * recommendation image is fetched after the config when it has not been shown today.
 */
using UnityEngine;
using System;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;

public class ServerConfig : Singleton<ServerConfig> {

	private const string SERVER_CONFIG = "server_config";

	public Sprite recommendSprite;
	public event Action OnConfigUpdated;

	private ServerConfigDO _config = new ServerConfigDO();
	public ServerConfigDO Config {
		get { return _config; }
		private set { _config = value; }
	}

	public bool ConfigUpdated { get; private set; }

	#region Monobeh

	void Start () {
		ConfigUpdated = false;
		StartCoroutine(UpdateConfigFromServer());

		// The day number counted from DateTime.MinValue is compared with the stored one, so the
		// image loads at most on days it has not been recorded as shown; this class reads that key
		// but never writes it.
		if ((DateTime.Today - DateTime.MinValue).Days != PlayerPrefs.GetInt("recommend_shown__day")) {
			OnConfigUpdated += () => {
				StartCoroutine(LoadRecommendSprite());
			};
		}
	}

	#endregion

	public bool IsLevelWithFS(string levelTitle) {
		// The match is on the exact level title string.
		return Config.aFSLN.Contains(levelTitle);
	}

	IEnumerator UpdateConfigFromServer()
	{
		// Appending the current ticks makes each request URL different, so a cached response is
		// not reused.
		WWW www = new WWW(BuildConfigurator.Instance.Common.ServerConfigUrl + "?p=" + DateTime.Now.Ticks);
		yield return www;
		string configString = string.Empty;

		if (string.IsNullOrEmpty(www.error)) {
			configString = www.text;
		} else if (PlayerPrefs.HasKey(SERVER_CONFIG)) {
			configString = PlayerPrefs.GetString(SERVER_CONFIG);
		}

		// The data is saved only if parsing does not throw. On a network error, or a body that does
		// not parse, the saved copy is parsed again; with no saved copy the string is empty.
		try {
			Config = JsonReader.Deserialize<ServerConfigDO>(configString);
			PlayerPrefs.SetString(SERVER_CONFIG, configString);
		} catch (Exception) {
			if (PlayerPrefs.HasKey(SERVER_CONFIG)) {
				Config = JsonReader.Deserialize<ServerConfigDO>(PlayerPrefs.GetString(SERVER_CONFIG));
			}
		}

		// Deserialization may give no object, for example from an empty string; defaults are used
		// then.
		if (Config == null) {
			Config = new ServerConfigDO();
		}

		ConfigUpdated = true;
		// Subscribers hear this after every attempt, whether the config came from the server, the
		// saved copy or the defaults.
		if (OnConfigUpdated != null) OnConfigUpdated();
	}

	IEnumerator LoadRecommendSprite()
	{
		string configUrl = BuildConfigurator.Instance.Common.ServerConfigUrl;

		// Everything after the last slash is dropped to get the config folder, so
		// "a/b/config.json" becomes "a/b/" and the image name is appended to that.
		configUrl = configUrl.Remove(configUrl.LastIndexOf("/") + 1);
		WWW www = new WWW(configUrl + Config.rImage + "?p=" + DateTime.Now.Ticks);
		yield return www;

		if (!string.IsNullOrEmpty(www.error)) {
			yield break;
		}

		// A sprite is made only when neither width nor height is 8; otherwise the previous sprite,
		// if any, is kept.
		if (www.texture.width !=8 && www.texture.height != 8) {
			recommendSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
		}
	}

	/// <summary>
	/// Field values here are the defaults used for anything the served JSON leaves out.
	/// </summary>
	public class ServerConfigDO {
		/// <summary>
		/// Weights for AdsController's random choice of preferred full-screen and video providers.
		/// </summary>
		public int aFSAc = 100;
		public int aFSCc = 100;
		public int aVCc = 100;
		public int aVUc = 100;

		/// <summary>
		/// Level titles after which full-screen ads may be cached and shown, checked by
		/// IsLevelWithFS.
		/// </summary>
		public List<string> aFSLN = new List<string> {

			"1-10",
			"1-15",
			"1-19",
			"1-23",
			"1-26",
			"1-29",
			"1-32",
			"1-35",
			"1-38",
			"1-41",
			"1-44",
			"1-47",
			"1-50",
			"1-53",
			"1-56",
			"1-59",
			"1-62",
			"1-65",
			"1-68",
			"1-71",
			"1-74",
			"1-77",
			"1-80",
			"1-83",
			"1-86",
			"1-89",
			"1-92",
			"1-95",
			"1-98",
			"1-101",
			"1-104",
			"1-107",
			"1-110",
			"1-113",
			"1-116",
			"1-119",
			"1-122",
			"1-125",
			"1-128",
			"1-131",
			"1-134",
			"1-137",
			"1-140",
			"1-143",
			"1-146",
			"1-149",

			"2-5",
			"2-8",
			"2-11",
			"2-14",
			"2-17",
			"2-20",
			"2-23",
			"2-26",
			"2-29",
			"2-32",
			"2-35",
			"2-38",
			"2-41",
			"2-44",
			"2-47",
			"2-50",
			"2-53",
			"2-56",
			"2-59",
			"2-62",
			"2-65",
			"2-68",
			"2-71",
			"2-74",
			"2-77",
			"2-80",
			"2-83",
			"2-86",
			"2-89",
			"2-92",
			"2-95",
			"2-98",
			"2-101",
			"2-104",
			"2-107",
			"2-110",
			"2-113",
			"2-116",
			"2-119",
			"2-122",
			"2-125",
			"2-128",
			"2-131",
			"2-134",
			"2-137",
			"2-140",
			"2-143",
			"2-146",
			"2-149",

			"3-2",
			"3-4",
			"3-6",
			"3-8",
			"3-10",
			"3-12",
			"3-14",
			"3-16",
			"3-18",
			"3-20",
			"3-22",
			"3-24",
			"3-26",
			"3-28",
			"3-32",
			"3-34",
			"3-36",
			"3-38",
			"3-40",
			"3-42",
			"3-44",
			"3-46",
			"3-48",
			"3-50",
			"3-52",
			"3-54",
			"3-56",
			"3-58",
			"3-62",
			"3-64",
			"3-66",
			"3-68",
			"3-70",
			"3-72"
		};

		/// <summary>
		/// Test ids that ABTestsController treats as active on first launch.
		/// </summary>
		public List<string> abA = new List<string>();

		public bool rEn;
		public string rImage;

		public string rLink;
		public string rId;
		public List<ServerConfigDescrDO> rDesc;

		public int gRate;
		public int gNDelay;
		public int gVDelay;
		public int gFODelay;
		public int gRDelay;
		public int gPLevels;
		public string gSOLevel;
	}

	public class ServerConfigDescrDO {
		public string loc;
		public string text;
	}
}
