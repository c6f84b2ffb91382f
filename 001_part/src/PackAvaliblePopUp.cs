/*
 * One popup with two layouts for the advanced pack. Show(PackInfo) announces it as unlocked with
 * Try now and Later buttons, and ShowLocked(PackInfo) says it is locked with a single OK button.
 * Both swap button visibility, fill texts in which %s is replaced by a localized pack name,
 * activate the object and register it with ViewManager. TryNow opens the levels menu for the pack
 * stored by Show(PackInfo); Later and Back only hide the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackAvaliblePopUp : Singleton<PackAvaliblePopUp>, IPopup
{
    public Image packImage;
    public Button backButton;
    
    public Button OkButton;
    public Text OkText;
    public Text CancelText;
    public Button CancelButton;

    public Text headerText;
    public Text messageText;

    public Button SingleOkButton;
    public Text SingleOkText;


    public Sprite advancedPackSprite;
    public TextEqualer textEqualer;
    /// <summary>
    /// Written only by Show(PackInfo); ShowLocked leaves it unchanged, so TryNow uses the last pack
    /// shown as unlocked.
    /// </summary>
    private PackInfo currentPack;


    public void Awake()
    {
        OkText.font = ApplicationController.inst.ActualFont;
        OkText.text = Localization.GetText("util_tryNow");
        CancelText.font = ApplicationController.inst.ActualFont;
        CancelText.text = Localization.GetText("util_later");
        SingleOkText.font = ApplicationController.inst.ActualFont;
        SingleOkText.text = Localization.GetText("util_ok");
    }

    public void Show(PackInfo pack)
    {
        SingleOkButton.gameObject.SetActive(false);
        OkButton.gameObject.SetActive(true);
        CancelButton.gameObject.SetActive(true);
        currentPack = pack;
        // Both layouts use advancedPackSprite whatever pack is passed in.
        packImage.sprite = advancedPackSprite;
        messageText.font = ApplicationController.inst.ActualFont;
        // %s in the localized message is replaced by the localized pack name.
        messageText.text = Localization.GetText("packs_unlocked_desc").Replace("%s", Localization.GetText("packs_advanced"));

        headerText.font = ApplicationController.inst.ActualFont;
        headerText.text = Localization.GetText("packs_unlocked_title");

        gameObject.SetActive(true);
        ViewManager.inst.ShowPopup(this);
        // RemoveAllListeners drops only listeners added from code, so this clears the Back
        // listener an earlier ShowLocked added.
        backButton.onClick.RemoveAllListeners();
        // The shown flag and the analytics view are recorded only for the unlocked layout.
        PlayerPrefs.SetInt("advanced_pack_popup_shown", 1);
        AnalyticsController.inst.RegisterPopupView("AdvancedPackUnlocked");
        textEqualer.EqualTexts();
    }

    public void ShowLocked(PackInfo pack)
    {
        SingleOkButton.gameObject.SetActive(true);
        OkButton.gameObject.SetActive(false);
        CancelButton.gameObject.SetActive(false);
        packImage.sprite = advancedPackSprite;
        messageText.font = ApplicationController.inst.ActualFont;
        messageText.text = Localization.GetText("packs_locked_desc").Replace("%s", Localization.GetText("packs_basic"));

        headerText.font = ApplicationController.inst.ActualFont;
        headerText.text = Localization.GetText("packs_locked_title");

        gameObject.SetActive(true);
        ViewManager.inst.ShowPopup(this);
        // Clearing first keeps repeated ShowLocked calls from attaching Back more than once.
        backButton.onClick.RemoveAllListeners();
        backButton.onClick.AddListener(Back);
    }

    public void TryNow()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        // The levels menu is set up for the pack before it is shown.
        LevelsMenuView.inst.InitByPack(currentPack);
        ViewManager.inst.HidePopup(this);
        ViewManager.inst.ShowView(LevelsMenuView.inst);
        AnalyticsController.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "AdvancedPackUnlocked.Try", true);
    }

    public void Later()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    public void Show()
    {
        // The IPopup entry point only activates the object and leaves the texts and buttons from
        // the last Show or ShowLocked.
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
        ViewManager.inst.HidePopup(this);
    }
}
