using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The treasury's treasures: tr1..tr12 are won on the boss levels, in the order of the level list;
/// tr13..tr16 by the events below; tr17 by the circle mini-game's score. An event's treasure is
/// unlocked once and announced by TreasureRecievedPopup; the share treasure (tr14) waits while the
/// finish panel is up, until the panel's next button shows it.
/// </summary>
public class TreasuryController : Singleton<TreasuryController>
{
	public enum TreasureEventType
	{
		VideoViewsCompleted,
		FullProgress,
		RateGame,
		ShareLevel
	}

	private const int BossTreasuresCount = 12;
	private const int TreasuresCount = 17;
	private const string ShareTreasureId = "tr14";

	private static readonly Dictionary<TreasureEventType, string> eventTreasureIds = new Dictionary<TreasureEventType, string> {
		{ TreasureEventType.FullProgress, "tr13" },
		{ TreasureEventType.ShareLevel, ShareTreasureId },
		{ TreasureEventType.RateGame, "tr15" },
		{ TreasureEventType.VideoViewsCompleted, "tr16" }
	};

	/// <summary>
	/// Sprite i belongs to treasure "tr(i+1)".
	/// </summary>
	public Sprite[] treasureSprites;
	public Sprite[] treasureBigSprites;

	public bool treasure14PopupScheduled;

	private List<Treasure> treasuriesList;

	public List<Treasure> treasuries
	{
		get
		{
			if (treasuriesList == null)
				FillTreasuries();
			return treasuriesList;
		}
	}

	private void FillTreasuries()
	{
		treasuriesList = new List<Treasure>();
		foreach (LevelListItemInfo level in Singleton<LevelSerialization>.inst.AllLevelsList)
		{
			if (level.boss && treasuriesList.Count < BossTreasuresCount)
				treasuriesList.Add(CreateTreasure(treasuriesList.Count, level.title));
		}
		for (int i = BossTreasuresCount; i < TreasuresCount; i++)
			treasuriesList.Add(CreateTreasure(i, string.Empty));
	}

	private Treasure CreateTreasure(int index, string levelTitle)
	{
		return new Treasure("tr" + (index + 1), levelTitle, treasureSprites[index], treasureBigSprites[index]);
	}

	public Treasure FindTreasureForLevel(string levelTitle)
	{
		return treasuries.Find(t => t.levelTitle == levelTitle);
	}

	public Treasure FindTreasureById(string treasuryId)
	{
		return treasuries.Find(t => t.treasuryId == treasuryId);
	}

	public void ReportEvent(TreasureEventType eventType)
	{
		Treasure treasure = FindTreasureById(eventTreasureIds[eventType]);
		if (treasure.Unlocked)
			return;

		treasure.Unlock();
		Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "TreasureUnlocked." + treasure.treasuryId, true);

		if (treasure.treasuryId == ShareTreasureId && Singleton<GameView>.inst.finishPanel.gameObject.activeInHierarchy)
			treasure14PopupScheduled = true;
		else
			Singleton<TreasureRecievedPopup>.inst.Popup(treasure);
	}

	public void ShowTreasurePopup14()
	{
		treasure14PopupScheduled = false;
		Singleton<TreasureRecievedPopup>.inst.Popup(FindTreasureById(ShareTreasureId));
	}
}
