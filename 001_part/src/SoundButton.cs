/*
 * Binds the shared toggle to the audio controller's sound setting, reading and writing it there
 * and redrawing when its change event fires.
 */
using UnityEngine;

public class SoundButton : ToggleButton {
    public override bool GetState() {
        return Singleton<AudioController>.inst.GetOn("sound");
    }

    protected override void SetState(bool value) {
        Singleton<AudioController>.inst.OnOffSound(value);
    }

    protected override void SubscribeStateChangedEvent() {
        Singleton<AudioController>.inst.OnSounsStateChanged += OnStateChanged;
    }
}
