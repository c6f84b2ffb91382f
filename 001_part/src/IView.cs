/// <summary>
/// A screen that ViewManager shows one at a time.
/// </summary>
public interface IView
{
    void Show();
    void Hide();
    bool isActive();
    void Back();
}
