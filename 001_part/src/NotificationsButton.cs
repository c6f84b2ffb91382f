/*
 * Binds a ToggleButton to ApplicationController's notifications flag, following
 * OnNotificationStateChanged to stay in sync.
 */
using UnityEngine;

public class NotificationsButton : ToggleButton
{
	public override bool GetState()
	{
		return ApplicationController.inst.IsNotificationsEnabled;
	}

	protected override void SetState(bool value) {
		ApplicationController.inst.IsNotificationsEnabled = value;
	}

	protected override void SubscribeStateChangedEvent() {
		ApplicationController.inst.OnNotificationStateChanged += OnStateChanged;
	}
}
