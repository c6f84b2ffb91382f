/*
 * Shows a once-a-day popup that recommends another app, using the text, link, id and sprite from
 * the server config. ShowPopup first runs CheckShow, which checks the build flag, internet, time
 * since first launch, the server entry, the sprite, today's day number, whether the app is
 * installed and whether its link was clicked. CheckShow also caches the config in the static field
 * that LoadInfo and OpenGameUrl read. Two PlayerPrefs keys carry state across sessions: the day it
 * was last shown and a clicked flag for each rId.
 */
using UnityEngine;
using UnityEngine.UI;
using BraviNor.PlatformUtils;

public class RecomendationPopup : Singleton<RecomendationPopup>, IPopup
{
    /// <summary>
    /// Static and set only by CheckShow, so LoadInfo and OpenGameUrl need a passing CheckShow
    /// before them.
    /// </summary>
    private static ServerConfig.ServerConfigDO serverConfigDO;
    
    public Text okText;
    public Text cancelText;
    public Text headerText;
    public Image bannerImage;
    public Text bannerText;
    private string currentOpenURL;
    /// <summary>
    /// Stored by ShowPopup and invoked by every later Back, whether it comes from Close or
    /// OpenGameUrl.
    /// </summary>
    private System.Action callback;

    void Awake()
    {
        okText.font = Singleton<ApplicationController>.inst.ActualFont;
        okText.text = Localization.GetText("util_ok");
        cancelText.font = Singleton<ApplicationController>.inst.ActualFont;
        cancelText.text = Localization.GetText("util_cancel");
		headerText.font = Singleton<ApplicationController>.inst.ActualFont;
		headerText.text = Localization.GetText("banner_newGame");
    }

    private void LoadInfo()
    {
        var loc = Common.GetDeviceLocale();

        // Uses the entry for the device locale and falls back to the "en" entry when there is no
        // such entry or it has no text.
        var description = serverConfigDO.rDesc.Find(x => x.loc == loc)?.text;
        bannerText.font = Singleton<ApplicationController>.inst.ActualFont;
        if (description != null)
        {
            bannerText.text = description;
        }
        else
        {
            bannerText.text = serverConfigDO.rDesc.Find(x => x.loc == "en").text;
        }

        this.currentOpenURL = serverConfigDO.rLink;
        this.bannerImage.sprite = Singleton<ServerConfig>.inst.recommendSprite;
    }

    public void OpenGameUrl()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Application.OpenURL(currentOpenURL);
        // Once this key exists, CheckShow returns false for this rId on every later call.
        PlayerPrefs.SetInt("recommend_clicked_" + serverConfigDO.rId, 1);
        Back();
        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "RecomendationClicked");

    }

    public bool ShowPopup(System.Action callback)
    {
        if (CheckShow())
        {
            Singleton<ViewManager>.inst.ShowPopup(this);
            // LoadInfo runs only after CheckShow has cached serverConfigDO.
            this.LoadInfo();
            this.callback = callback;
			// Stores today's day number (days since 0001-01-01), which CheckShow compares with today's.
			PlayerPrefs.SetInt("recommend_shown__day", (System.DateTime.Today - System.DateTime.MinValue).Days);
			return true;
        }
		return false;
    }

    public void Close()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    private bool CheckShow()
	{
		if (!BuildConfigurator.Instance.Common.ShowRecomendationBanner || !Singleton<ApplicationController>.inst.IsInternetAvailable)
		{
		    // The same message is logged when the build flag turns the banner off.
		    Debug.Log("NOT CONNECTED TO INTERNET");
			return false;
		}


        // Compares the seconds elapsed since the stored first launch date with gRDelay; for
        // example, a gRDelay of 86400 keeps the popup hidden for the first day.
        if ((Singleton<Bravinor.ConsoleUtils>.inst.ServerTime - PlayerPrefsUtils.GetDateTime(Singleton<Bravinor.ConsoleUtils>.inst.firstLaunchDatePrefsKey)).TotalSeconds < Singleton<ServerConfig>.inst.Config.gRDelay)
            return false;



		serverConfigDO = Singleton<ServerConfig>.inst.Config;

		// PlayerPrefs.GetInt returns 0 for a missing key, and today's day number is never 0, so
		// the day check passes before the first show.
		return serverConfigDO != null && serverConfigDO.rEn && Singleton<ServerConfig>.inst.recommendSprite != null &&
			   (System.DateTime.Today - System.DateTime.MinValue).Days != PlayerPrefs.GetInt("recommend_shown__day") && 
			   !Common.IsAppInstalled(serverConfigDO.rId) && 
			   !PlayerPrefs.HasKey("recommend_clicked_" + serverConfigDO.rId);
	}
    
    /// <summary>
    /// IPopup implementation
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        Singleton<AnalyticsController>.inst.RegisterPopupView("RecomendationPopup");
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
        if (callback != null)
        {
            callback();
        }
    }
}
