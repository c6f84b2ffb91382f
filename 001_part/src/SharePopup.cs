/*
 * Lets the user pick a social network to share an image and an optional level with. Popup stores
 * the share type, texture and level in fields, shows only the buttons enabled in the build config,
 * then opens the popup. Each Share handler hides the popup, shows a wait popup and hands the
 * stored values to ShareHelper.Share. Its callback shows a success or error message, and
 * dismissing that message reports the ShareLevel treasure event for LevelCompleted shares and
 * registers the share with analytics. The four handlers differ only in network type.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharePopUp : Singleton<SharePopUp>, IPopup
{
    public Text shareText;
    public Button fbButton;
    public Button twButton;
    public Button vkButton;
    public Button inButton;

    /// <summary>
    /// Set by Popup and read again when the result message is dismissed, so a new Popup call before
    /// then changes what gets reported.
    /// </summary>
    private ShareHelper.ShareType shareType;
    private Texture2D texture;
    /// <summary>
    /// May be null; it is passed unchanged to ShareHelper.Share and RegisterShare.
    /// </summary>
    private string level;

    void Awake()
    {
        shareText.font = Singleton<ApplicationController>.inst.ActualFont;
        shareText.text = Localization.GetText("common_shareVia");
    }

    public void Popup(ShareHelper.ShareType shareType, Texture2D texture, string level = null)
    {
        this.shareType = shareType;
        this.texture = texture;
        this.level = level;

        // Buttons are toggled on every call, so the flags are read again each time the popup
        // opens.
        fbButton.gameObject.SetActive(BuildConfigurator.Instance.Social.FacebookSharingEnabled);
        twButton.gameObject.SetActive(BuildConfigurator.Instance.Social.TwitterSharingEnabled);
        vkButton.gameObject.SetActive(BuildConfigurator.Instance.Social.VKSharingEnabled);
        inButton.gameObject.SetActive(BuildConfigurator.Instance.Social.InstagrammSharingEnabled);

        Singleton<ViewManager>.inst.ShowPopup(this);
    }

    public void ShareFB()
    {
        // Hiding first keeps the share popup off screen while the wait popup and the result
        // message are shown.
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<PopUp>.inst.PopupWait();
        ShareHelper.Share(ShareHelper.NetworkType.FB, shareType, texture, result =>
            {
                // The dismiss callback runs for both outcomes, so the treasure event and analytics
                // are sent even when result is false.
                Singleton<PopUp>.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () =>
                {
                    // Reads shareType from the singleton when the message is dismissed. Only
                    // LevelCompleted reports the ShareLevel treasure event.
                    if (Singleton<SharePopUp>.inst.shareType == ShareHelper.ShareType.LevelCompleted)
                        Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.ShareLevel);
                    Singleton<AnalyticsController>.inst.RegisterShare(ShareHelper.NetworkType.FB, shareType, level);
                });
            }, level);
    }

    public void ShareTW()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<PopUp>.inst.PopupWait();
        ShareHelper.Share(ShareHelper.NetworkType.Twitter, shareType, texture, result =>
            {
                // Same flow as ShareFB, with the Twitter network type.
                Singleton<PopUp>.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () =>
                {
                    if (Singleton<SharePopUp>.inst.shareType == ShareHelper.ShareType.LevelCompleted)
                        Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.ShareLevel);
                    Singleton<AnalyticsController>.inst.RegisterShare(ShareHelper.NetworkType.Twitter, shareType, level);
                });
            }, level);
    }

    public void ShareVK()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<PopUp>.inst.PopupWait();
        // Same flow as ShareFB, with the VK network type.
        ShareHelper.Share(ShareHelper.NetworkType.VK, shareType, texture, result =>
            {
                Singleton<PopUp>.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () =>
                {
                    if (Singleton<SharePopUp>.inst.shareType == ShareHelper.ShareType.LevelCompleted)
                        Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.ShareLevel);
                    Singleton<AnalyticsController>.inst.RegisterShare(ShareHelper.NetworkType.VK, shareType, level);
                });
            }, level);
    }
    
    public void ShareIN()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
        Singleton<PopUp>.inst.PopupWait();
        // Same flow as ShareFB, with Instagramm as the network type.
        ShareHelper.Share(ShareHelper.NetworkType.Instagramm, shareType, texture, result =>
            {
                Singleton<PopUp>.inst.PopupInfo(result ? Localization.GetText("common_shared_nonReward") : Localization.GetText("util_requestError"), () =>
                {
                    if (Singleton<SharePopUp>.inst.shareType == ShareHelper.ShareType.LevelCompleted)
                        Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.ShareLevel);
                    Singleton<AnalyticsController>.inst.RegisterShare(ShareHelper.NetworkType.Instagramm, shareType, level);
                });
            }, level);
    }
    
    /// <summary>
    /// Hides without a click sound; Back uses this as well.
    /// </summary>
    public void Close()
    {
        Singleton<ViewManager>.inst.HidePopup(this);
    }
    
    /// <summary>
    /// IPopup implementation
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        Singleton<AnalyticsController>.inst.RegisterPopupView("SharePopup");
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
}
