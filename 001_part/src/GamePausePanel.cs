/*
 * Runs the in-game pause popup, whose buttons restart the level, leave to a level or pack list,
 * open the treasury, or resume. Resuming and Back both go through Close, which hides the popup and
 * shows the banner ad again. FinishPanel also reuses GoToLevelListView to leave a completed level.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePausePanel : MonoBehaviour, IOverlay, IPopup
{
    public Image background;


    /// <summary>
    /// The background is scaled by the board's size multiplier to match the board's scaling.
    /// </summary>
    public void Start()
    {
        RectTransform rt = background.rectTransform;
        rt.localScale *= Singleton<GameBoard>.inst.sizeMultipler;
    }

    public void ResetLevel()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<GameView>.inst.ResetLevel();
    }

    /// <summary>
    /// Levels of the master demo pack return to the packs menu. Any other pack returns to its own
    /// level list, which is first initialized with that pack.
    /// </summary>
    public void GoToLevelListView()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<ViewManager>.inst.HidePopup(this);
        if (Singleton<GameView>.inst.currentLevel.pack ==
            Singleton<LevelSerialization>.inst.MasterDemoPack)
        {
            Singleton<ViewManager>.inst.ShowView(Singleton<PacksMenuView>.inst);
        }
        else
        {
            Singleton<LevelsMenuView>.inst.InitByPack(Singleton<GameView>.inst.currentLevel.pack);
            Singleton<ViewManager>.inst.ShowView(Singleton<LevelsMenuView>.inst);
        }    
    }

    public void ContinuePlay()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Close();
    }

    public void ShowPause()
    {
        Singleton<ViewManager>.inst.ShowPopup(this);
    }

    public void ShowTreasury()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.TreasureOpen);
        Singleton<ViewManager>.inst.ShowView(Singleton<TreasuryView>.inst);
    }

    /// <summary>
    /// The banner ad is shown again whenever the pause popup closes this way.
    /// </summary>
    public void Close()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<AdsController>.inst.ShowBannerAd();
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

    public void Back()
    {
        Close();
    }
    #endregion
}
