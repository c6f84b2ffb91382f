/*
 * Lays out the level buttons of one pack on a scrolling zigzag map and keeps their states current.
 * InitByPack sets currentPack. Show then activates the view and calls Refill, which updates the
 * header, scroll position and shop and offer buttons, and rebuilds the buttons from the object
 * pool. Pooled LevelView objects and their positions sit in two lists in the same index order, and
 * a progress reset rebuilds them through ReFill. Without a pack, Show opens the packs menu
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelsMenuView : Singleton<LevelsMenuView>, IView
{
    private float width = 10;
    private float height = 10;

    public Image contentHolder;
    public Text headerText;
    public ScrollRect scrollRect;
    public Button storeBtn;
    public Button offerBtn;
    public float koef = 1.14f;

    public Vector2 startPosition;
    public PackInfo currentPack;

    private List<LevelView> levels = new List<LevelView>();
    private List<Vector2> levelsPos = new List<Vector2>();

    void Awake()
    {
        // Removing first keeps the handler from being attached twice.
        Singleton<PlayerProgressManager>.inst.OnProgressResetted -= ReFill;
        Singleton<PlayerProgressManager>.inst.OnProgressResetted += ReFill;
    }
    public void Refill()
    {
        if (currentPack == null)
            return;

        SetupHeader();
        SetScrollAtStart();
        storeBtn.gameObject.SetActive(!Singleton<PlayerProgressManager>.inst.IsUnlimitedHints);
        offerBtn.gameObject.SetActive(Singleton<OffersController>.inst.CheckSpecialOfferAvailable());
        ReFill();

        if (PlayerPrefs.GetInt("granny_unlocked", 0) > 0)
        {
            Singleton<GrannyController>.inst.ShowGranny(currentPack.packId);
        }
    }

    private void ReFill()
    {
        if (currentPack != null)
            Fill(currentPack.levels);
    }

    public void SetScrollAtStart()
    {
        if (scrollRect == null)
            return;
        // Layout is forced before and after so the normalized position applies to the current
        // content height.
        Canvas.ForceUpdateCanvases();
        scrollRect.verticalNormalizedPosition = 0;
        // Scroll follows the completed share of the pack, lowered by 0.02: 12 of 30 done gives
        // 0.38, and none done gives -0.02, clamped to 0.
        float pos = ((float)Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(currentPack).Count / (float)currentPack.levels.Count) - 0.02f;
        pos = Mathf.Clamp01(pos);
        scrollRect.verticalNormalizedPosition = pos;
        Canvas.ForceUpdateCanvases();
    }

    void Fill(List<LevelListItemInfo> levelsModel)
    {
        ClearList();

        // Cell width is a fifth of this view's own Image width, and height follows from koef: a
        // 1000-wide view gives cells 200 wide and about 175.4 high.
        width = Singleton<LevelsMenuView>.inst.GetComponent<Image>().rectTransform.rect.width / 5;
        height = width / koef;
        // Content gets one cell height per full group of three levels plus three more, so 30
        // levels give 13 heights.
        contentHolder.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height * Mathf.Floor(levelsModel.Count / 3f) + 3 * height);
        // The first cell sits 1.5 cell heights above the content's bottom edge and 0.6 cell widths
        // from its left edge, so the map grows upward.
        startPosition = new Vector2(contentHolder.rectTransform.rect.xMin + 0.6f * width, contentHolder.rectTransform.rect.yMax - Mathf.Floor(levelsModel.Count / 3f) * height - 1.5f * height);
        Vector2 size = new Vector2(width, height);

        for (int i = 0; i < levelsModel.Count; i++)
        {
            GameObject go = ObjectsPool.inst.GetObjectFromPool("Levels", Vector3.zero, Quaternion.identity);
            LevelView lc = go.GetComponent<LevelView>();
            lc.Fill(levelsModel[i], currentPack);
            levels.Add(lc);
            lc.background.rectTransform.SetParent(contentHolder.gameObject.transform);
            Image img = go.GetComponent<Image>();
            img.rectTransform.sizeDelta = size;
            // SetParent keeps the world transform by default, which can change the local scale, so
            // scale is reset to one before positioning.
            img.transform.localScale = Vector3.one;
            img.rectTransform.anchoredPosition = GetLevelPosition(i, width * img.rectTransform.localScale.x, height * img.rectTransform.localScale.y);
            // Positions are appended in the same order as levels, so index i in both lists refers
            // to the same level.
            levelsPos.Add(go.transform.localPosition);
        }
    }

    public void FillHeaders()
    {
        levels.ForEach(p => p.ReFill());
    }

    public void RefillLevel(LevelListItemInfo currentLevel)
    {
        // Refreshes the level just played, then the first uncompleted level in list order numbered
        // above it, and the level right after that one. With current level 4 and level 5 done,
        // levels 4, 6 and 7 are refreshed.
        LevelView lvl = levels.FirstOrDefault(p => p.GetLevelItemInfo().title == currentLevel.title);
        if (lvl != null)
        {
            lvl.ReFill();
        }
        lvl = levels.FirstOrDefault(p => p.GetLevelItemInfo().GetLevelNum() >= (currentLevel.GetLevelNum() + 1) && !p.compleated);
        if (lvl != null)
        {
            lvl.ReFill();
            lvl = levels.FirstOrDefault(p => p.GetLevelItemInfo().GetLevelNum() == (lvl.GetLevelItemInfo().GetLevelNum() + 1));
            if (lvl != null)
            {
                lvl.ReFill();
            }
        }
    }

    /// <summary>
    /// Places levels in cycles of 12 stacked 4 cell heights apart: positions 0 to 5 run left to
    /// right in steps of 0.75 cell widths, and positions 6 to 11 run back from right to left.
    /// </summary>
    Vector2 GetLevelPosition(int num, float width, float height)
    {
        float dx = width * 0.75f;

        int rem = num % 6;
        int remrow = num % 12;
        float dy = Mathf.Floor(num / 12f) * 4 * height;

        if (remrow < 3)
        {
            return new Vector2(startPosition.x + rem * dx, startPosition.y + (remrow + 2) * height / 2 - 1.5f * height + dy);
        }
        else if (remrow > 2 && remrow < 6)
        {
            return new Vector2(startPosition.x + rem * dx, startPosition.y + remrow * height / 2 - 1.5f * height + dy);
        }
        else
        {
            // The return row sits 2 cell heights up, with odd numbers half a height higher; num 7
            // gives start.x plus 4 steps and start.y plus 2.5 heights.
            return new Vector2(startPosition.x + 5 * dx - rem * dx, startPosition.y + (num % 2) * height / 2 + 2 * height + dy);
        }
    }

    public Vector2 GetLevelImagePosition(int levelNum)
    {
        // Numbers at or past the end fall back to the last recorded position.
        if (levelNum >= levelsPos.Count)
            return levelsPos.Last();
        return levelsPos[levelNum];
    }

    private void ClearList()
    {
        foreach (var item in levels)
        {
            ObjectsPool.inst.ReturnObjectToPool(item.gameObject);
        }
        levels.Clear();
        levelsPos.Clear();
    }

    private void SetupHeader()
    {
        string packName = Singleton<LevelSerialization>.inst.GetPackName(currentPack.packId);
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerText.text = packName + " " + Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(currentPack).Count + "/" + currentPack.levels.Count;
    }

    public void ToPacks()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    public void ToShop()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Singleton<ShopView>.inst.TryToShow();
    }

    public void OpenOffer()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Singleton<OfferPopup>.inst.TryPopup(InAppController.InAppItem.NoItem);
    }

    public void InitByPack(PackInfo pack)
    {
        currentPack = pack;
        Fill(currentPack.levels);
        SetupHeader();
    }

    private void ShowReviewRequestIfNeded()
    {
        if (Singleton<ApplicationController>.inst.IsGameRated)
            return;

        // Asks only when the game is unrated, the build enables the prompt and more basic-pack
        // levels are done than the server's gRate value.
        if (BuildConfigurator.Instance.Common.ShowRatePopup && Singleton<PlayerProgressManager>.inst.LevelsCompletedInPack(Singleton<LevelSerialization>.inst.BasicPack).Count > Singleton<ServerConfig>.inst.Config.gRate)
        {
            Singleton<PopUp>.inst.Popup(Localization.GetText("common_rate_msg"), () =>
            {
                Singleton<SyncController>.inst.BlockNextFullUpdate = true;
                BraviNor.PlatformUtils.Common.OpenAppPageInStore(BuildConfigurator.Instance.Common.RateUri);
                Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.RateGame);
                Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "GameRateRated", true);
            },
            () => { },
            Localization.GetText("common_rate_rate"),
            null);
            Singleton<AnalyticsController>.inst.RegisterPopupView("GameRatePopup");
            // The game is marked as rated as soon as the prompt shows, whichever button is
            // pressed, so the check above skips it later.
            Singleton<ApplicationController>.inst.SetGameRated();
        }
    }

    public void Show()
    {
        ShowReviewRequestIfNeded();

        if (currentPack == null)
        {
            Singleton<ViewManager>.inst.ShowView(Singleton<PacksMenuView>.inst);
            return;
        }
        gameObject.SetActive(true);
        Refill();
        Singleton<AnalyticsController>.inst.RegisterScreenView("Levels." + currentPack.packId);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void Back()
    {
        Singleton<ViewManager>.inst.ShowView(Singleton<PacksMenuView>.inst);
    }
}
