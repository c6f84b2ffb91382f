/*
 * Assigns the player to A/B test segments on first launch and reports those assignments and later
 * test events to a remote service. Once the server config is available, each test the config lists
 * as active gets a random segment, which is stored in PlayerPrefs and registered once. Later reads
 * such as GetStartHints use only the stored key, so the segment stays the same across launches.
 */
using System;
using UnityEngine;
using Bravinor;
using BraviNor.PlatformUtils;

public class ABTestsController : Singleton<ABTestsController> {

	private const string RegisterABUserUrl = "https://games.example/services/ab_tests/reg_ab_user.php?app={0}&platform={1}&locale={2}&ver={3}&build={4}&userid={5}&testid={6}&seg={7}";
	private const string RegisterABEventUrl = "https://games.example/services/ab_tests/reg_ab_event.php?app={0}&platform={1}&userid={2}&testid={3}&eventid={4}&value={5}";

	private const string AB_SEGMENT_TPL = "ab_segment_";

	#region Test1

	/// <summary>
	/// Start hints given to players in any non-original StartHints segment; everyone else gets the
	/// build config value.
	/// </summary>
	private const int StartHintsSegment1 = 15;

	#endregion

	public enum ABTests {
		StartHints,
		Pack1Hints3
	}

	public enum ABSegments {
		SegmentOriginal,
		SegmentNew1,
		SegmentNew2,
		SegmentNew3
	}

	#region Public methods

	public int GetStartHints() {
		if (IsUserInTest(ABTests.StartHints) && GetUserSegment(ABTests.StartHints) != ABSegments.SegmentOriginal) {
			return StartHintsSegment1;
		}

		return BuildConfigurator.Instance.Hints.StartHints;
	}

	public bool IsNewSegment1(ABTests test) {
		return IsUserInTest(test) && GetUserSegment(test) == ABSegments.SegmentNew1;
	}

	public void RegisterABEvent(ABTests test, string eventTitle, string eventValue) {
		// Only players holding a stored segment for this test report events.
		if (!IsUserInTest(test)) return;

		string url = string.Format(RegisterABEventUrl,
			ConsoleUtils.inst.appId,
			BuildConfigurator.Instance.Common.PlatformId,
			PlayerProgressManager.inst.UserId,
			GetABTestID(test),
			eventTitle,
			eventValue
		);

		// The request is started and not awaited, and its response is never read.
		WWW www = new WWW(url);
	}

	#endregion

	#region Monobeh

	void Start () {
		// Segments are drawn only on first launch with statistics allowed, so a test activated
		// later never includes existing players.
		if (!ConsoleUtils.inst.IsFirstLaunch || AnalyticsController.inst.IsStatisticsDisabled) {
			return;
		}

		if (ServerConfig.inst.ConfigUpdated) {
			CheckTests();
		} else {
			ServerConfig.inst.OnConfigUpdated += CheckTests;
		}
	}

	#endregion

	void CheckTests() {
		// Segments are drawn once, even if the config event fires again.
		ServerConfig.inst.OnConfigUpdated -= CheckTests;

		foreach (ABTests test in Enum.GetValues(typeof(ABTests))) {
			if (IsTestActive(test)) {
				ABSegments segment = GetRandomSegment(GetMaxSegments(test));
				SetUserInTest(test, segment);
				RegisterABUser(test, segment);
			}
		}
	}

	#region Private methods

	private bool IsTestActive(ABTests test) {
		return ServerConfig.inst.Config.abA.Contains(GetABTestID(test));
	}

	public bool IsUserInTest(ABTests test) {
		// Membership is only the presence of the stored key, whatever segment value it holds.
		return PlayerPrefs.HasKey(AB_SEGMENT_TPL + GetABTestID(test));
	}

	private ABSegments GetUserSegment(ABTests test) {
		return (ABSegments) PlayerPrefs.GetInt(AB_SEGMENT_TPL + GetABTestID(test));
	}

	private void SetUserInTest(ABTests test, ABSegments segment) {
		PlayerPrefs.SetInt(AB_SEGMENT_TPL + GetABTestID(test), ((int) segment));
	}

	private void RegisterABUser(ABTests test, ABSegments segment) {
		string url = string.Format(RegisterABUserUrl, 
			ConsoleUtils.inst.appId,
			BuildConfigurator.Instance.Common.PlatformId,
			Common.GetDeviceLocale(),
			Common.GetAppVersionString(),
			BuildConfigurator.Instance.CurrentBuildType.ToString(),
			PlayerProgressManager.inst.UserId,
			GetABTestID(test),
			((int)segment).ToString()
		);

		WWW www = new WWW(url);
	}

	private ABSegments GetRandomSegment(int maxSegments) {
		// With two segments the random value in [0, 1] is scaled by 1 and rounded, so 0.3 gives 0
		// (SegmentOriginal) and 0.5 rounds away from zero to 1 (SegmentNew1), splitting players
		// about evenly.
		int rand = (int) Math.Round(
			UnityEngine.Random.value * (maxSegments - 1), 
			MidpointRounding.AwayFromZero
		);
		return (ABSegments) rand;
	}

	private string GetABTestID(ABTests test) {
		switch(test) {
			case ABTests.StartHints: return "startHints_1";
			case ABTests.Pack1Hints3: return "pack1Hints_3";
			default: return null;
		}
	}

	private int GetMaxSegments(ABTests test) {
		return 2;
	}

	#endregion
}
