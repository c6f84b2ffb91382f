/*
 * Binds a ToggleButton to the music switch on AudioController and follows its change event.
 */
using UnityEngine;

public class MusicButton : ToggleButton {
	public override bool GetState() {
		return AudioController.inst.GetOn("music");
	}

	protected override void SetState(bool value) {
		AudioController.inst.OnOffMusic(value);
	}

	protected override void SubscribeStateChangedEvent() {
		AudioController.inst.OnMusicStateChanged += OnStateChanged;
	}
}
