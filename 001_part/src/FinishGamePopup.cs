/*
 * Shows the end-of-game popup and lets the player share a completion picture on the social
 * networks the build configuration enables. Awake localizes the texts once and turns the share
 * block and each network button on or off from BuildConfigurator flags. Each share handler hides
 * this popup, shows a wait popup and passes shareTex to ShareHelper.Share. Its callback shows a
 * success or error message whose close action reopens this popup through ShowPopup, then records
 * the share in analytics. Show counts an analytics view only while the completion flag for the
 * current master last level is unset, and ShowPopup writes that flag after asking ViewManager to
 * show the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinishGamePopup : Singleton<FinishGamePopup>, IPopup
{
    public Text headerText;
    public Text messageText;
    public Sprite shareSprite;
    private Texture2D shareTex;

    public GameObject shareBlock;
    public Button fbButton, twButton, vkButton, inButton;

    /// <summary>
    /// The same GameCompleted type goes to every share request and to every analytics record of a
    /// share.
    /// </summary>
    private ShareHelper.ShareType shareType = ShareHelper.ShareType.GameCompleted;

    void Awake()
    {
        headerText.font = ApplicationController.inst.ActualFont;
        headerText.text = Localization.GetText("game_сompleted");
        messageText.font = ApplicationController.inst.ActualFont;
        messageText.text = Localization.GetText("game_сompletedShare");
        shareTex = shareSprite.texture;
        // The whole share area has its own flag, separate from the per-network flags below, so a
        // button can be enabled while its parent block is hidden.
        shareBlock.SetActive(BuildConfigurator.Instance.Social.SharingEnabled);
        fbButton.gameObject.SetActive(BuildConfigurator.Instance.Social.FacebookSharingEnabled);
        twButton.gameObject.SetActive(BuildConfigurator.Instance.Social.TwitterSharingEnabled);
        vkButton.gameObject.SetActive(BuildConfigurator.Instance.Social.VKSharingEnabled);
        inButton.gameObject.SetActive(BuildConfigurator.Instance.Social.InstagrammSharingEnabled);
    }

    public void ShowPopup()
    {
        ViewManager.inst.ShowPopup(this);
        // The key ends with the current MasterLastLevel, so each distinct value gets its own flag;
        // a value of 40 writes game_completed_lev_40 = 1, and later Show calls for that value stop
        // counting views.
        PlayerPrefs.SetInt("game_completed_lev_" + BuildTypeSettings.inst.MasterLastLevel, 1);
    }

    /// <summary>
    /// Opens the popup without writing the completion flag, so Show keeps counting analytics views.
    /// </summary>
    public void ShowPopupTest()
    {
        ViewManager.inst.ShowPopup(this);
    }

    public void ShareFB()
    {

        // Hidden before the wait popup; the info popup's close action brings it back through
        // ShowPopup, which writes the completion flag again.
        ViewManager.inst.HidePopup(this);
        PopUp.inst.PopupWait();
        ShareHelper.Share(ShareHelper.NetworkType.FB, shareType, shareTex, result =>
        {
            // true gives the shared message and false gives the request error; either way closing
            // the message reopens this popup, and the share is registered in analytics whatever
            // the result.
            PopUp.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () => { FinishGamePopup.inst.ShowPopup(); });

            AnalyticsController.inst.RegisterShare(ShareHelper.NetworkType.FB, shareType);
        });
    }

    public void ShareTW()
    {
        ViewManager.inst.HidePopup(this);
        PopUp.inst.PopupWait();
        ShareHelper.Share(ShareHelper.NetworkType.Twitter, shareType, shareTex, result =>
        {
            PopUp.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () => { FinishGamePopup.inst.ShowPopup(); });
            AnalyticsController.inst.RegisterShare(ShareHelper.NetworkType.Twitter, shareType);
        });
    }

    public void ShareVK()
    {
        ViewManager.inst.HidePopup(this);

        PopUp.inst.PopupWait();
        ShareHelper.Share(ShareHelper.NetworkType.VK, shareType, shareTex, result =>
        {
            PopUp.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () => { FinishGamePopup.inst.ShowPopup(); });
            AnalyticsController.inst.RegisterShare(ShareHelper.NetworkType.VK, shareType);
        });
    }

    public void ShareIN()
    {
        ViewManager.inst.HidePopup(this);

        PopUp.inst.PopupWait();
        ShareHelper.Share(ShareHelper.NetworkType.Instagramm, shareType, shareTex, (result) =>
        {
            PopUp.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () => { FinishGamePopup.inst.ShowPopup(); });
            AnalyticsController.inst.RegisterShare(ShareHelper.NetworkType.Instagramm, shareType);
        });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // 0 is the default when the key was never written.
        if (PlayerPrefs.GetInt("game_completed_lev_" + BuildTypeSettings.inst.MasterLastLevel, 0) == 0)
        {
            AnalyticsController.inst.RegisterPopupView("FinishGamePopup");
        }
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
    /// Each Back returns to the main menu and reports a FullProgress event to TreasuryController,
    /// with no check for earlier reports.
    /// </summary>
    public void Back()
    {
        ViewManager.inst.HidePopup(this);
        ViewManager.inst.ShowView(MainMenu.inst);
        TreasuryController.inst.ReportEvent(TreasuryController.TreasureEventType.FullProgress);
    }
}
