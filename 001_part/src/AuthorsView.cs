/*
 * Fills the credits header and text with localized strings in the device language's font, and
 * counts each showing as the "Authors" screen view. Leaving, by button or by Back, shows the
 * settings screen through ViewManager.
 */
using UnityEngine.UI;

/// <summary>
/// Credits screen, opened from the settings screen and going back to it.
/// </summary>
public class AuthorsView : Singleton<AuthorsView>, IView
{
    public Text headerText;
    public Text authorsText;

    /// <summary>
    /// Awake runs once per object, so the texts keep the font and language read at that time.
    /// </summary>
    void Awake()
    {
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerText.text = Localization.GetText("credits_credits");
        authorsText.font = Singleton<ApplicationController>.inst.ActualFont;
        authorsText.text = Localization.GetText("credits_authors");
    }

    /// <summary>
    /// Only this button path plays the click; Back alone leaves silently.
    /// </summary>
    public void ToSettings()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Singleton<AnalyticsController>.inst.RegisterScreenView("Authors");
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
        Singleton<ViewManager>.inst.ShowView(Singleton<SettingsMenuView>.inst);
    }
}
