/*
 * Drives the settings screen. Awake localizes its labels and hides the sync and notification
 * blocks when the build config disables them, and the button handlers open credits, reset
 * progress, open the store rating page or go back to the main menu. Reset is a chain of nested
 * popup callbacks: two confirmations, then, only when sync is on, a choice between disabling sync
 * and sending the reset through SyncController. Every completed reset path sends one GameResetted
 * analytics event with the level count and a Sync value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SettingsMenuView : Singleton<SettingsMenuView>, IView
{
    public Text headerText;
    public Text notificationsText;
    public Text syncText;
    public Text rateText;
    public Text authorsText;
    public Text resetText;
    public GameObject syncBlock;
    public GameObject notificationBlock;
        
    void Awake()
    {
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerText.text = Localization.GetText("settings_settings");
        notificationsText.font = Singleton<ApplicationController>.inst.ActualFont;
        notificationsText.text = Localization.GetText("settings_notifications");
        syncText.font = Singleton<ApplicationController>.inst.ActualFont;
        syncText.text = Localization.GetText("settings_sync");
        authorsText.font = Singleton<ApplicationController>.inst.ActualFont;
        authorsText.text = Localization.GetText("credits_credits");
        resetText.font = Singleton<ApplicationController>.inst.ActualFont;
        resetText.text = Localization.GetText("settings_resetGame");
        rateText.font = Singleton<ApplicationController>.inst.ActualFont;
        rateText.text = Localization.GetText("settings_rateApp");

        syncBlock.SetActive(!BuildConfigurator.Instance.Common.SynchronizationDisabled);
        notificationBlock.SetActive(!BuildConfigurator.Instance.Common.NotificationsDisabled);
    }

    public void ShowAuthors()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Singleton<ViewManager>.inst.ShowView(Singleton<AuthorsView>.inst);
    }

    /// <summary>
    /// Declining either confirmation shows the not-reset message and leaves progress as it is.
    /// </summary>
    public void ResetGame()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Singleton<PopUp>.inst.Popup(Localization.GetText("settings_resetGame_confirm1"), () =>
        {
            Singleton<PopUp>.inst.Popup(Localization.GetText("settings_resetGame_confirm2"), () =>
            {
                // Progress is reset right after the second confirmation and before the sync
                // choice, so neither sync option undoes it.
                Singleton<PlayerProgressManager>.inst.ResetProgress();

                // Captured by the nested callbacks; each path adds Sync once, and Dictionary.Add
                // throws if the same key is added twice.
                var parameters = new Dictionary<string, object>();
                // Read after ResetProgress, so Levels holds the count left after the reset.
                parameters.Add("Levels", Singleton<PlayerProgressManager>.inst.CompletedLevelsCount);

                if (Singleton<SyncController>.inst.IsSyncEnabled)
                {
                    // The first callback turns sync off, and the second sends the reset through
                    // SyncController and leaves sync on. The two trailing strings are the button
                    // labels.
                    Singleton<PopUp>.inst.Popup(Localization.GetText("settings_resetGame_sync"), () =>
                    {
                        Singleton<SyncController>.inst.IsSyncEnabled = false;
                        parameters.Add("Sync", "Disabled");
                        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "GameResetted", parameters);
                    },
                    () =>
                    {
                        Singleton<SyncController>.inst.SendResetProgress();
                        parameters.Add("Sync", "Reseted");
                        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "GameResetted", parameters);
                    }, Localization.GetText("settings_resetGame_sync_disable"), Localization.GetText("settings_resetGame_sync_remove"));
                }
                else
                {
                    // Without sync the reset finishes here with an info message.
                    Singleton<PopUp>.inst.PopupInfo(Localization.GetText("settings_resetGame_reseted"));
                    parameters.Add("Sync", "NotActive");
                    Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "GameResetted", parameters);
                }
            }, () =>
            {
                Singleton<PopUp>.inst.PopupInfo(Localization.GetText("settings_resetGame_notReseted"));
            });
        }, () =>
        {
            Singleton<PopUp>.inst.PopupInfo(Localization.GetText("settings_resetGame_notReseted"));
        });
    }

    public void RateGame()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        // Opens the store page, marks the game as rated and reports the RateGame treasure event in
        // that order, without waiting to learn whether the user rated.
        BraviNor.PlatformUtils.Common.OpenAppPageInStore(BuildConfigurator.Instance.Common.RateUri);
        Singleton<ApplicationController>.inst.SetGameRated();
        Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.RateGame);
        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "SettingsRated", false);
    }
    
    public void ToMainMenu()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    /// <summary>
    /// IView implementation
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        Singleton<AnalyticsController>.inst.RegisterScreenView("Settings");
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
    /// Back always returns to MainMenu, not to whatever view opened settings.
    /// </summary>
    public void Back()
    {
        Singleton<ViewManager>.inst.ShowView(Singleton<MainMenu>.inst);
    }
}
