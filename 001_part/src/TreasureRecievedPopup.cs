/*
 * Announces a newly received treasure. Awake sets the fixed localized labels, and Popup fills in
 * the treasure name and sprite, shows the popup and plays the new-treasure sound. The user can
 * close it or go straight to TreasuryView.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreasureRecievedPopup : Singleton<TreasureRecievedPopup>, IPopup
{
    public Text closeText;
    public Text treasuryText;
    public Text headerText;
    public Text treasureNameText;
    public Image treasureImage;
    public Text messageText;

    void Awake()
    {
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        // The header is read through the Localization instance indexer, while the other labels use
        // Localization.GetText.
        headerText.text = Singleton<Localization>.inst["packs_unlocked_title"];

        messageText.font = Singleton<ApplicationController>.inst.ActualFont;
        messageText.text = Localization.GetText("treasure_get");
        closeText.font = Singleton<ApplicationController>.inst.ActualFont;
        closeText.text = Localization.GetText("util_close");
        treasuryText.font = Singleton<ApplicationController>.inst.ActualFont;
        treasuryText.text = Localization.GetText("treasury_treasury");
    }
    
    public void Popup(Treasure treasure)
    {
        treasureNameText.font = Singleton<ApplicationController>.inst.ActualFont;
        treasureNameText.text = Localization.GetText(treasure.titleId);
        treasureImage.sprite = treasure.GetTreasureSprite(false);
        Singleton<ViewManager>.inst.ShowPopup(this);
		Singleton<AudioController>.inst.PlaySound(SoundType.NewTreasure);

        // RefillImages runs on every call, before the user chooses between Close and ToTreasury.
        Singleton<TreasuryView>.inst.RefillImages();
    }

    public void Close()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }
    
    public void ToTreasury()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        // ToTreasury hides the popup directly instead of calling Back, then shows TreasuryView.
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<ViewManager>.inst.ShowView(Singleton<TreasuryView>.inst);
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
    /// Hides without a sound; Close adds the click sound.
    /// </summary>
    public void Back()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
    }
}
