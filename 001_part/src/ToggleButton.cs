/*
 * Base for on/off switches whose state lives elsewhere; subclasses supply GetState, SetState and
 * the change event. A click flips the stored state, but the knob moves only when that event calls
 * OnStateChanged. A source that changes without raising it therefore leaves the switch showing the
 * old state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ToggleButton : MonoBehaviour, IEventSystemHandler {
    private const float buttonSwitchSpeed = 0.15f;
    /// <summary>
    /// Knob x positions are -90 when off and -10 when on; the current y is kept.
    /// </summary>
    private const float posOff = -90;
    private const float posOn = -10;

    public Image foreground;
    public Text onText;
    public Text offText;
    public Image background;

    public void OnMouseClick() {
        // The second argument is true only for the sound switch.
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick, this is SoundButton);
        SetState(!GetState());
    }

    void Start() {
        // The knob is placed without animation first, so it starts at the current state instead of
        // sliding there.
        SetVisualState(false);
        if (background == null) {
            background = GetComponent<Image>();
        }
        onText.font = Singleton<ApplicationController>.inst.ActualFont;
        onText.text = Localization.GetText("util_on");
        onText.color = Color.white;
        offText.font = Singleton<ApplicationController>.inst.ActualFont;
        offText.text = Localization.GetText("util_off");
        SubscribeStateChangedEvent();
    }

    protected void OnStateChanged()
    {
        SetVisualState();
    }

    void SetVisualState(bool animate = true) {
        Vector2 toMove;
        if (GetState()) {
            toMove = new Vector2(posOn, this.foreground.rectTransform.anchoredPosition.y);
        }
        else {
            toMove = new Vector2(posOff, this.foreground.rectTransform.anchoredPosition.y);
        }

        if (animate) {
            LeanTween.move(this.foreground.rectTransform, toMove, buttonSwitchSpeed);
        }
        else {
            this.foreground.rectTransform.anchoredPosition = toMove;
        }
    }

    public abstract bool GetState();
    protected abstract void SetState(bool value);
    protected abstract void SubscribeStateChangedEvent();
}
