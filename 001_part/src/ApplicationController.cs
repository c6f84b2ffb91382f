using System;
using BraviNor.PlatformUtils;
using UnityEngine;

/// <summary>
/// App-wide state: the font for the device language, internet reachability, the notifications
/// switch and whether the game was rated. The game starts here, on the main menu.
/// </summary>
public class ApplicationController : Singleton<ApplicationController>
{
	public Font defaultFont;
	public Font jaFont;

	public event Action OnNotificationStateChanged;

	public Font ActualFont
	{
		get { return IsJaLocale ? jaFont : defaultFont; }
	}

	public bool IsJaLocale
	{
		get { return Common.GetDeviceShortLocale() == "ja"; }
	}

	public bool IsInternetAvailable
	{
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	public bool IsNotificationsEnabled
	{
		get { return PlayerPrefs.GetInt("notifications_enabled", 1) > 0; }
		set
		{
			PlayerPrefs.SetInt("notifications_enabled", value ? 1 : 0);
			if (OnNotificationStateChanged != null)
				OnNotificationStateChanged();
		}
	}

	public bool IsGameRated
	{
		get { return PlayerPrefs.GetInt("game_rated", 0) > 0; }
	}

	public void SetGameRated()
	{
		PlayerPrefs.SetInt("game_rated", 1);
	}

	void Start()
	{
		Singleton<ViewManager>.inst.ShowView(Singleton<MainMenu>.inst);
	}
}
