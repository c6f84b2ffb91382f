/*
 * Modal text-input popup: Popup fills in the message, button labels, default input and two
 * callbacks, and ClosePopup hides it and runs at most one of them. OK passes the current input
 * text to the ok callback; Cancel and Back run the cancel callback. Both callbacks are cleared
 * before either runs, so a callback that opens this popup again keeps its new callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InputPopUp : Singleton<InputPopUp>, IPopup
{
    public Text messageText;
    public Button okButton;
    public Text okText;
    public Button cancelButton;
    public Text cancelText;
    public InputField input;

    private Action<string> onOK;
    private Action onCancel;

    public TextEqualer textEqualer;

    /// <summary>
    /// A null ok_text or cancel_text falls back to the localized util_ok or util_cancel, and a null
    /// or empty default_text leaves the field empty.
    /// </summary>
    public void Popup(string message, string default_text = null, Action<string> okAction = null, Action cancelAction = null, string ok_text = null, string cancel_text = null)
    {
        ViewManager.inst.ShowPopup(this);
        okText.font = ApplicationController.inst.ActualFont;
        cancelText.font = ApplicationController.inst.ActualFont;

        if (ok_text == null)
            okText.text = Localization.GetText("util_ok");
        else
            okText.text = ok_text;

        if (cancel_text == null)        
            cancelText.text = Localization.GetText("util_cancel");
        else
            cancelText.text = cancel_text;

        // Both labels are reset to white on each call so a highlight from an earlier call does not
        // carry over; OK is then highlighted.
        okText.color = Color.white;
        cancelText.color = Color.white;
        SetOKYellow();

        messageText.font = ApplicationController.inst.ActualFont;
        messageText.text = message;

        input.textComponent.font = ApplicationController.inst.ActualFont;
        if (!String.IsNullOrEmpty(default_text))
            input.text = default_text;
        else
            input.text = string.Empty;
        onOK = okAction;
        onCancel = cancelAction;
        // Runs after every text is set, since it works on the final label contents.
        textEqualer.EqualTexts();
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

    private void ClosePopup(bool isOk)
    {

        ViewManager.inst.HidePopup(this);
        Action<string> okAction = onOK;
        Action cancelAction = onCancel;
        onOK = null;
        onCancel = null;
        // If OK was pressed but no ok callback was given, the else branch runs the cancel callback
        // when one exists.
        if (isOk && okAction != null)
            okAction(input.text);
        else if (cancelAction != null)
            cancelAction();
    }

    public void SetOKYellow()
    {
        okText.color = new Color(0.996f, 0.871f, 0.608f);
    }

    public void SetCancelYellow()
    {
        // Same tint as SetOKYellow, applied to the cancel label instead.
        cancelText.color = new Color(0.996f, 0.871f, 0.608f);
    }

    public void OnTextChanged()
    {
        // ToUpper uses the current culture's casing rules.
        input.text = input.text.ToUpper();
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

    public void Back()
    {
        // The back action counts as cancel.
        ClosePopup(false);
    }
}
