using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The general message popup in three layouts: a question (OK and cancel), a notice (OK only) and
/// a wait notice (no buttons, closed by the code).
/// </summary>
public class PopUp : Singleton<PopUp>, IPopup
{
    public Text messageText;
    public Button okButton;
    public Text okText;
    public Button cancelButton;
    public Text cancelText;

    public TextEqualer textEqualer;

    private Action onOK;
    private Action onCancel;
    private bool waiting;

    /// <summary>
    /// Null ok_text or cancel_text uses the localized defaults.
    /// </summary>
    public void Popup(string message, Action okCallback = null, Action cancelCallback = null, string okText = null, string cancelText = null)
    {
        Open(message, okCallback, cancelCallback, true, true);
        this.okText.text = okText ?? Localization.GetText("util_ok");
        this.cancelText.text = cancelText ?? Localization.GetText("util_cancel");
        textEqualer.EqualTexts();
    }

    /// <summary>
    /// The callback runs when the notice is closed, by OK or by the back key.
    /// </summary>
    public void PopupInfo(string message, Action callback = null, string okText = null)
    {
        Open(message, callback, callback, true, false);
        this.okText.text = okText ?? Localization.GetText("util_ok");
    }

    public void PopupWait()
    {
        Open(Localization.GetText("util_wait"), null, null, false, false);
        waiting = true;
    }

    private void Open(string message, Action okAction, Action cancelAction, bool withOk, bool withCancel)
    {
        ViewManager.inst.ShowPopup(this);
        messageText.font = ApplicationController.inst.ActualFont;
        messageText.text = message;
        okText.font = ApplicationController.inst.ActualFont;
        cancelText.font = ApplicationController.inst.ActualFont;
        okButton.gameObject.SetActive(withOk);
        cancelButton.gameObject.SetActive(withCancel);
        onOK = okAction;
        onCancel = cancelAction;
        waiting = false;
    }

    public void OkPress()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        ClosePopup(true);
    }

    public void CancelPress()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        ClosePopup(false);
    }

    /// <summary>
    /// Closes without calling back, as the code does when the awaited answer arrives.
    /// </summary>
    public void Close()
    {
        onOK = null;
        onCancel = null;
        ViewManager.inst.HidePopup(this);
    }

    /// <summary>
    /// Callbacks are cleared before one is called, so a callback may open this popup again.
    /// </summary>
    private void ClosePopup(bool isOk)
    {
        ViewManager.inst.HidePopup(this);
        Action action = isOk ? onOK : onCancel;
        onOK = null;
        onCancel = null;
        if (action != null)
            action();
    }

    public void Show()
    {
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

    /// <summary>
    /// The back key answers cancel; the wait notice cannot be closed by the player.
    /// </summary>
    public void Back()
    {
        if (!waiting)
            ClosePopup(false);
    }
}
