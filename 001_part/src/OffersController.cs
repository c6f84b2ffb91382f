/*
 * Decides which discounted in-app offer, if any, the player may see, and handles buying it. The
 * private Check methods each test purchase state and, on success, store the chosen item in
 * actualOffer. BuyOffer and the popup's shown-key read actualOffer afterwards, so the order of the
 * checks decides which offer wins. Offers need internet access and must not be disabled in the
 * build config, and most also wait for a delay after first launch. ParseBuy grants the bought
 * contents, refreshes the shop, reports the purchase and syncs it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class OffersController : Singleton<OffersController>
{
	public static InAppController.InAppItem[] Offers = new InAppController.InAppItem[] {
		InAppController.InAppItem.NoItem,
		InAppController.InAppItem.OfferPack1,
		InAppController.InAppItem.OfferPack2,
		InAppController.InAppItem.OfferPack3,
		InAppController.InAppItem.OfferPack4
	};

	public InAppController.InAppItem actualOffer { get; private set; }

	public Button[] offerBtns;

	public bool ShowOffer()
	{
		if (BuildConfigurator.Instance.Common.OffersDisabled)
			return false;

		// Short-circuit order sets actualOffer to the first match: Pack1 while ads aren't removed;
		// else Pack2 once the configured level is beaten without the master pack; else Pack3 when
		// the master pack is owned without unlimited hints.
		return Singleton<ApplicationController>.inst.IsInternetAvailable && (CheckFirstOfferAvailable() || CheckSecondOfferAvailable() || CheckThirdOfferAvailable());
	}

	public bool ShowOfferPopup()
	{
		if (BuildConfigurator.Instance.Common.OffersDisabled)
			return false;

		// Unlike ShowOffer, the first offer here also waits for the first-launch delay. The shown
		// key is read after the checks, so it uses the offer they just picked.
		return Singleton<ApplicationController>.inst.IsInternetAvailable && (CheckFirstOfferAvailablePopup() || CheckSecondOfferAvailable() || CheckThirdOfferAvailable()) && !PlayerPrefs.HasKey("offer_popup_shown_" + Singleton<OffersController>.inst.actualOffer.GetHashCode());
	}

	bool CheckFirstOfferAvailable()
	{
		if (!Singleton<PlayerProgressManager>.inst.IsRemovedAds)
		{
			actualOffer = InAppController.InAppItem.OfferPack1;
			return true;
		}
		return false;
	}

	bool CheckFirstOfferAvailablePopup()
	{
		return CheckFirstOfferAvailable() && CheckFirstOfferTime();
	}

	bool CheckSecondOfferAvailable()
	{
		// This calls CheckFirstOfferAvailable, so it fails and leaves actualOffer as OfferPack1
		// whenever ads aren't removed.
		if (!Singleton<PlayerProgressManager>.inst.IsMasterPackUnlocked && !CheckFirstOfferAvailable() && Singleton<PlayerProgressManager>.inst.IsLevelCompleted(Singleton<ServerConfig>.inst.Config.gSOLevel) && CheckFirstOfferTime())
		{
			actualOffer = InAppController.InAppItem.OfferPack2;
			return true;
		}
		return false;
	}

	bool CheckThirdOfferAvailable()
	{
		if(!Singleton<PlayerProgressManager>.inst.IsUnlimitedHints && Singleton<PlayerProgressManager>.inst.IsMasterPackUnlocked && !CheckSecondOfferAvailable() && CheckFirstOfferTime())
		{
			actualOffer = InAppController.InAppItem.OfferPack3;
			return true;
		}
		return false;
	}

	public bool CheckSpecialOfferAvailable()
	{
		if (BuildConfigurator.Instance.Common.OffersDisabled)
			return false;

		// Targets players who already have unlimited hints but have neither the master pack nor
		// removed ads.
		if (Singleton<PlayerProgressManager>.inst.IsUnlimitedHints && !Singleton<PlayerProgressManager>.inst.IsMasterPackUnlocked && !Singleton<PlayerProgressManager>.inst.IsRemovedAds && CheckFirstOfferTime())
		{
			actualOffer = InAppController.InAppItem.OfferPack4;
			return true;
		}

		return false;
	}

	public void BuyOffer()
	{
		Singleton<InAppController>.inst.BuyItem(actualOffer, ParseBuy);
		Singleton<AnalyticsController>.inst.RegisterPurchaseClick(actualOffer.ToString());
	}

	/// <summary>
	/// Callback from InAppController.BuyItem. result.Item, not actualOffer, selects what is
	/// granted.
	/// </summary>
	void ParseBuy(bool success, InAppController.PurchaseResultData result)
	{
		if (success)
		{
			BuildConfigurator.HintsSettings HintsSettings = BuildConfigurator.Instance.Hints;
			switch (result.Item)
			{
				case InAppController.InAppItem.OfferPack1:
					{
						Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(HintsSettings.GetHintsCount(InAppController.InAppItem.OfferPack1));
						Singleton<PlayerProgressManager>.inst.SetRemovedAds();
						break;
					}
				case InAppController.InAppItem.OfferPack2:
					{
						Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(HintsSettings.GetHintsCount(InAppController.InAppItem.OfferPack2));
						Singleton<PlayerProgressManager>.inst.SetMasterPackUnlocked();
						break;
					}
				case InAppController.InAppItem.OfferPack3:
					{
						Singleton<PlayerProgressManager>.inst.SetUnlimitedHints();
						break;
					}
				case InAppController.InAppItem.OfferPack4:
					{
						Singleton<PlayerProgressManager>.inst.SetMasterPackUnlocked();
						Singleton<PlayerProgressManager>.inst.SetRemovedAds();
						HideOfferBtns();
						break;
					}
				// Items that aren't offers return here, skipping the shop refresh, analytics and
				// sync.
				default:
					return;
			}

			Singleton<ShopView>.inst.Refill();

			// Restored purchases are not reported again as new revenue.
			if (!result.Restored)
				Singleton<AnalyticsController>.inst.RegisterPurchase(result.TransactionId, result.Item.ToString(), result.Item.ToString(), result.Info.PriceInt, result.Info.PriceFloat, result.Receipt, result.Signature, result.Info.StoreId());

			Singleton<SyncController>.inst.SendIAP();
		}
		else
		{
			// A user cancellation ends silently; any other failure shows a generic error popup.
			if( result.FailureReason != PurchaseFailureReason.UserCancelled )
			{
				Singleton<PopUp>.inst.PopupInfo(Localization.GetText("util_requestError"));
			}
		}
	}

	public void HideOfferBtns()
	{
		foreach (var btn in offerBtns)
		{
			btn.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the savings label for an offer, with a leading space; non-offer items give an empty
	/// string.
	/// </summary>
	public string GetSaveForOffer(InAppController.InAppItem offer)
	{
		switch (offer)
		{
			case InAppController.InAppItem.OfferPack1:
				return " 35%";
			case InAppController.InAppItem.OfferPack2:
				return " 35%";
			case InAppController.InAppItem.OfferPack3:
				return " 25%";
			case InAppController.InAppItem.OfferPack4:
				return " 30%";
			default:
				return string.Empty;
		}
	}

	bool CheckFirstOfferTime()
	{
		// True once more seconds than the server-configured gFODelay have passed between the
		// stored first-launch date and server time.
		return Singleton<Bravinor.ConsoleUtils>.inst.ServerTime.Subtract(PlayerPrefsUtils.GetDateTime(Singleton<Bravinor.ConsoleUtils>.inst.firstLaunchDatePrefsKey)).TotalSeconds > Singleton<ServerConfig>.inst.Config.gFODelay;
	}
}
