using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reports the game's events to the analytics services the build enables. The services' SDKs are
/// not part of the game, so each event goes to the log as one line with its values. Nothing is
/// reported while statistics are off, by the build settings or by the player.
/// </summary>
public class AnalyticsController : Singleton<AnalyticsController>
{
	public enum EventGroup
	{
		Game
	}

	public bool IsStatisticsDisabled
	{
		get { return !Singleton<BuildTypeSettings>.inst.StatisticsCollection || PlayerPrefs.GetInt("analytics_disabled", 0) > 0; }
	}

	public void Init()
	{
		RefreshUserId();
	}

	public void RefreshUserId()
	{
		if (IsStatisticsDisabled)
			return;
		Debug.Log("Analytics user: " + Singleton<PlayerProgressManager>.inst.UserId);
	}

	/// <summary>
	/// Flurry gets every event; with sendToAll, Google and Unity Analytics get it too.
	/// </summary>
	public void RegisterEvent(EventGroup group, string eventName, Dictionary<string, object> parameters = null, bool sendToAll = false)
	{
		if (IsStatisticsDisabled)
			return;

		var common = BuildConfigurator.Instance.Common;
		var services = new List<string>();
		if (common.FlurryAnalyticsEnabled)
			services.Add("Flurry");
		if (sendToAll && common.GoogleAnalyticsEnabled)
			services.Add("Google");
		if (sendToAll && common.UnityAnalyticsEnabled)
			services.Add("Unity");
		if (services.Count == 0)
			return;

		string values = parameters == null ? string.Empty : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
		Debug.Log("Analytics [" + string.Join(", ", services) + "] " + group + "." + eventName + values);
	}

	public void RegisterEvent(EventGroup group, string eventName, bool sendToAll)
	{
		RegisterEvent(group, eventName, null, sendToAll);
	}

	public void RegisterScreenView(string screenName, string levelTitle = null)
	{
		RegisterEvent(EventGroup.Game, "Screen." + screenName, levelTitle == null ? null : new Dictionary<string, object> { { "Level", levelTitle } });
	}

	public void RegisterPopupView(string popupName)
	{
		RegisterEvent(EventGroup.Game, "Popup." + popupName);
	}

	public void RegisterLevelStarted(string levelTitle)
	{
		RegisterEvent(EventGroup.Game, "LevelStarted", new Dictionary<string, object> { { "Level", levelTitle } }, true);
	}

	public void RegisterLevelCompleted(string levelTitle, int hintsUsed)
	{
		RegisterEvent(EventGroup.Game, "LevelCompleted", new Dictionary<string, object> { { "Level", levelTitle }, { "Hints", hintsUsed } }, true);
	}

	public void RegisterHintUsed(string levelTitle)
	{
		RegisterEvent(EventGroup.Game, "HintUsed", new Dictionary<string, object> { { "Level", levelTitle } });
	}

	public void RegisterBossSkipped(string levelTitle)
	{
		RegisterEvent(EventGroup.Game, "BossSkipped", new Dictionary<string, object> { { "Level", levelTitle } });
	}

	public void RegisterPurchaseClick(string item)
	{
		RegisterEvent(EventGroup.Game, "PurchaseClick", new Dictionary<string, object> { { "Item", item } });
	}

	/// <summary>
	/// Counts the player's purchases; the first PurchasesTracking of them are also reported by their
	/// number.
	/// </summary>
	public void RegisterPurchase(string transactionId, string productId, string productName, int priceCents, float price, string receipt, string signature, string storeId)
	{
		int count = PlayerPrefs.GetInt("purchases_count", 0) + 1;
		PlayerPrefs.SetInt("purchases_count", count);

		var parameters = new Dictionary<string, object> {
			{ "Transaction", transactionId }, { "Product", productId }, { "Name", productName }, { "PriceCents", priceCents },
			{ "Price", price }, { "Receipt", receipt }, { "Signature", signature }, { "StoreId", storeId }
		};
		RegisterEvent(EventGroup.Game, "Purchase", parameters, true);
		if (count <= Singleton<BuildTypeSettings>.inst.PurchasesTracking)
			RegisterEvent(EventGroup.Game, "Purchase." + count, parameters, true);
	}

	public void RegisterShare(ShareHelper.NetworkType network, ShareHelper.ShareType shareType, string levelTitle = null)
	{
		var parameters = new Dictionary<string, object> { { "Network", network }, { "Type", shareType } };
		if (levelTitle != null)
			parameters.Add("Level", levelTitle);
		RegisterEvent(EventGroup.Game, "Share", parameters, true);
	}

	public void RegisterOpenPublic(ShareHelper.NetworkType network)
	{
		RegisterEvent(EventGroup.Game, "OpenPublic", new Dictionary<string, object> { { "Network", network } });
	}
}
