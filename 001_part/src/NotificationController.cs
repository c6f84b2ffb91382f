/*
 * Schedules one local reminder notification when the app pauses or quits, and rewards the player
 * with hints when the app is opened from it. Scheduling and cancelling both use the same fixed id,
 * so this controller has at most one reminder pending. A reminder is scheduled only while
 * notifications are enabled and the last level isn't finished. Each activation, at start or on
 * return from pause, cancels whatever reminder is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationController : Singleton<NotificationController>
{
	const int NotificationId = 3113;

	#region MonoBehaviour methods

	void Start()
	{
		BraviNor.PlatformUtils.Notifications.RegisterForNotifications();
		OnAppStartAndBecomeActive();
	}

	protected void OnApplicationQuit()
	{
		if (Singleton<ApplicationController>.inst.IsNotificationsEnabled && !Singleton<PlayerProgressManager>.inst.IsFinishedLastLevel)
			ScheduleNotification();
	}

	protected void OnApplicationPause(bool pause)
	{
		// Paused
		if (pause)
		{
			if (Singleton<ApplicationController>.inst.IsNotificationsEnabled && !Singleton<PlayerProgressManager>.inst.IsFinishedLastLevel)
				ScheduleNotification();
		}
		// Returned
		else
		{
			OnAppStartAndBecomeActive();
		}
	}

	#endregion

	#region Basic methods

	void OnAppStartAndBecomeActive()
	{
		// A positive id means the app was started from a notification. The reward is added only
		// when current hints are below the configured amount, e.g. 1 hint with a setting of 3
		// gives 4.
		if (BraviNor.PlatformUtils.Notifications.GetStartedNotificationId() > 0)
		{
			if (Singleton<PlayerProgressManager>.inst.GetHintsAvalible() < BuildConfigurator.Instance.Hints.NotificationHints)
			{
				Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(BuildConfigurator.Instance.Hints.NotificationHints);
				Singleton<PacksMenuView>.inst.Refill();
				Singleton<LevelsMenuView>.inst.Refill();
				Singleton<ShopView>.inst.Refill();
			}

			Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "NotificationClicked", true);
		}

		// Cancelling on every activation keeps the reminder from firing while the player is in the
		// app.
		BraviNor.PlatformUtils.Notifications.CancelNotification(NotificationId);
	}

	void ScheduleNotification()
	{
		// Cancel first so that repeated pauses replace the reminder under the same id instead of
		// adding another.
		BraviNor.PlatformUtils.Notifications.CancelNotification(NotificationId);

		List<string> notifications = Localization.GetStringsList("common_notifications");
		if (notifications == null || notifications.Count == 0)
			return;

		string mes = notifications[UnityEngine.Random.Range(0, notifications.Count)];

		string mes2 = null;
		// The hints line is added only when the player is short of hints and doesn't have
		// unlimited hints; %d becomes the configured amount.
		if (Singleton<PlayerProgressManager>.inst.GetHintsAvalible() < BuildConfigurator.Instance.Hints.NotificationHints && !Singleton<PlayerProgressManager>.inst.IsUnlimitedHints)
			mes2 = Localization.GetText("common_notification_hints").Replace("%d", BuildConfigurator.Instance.Hints.NotificationHints.ToString());

		SendNotification(mes, mes2);
	}

	void SendNotification(string message, string message2)
	{
		int time = Singleton<ServerConfig>.inst.Config.gNDelay;

		BraviNor.PlatformUtils.Notifications.ScheduleNotification(NotificationId, time, message, message2);
	}

	#endregion
}
