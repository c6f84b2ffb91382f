using System;
using UnityEngine;

namespace Bravinor
{
	/// <summary>
	/// The app's id on the game's services, the clock that delays count on, and the first launch: the
	/// first launch date is stored once, and only the launch that stores it is the first one.
	/// </summary>
	public class ConsoleUtils : Singleton<ConsoleUtils>
	{
		public string appId = "hex.nd";
		public readonly string firstLaunchDatePrefsKey = "first_launch_date";

		public bool IsFirstLaunch { get; private set; }

		public DateTime ServerTime
		{
			get { return DateTime.Now; }
		}

		void Awake()
		{
			IsFirstLaunch = !PlayerPrefsUtils.HasDateTime(firstLaunchDatePrefsKey);
			if (IsFirstLaunch)
			{
				PlayerPrefsUtils.SetDateTime(firstLaunchDatePrefsKey, ServerTime);
			}
		}
	}
}
