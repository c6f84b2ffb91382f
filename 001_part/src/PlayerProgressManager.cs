/*
 * Keeps the player's progress in PlayerPrefs: completed levels, hints, purchase flags, video-hint
 * cooldown and saved boards of unfinished levels. Most state is read straight from PlayerPrefs on
 * each call. Two caches live in memory: uncompletedGames, loaded in Start and written back by
 * SaveUncompletedGames, and availableLevels, which RefreshAvailableLevels rebuilds per pack and
 * IsLevelAvalible reads. Hint counts use -999 as an unlimited sentinel and keep a hints_delta
 * running total, while boss mode keeps a separate hint budget per level. Pause and quit save the
 * board in progress, and ResetProgress wipes level progress and raises OnProgressResetted.
 */
using System;
using System.Collections.Generic;
using System.Linq
	;
using JsonFx.Json;
using UnityEngine;

public class PlayerProgressManager : Singleton<PlayerProgressManager>
{
	/// <summary>
	/// Stored as the hint count to mean unlimited. Non-boss increases and decreases skip it, so it
	/// doesn't drift to a real number.
	/// </summary>
	public const int UnlimitedHintsNumber = -999;

	public event Action OnProgressResetted;

	Dictionary<string, string> uncompletedGames = new Dictionary<string, string>();
	/// <summary>
	/// Maps each pack id to the titles a player may open, as computed by LevelsAvailableInPack.
	/// Only RefreshAvailableLevels fills it, so IsLevelAvalible throws KeyNotFoundException for a
	/// pack that hasn't been refreshed.
	/// </summary>
	Dictionary<string, List<string>> availableLevels = new Dictionary<string, List<string>>();

	public Dictionary<string, string> UncompletedGames
	{
		get
		{
			return uncompletedGames;
		}
	}

	public bool IsUnlimitedHints
	{
		get
		{
			return GetHintsAvalible() == UnlimitedHintsNumber;
		}
	}

	public bool IsRemovedAds
	{
		get
		{
			return PlayerPrefs.GetInt("removed_ads", 0) > 0;
		}
	}

	public int CompletedLevelsCount
	{
		get
		{
			return LevelsCompletedInPack(Singleton<LevelSerialization>.inst.BasicPack).Count +
						 LevelsCompletedInPack(Singleton<LevelSerialization>.inst.AdvancedPack).Count +
						 LevelsCompletedInPack(Singleton<LevelSerialization>.inst.MasterPack).Count;
		}
	}

	public bool AllLevelsCompleted
	{
		get
		{
			bool res = true;
			if (LevelsCompletedInPack(Singleton<LevelSerialization>.inst.BasicPack).Count != Singleton<LevelSerialization>.inst.BasicPack.levels.Count)
				res = false;
			else if (LevelsCompletedInPack(Singleton<LevelSerialization>.inst.AdvancedPack).Count != Singleton<LevelSerialization>.inst.AdvancedPack.levels.Count)
				res = false;
			else if (LevelsCompletedInPack(Singleton<LevelSerialization>.inst.MasterPack).Count != Singleton<LevelSerialization>.inst.MasterPack.levels.Count)
				res = false;
			return res;
		}
	}

	public bool IsMasterPackUnlocked
	{
		get
		{
			return PlayerPrefs.GetInt("master_pack_unlocked", 0) > 0;
		}
	}

	public string UserId
	{
		get
		{
			// Without a stored user id the device id is returned, and reading it creates that id
			// on first use.
			if (!PlayerPrefs.HasKey("user_id"))
				return DeviceId;
			return PlayerPrefs.GetString("user_id");
		}
		set
		{
			PlayerPrefs.SetString("user_id", value);
			Singleton<AnalyticsController>.inst.RefreshUserId();
		}
	}

	public string DeviceId
	{
		get
		{
			if(!PlayerPrefs.HasKey("device_id"))
			{
				// Generated once and persisted, so the id stays the same across launches until
				// PlayerPrefs are cleared.
				PlayerPrefs.SetString("device_id", System.Guid.NewGuid().ToString().ToLower());
			}
			return PlayerPrefs.GetString("device_id");
		}
	}

	public bool IsFinishedLastLevel
	{
		get
		{
			// The final level depends on ownership: the master pack's last level when it is
			// unlocked, otherwise the advanced pack's last level.
			var level = IsMasterPackUnlocked ? Singleton<BuildTypeSettings>.inst.MasterLastLevel : Singleton<BuildTypeSettings>.inst.AdvancedLastLevel;
			return IsLevelCompleted(level);
		}
	}

	public bool IsVideoHintTaked
	{
		// True while fewer than gVDelay seconds have passed since the last video hint; false when
		// no time is stored.
		get { return PlayerPrefsUtils.HasDateTime("video_hint_used_day")
				&& Singleton<Bravinor.ConsoleUtils>.inst.ServerTime.Subtract(PlayerPrefsUtils.GetDateTime("video_hint_used_day")).TotalSeconds < Singleton<ServerConfig>.inst.Config.gVDelay; }
	}

	public TimeSpan VideoHintTimeLeft
	{
		// Seconds left of the cooldown, negative once it has expired; meaningful only while
		// IsVideoHintTaked is true.
		get { return TimeSpan.FromSeconds(Singleton<ServerConfig>.inst.Config.gVDelay - Singleton<Bravinor.ConsoleUtils>.inst.ServerTime.Subtract(PlayerPrefsUtils.GetDateTime("video_hint_used_day")).TotalSeconds); }
	}

	public bool IsBossMode { get; set; }

	public int DaysFromFirstLaunch
	{
		get
		{
			DateTime firstDate = PlayerPrefsUtils.GetDateTime(Singleton<Bravinor.ConsoleUtils>.inst.firstLaunchDatePrefsKey);
			DateTime today = Singleton<Bravinor.ConsoleUtils>.inst.ServerTime;
			// Compares calendar dates only, so a first launch at 23:00 and a read at 01:00 the
			// next day gives 1.
			return (int)(new DateTime(today.Year, today.Month, today.Day) - new DateTime(firstDate.Year, firstDate.Month, firstDate.Day)).TotalDays;
		}
	}

	#region MonoBehaviour methods

	void Start()
	{
		LoadUncompletedGames();

		if (Singleton<Bravinor.ConsoleUtils>.inst.IsFirstLaunch && BuildConfigurator.Instance.Common.TransferProgress)
			Singleton<TransferProgressFlow>.inst.TransferProgress();
		
		Singleton<AnalyticsController>.inst.Init();
	}

	protected void OnApplicationQuit()
	{
		// A board is saved only after the player's first move, so untouched levels don't become
		// continue prompts.
		if (Singleton<GameView>.inst.GameInProgress && Singleton<GameView>.inst.userMakedFirstTurn)
			Singleton<PlayerProgressManager>.inst.SaveCurrentUncompletedGame();
	}

	protected void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			if (Singleton<GameView>.inst.GameInProgress && Singleton<GameView>.inst.userMakedFirstTurn)
				Singleton<PlayerProgressManager>.inst.SaveCurrentUncompletedGame();

			// On pause the saved games are also synced and PlayerPrefs flushed, as the process may
			// end while paused.
			Singleton<SyncController>.inst.SendUncompletedGame();
			PlayerPrefs.Save();
		}
	}

	#endregion

	#region Basic methods

	public void ShowContinuePopup(System.Action noCallback)
	{
		// The prompt appears only when a saved game exists and there is no previous view;
		// otherwise noCallback runs directly, if one is given.
		if (Singleton<PlayerProgressManager>.inst.HasUncompletedGames() && Singleton<ViewManager>.inst.PreviousView == null)
			Singleton<PopUp>.inst.Popup(Localization.GetText("common_savedGame"),
					okCallback: () =>
					{
						// Continues the saved game whose key enumerates last in uncompletedGames,
						// then opens the level list at that level's pack.
						LevelInfo lastUncompletedLevel = Singleton<PlayerProgressManager>.inst.LoadUncompletedGame();
						LevelListItemInfo lli = Singleton<LevelSerialization>.inst.FindLevelListItemInfoByName(lastUncompletedLevel.fileName);
						Singleton<GameView>.inst.StartGame(lli);
						Singleton<LevelsMenuView>.inst.InitByPack(Singleton<GameView>.inst.currentLevel.pack);
					},
				cancelCallback: noCallback);
		else if (noCallback != null)
			noCallback();
	}

	public void SetUnlimitedHints()
	{
		// Storing the sentinel also zeroes hints_delta.
		PlayerPrefs.SetInt("hints", UnlimitedHintsNumber);
		PlayerPrefs.SetInt("hints_delta", 0);
	}

	public void SetRemovedAds()
	{
		PlayerPrefs.SetInt("removed_ads", 1);
	}

	public void SetMasterPackUnlocked()
	{
		PlayerPrefs.SetInt("master_pack_unlocked", 1);
	}

	public void ResetProgress()
	{
		// Resetting tops hints up to the A/B start amount but never lowers a larger or unlimited
		// count; e.g. 2 hints with a start of 5 become 5, while 8 stay 8.
		if (!IsUnlimitedHints && GetHintsAvalible() < Singleton<ABTestsController>.inst.GetStartHints())
			SetHintsAvalible(Singleton<ABTestsController>.inst.GetStartHints());

		PlayerPrefs.DeleteKey("hints_delta");

		foreach (LevelListItemInfo li in Singleton<LevelSerialization>.inst.AllLevelsList)
		{
			// Completion is keyed by title, while boss budgets and saved boards are keyed by file
			// name.
			PlayerPrefs.DeleteKey("level_completed_" + li.title);
			PlayerPrefs.DeleteKey("boss_hints_left_" + li.fileName);
		}

		RemoveAllUncompletedGames();

		foreach (Treasure t in Singleton<TreasuryController>.inst.treasuries)
			t.Lock();

		foreach (PackInfo pi in Singleton<LevelSerialization>.inst.Packs)
			PlayerPrefs.DeleteKey("granny_progress_lev_" + pi.packId);

		PlayerPrefs.DeleteKey("game_completed_lev_" + Singleton<BuildTypeSettings>.inst.MasterLastLevel);
		PlayerPrefs.DeleteKey("circle_best_score");
		PlayerPrefs.DeleteKey("advanced_pack_popup_shown");
		PlayerPrefs.DeleteKey("video_hint_count");
		PlayerPrefs.DeleteKey("video_hint_used_day");
		PlayerPrefs.DeleteKey("analytics_disabled");

		// Availability is rebuilt after the completion keys are gone and before listeners are told
		// of the reset.
		RefreshAvailableLevels();
		if (OnProgressResetted != null)
			OnProgressResetted();
	}

	public bool SaveLevelCompleted(string levelTitle)
	{
		return SaveLevelCompleted(levelTitle, false);
	}

	public bool SaveLevelCompleted(string levelTitle, bool checkTreasure)
	{
		// Read before the flag is written, so the result tells the caller whether this is the
		// first completion.
		bool isFirstCompleted = !IsLevelCompleted(levelTitle);
		PlayerPrefs.SetInt("level_completed_" + levelTitle, 1);
		// Completing a level discards its saved board and per-level hint use; treasures unlock
		// only when checkTreasure is set.
		RemoveUncompletedGame(Singleton<LevelSerialization>.inst.FindLevelListItemInfoByTitle(levelTitle).fileName);
		ClearHintsUse(levelTitle);
		if (checkTreasure)
		{
			Treasure t = Singleton<TreasuryController>.inst.FindTreasureForLevel(levelTitle);
			if (t != null && !t.Unlocked)
				t.Unlock();
		}
		return isFirstCompleted;
	}

	public bool IsLevelCompleted(string levelTitle)
	{
		return PlayerPrefs.HasKey("level_completed_" + levelTitle) && PlayerPrefs.GetInt("level_completed_" + levelTitle) == 1;
	}

	public bool IsLevelAvalible(string levelTitle, PackInfo pack)
	{
		return availableLevels[pack.packId].Contains(levelTitle);
	}

	public List<string> LevelsCompletedInPack(PackInfo pack)
	{
		List<string> completedLevels = new List<string>();
		if (pack == null || pack.levels == null || pack.levels.Count == 0)
			return completedLevels;

		foreach (LevelListItemInfo li in pack.levels)
			if (IsLevelCompleted(li.title))
				completedLevels.Add(li.title);

		return completedLevels;
	}

	public List<string> LevelsAvailableInPack(PackInfo pack)
	{
		// Adds titles in order until the budget runs out. Each uncompleted non-boss level uses one
		// unit, while completed and boss levels are free. With a budget of 2 and levels A done, B
		// open, C boss, D open, E, the result is A, B, C, D; E is left out because the budget
		// reached 0 after D.
		int levelsAvailable = Singleton<BuildTypeSettings>.inst.LevelsAvailable;
		List<string> availableLevels = new List<string>();
		foreach (LevelListItemInfo li in pack.levels)
		{
			if (levelsAvailable < 1)
				return availableLevels;
			if (!IsLevelCompleted(li.title) && !li.boss)
				levelsAvailable--;

			availableLevels.Add(li.title);
		}
		return availableLevels;
	}

	public void CompleteLevelsBatch(PackInfo pack, int levelCount)
	{
		for (int i = 0; i < levelCount; i++)
		{
			// Completes the first levelCount levels of the pack, stopping early at the pack's end.
			// Availability is refreshed after each level.
			if (pack.levels.Count <= i)
				break;

			LevelListItemInfo li = pack.levels[i];
			if (!IsLevelCompleted(li.title))
			{
				SaveLevelCompleted(li.title, true);
				Singleton<LevelsMenuView>.inst.RefillLevel(li);
			}
			RefreshAvailableLevels(pack);
		}
	}

	public void RefreshAvailableLevels()
	{
		foreach (PackInfo pi in Singleton<LevelSerialization>.inst.Packs)
			RefreshAvailableLevels(pi);
	}

	public void RefreshAvailableLevels(PackInfo pack)
	{
		// Removing and then adding replaces the pack's list, because Add throws on an existing
		// key.
		if (availableLevels.ContainsKey(pack.packId))
			availableLevels.Remove(pack.packId);
		availableLevels.Add(pack.packId, LevelsAvailableInPack(pack));
	}

	public int GetHintsAvalible()
	{
		if (PlayerPrefs.HasKey("hints"))
			return PlayerPrefs.GetInt("hints");
		else
			return Singleton<ABTestsController>.inst.GetStartHints();
	}

	public int GetHintsAvalibleGameMode()
	{
		// Boss levels draw from their own budget per level file, starting at the configured boss
		// hints, so the shared hint count is left alone.
		if (IsBossMode)
		{
			if (PlayerPrefs.HasKey("boss_hints_left_" + Singleton<GameView>.inst.currentLevelInfo.fileName))
				return PlayerPrefs.GetInt("boss_hints_left_" + Singleton<GameView>.inst.currentLevelInfo.fileName);
			else
				return BuildConfigurator.Instance.Hints.BossHints;
		}
		else
		{
			if (PlayerPrefs.HasKey("hints"))
				return PlayerPrefs.GetInt("hints");
			else
				return Singleton<ABTestsController>.inst.GetStartHints();
		}
	}

	public void SetHintsAvalible(int count)
	{
		PlayerPrefs.SetInt("hints", count);
	}

	public void IncreaseHintsAvailible(int count)
	{
		if (!IsUnlimitedHints)
		{
			// hints_delta accumulates every change apart from the start amount, e.g. +3 then -1
			// leaves 2.
			PlayerPrefs.SetInt("hints", GetHintsAvalible() + count);
			PlayerPrefs.SetInt("hints_delta", PlayerPrefs.GetInt("hints_delta", 0) + count);
			Debug.Log("HEXUS, delta = " + PlayerPrefs.GetInt("hints_delta", 0));
		}
	}

	public void DecreaseHintsAvailible(int count)
	{
		if (!IsBossMode)
		{
			if (!IsUnlimitedHints)
			{
				PlayerPrefs.SetInt("hints", GetHintsAvalible() - count);
				PlayerPrefs.SetInt("hints_delta", PlayerPrefs.GetInt("hints_delta", 0) - count);
			}
		}
		else
		{
			// In boss mode the level's remaining budget is lowered even when hints are unlimited.
			PlayerPrefs.SetInt("boss_hints_left_" + Singleton<GameView>.inst.currentLevelInfo.fileName, GetHintsAvalibleGameMode() - count);
		}
	}

	public void UseOneHintAvailible()
	{
		DecreaseHintsAvailible(1);
	}

	public void RegisterHintUse(string levelTitle)
	{
		PlayerPrefs.SetInt("hints_use_" + levelTitle, PlayerPrefs.GetInt("hints_use_" + levelTitle, 0) + 1);
		PlayerPrefs.SetInt("hints_use", PlayerPrefs.GetInt("hints_use", 0) + 1);
		Singleton<AnalyticsController>.inst.RegisterHintUsed(levelTitle);

		// After the increment, 1 means this is the player's first hint ever, recorded for the
		// start-hints A/B test.
		if (PlayerPrefs.GetInt("hints_use", 0) == 1)
			Singleton<ABTestsController>.inst.RegisterABEvent(ABTestsController.ABTests.StartHints, "FirstHintLevel", levelTitle);

		int purchasesCount = PlayerPrefs.GetInt("purchases_count", 0);

		// Also records the level where a player who never purchased runs out of hints.
		if (GetHintsAvalible() == 0 && purchasesCount == 0)
			Singleton<ABTestsController>.inst.RegisterABEvent(ABTestsController.ABTests.StartHints, "ZeroHintsLevel", levelTitle);
	}

	public void ClearHintsUse(string levelTitle)
	{
		PlayerPrefs.DeleteKey("hints_use_" + levelTitle);
	}

	public void TakeVideoHint()
	{
		// Stores the server time of use, which starts the gVDelay cooldown read by
		// IsVideoHintTaked.
		PlayerPrefsUtils.SetDateTime("video_hint_used_day", Singleton<Bravinor.ConsoleUtils>.inst.ServerTime);
		PlayerPrefs.SetInt("video_hint_count", PlayerPrefs.GetInt("video_hint_count", 0) + 1);
	}

	public bool HasUncompletedGames()
	{
		return uncompletedGames.Count > 0;
	}

	public bool HasUncompletedGameForTitle(string title)
	{
		string fileName = Singleton<LevelSerialization>.inst.FindLevelFilenameByTitle(title);
		return uncompletedGames.ContainsKey(fileName);
	}

	public LevelInfo LoadUncompletedGame()
	{
		if(!HasUncompletedGames())
		{
			return null;
		}

		// Get the last game
		string lastGame = uncompletedGames.Keys.Last();
		return LoadUncompletedGame(lastGame);
	}

	public LevelInfo LoadUncompletedGame(string fileName)
	{
		if (!uncompletedGames.ContainsKey(fileName))
			return null;

		LevelInfo li = Singleton<LevelSerialization>.inst.LoadFromFile(fileName);

		// Loads the level's definition, then replaces its start cells with the saved JSON board so
		// play resumes from the stored state.
		li.startCellsInfo = (List<CellInfo>)JsonParser.ParseJson(uncompletedGames[fileName], typeof(List<CellInfo>));
		li.fileName = fileName;

		return li;
	}

	public void SaveCurrentUncompletedGame()
	{
		var gameState = Singleton<GameBoard>.inst.GetSerializedGameState();
		SaveUncompletedGame(Singleton<GameView>.inst.currentLevelInfo.fileName, gameState);
	}

	public void SaveUncompletedGame(string fileName, string savedState)
	{
		// Adds or overwrites this level's board, then persists all saved boards at once.
		if (uncompletedGames.Keys.Contains(fileName))
		{
			uncompletedGames[fileName] = savedState;
		}
		else
		{
			uncompletedGames.Add(fileName, savedState);
		}
		SaveUncompletedGames();
	}

	public void RemoveUncompletedGame(string fileName)
	{
		// Only the entry and its board key are removed. The name list is rewritten on the next
		// save, and LoadUncompletedGames skips names without data.
		PlayerPrefs.DeleteKey("level_progress_" + fileName);
		uncompletedGames.Remove(fileName);
	}

	public void RemoveAllUncompletedGames()
	{
		foreach (string li in uncompletedGames.Keys)
		{
			PlayerPrefs.DeleteKey("level_progress_" + li);
		}

		PlayerPrefs.DeleteKey("uncompleted_level_names");
		uncompletedGames.Clear();
	}

	void LoadUncompletedGames()
	{
		uncompletedGames.Clear();

		// Names are stored as a JSON string array; each name's board sits under its own
		// level_progress_ key, and names with empty data are skipped.
		string namesStr = PlayerPrefs.GetString("uncompleted_level_names", null);
		if (string.IsNullOrEmpty(namesStr))
			return;

		List<string> levelNames = new List<string>(JsonReader.Deserialize<string[]>(namesStr));
		foreach (string levelName in levelNames)
		{
			string levelProgressData = PlayerPrefs.GetString("level_progress_" + levelName, null);
			if (!string.IsNullOrEmpty(levelProgressData))
				uncompletedGames.Add(levelName, levelProgressData);
		}
	}

	void SaveUncompletedGames()
	{
		foreach (string key in uncompletedGames.Keys)
		{
			PlayerPrefs.SetString("level_progress_" + key, uncompletedGames[key]);
		}

		// The name list is written after the boards, so each listed name has data, and then
		// PlayerPrefs is flushed.
		PlayerPrefs.SetString("uncompleted_level_names", JsonWriter.Serialize(uncompletedGames.Keys.ToArray()));
		PlayerPrefs.Save();
	}
	#endregion
}
