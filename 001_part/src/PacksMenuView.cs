/*
 * Fills a fixed set of pack views, set up as fields, with pack data, matching each view to the
 * data entry with the same packId. Show refills before activating. Each fill also subscribes the
 * refill to progress resets, so the views update after a reset. A TextEqualer on the same object
 * evens out the texts once every view is filled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PacksMenuView : Singleton<PacksMenuView>, IView
{
    public PackView[] packs;
    public Text HeaderText;
    public RectTransform background;
    public Button storeBtn;
    public Button offerBtn;

    // Use this for initialization 
    void Awake()
    {
        HeaderText.font = Singleton<ApplicationController>.inst.ActualFont;
        HeaderText.text = Localization.GetText("packs_packs");
    }

    public void Refill()
    {
        FillPacksInfo();
        storeBtn.gameObject.SetActive(!Singleton<PlayerProgressManager>.inst.IsUnlimitedHints);
        offerBtn.gameObject.SetActive(Singleton<OffersController>.inst.CheckSpecialOfferAvailable());
    }

    private void FillPacksInfo()
    {
        List<PackInfo> _packsInfo = Singleton<LevelSerialization>.inst.Packs;
        Fill(_packsInfo);
    }

    private void Fill(List<PackInfo> pcks)
    {
        foreach (var item in packs)
        {
            // Views with no matching pack data keep their previous contents.
            PackInfo pack = pcks.Find(pa => pa.packId == item.packId);
            if (pack != null)
            {
                item.FillPack(pack);
            }
        }
        // Removing before adding keeps one subscription however many times Fill runs.
        Singleton<PlayerProgressManager>.inst.OnProgressResetted -= FillPacksInfo;
        Singleton<PlayerProgressManager>.inst.OnProgressResetted += FillPacksInfo;
        // This runs after the loop, so it works on the final texts of every view.
        GetComponent<TextEqualer>().EqualTexts();
    }

    public void ToShop()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Singleton<ShopView>.inst.TryToShow();
    }

    public void OpenOffer()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Singleton<OfferPopup>.inst.TryPopup(InAppController.InAppItem.NoItem);
    }

    public void ToMainMenu()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);
        Back();
    }

    public void Show()
    {
        // Refill runs before activation, so the pack views are up to date when the object turns
        // on.
        Refill();
        gameObject.SetActive(true);
        Singleton<AnalyticsController>.inst.RegisterScreenView("Packs");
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
        Singleton<ViewManager>.inst.ShowView(Singleton<MainMenu>.inst);
    }

}
