/// <summary>
/// A popup over the current view; ViewManager sends it the back key while it is open.
/// </summary>
public interface IPopup
{
    void Show();
    void Hide();
    bool isActive();
    void Back();
}
