using System;
using UnityEngine;

/// <summary>
/// Keeps dates in PlayerPrefs as their tick count.
/// </summary>
public static class PlayerPrefsUtils
{
	public static bool HasDateTime(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	/// <summary>
	/// A missing key gives DateTime.MinValue, whose tick count is 0.
	/// </summary>
	public static DateTime GetDateTime(string key)
	{
		long ticks;
		if (!long.TryParse(PlayerPrefs.GetString(key, null), out ticks))
			return DateTime.MinValue;
		return new DateTime(ticks);
	}

	public static void SetDateTime(string key, DateTime value)
	{
		PlayerPrefs.SetString(key, value.Ticks.ToString());
	}
}
