/// <summary>
/// Marks a popup that ViewManager shows and hides without tracking it as the current popup, so it
/// never takes the back key.
/// </summary>
public interface IOverlay
{
}
