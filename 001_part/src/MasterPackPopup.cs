/*
 * Offers the master level pack for purchase, with a free demo level. Awake sets localized texts
 * and shows the item's DefaultPrice; Start replaces it with the store's LocalizedPrice once
 * InAppController is initialized, subscribing to OnInAppsInitialized when it is not yet. TryPopup
 * opens the popup only when the internet is available. BuyPack1 starts the purchase and ParseBuy
 * handles the outcome: success unlocks the pack, logs revenue for purchases that are not restores,
 * syncs, closes and shows the pack. A failure other than a user cancel shows an error whose close
 * calls TryPopup again.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class MasterPackPopup : Singleton<MasterPackPopup>, IPopup
{
    public Text DemoText;
    public Text UnlockText;
    public Text headerText;
    public Text headerMessageText;
    public Text unlockCost;
    public Text bottomAttentionText;
    public Text bottomGoodluckText;
    public PackView MasterPackView;
    void Awake()
    {
        headerText.font = ApplicationController.inst.ActualFont;
        headerText.text = Localization.GetText("packs_master");
        headerMessageText.font = ApplicationController.inst.ActualFont;
        headerMessageText.text = Localization.GetText("packs_master_desc");
        bottomAttentionText.font = ApplicationController.inst.ActualFont;
        bottomAttentionText.text = Localization.GetText("packs_master_desc_attent");
        bottomGoodluckText.font = ApplicationController.inst.ActualFont;
        bottomGoodluckText.text = Localization.GetText("packs_master_desc_goodlck");

        DemoText.font = ApplicationController.inst.ActualFont;
        DemoText.text = Localization.GetText("util_demo");

        UnlockText.font = ApplicationController.inst.ActualFont;
        UnlockText.text = Localization.GetText("packs_master_unlock");

        // DefaultPrice is shown until store prices are available.
        unlockCost.text = InAppController.inst.GetItemInfo(InAppController.InAppItem.MasterPack1).DefaultPrice;
    }

    void Start()
    {
        // Either waits for initialization or loads the prices at once with success = true.
        if (!InAppController.inst.IsInitialized)
            InAppController.inst.OnInAppsInitialized += LoadLocalPrices;
        else
            LoadLocalPrices(true);
    }

    public void TryPopup()
    {
        if (ApplicationController.inst.IsInternetAvailable)
        {
            ViewManager.inst.ShowPopup(this);
        }
        else
        {
            PopUp.inst.PopupInfo(Localization.inst["util_noInternet"]);
        }
    }

    private void InAppsInitialized(bool success)
    {
        PopUp.inst.Close();
        InAppController.inst.OnInAppsInitialized -= InAppsInitialized;
        if (success)
        {
            TryPopup();
        }
        else
            PopUp.inst.PopupInfo(Localization.inst["util_noInternet"]);
    }

    private void LoadLocalPrices(bool success)
    {
        // On a failed initialization the handler stays subscribed, so a later successful event
        // still updates the price.
        if (!success)
            return;
        unlockCost.text = InAppController.inst.GetItemInfo(InAppController.InAppItem.MasterPack1).LocalizedPrice;
        // When called straight from Start it was never subscribed; removing a handler that is not
        // attached has no effect on a standard C# event.
        InAppController.inst.OnInAppsInitialized -= LoadLocalPrices;
    }

    public void Close()
    {
        ViewManager.inst.HidePopup(this);
    }

    public void TryDemo()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        ViewManager.inst.HidePopup(this);
        // Starts the first level of the demo pack, so that pack needs at least one level.
        GameView.inst.StartGame(LevelSerialization.inst.MasterDemoPack.levels[0]);
    }


    public void BuyPack1()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        InAppController.inst.BuyItem(InAppController.InAppItem.MasterPack1, ParseBuy);
        // The click is registered right after BuyItem is called, whatever the purchase outcome.
        AnalyticsController.inst.RegisterPurchaseClick(InAppController.InAppItem.MasterPack1.ToString());
    }

    private void ParseBuy(bool success, InAppController.PurchaseResultData result)
    {
        if (success)
        {
            PlayerProgressManager.inst.SetMasterPackUnlocked();
            // Restored purchases skip revenue analytics but still unlock the pack and sync.
            if (!result.Restored)
            {
                AnalyticsController.inst.RegisterPurchase(result.TransactionId, result.Item.ToString(), result.Item.ToString(), result.Info.PriceInt, result.Info.PriceFloat, result.Receipt, result.Signature, result.Info.StoreId());
            }
            SyncController.inst.SendIAP();
            Close();
            MasterPackView.ShowPack();
        }
        else if (result.FailureReason != PurchaseFailureReason.UserCancelled)
        {
            // A user cancel shows nothing; other failures show an error that reopens the popup
            // when closed.
            PopUp.inst.PopupInfo(Localization.GetText("util_requestError"), TryPopup);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Every Show counts a view, unlike FinishGamePopup, which checks a flag first.
        AnalyticsController.inst.RegisterPopupView("MasterPackPopup");
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool isActive()
    {
        return gameObject.activeSelf;
    }

    public void Back()
    {
        Close();
    }
}
