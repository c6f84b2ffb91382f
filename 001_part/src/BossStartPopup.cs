/*
 * Shows a pre-boss screen for one level, with the treasure linked to that level and a choice to
 * play the boss or skip it. Popup has to run before Skip, since it stores the level whose title
 * Skip reports. Popup also fills the treasure fields and hands the popup to the view manager. Skip
 * and Back close it and start the next game, while Play only closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossStartPopup : Singleton<BossStartPopup>, IPopup
{
    public Text skipText;
    public Text playText;
    public Text headerText;
    public Text headerMessageText;
    public Text treasureNameText;
    public Image treasureImage;
    public Text attentionText;

    /// <summary>
    /// Null until Popup stores a level.
    /// </summary>
    private LevelListItemInfo level;

    void Awake()
    {
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerText.text = Localization.GetText("game_boss_boss");
        headerMessageText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerMessageText.text = Localization.GetText("game_boss_message");
        attentionText.font = Singleton<ApplicationController>.inst.ActualFont;
        attentionText.text = Localization.GetText("game_boss_attention");
        skipText.font = Singleton<ApplicationController>.inst.ActualFont;
        skipText.text = Localization.GetText("game_boss_skip");
        playText.font = Singleton<ApplicationController>.inst.ActualFont;
        playText.text = Localization.GetText("game_boss_play");
    }

    public void Popup(LevelListItemInfo level)
    {
        this.level = level;
        Treasure treasure = Singleton<TreasuryController>.inst.FindTreasureForLevel(level.title);
        // With no matching treasure, the name and image keep whatever they last showed.
        if (treasure != null)
        {
            treasureNameText.font = Singleton<ApplicationController>.inst.ActualFont;
            treasureNameText.text = Localization.GetText(treasure.titleId);
            treasureImage.sprite = treasure.GetTreasureSprite(false);
        }

        Singleton<ViewManager>.inst.ShowPopup(this);
    }

    public void Skip()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        // The ad callback ignores both flags and Back runs straight away, so skipping never waits
        // on the ad.
        Singleton<AdsController>.inst.ShowVideoAd((loaded, success) => { });
        Singleton<AnalyticsController>.inst.RegisterBossSkipped(level.title);
        Back();
    }

    public void Play()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        // Unlike Back, this does not call StartNextGame.
        Singleton<ViewManager>.inst.HidePopup(this);
    }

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

    public void Back()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<GameView>.inst.StartNextGame();
    }
}
