/*
 * Runs the level-complete popup: two side panels slide in from outside their resting places, a
 * bottom panel slides up, and a congratulation phrase is shown. Initialize must run first because
 * it records the resting positions that ShowFinish slides back to and Close leaves from. After a
 * boss level, a newly unlocked treasure plays a chain of tweens (ShowPrize, AnimFallDown,
 * AnimChest, AnimEnd), each started by a delayed call from the one before. Every button handler
 * first lets a scheduled treasure popup take over the click. End-of-game popups or an offer popup
 * may follow.
 */
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class FinishPanel : MonoBehaviour, IOverlay, IPopup
{
    public Text headerText;
    public Text congratulationsText;

    public RectTransform LeftPanel;
    public RectTransform RightPanel;
    public Button NextGameBtn;
    public Button MenuBtn;

    public Image ShareSuccessPanel;
    public Image TreasuryPanel;

    public Image prizeImage;
    public RectTransform prizeShine;
    public RectTransform treasuryShine;

    public GameObject blocker;

    private Vector2 originalPositionLeftPanel;
    private Vector2 originalPositionRightPanel;
    private bool panelsInited;
    /// <summary>
    /// Magnitude of LeftPanel's size right after InitPanels scales it; ResizeIfRotated compares
    /// against it to tell whether the rotation enlargement is currently applied.
    /// </summary>
    private float initSizeDeltaMagn;
    /// <summary>
    /// Share of congratulation picks, out of 100, that use the base phrase list where a level-based
    /// split applies.
    /// </summary>
    private static int BASE_PHRASES_PERCENT = 30;
    private static int EASY_LEVELS = 10;
    private static int HARD_LEVELS = 15;
    /// <summary>
    /// Used both as the enlargement factor for rotated boards and as the pop scale in the prize and
    /// chest tweens.
    /// </summary>
    private const float ROT_MULT = 1.1f;

    private const float SHOWING_SPEED = 0.65f;
    private const float APPEAR_SPEED = 0.2f;
    private const float FALLING_SPEED = 1.2f;
    private const float CHEST_SPEED = 0.2f;

    public GameObject tutorial;
    public Image tutArrow;
    private float tutArrowY;


    /// <summary>
    /// The resting positions must be read before ResetPanels moves the panels half their width
    /// outward, or the slide-in would target the hidden spot.
    /// </summary>
    public void Initialize()
    {
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerText.text = Localization.GetText("game_levelCompleted");
        congratulationsText.font = Singleton<ApplicationController>.inst.ActualFont;

        originalPositionLeftPanel = LeftPanel.anchoredPosition;
        originalPositionRightPanel = RightPanel.anchoredPosition;
        tutArrowY = tutArrow.rectTransform.anchoredPosition.y;

        ResetPanels();
    }

    /// <summary>
    /// Runs once, from the first ShowFinish. Buttons are lowered by height/2.5 after scaling; for
    /// example, a 100-unit-tall button moves down 40.
    /// </summary>
    public void InitPanels()
    {
        if (Singleton<GameBoard>.inst.sizeMultipler != 1)
        {
            LeftPanel.sizeDelta *= Singleton<GameBoard>.inst.sizeMultipler;
            initSizeDeltaMagn = LeftPanel.sizeDelta.magnitude;
            RightPanel.sizeDelta *= Singleton<GameBoard>.inst.sizeMultipler;
            NextGameBtn.image.rectTransform.sizeDelta *= Singleton<GameBoard>.inst.sizeMultipler;
            MenuBtn.image.rectTransform.sizeDelta *= Singleton<GameBoard>.inst.sizeMultipler;
            NextGameBtn.image.rectTransform.anchoredPosition -= new Vector2(0, RectTransformExtensions.GetHeight(NextGameBtn.image.rectTransform) / 2.5f);
            MenuBtn.image.rectTransform.anchoredPosition -= new Vector2(0, RectTransformExtensions.GetHeight(MenuBtn.image.rectTransform) / 2.5f);
        }
        panelsInited = true;
    }

    public void OnMenuClick()
    {
        // A scheduled treasure popup is shown instead, and the click does nothing else.
        if (CheckTreasurePopupScheduled())
        {
            return;
        }

        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    public void OnNextClick()
    {
        if (CheckTreasurePopupScheduled())
        {
            return;
        }

        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        if (Singleton<AdsController>.inst.AdsEnabled)
        {
            // The next level starts from the ad's callback, so StartNextLevel checks for a
            // scheduled treasure popup again at that later time.
            Singleton<AdsController>.inst.ShowFSAd(Singleton<GameView>.inst.currentLevel.title, StartNextLevel);
        }
        else
        {
            StartNextLevel();
        }
    }

    private void StartNextLevel()
    {
        if (CheckTreasurePopupScheduled())
        {
            return;
        }

        Singleton<GameView>.inst.StartNextGame();
    }

    public void Share()
    {
        if (CheckTreasurePopupScheduled())
        {
            return;
        }

        // The screenshot is taken before the share popup opens so that finishedLevelTex is filled
        // for it. The title is null when there is no current level.
        Singleton<ScreenshotMaker>.inst.MakeLevelScreenshot();
        LevelListItemInfo currentLevel = Singleton<GameView>.inst.currentLevel;
        Singleton<SharePopUp>.inst.Popup(ShareHelper.ShareType.LevelCompleted,
                                         Singleton<ScreenshotMaker>.inst.finishedLevelTex,
                                         currentLevel == null ? null : currentLevel.title);
    }

    /// <summary>
    /// Returns true when it has shown the scheduled treasure popup. Every button handler stops in
    /// that case.
    /// </summary>
    public bool CheckTreasurePopupScheduled()
    {
        if (Singleton<TreasuryController>.inst.treasure14PopupScheduled)
        {
            Singleton<TreasuryController>.inst.ShowTreasurePopup14();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The bottom panel is the treasury panel for a boss level, otherwise the share panel if
    /// sharing is enabled, otherwise none.
    /// </summary>
    public void ShowFinish(LevelListItemInfo currentLevel)
    {
        Singleton<ViewManager>.inst.ShowPopup(this);

        if (!panelsInited)
        {
            InitPanels();
        }

        NextGameBtn.gameObject.SetActive(Singleton<GameView>.inst.CanStartNextGame());
        blocker.SetActive(true);

        // Must run before the slide tweens so that panel sizes are final while they move.
        ResizeIfRotated();

        LeanTween.move(LeftPanel, originalPositionLeftPanel, SHOWING_SPEED)
                 .setEase(LeanTweenType.easeOutCubic);
        LeanTween.move(RightPanel, originalPositionRightPanel, SHOWING_SPEED)
                 .setEase(LeanTweenType.easeOutCubic);

        // The texts stay hidden until the slide-in ends, because Close disabled them.
        LeanTween.delayedCall(SHOWING_SPEED, () => {
            congratulationsText.enabled = true;
            headerText.enabled = true;
            PlayerPrefs.Save();
        });

        Image panel = null;
        if (currentLevel.boss)
        {
            panel = TreasuryPanel;
        }
        else if (BuildConfigurator.Instance.Social.SharingEnabled)
        {
            panel = ShareSuccessPanel;
        }

        // Both bottom panels are hidden first, so one left over from an earlier showing does not
        // stay visible.
        TreasuryPanel.gameObject.SetActive(false);
        ShareSuccessPanel.gameObject.SetActive(false);

        if (panel != null)
        {
            panel.gameObject.SetActive(true);
            // Starts one panel height below its target and slides up: to 0 for the share panel, to
            // -50 for the treasury panel.
            panel.rectTransform.anchoredPosition = new Vector2(0, -panel.rectTransform.GetHeight());
            if (panel == ShareSuccessPanel)
            {
                LeanTween.move(panel.rectTransform, Vector2.zero, SHOWING_SPEED)
                         .setEase(LeanTweenType.easeOutCubic);
            }
            else
            {
                LeanTween.move(panel.rectTransform, new Vector2(0, -50), SHOWING_SPEED)
                         .setEase(LeanTweenType.easeOutCubic);
            }
        }

        if (currentLevel.boss)
        {
            Treasure treasure = Singleton<TreasuryController>.inst.FindTreasureForLevel(Singleton<GameView>.inst.currentLevel.title);
            // Only a treasure not yet unlocked plays the prize animation. In that case the
            // game-finished check runs later, from AnimEnd, and the offer popup is not shown.
            if (treasure != null && !treasure.Unlocked)
            {
                treasure.Unlock();
                Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "TreasureUnlocked."
                                                                +  treasure.treasuryId, true);
                LeanTween.delayedCall(0.75f, () => ShowPrize(treasure));
            }
            else
            {
                // The offer popup appears only when no game-finished handling took place.
                if (!ShowGameFinishedPopup())
                {
                    Singleton<OfferPopup>.inst.ShowPopupWithCheck();
                }
            }
        }
        else
        {
            if (!ShowGameFinishedPopup())
            {
                Singleton<OfferPopup>.inst.ShowPopupWithCheck();
            }
        }
    }

    /// <summary>
    /// The enlargement applies when rotation is an odd multiple of 30, for example 30, 90 or 150,
    /// but not 60 or 120. The magnitude check keeps it from being applied twice or removed twice
    /// across showings. Buttons are not resized here, so the height/3.5 shift up and the later
    /// shift down cancel out.
    /// </summary>
    private void ResizeIfRotated()
    {
        if (Singleton<GameBoard>.inst.sizeMultipler != 1)
        {
            if (Singleton<GameView>.inst.currentLevelInfo.rotation % 30 == 0 && Singleton<GameView>.inst.currentLevelInfo.rotation % 60 != 0)
            {
                if (Mathf.RoundToInt(initSizeDeltaMagn) == Mathf.RoundToInt(LeftPanel.sizeDelta.magnitude))
                {
                    LeftPanel.sizeDelta *= ROT_MULT;
                    RightPanel.sizeDelta *= ROT_MULT;
                    NextGameBtn.image.rectTransform.anchoredPosition += new Vector2(0, RectTransformExtensions.GetHeight(NextGameBtn.image.rectTransform) / 3.5f);
                    MenuBtn.image.rectTransform.anchoredPosition += new Vector2(0, RectTransformExtensions.GetHeight(MenuBtn.image.rectTransform) / 3.5f);
                }
            }
            else if (Mathf.RoundToInt(initSizeDeltaMagn) != Mathf.RoundToInt(LeftPanel.sizeDelta.magnitude))
            {
                LeftPanel.sizeDelta /= ROT_MULT;
                RightPanel.sizeDelta /= ROT_MULT;
                NextGameBtn.image.rectTransform.anchoredPosition -= new Vector2(0, RectTransformExtensions.GetHeight(NextGameBtn.image.rectTransform) / 3.5f);
                MenuBtn.image.rectTransform.anchoredPosition -= new Vector2(0, RectTransformExtensions.GetHeight(MenuBtn.image.rectTransform) / 3.5f);
            }
        }
    }

    /// <summary>
    /// Pops the prize to 1.1 scale in 0.2 s while the shine turns 25 degrees over 5 s. It settles
    /// back to 1, and 0.6 s later AnimFallDown starts.
    /// </summary>
    private void ShowPrize(Treasure treasure)
    {
        prizeImage.gameObject.SetActive(true);
        prizeShine.gameObject.SetActive(true);
        treasuryShine.gameObject.SetActive(true);

        prizeImage.sprite = treasure.GetTreasureSprite(true);

        Singleton<AudioController>.inst.PlaySound(SoundType.PastBoss);

        LeanTween.scale(prizeImage.gameObject, new Vector3(ROT_MULT, ROT_MULT, ROT_MULT), APPEAR_SPEED);
        LeanTween.scale(prizeShine.gameObject, new Vector3(ROT_MULT, ROT_MULT, ROT_MULT), APPEAR_SPEED);
        LeanTween.rotateAround(prizeShine.gameObject, Vector3.forward, 25, 5);

        LeanTween.delayedCall(APPEAR_SPEED, () => {
            LeanTween.scale(prizeImage.gameObject, Vector3.one, APPEAR_SPEED);
            LeanTween.scale(prizeShine.gameObject, Vector3.one, APPEAR_SPEED);
            LeanTween.delayedCall(0.6f, AnimFallDown);
        });
    }

    /// <summary>
    /// The prize and its shine fly to the treasury panel in 1.2 s, shrinking to 0.2 scale, and
    /// AnimChest follows when the flight ends.
    /// </summary>
    private void AnimFallDown()
    {
        Vector2 targetPosition = TreasuryPanel.rectTransform.localPosition;

        LeanTween.move(prizeImage.rectTransform, targetPosition, FALLING_SPEED).setEase(LeanTweenType.easeInBack);
        LeanTween.move(prizeShine, targetPosition, FALLING_SPEED).setEase(LeanTweenType.easeInBack);
        LeanTween.scale(prizeImage.gameObject, new Vector3(0.2f, 0.2f, 0.2f), FALLING_SPEED).setEase(LeanTweenType.easeInCubic);
        LeanTween.scale(prizeShine.gameObject, new Vector3(0.2f, 0.2f, 0.2f), 0.6f).setEase(LeanTweenType.easeInCubic);

        LeanTween.delayedCall(FALLING_SPEED, AnimChest);
    }

    /// <summary>
    /// The chest and its shine pulse to 1.1 and back, 0.1 s each way, before AnimEnd.
    /// </summary>
    private void AnimChest()
    {
        LeanTween.scale(TreasuryPanel.gameObject, new Vector3(ROT_MULT, ROT_MULT, ROT_MULT), 0.1f);
        LeanTween.scale(treasuryShine.gameObject, new Vector3(ROT_MULT, ROT_MULT, ROT_MULT), 0.1f);
        LeanTween.delayedCall(0.1f, () => {
            LeanTween.scale(TreasuryPanel.gameObject, Vector3.one, 0.1f);
            LeanTween.scale(treasuryShine.gameObject, Vector3.one, 0.1f);
            LeanTween.delayedCall(0.1f, AnimEnd);
        });
    }

    private void AnimEnd()
    {
		// Endless ping-pong spin. Close stops it, hides it and zeroes its scale.
		LeanTween.rotateAround(treasuryShine.gameObject, Vector3.forward, 360f, 80f).setLoopPingPong();
        // Position and scale are zeroed so that the next ShowPrize grows the prize from nothing at
        // the centre.
        prizeImage.rectTransform.localPosition = Vector2.zero;
        prizeImage.rectTransform.localScale = Vector2.zero;
        prizeImage.gameObject.SetActive(false);

        prizeShine.localPosition = Vector2.zero;
        prizeShine.localScale = Vector2.zero;
        prizeShine.gameObject.SetActive(false);

        // The return value is ignored, so no offer popup follows a prize.
        ShowGameFinishedPopup();
        ShowTreasureTutorial();
    }

    public void ShowTreasureTutorial()
    {
        // Skipped for good once the "treasury_opened" preference exists. The arrow then bobs 40
        // units until the tutorial closes.
        if (PlayerPrefs.HasKey("treasury_opened"))
            return;

        tutorial.SetActive(true);
        // A bob left running by an earlier showing is replaced, and each one starts from the
        // arrow's place at Initialize.
        LeanTween.cancel(tutArrow.gameObject);
        tutArrow.rectTransform.anchoredPosition = new Vector2(tutArrow.rectTransform.anchoredPosition.x, tutArrowY);
        LeanTween.moveLocalY(tutArrow.gameObject, tutArrowY - 40, 1f).setRepeat(-1).setLoopPingPong();
    }

    /// <summary>
    /// Cancels the arrow's endless bob before hiding it.
    /// </summary>
    public void CloseTreasureTutorial()
    {
        LeanTween.cancel(tutArrow.gameObject);
        tutorial.SetActive(false);
    }

    /// <summary>
    /// Puts the panel back into the state ShowFinish expects: texts hidden, side panels moved out,
    /// and the treasury shine's looping spin stopped and shrunk to zero.
    /// </summary>
    public void Close()
    {
        congratulationsText.enabled = false;
        headerText.enabled = false;
        ResetPanels();
        LeanTween.cancel(treasuryShine.gameObject);
        treasuryShine.localScale = Vector2.zero;
        treasuryShine.gameObject.SetActive(false);
        blocker.SetActive(false);

        Singleton<ViewManager>.inst.HidePopup(this);
    }

    /// <summary>
    /// Goes to the main menu and then hides this popup. It is the second choice of the levels-left
    /// popup.
    /// </summary>
    private void ToMainMenu()
    {
        Singleton<ViewManager>.inst.ShowView(Singleton<MainMenu>.inst);
        Singleton<ViewManager>.inst.HidePopup(this);
    }

    /// <summary>
    /// Searches forward from the first level of the basic pack and starts the level found. It is
    /// the first choice of the levels-left popup.
    /// </summary>
    private void OpenUnfinishedLevel()
    {
        Singleton<GameView>.inst.StartGame(Singleton<LevelSerialization>.inst.FindNextLevelTo(Singleton<LevelSerialization>.inst.BasicPack.levels[0], true));
    }

    public void ShowTreasury()
    {
        // The tutorial is closed first, so its arrow tween stops.
        CloseTreasureTutorial();

        Singleton<AudioController>.inst.PlaySound(SoundType.TreasureOpen);
        Singleton<ViewManager>.inst.ShowView(Singleton<TreasuryView>.inst);
    }

    /// <summary>
    /// Runs only while the "game_completed_lev_" key for the master last level is absent and that
    /// level is completed; this method only reads the key. When all levels are done, the finish
    /// popup opens after 1 s. Otherwise the levels-left popup opens only if the current level is
    /// the master last level. Whenever the first condition holds it returns true, even if no popup
    /// opened, and that suppresses the offer popup.
    /// </summary>
    bool ShowGameFinishedPopup()
    {
        if (!PlayerPrefs.HasKey("game_completed_lev_" + Singleton<BuildTypeSettings>.inst.MasterLastLevel) &&
            Singleton<PlayerProgressManager>.inst.IsLevelCompleted(Singleton<BuildTypeSettings>.inst.MasterLastLevel))
        {
            if (Singleton<PlayerProgressManager>.inst.AllLevelsCompleted)
            {
                LeanTween.delayedCall(1f, Singleton<FinishGamePopup>.inst.ShowPopup);
            }
            else if (Singleton<GameView>.inst.currentLevel.title == Singleton<BuildTypeSettings>.inst.MasterLastLevel)
            {
                Singleton<PopUp>.inst.Popup(Localization.GetText("common_levels_left"), OpenUnfinishedLevel, ToMainMenu, Localization.GetText("util_show"), Localization.GetText("util_mainmenu"));
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Boss levels always get the fixed after-boss phrase. Otherwise r is drawn from 0 to 99, and r
    /// &lt; b picks a base phrase. In the basic pack, levels 11 to 15 leave both other shares at 0,
    /// so b becomes 100 and the phrase is always a base one. Every other case sets one share to 70,
    /// leaving b at 30.
    /// </summary>
    public void PrepareCongratText(LevelListItemInfo currentLevel)
    {
        if (currentLevel.boss)
        {
            congratulationsText.text = Localization.GetText("game_afterBossCongrats");
            return;
        }

        var baseList = Localization.GetStringsList("game_baseCongrats");
        var easyList = Localization.GetStringsList("game_easyCongrats");
        var hardList = Localization.GetStringsList("game_hardCongrats");
        int b = BASE_PHRASES_PERCENT;
        int easyPerc = 0;
        int hardPerc = 0;

        if (currentLevel.GetPack() == Singleton<LevelSerialization>.inst.BasicPack)
        {
            int num = currentLevel.GetLevelNum();
            if (num > HARD_LEVELS)
            {
                easyPerc = 100 - b;
            }
            else if (num <= EASY_LEVELS)
            {
                hardPerc = 100 - b;
            }
        }
        else
        {
            easyPerc = 100 - b;
        }
        b = 100 - hardPerc - easyPerc;

        int r = Random.Range(0, 100);

        if (r < b)
        {
            congratulationsText.text = baseList[Random.Range(0, baseList.Count)];
        }
        else if (r < b + hardPerc)
        {
            congratulationsText.text = easyList[Random.Range(0, easyList.Count)];
        }
        else
        {
            congratulationsText.text = hardList[Random.Range(0, hardList.Count)];
        }
    }

    /// <summary>
    /// Moves each side panel half its width outward from its resting x, left to the left and right
    /// to the right. Its current y is kept.
    /// </summary>
    private void ResetPanels()
    {
        LeftPanel.anchoredPosition = new Vector3(originalPositionLeftPanel.x - LeftPanel.GetWidth() / 2, LeftPanel.anchoredPosition.y);
        RightPanel.anchoredPosition = new Vector3(originalPositionRightPanel.x + RightPanel.GetWidth() / 2, RightPanel.anchoredPosition.y);
    }

    #region IPopup implementation
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Ignored while the treasure tutorial is visible. Otherwise it leaves through the pause
    /// panel's level-list navigation.
    /// </summary>
    public void Back()
    {
        if (tutorial.activeSelf)
            return;

        Singleton<GameView>.inst.pausePanel.GoToLevelListView();
    }
    #endregion
}
