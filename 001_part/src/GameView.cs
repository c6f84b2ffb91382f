/*
 * Runs the in-game screen for one level. StartGame resumes a saved uncompleted game or loads the
 * level file, then InternalStartGame shows the view, builds the board and resets per-level flags
 * before the header and education panel are set up. During play the hint button toggles a hint
 * mode or, when no hints remain outside a boss level, turns into a shop button. FinishGame records
 * completion, refreshes menus and shows the finish panel, while GamePause and Back send the back
 * action to whichever panel is open. Most methods dereference currentLevel, so it has to be set
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GameView : Singleton<GameView>, IView
{
    public GameBoard board;

    public GamePausePanel pausePanel;
    public FinishPanel finishPanel;

    public LevelListItemInfo currentLevel;
    public LevelInfo currentLevelInfo;
    public Text headerText;

    public Text hintText;
    public Text hintsCountText;
    public Sprite hintSprite;
    public Sprite hintSpritePressed;
    public Sprite buySprite;
    public Sprite buySpritePressed;

    public EducationPanel educationPanel;

    public RectTransform background;
    public GameObject backgroundTop;
    public Image backgroundTopBoss;

    public Button hintBtn;

    /// <summary>
    /// Set true by InternalStartGame and cleared by FinishGame and Hide.
    /// </summary>
    public bool GameInProgress = false;

    /// <summary>
    /// Cleared on every start or reset; GamePause saves the uncompleted game only while this is
    /// true.
    /// </summary>
    public bool userMakedFirstTurn = false;

    private string ads_level_title;

    public void Awake()
    {
        finishPanel.Initialize();
        hintText.font = ApplicationController.inst.ActualFont;
        hintText.text = Localization.GetText("game_hintMode");
    }

    public void StartGame(LevelListItemInfo level)
    {
        currentLevel = level;

        // A saved uncompleted game takes priority, so the boss hint allowance and the level-start
        // analytics below run only on a fresh load, never on a resume.
        var levelInfo = Singleton<PlayerProgressManager>.inst.LoadUncompletedGame(level.fileName);
        if (levelInfo == null)
        {
            levelInfo = LevelSerialization.inst.LoadFromFile(level.fileName);

			if (currentLevel.boss) {
				// Resets the per-level boss hint allowance to the configured amount each time a
				// boss level is loaded fresh.
				PlayerPrefs.SetInt("boss_hints_left_" + currentLevel.fileName, BuildConfigurator.Instance.Hints.BossHints);
			}

            // Only levels not yet completed are reported as started.
            if (!PlayerProgressManager.inst.IsLevelCompleted (currentLevel.title)) {
                AnalyticsController.inst.RegisterLevelStarted(currentLevel.title);
            }
        }

        InternalStartGame(levelInfo);

        SetupHeader();
		AdsController.inst.CacheFSAd(level.title);
        educationPanel.CheckAndShow(level.title);

        AnalyticsController.inst.RegisterScreenView("Game", currentLevel.title);
    }

    private void InternalStartGame(LevelInfo level)
    {
		// Boss mode is set before the board is built from the level data.
		PlayerProgressManager.inst.IsBossMode = currentLevel.boss;

        ViewManager.inst.HidePopup(pausePanel);          
        currentLevelInfo = level;
        HintsCountTextUpdate();
           
        ViewManager.inst.ShowView(this);

        board.InitBoard(level);
        finishPanel.Close();

        if (currentLevel == null)
        {
            currentLevel = LevelSerialization.inst.FindLevelListItemInfoByName(level.fileName);
        }
        GameInProgress = true;
        userMakedFirstTurn = false;

        finishPanel.PrepareCongratText(currentLevel);

		// The boss intro popup appears only for a boss level with no saved progress key that has
		// not been completed.
		if (currentLevel.boss && !PlayerPrefs.HasKey("level_progress_" + currentLevel.fileName) && !PlayerProgressManager.inst.IsLevelCompleted(currentLevel.title)) {
			BossStartPopup.inst.Popup (currentLevel);
		}
    }

    public void ResetLevel()
    {
        // Removing the saved game makes StartGame load the level from file rather than resume it,
        // which also resets the boss hint allowance.
        PlayerProgressManager.inst.RemoveUncompletedGame(currentLevel.fileName);
        userMakedFirstTurn = false;
        StartGame(currentLevel);
    }

    public void StartNextGame()
    {
        // && binds tighter than ||, so this is true for the last level of AdvancedPack while
        // MasterPack is locked, or for any level of MasterDemoPack.
        bool showDemoProPopUp = currentLevel.pack == LevelSerialization.inst.AdvancedPack && currentLevel.pack.levels.Last() == currentLevel && LevelSerialization.inst.IsPackLocked(LevelSerialization.inst.MasterPack.packId) || currentLevel.pack == LevelSerialization.inst.MasterDemoPack;
        if (showDemoProPopUp) {
            ViewManager.inst.ShowView (PacksMenuView.inst);
            MasterPackPopup.inst.TryPopup ();
            return;
        }

        LevelListItemInfo nextLevel = LevelSerialization.inst.FindNextLevelTo(currentLevel, false);
		// With no next level the player is sent back to the level list.
		if (nextLevel == null)
		{
			pausePanel.GoToLevelListView ();
			return;
		}
		
		StartGame(nextLevel);
    }

    public bool CanStartNextGame()
    {
        // False only on the last level of MasterPack.
        return !(currentLevel.pack == LevelSerialization.inst.MasterPack && currentLevel.pack.levels.Last() == currentLevel);
    }

    public void FinishGame()
    {
        int hints_use_count = PlayerPrefs.GetInt("hints_use_" + currentLevel.title, 0);
		// Sync, completion analytics and the available-level refresh run only when
		// SaveLevelCompleted returns true; the menu refresh and finish panel below run regardless.
		if (PlayerProgressManager.inst.SaveLevelCompleted (currentLevel.title)) {
			string treasureID = null;
			var treasure = TreasuryController.inst.FindTreasureForLevel(currentLevel.title);
			// A treasure ID is sent only when the level has a treasure that is still locked;
			// otherwise null is sent.
			if (treasure != null && !treasure.Unlocked) {
				treasureID = treasure.treasuryId;
			}
			SyncController.inst.SendLevelCompleted(currentLevel.title, treasureID);

            AnalyticsController.inst.RegisterLevelCompleted(currentLevel.title, hints_use_count);

			PlayerProgressManager.inst.RefreshAvailableLevels(currentLevel.pack);
		}

        LevelsMenuView.inst.RefillLevel(currentLevel);

        GameInProgress = false;
        AudioController.inst.PlaySound(SoundType.LevelCompleted);

        AdsController.inst.StopBannerAd();

        // Equality, not >=, so the popup fires only on the completion that makes the pack count
        // equal unlockRuleLevels; with 10, the 10th completion triggers it and the 11th does not.
        if (currentLevel.pack.nextPackInfo != null && Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(currentLevel.pack).Count == currentLevel.pack.nextPackInfo.unlockRuleLevels && !PlayerPrefs.HasKey("advanced_pack_popup_shown"))
        {
            PackAvaliblePopUp.inst.Show(currentLevel.pack.nextPackInfo);
        }

        finishPanel.ShowFinish(currentLevel);
		GrannyController.inst.UpdateGrannyProgress(currentLevel.pack.packId);
    }

    public void GamePause(bool sound)
    {
		if (sound) {
			AudioController.inst.PlaySound(SoundType.ButtonClick);
		}

        AdsController.inst.HideBannerAd();

        ViewManager.inst.ShowPopup(pausePanel);
        DisableHint();
        if (userMakedFirstTurn)
        {
            // Nothing is saved before the player has made a first turn.
            PlayerProgressManager.inst.SaveCurrentUncompletedGame();
        }
		// Hints are synced on every pause, whether or not a save happened.
		SyncController.inst.SendHints ();
    }

    public void DropToLevels()
    {
        AdsController.inst.HideBannerAd();

        DisableHint();

        // Demo-pack levels return to the packs menu instead of a level list.
        if (currentLevel.pack == LevelSerialization.inst.MasterDemoPack)
        {
            ViewManager.inst.ShowView(PacksMenuView.inst);
            return;
        }

        Singleton<LevelsMenuView>.inst.InitByPack(currentLevel.pack);

        ViewManager.inst.ShowView(Singleton<LevelsMenuView>.inst);
    }

    public void HintsCountTextUpdate()
    {
        if (currentLevel == null)
        { 
            return; 
        }
        int hints = PlayerProgressManager.inst.GetHintsAvalibleGameMode();
        hintsCountText.text = hints.ToString();
        // With 0 hints on a normal level the button becomes a shop button and the count shows 0;
        // boss levels keep the normal button even at 0.
        if ((PlayerProgressManager.inst.GetHintsAvalibleGameMode() == 0) && !currentLevel.boss)
        {
            SetHintButtonToShop();
        }
        else
        {
            SetHintButtonToNormal();
			if (Singleton<PlayerProgressManager>.inst.IsUnlimitedHints) {
				// Unlimited hints override the number with an infinity sign.
				hintsCountText.text = "∞";
			} else {
				hintsCountText.text = PlayerProgressManager.inst.GetHintsAvalibleGameMode().ToString ();
			}
        }
    }

    public void SetupHeader() 
    {
        headerText.font = ApplicationController.inst.ActualFont;
        var packName = LevelSerialization.inst.GetPackName(currentLevel.GetPack().packId);

        if (currentLevel.GetPack() == LevelSerialization.inst.MasterDemoPack)
        {
            headerText.text = packName;
        }
        else if (currentLevel.boss)
        {
            headerText.text = Localization.inst["game_level_boss"];
        }
        else
        {
            // Drops the first two characters of the title, so a title "xy7" is shown as the pack
            // name followed by "7".
            headerText.text = string.Format("{0} {1}", packName, currentLevel.title.Remove(0, 2));
        }

        backgroundTop.SetActive(!currentLevel.boss);
        // Read after the line above, so the boss image is always enabled exactly when the normal
        // top background is hidden.
        backgroundTopBoss.enabled = !backgroundTop.activeSelf;
    }

    /// <summary>
    /// Toggled by OnHintPress; cleared by HintBtnStateCheck and Hide.
    /// </summary>
    public bool hintMode;
    public void OnHintPress()
    {
		if (PlayerProgressManager.inst.GetHintsAvalibleGameMode () == 0 && !currentLevel.boss) {
			// With unlimited hints in the build settings, an empty count is refilled with the
			// start amount and the press ends without entering hint mode.
			if (BuildTypeSettings.inst.UnlimitedHints) {
				PlayerProgressManager.inst.IncreaseHintsAvailible (ABTestsController.inst.GetStartHints ());
				HintsCountTextUpdate ();
				AudioController.inst.PlaySound (SoundType.ButtonClick);
				return;
			} else {
				// Opening the shop does not return, so the check below still toggles hint mode if
				// it is already on or hints are unlimited.
				SetHintButtonToShop ();
				AudioController.inst.PlaySound (SoundType.ButtonClick);
				ShopView.inst.TryToShow ();
			}
		}

        if ((PlayerProgressManager.inst.GetHintsAvalibleGameMode() > 0) || hintMode || PlayerProgressManager.inst.IsUnlimitedHints)
        {
            // Resets the button image every press, which is what restores the normal look when
            // hint mode is switched off.
            SetHintButtonToNormal();

            hintMode = !hintMode;
			hintText.enabled = hintMode;

            // The ping-pong alpha tween is started once and keeps looping; later presses only
            // enable or disable the text.
            if (!LeanTween.isTweening(hintText.gameObject))
                LeanTween.textAlpha(hintText.rectTransform, .3f, .7f).setLoopPingPong();

            if (hintMode)
            {
                // On entering hint mode the current sprite is kept as the disabled sprite and the
                // image switches to the pressed sprite.
                hintBtn.spriteState = new SpriteState { pressedSprite = hintBtn.spriteState.pressedSprite, disabledSprite = hintBtn.image.sprite };
                hintBtn.image.sprite = hintSpritePressed;
            }
        }
    }

    public void DisableHint()
    {
        if (hintMode)
        {
            // Switches hint mode off by replaying a button press; does nothing when hint mode is
            // already off.
            OnHintPress();
        }
    }

    private void SetHintButtonToShop()
    {
        hintBtn.image.sprite = buySprite;
        hintBtn.spriteState = new SpriteState() { disabledSprite = buySpritePressed, highlightedSprite = buySprite, pressedSprite = buySpritePressed };
        // The button's first child is hidden in the shop state and shown again in the normal
        // state.
        hintBtn.transform.GetChild(0).gameObject.SetActive(false);
    }

    private void SetHintButtonToNormal()
    {
        hintBtn.image.sprite = hintSprite;
        hintBtn.spriteState = new SpriteState() { disabledSprite = hintSpritePressed, highlightedSprite = hintSprite, pressedSprite = hintSpritePressed };
        hintBtn.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the button look from the current hint count and forces hint mode off without touching
    /// the running tween.
    /// </summary>
    public void HintBtnStateCheck()
    {
        if ((PlayerProgressManager.inst.GetHintsAvalibleGameMode() == 0) && !currentLevel.boss)
        {
            SetHintButtonToShop();
        }
        else
        {
            SetHintButtonToNormal();
        }
        hintMode = false;
        hintText.enabled = hintMode;
    }

    #region IView methods

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // Hiding the view also ends the game in progress, leaves hint mode and stops the banner
        // ad.
        GameInProgress = false;

        hintMode = false;

        AdsController.inst.StopBannerAd();
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void Back()
    {
        // Back closes the pause, finish or education panel in that priority; with none open it
        // pauses the game without a click sound.
        if (pausePanel.isActive())
        {
            pausePanel.Back();
        }
        else if (finishPanel.isActive())
        {
            finishPanel.Back();
        }
        else if (educationPanel.isActive())
        {
            educationPanel.Back();
        }
        else
        {
            GamePause(false);
        }
    }

    #endregion
}
