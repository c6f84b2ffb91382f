/*
 * Shows a treasure's localized name, description and sprite in a popup, and breaks Japanese
 * descriptions into lines of a fixed length. The RubDetector component is enabled only for the
 * treasure whose id matches CircleLaunchTreasureId. Back closes CircleView instead of this popup
 * whenever that view is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureInfoPopup : Singleton<TreasureInfoPopup>, IPopup
{
    public Text treasureNameText;
    public Image treasureImage;
    public Text descriptionText;
    /// <summary>
    /// Characters per line when the locale is Japanese.
    /// </summary>
    private const int JA_NEW_LINE = 19;

    public void Popup(Treasure treasure)
    {
        treasureNameText.font = Singleton<ApplicationController>.inst.ActualFont;
        treasureNameText.text = Localization.GetText(treasure.titleId);

        descriptionText.font = Singleton<ApplicationController>.inst.ActualFont;
        var desc = Localization.GetText(treasure.descriptionId);
        if (Singleton<ApplicationController>.inst.IsJaLocale)
        {
            // Each insert lengthens desc by one, so the step skips the inserted break. For
            // example, 40 characters become lines of 19, 19 and 2.
            for (int i = JA_NEW_LINE; i < desc.Length; i += JA_NEW_LINE + 1)
            {
                desc = desc.Insert(i, "\n");
            }
        }
        descriptionText.text = desc;

        treasureImage.sprite = treasure.GetTreasureSprite(false);

        // Set on every call, so the detector is turned off again for any other treasure.
        gameObject.GetComponent<RubDetector>().enabled = treasure.treasuryId == Singleton<BuildTypeSettings>.inst.CircleLaunchTreasureId;
        Singleton<ViewManager>.inst.ShowPopup(this);
        // The analytics view is registered here, not in Show, with the treasure id in its name.
        Singleton<AnalyticsController>.inst.RegisterPopupView("TreasureInfo." + treasure.treasuryId);
    }

    public void Close()
    {
		Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }
    
    /// <summary>
    /// IPopup implementation
    /// </summary>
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
    /// When CircleView is active, only CircleView.Back runs and this method does not hide the popup
    /// itself.
    /// </summary>
    public void Back()
    {
        if (Singleton<CircleView>.inst.isActive())
        {
            Singleton<CircleView>.inst.Back();
        }
        else
        {
            Singleton<ViewManager>.inst.HidePopup(this);
        }
    }
}
