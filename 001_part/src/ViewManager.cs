/*
 * Tracks one current view, one previous view and one popup. ShowView hides the old view, records
 * it as previous and shows the new one. Back reshows the previous view, so repeated Back toggles
 * between two views. Escape goes to the tracked popup first, else to the current view; overlay
 * popups are shown and hidden but never tracked.
 */
using UnityEngine;

public class ViewManager : Singleton<ViewManager> {
    public IView CurrentView { get; private set; }
    public IView PreviousView { get; private set; }
    public IPopup CurrentPopup { get; private set; }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PerformBack();
        }
    }

    public void Back()
    {
        ShowView(PreviousView);
    }

    public void ShowView(IView view)
    {
        // Showing the current view again does nothing, so PreviousView is not overwritten with the
        // same view.
        if (view == CurrentView) return;

        if (CurrentView != null) CurrentView.Hide();

        PreviousView = CurrentView;
        CurrentView = view;

        if (CurrentView != null) CurrentView.Show();
    }

    public void ShowPopup(IPopup popup)
    {
        // Only non-overlay popups become CurrentPopup, so Escape never targets an overlay.
        if (!(popup is IOverlay))
        {
            CurrentPopup = popup;
        }

        popup.Show();
    }

    public void HidePopup(IPopup popup)
    {
        if (popup is IOverlay)
        {
            popup.Hide();
        }
        else
        {
            // A popup covered by a later one hides too; the tracking is cleared only for the
            // tracked one.
            popup.Hide();
            if (CurrentPopup != null && popup == CurrentPopup)
            {
                CurrentPopup = null;
            }
        }
    }

    private void PerformBack()
    {
        if (CurrentPopup != null)
        {
            CurrentPopup.Back();
        }
        else if (CurrentView != null)
        {
            CurrentView.Back();
        }
    }
}
