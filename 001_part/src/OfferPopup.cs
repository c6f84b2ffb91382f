/*
 * Shows a special offer for one in-app item with localized title, price and savings text. TryPopup
 * checks the internet and then calls ShowPopup, which uses the given item or, for NoItem,
 * OffersController.actualOffer. Buy hands the purchase to OffersController.BuyOffer and hides the
 * popup; Later only hides it. ShowPopupWithCheck shows the current offer only when
 * OffersController allows it and the pack-unlocked popup is not active.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfferPopup : Singleton<OfferPopup>, IPopup
{
    public Text headerText;
    public Text titleText;
    public Text costText;
    public Text saveText;
    public Text buyText;
    public Text laterText;
    private InAppController.InAppItem choosedItem;

    void Awake()
    {
        headerText.font = ApplicationController.inst.ActualFont;
        headerText.text = Localization.GetText("common_offer_header");
        buyText.font = ApplicationController.inst.ActualFont;
        buyText.text = Localization.GetText("util_buynow");
        laterText.font = ApplicationController.inst.ActualFont;
        laterText.text = Localization.GetText("util_later");
    }



    public void TryPopup(InAppController.InAppItem item = InAppController.InAppItem.NoItem)
    {
        if (ApplicationController.inst.IsInternetAvailable)
        {
            ShowPopup(item);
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
            TryPopup(choosedItem);
        }
        else
            PopUp.inst.PopupInfo(Localization.inst["util_noInternet"]);
    }

    void ShowPopup(InAppController.InAppItem item = InAppController.InAppItem.NoItem)
    {
        // NoItem, the default, means the offer OffersController currently holds.
        InAppController.InAppItem item_to_buy = item != InAppController.InAppItem.NoItem ? item : OffersController.inst.actualOffer;
        ViewManager.inst.ShowPopup(this);

        titleText.font = ApplicationController.inst.ActualFont;
        // The title key is built from the enum name, so each item needs its own common_offer_
        // entry.
        titleText.text = Localization.GetText("common_offer_" + item_to_buy.ToString());
        string cost = InAppController.inst.GetItemInfo(item_to_buy).LocalizedPrice;
        // The localized store price can be null or empty, for example before the store returns
        // prices, so the item's DefaultPrice is shown instead.
        if (string.IsNullOrEmpty(cost))
            costText.text = InAppController.inst.GetItemInfo(item_to_buy).DefaultPrice;
        else
            costText.text = cost;
        saveText.font = ApplicationController.inst.ActualFont;
        saveText.text = Localization.GetText("common_market_save") + OffersController.inst.GetSaveForOffer(item_to_buy);
        // GetHashCode of an int-based enum is its numeric value, so an item with value 3 writes
        // offer_popup_shown_3 and logs OfferPopup.3.
        PlayerPrefs.SetInt("offer_popup_shown_" + item_to_buy.GetHashCode(), 1);

        AnalyticsController.inst.RegisterPopupView("OfferPopup." + item_to_buy.GetHashCode());
    }

    public void ShowPopupWithCheck()
    {
        // Skips the offer while the pack-unlocked popup is open, so the two never stack.
        if (OffersController.inst.ShowOfferPopup() && !PackAvaliblePopUp.inst.isActive())
        {
            TryPopup();
        }
    }

    public void Buy()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        // BuyOffer takes no item, so OffersController decides what is bought, not the item this
        // popup displayed.
        OffersController.inst.BuyOffer();
        ViewManager.inst.HidePopup(this);
    }

    public void Later()
    {
        AudioController.inst.PlaySound(SoundType.ButtonClick);
        ViewManager.inst.HidePopup(this);
    }

    public void Popup()
    {
        // Shows the popup without refreshing its texts, so they keep whatever the last ShowPopup
        // set.
        ViewManager.inst.ShowPopup(this);
    }

    public void Show()
    {
        gameObject.SetActive(true);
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
        ViewManager.inst.HidePopup(this);
    }
}
