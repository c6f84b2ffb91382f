/*
 * Drives the hint shop screen. Awake fills labels with localized text, hint counts and default
 * prices, and Start swaps in store-localized prices once the in-app controller reports it is
 * initialized. OnShow refreshes the hint count, the video-hint button and the offer animation each
 * time the screen appears. Each purchase button passes ParseBuy as the callback to BuyItem; on
 * success ParseBuy credits hints or unlimited hints, calls Refill and reports the purchase. The
 * video-hint path shows an ad and credits VideoHints hints, and Update draws the cooldown timer
 * only while isVideoTimerMode is set.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using InAppItem = InAppController.InAppItem;

public class ShopView : Singleton<ShopView>, IView {
    public Text hintsText;
    public Text headerText;
    public Button videoHintBtn;
    public Text videoHintText;
    public Text videoHintTimer;
    /// <summary>
    /// Set from IsVideoHintTaked by UpdateVideoHintState, only when the video button is shown;
    /// Update returns at once while it is false.
    /// </summary>
    private bool isVideoTimerMode = false;

    public Button Pack1Button;
    public Text Pack1Text;
    public Text Pack1Cost;
    public Button Pack2Button;
    public Text Pack2Text;
    public Text Pack2Cost;
    public Text Pack2Save;

    public Button Pack3Button;
    public Text Pack3Text;
    public Text Pack3Cost;
    public Text Pack3Save;

    public Button Pack4Button;
    public Text Pack4Text;
    public Text Pack4Cost;
    public Text Pack4Save;

    public Button InfHintsButon;
    public Text InfHints;
    public Text InfHintsCost;
    public Text InfHintsSave;

    public Text resetPaymentsText;

    public Image offerImage;
    public Image giftImage;
    public Image videoImage;
    public GameObject contentGO;

    /// <summary>
    /// Gift pulse: the tween scales the gift image's height to 1.04 (width stays 1) over 0.18 s per
    /// leg.
    /// </summary>
    private const float SCALE_TIME = 0.18f;
    private const float SCALE = 1.04f;

    /// <summary>
    /// Fills labels before any store data is known. Prices set here are DefaultPrice strings, which
    /// LoadLocalPrices later overwrites with the store's LocalizedPrice.
    /// </summary>
    void Awake()
    {
        headerText.font = Singleton<ApplicationController>.inst.ActualFont;
        headerText.text = Localization.GetText("common_buyHints");

        hintsText.font = Singleton<ApplicationController>.inst.ActualFont;

        videoHintText.font = Singleton<ApplicationController>.inst.ActualFont;
        videoHintTimer.font = Singleton<ApplicationController>.inst.ActualFont;
        // The %d placeholder takes the configured video hint count, so a VideoHints of 3 puts 3
        // where %d stood.
        videoHintText.text = Localization.GetText("common_hints2").Replace("%d", BuildConfigurator.Instance.Hints.VideoHints.ToString());

        Pack2Save.font = Singleton<ApplicationController>.inst.ActualFont;
        Pack3Save.font = Singleton<ApplicationController>.inst.ActualFont;
        Pack4Save.font = Singleton<ApplicationController>.inst.ActualFont;
        InfHintsSave.font = Singleton<ApplicationController>.inst.ActualFont;
        // The A/B segment picks which pack-1 product is used. The same check is repeated for its
        // label, default price, local price and purchase, so all of them must stay in step or the
        // shown count, price and bought item can differ.
        if (Singleton<ABTestsController>.inst.IsNewSegment1(ABTestsController.ABTests.Pack1Hints3))
        {
            Pack1Text.text = "x" + BuildConfigurator.Instance.Hints.GetHintsCount(InAppController.InAppItem.HintsPack1_1);
        }
        else
        {
            Pack1Text.text = "x" + BuildConfigurator.Instance.Hints.GetHintsCount(InAppController.InAppItem.HintsPack1);
        }
         
        Pack2Text.text = "x" + BuildConfigurator.Instance.Hints.GetHintsCount(InAppController.InAppItem.HintsPack2);
        Pack3Text.text = "x" + BuildConfigurator.Instance.Hints.GetHintsCount(InAppController.InAppItem.HintsPack3);
        Pack4Text.text = "x" + BuildConfigurator.Instance.Hints.GetHintsCount(InAppController.InAppItem.HintsPack4);

        InfHints.text = Singleton<Localization>.inst["common_unlimitedHints"];

        // The savings percentages are fixed text and are not computed from the prices.
        Pack2Save.text = Localization.GetText("common_market_save") + " 15%";
        Pack3Save.text = Localization.GetText("common_market_save") + " 25%";
        Pack4Save.text = Localization.GetText("common_market_save") + " 55%";
        InfHintsSave.text = Localization.GetText("common_market_bestdeal");

        var inApp = Singleton<InAppController>.inst;
        if (Singleton<ABTestsController>.inst.IsNewSegment1(ABTestsController.ABTests.Pack1Hints3))
        {
            Pack1Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack1_1).DefaultPrice;
        }
        else
        {
            Pack1Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack1).DefaultPrice;
        }
        Pack2Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack2).DefaultPrice;
        Pack3Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack3).DefaultPrice;
        Pack4Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack4).DefaultPrice;
        InfHintsCost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPackUnlim).DefaultPrice;
        resetPaymentsText.font = Singleton<ApplicationController>.inst.ActualFont;
        resetPaymentsText.text = Localization.GetText("settings_restorePurchases");
    }

    /// <summary>
    /// Local prices load at once if the store is already initialized, or later through
    /// OnInAppsInitialized. A failed initialization leaves the handler subscribed, so a later
    /// successful one still loads them.
    /// </summary>
    private void Start()
    {
        GameBoard.inst.Awake();
        OnShow();

        if (!Singleton<InAppController>.inst.IsInitialized)
        {
            Singleton<InAppController>.inst.OnInAppsInitialized += LoadLocalPrices;
        }
        else
        {
            LoadLocalPrices(true);
        }
    }

    /// <summary>
    /// Opens the shop through ViewManager only when internet is reported available; otherwise it
    /// shows the no-internet popup instead.
    /// </summary>
    public void TryToShow()
    {
        if (Singleton<ApplicationController>.inst.IsInternetAvailable)
        {
            Singleton<ViewManager>.inst.ShowView(ShopView.inst);
        }
        else
        {
            PopUp.inst.PopupInfo(Singleton<Localization>.inst["util_noInternet"]);
        }
    }

    /// <summary>
    /// Initialization handler that closes the current popup, unsubscribes itself, then retries
    /// TryToShow on success or shows the no-internet popup on failure.
    /// </summary>
    private void InAppsInitialized(bool success)
    {
        Singleton<PopUp>.inst.Close();

        Singleton<InAppController>.inst.OnInAppsInitialized -= InAppsInitialized;

        if (success)
        {
            TryToShow();
        }
        else
        {
            PopUp.inst.PopupInfo(Singleton<Localization>.inst["util_noInternet"]);
        }
    }

    /// <summary>
    /// Resyncs the screen with player progress; Start, Show, Refill and GiveFreeHint each call it.
    /// </summary>
    public void OnShow()
    {
        UpdateHintsCount();

        UpdateVideoHintState();

        offerImage.gameObject.SetActive(Singleton<OffersController>.inst.ShowOffer());

        // One animation at a time; Show starts it again when the shop was hidden.
        StopCoroutine("AnimateOfferBtn");
        // A coroutine cannot be started on an inactive object, hence the activeInHierarchy check.
        if (offerImage.gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            StartCoroutine("AnimateOfferBtn");
        }
    }

    /// <summary>
    /// Runs after a purchase or restore: it redraws, then leaves the shop when it is visible and
    /// the player now has unlimited hints.
    /// </summary>
    public void Refill()
    {
        OnShow();

        if (isActive() && Singleton<PlayerProgressManager>.inst.IsUnlimitedHints)
        {
            Back();
        }
    }

    /// <summary>
    /// The video offer appears only when the player has no hints left (count of 0 or less) and
    /// hint-for-video is enabled. If the video hint was already taken, the button is disabled and
    /// Update shows the countdown; otherwise the timer label reads the watch-video text.
    /// </summary>
    private void UpdateVideoHintState()
    {
        if (Singleton<PlayerProgressManager>.inst.GetHintsAvalible() > 0 || !BuildConfigurator.Instance.Ads.HintForVideoEnabled)
        {
            videoImage.gameObject.SetActive(false);
            videoHintBtn.gameObject.SetActive(false);
        }
        else
        {
            videoImage.gameObject.SetActive(true);
            videoHintBtn.gameObject.SetActive(true);

            isVideoTimerMode = Singleton<PlayerProgressManager>.inst.IsVideoHintTaked;
            videoHintBtn.interactable = !isVideoTimerMode;
            if (!isVideoTimerMode)
            {
                videoHintTimer.text = Singleton<Localization>.inst["common_watchVideo"];
            }
        }
    }

    void Update()
    {
        // When the countdown reaches zero, UpdateVideoHintState rereads IsVideoHintTaked, which
        // can turn timer mode off and re-enable the button.
        if (!isVideoTimerMode) return;

        TimeSpan timeLeft = Singleton<PlayerProgressManager>.inst.VideoHintTimeLeft;

        if (timeLeft.TotalSeconds <= 0)
        {
            UpdateVideoHintState();
        }
        else
        {
            // Hours excludes whole days, so 1 day 2 h 5 min 9 s is shown as 02:05:09.
            videoHintTimer.text = String.Format("{0:00}:{1:00}:{2:00}", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
        }
    }

    /// <summary>
    /// Overwrites default prices with the store's localized ones and unsubscribes only after a
    /// successful run.
    /// </summary>
    private void LoadLocalPrices(bool success)
    {
        if (!success)
        {
            return;
        }

        var inApp = Singleton<InAppController>.inst;

        if (Singleton<ABTestsController>.inst.IsNewSegment1(ABTestsController.ABTests.Pack1Hints3))
        {
            Pack1Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack1_1).LocalizedPrice;
        }
        else
        {
            Pack1Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack1).LocalizedPrice;
        }
        Pack2Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack2).LocalizedPrice;
        Pack3Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack3).LocalizedPrice;
        Pack4Cost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPack4).LocalizedPrice;
        InfHintsCost.text = inApp.GetItemInfo(InAppController.InAppItem.HintsPackUnlim).LocalizedPrice;
        Singleton<InAppController>.inst.OnInAppsInitialized -= LoadLocalPrices;

        // GetComponents reads the TextEqualer components on contentGO itself, not on its children;
        // they are re-run because the price strings just changed length.
        var sizeTexts = contentGO.GetComponents<TextEqualer>();
        foreach (var text in sizeTexts)
        {
            text.EqualTexts();
        }
    }

    public void Close()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Back();
    }

    public void OpenOffer()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        OfferPopup.inst.TryPopup(InAppItem.NoItem);
    }

    /// <summary>
    /// Uses the same A/B check as Awake, so the bought product matches the displayed pack-1 label
    /// and price.
    /// </summary>
    public void BuyPack1()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);


        if (Singleton<ABTestsController>.inst.IsNewSegment1(ABTestsController.ABTests.Pack1Hints3))
        {
            Singleton<InAppController>.inst.BuyItem(InAppController.InAppItem.HintsPack1_1, ParseBuy);
            // The click is recorded as soon as BuyItem is called, whatever the purchase outcome
            // turns out to be.
            Singleton<AnalyticsController>.inst.RegisterPurchaseClick(InAppController.InAppItem.HintsPack1_1.ToString());

        }
        else
        {
            Singleton<InAppController>.inst.BuyItem(InAppController.InAppItem.HintsPack1, ParseBuy);
            Singleton<AnalyticsController>.inst.RegisterPurchaseClick(InAppController.InAppItem.HintsPack1.ToString());
        }
    }

    public void BuyPack2()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<InAppController>.inst.BuyItem(InAppController.InAppItem.HintsPack2, ParseBuy);
        Singleton<AnalyticsController>.inst.RegisterPurchaseClick(InAppController.InAppItem.HintsPack2.ToString());
    }

    public void BuyPack3()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<InAppController>.inst.BuyItem(InAppController.InAppItem.HintsPack3, ParseBuy);
        Singleton<AnalyticsController>.inst.RegisterPurchaseClick(InAppController.InAppItem.HintsPack3.ToString());
    }

    public void BuyPack4()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<InAppController>.inst.BuyItem(InAppController.InAppItem.HintsPack4, ParseBuy);
        Singleton<AnalyticsController>.inst.RegisterPurchaseClick(InAppController.InAppItem.HintsPack4.ToString());
    }

    public void BuyInfHints()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<InAppController>.inst.BuyItem(InAppController.InAppItem.HintsPackUnlim, ParseBuy);
        Singleton<AnalyticsController>.inst.RegisterPurchaseClick(InAppController.InAppItem.HintsPackUnlim.ToString());
    }

    /// <summary>
    /// Credits VideoHints hints and marks the video hint as taken, which starts the cooldown that
    /// Update displays. The ".1" event fires only when the stored video_hint_count equals exactly
    /// 1; that value is read here but not written in this class.
    /// </summary>
    private void GiveFreeHint()
    {
        Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(BuildConfigurator.Instance.Hints.VideoHints);
        Singleton<PlayerProgressManager>.inst.TakeVideoHint();
        // With hints now above zero, this redraw hides the video button before the shop closes.
        OnShow();
        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "VideoHintTaked");
        if (PlayerPrefs.GetInt("video_hint_count") == 1)
        {
            Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "VideoHintTaked.1");
        }
        Back();
    }

    /// <summary>
    /// The callback receives loaded and success. A loaded ad credits hints only when it finishes
    /// successfully. An ad that failed to load still credits them when the device reports network
    /// reachability, and logs VideoHintFailed; with no network, only the no-internet popup appears.
    /// </summary>
    public void GetVideoHint()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        Singleton<AdsController>.inst.ShowVideoAd((loaded, success) =>
        {
            if (loaded)
            {
                if (success)
                {
                    GiveFreeHint();

                    // The test is >=, so each completed video at or beyond VideoTreasureCount
                    // reports the treasure event again, not just the first.
                    if (PlayerPrefs.GetInt("video_hint_count") >= Singleton<BuildTypeSettings>.inst.VideoTreasureCount)
                    {
                        Singleton<TreasuryController>.inst.ReportEvent(TreasuryController.TreasureEventType.VideoViewsCompleted);
                    }
                }
            }
            else
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "VideoHintFailed");
                    GiveFreeHint();
                }
                else
                {
                    PopUp.inst.PopupInfo(Singleton<Localization>.inst["util_noInternet"]);
                }
            }
        });

        // Logged after ShowVideoAd returns, whatever the ad outcome.
        Singleton<AnalyticsController>.inst.RegisterEvent(AnalyticsController.EventGroup.Game, "VideoHintTry");
    }

    /// <summary>
    /// The lambda maps each restored product to its unlock; OfferPack4 grants both the master pack
    /// and ad removal, and any other item is ignored. The returned flag picks the popup, and the
    /// success popup is given Refill as its callback.
    /// </summary>
    public void RestorePurchases()
    {
        Singleton<AudioController>.inst.PlaySound(SoundType.ButtonClick);

        bool purchaseFinded = Singleton<InAppController>.inst.RestorePurchases((item) =>
        {
            switch (item)
            {
                case InAppItem.HintsPackUnlim:
                    Singleton<PlayerProgressManager>.inst.SetUnlimitedHints();
                    break;
                case InAppItem.MasterPack1:
                    Singleton<PlayerProgressManager>.inst.SetMasterPackUnlocked();
                    break;
                case InAppItem.OfferPack1:
                    Singleton<PlayerProgressManager>.inst.SetRemovedAds();
                    break;
                case InAppItem.OfferPack2:
                    Singleton<PlayerProgressManager>.inst.SetMasterPackUnlocked();
                    break;
                case InAppItem.OfferPack3:
                    Singleton<PlayerProgressManager>.inst.SetUnlimitedHints();
                    break;
                case InAppItem.OfferPack4:
                    Singleton<PlayerProgressManager>.inst.SetMasterPackUnlocked();
                    Singleton<PlayerProgressManager>.inst.SetRemovedAds();
                    break;
                default:
                    break;
            }
        });

        if (purchaseFinded)
        {
            Singleton<PopUp>.inst.PopupInfo(Localization.GetText("settings_purchasesRestored"), Refill);
        }
        else
        {
            Singleton<PopUp>.inst.PopupInfo(Localization.GetText("util_requestError"));
        }
    }

    /// <summary>
    /// Shows ∞ for unlimited hints, otherwise the count, and refreshes the game view's counter so
    /// both displays agree.
    /// </summary>
    void UpdateHintsCount()
    {
        if (Singleton<PlayerProgressManager>.inst.IsUnlimitedHints)
        {
            hintsText.text = "∞";
        }
        else
        {
            hintsText.text = Singleton<PlayerProgressManager>.inst.GetHintsAvalible().ToString();
        }

        Singleton<GameView>.inst.HintsCountTextUpdate();
    }

    /// <summary>
    /// On success the product decides the reward, and an item not listed returns before Refill,
    /// analytics or sync. Restored purchases skip RegisterPurchase but still refill and call
    /// SendIAP. Failures show an error popup unless the user cancelled.
    /// </summary>
    private void ParseBuy(bool success, InAppController.PurchaseResultData result)
    {
        if (success)
        {

            var settings = BuildConfigurator.Instance.Hints;

            switch (result.Item)
            {
                case InAppItem.HintsPack1:
                    Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(settings.GetHintsCount(InAppItem.HintsPack1));
                    break;
                case InAppItem.HintsPack2:
                    Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(settings.GetHintsCount(InAppItem.HintsPack2));
                    break;
                case InAppItem.HintsPack3:
                    Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(settings.GetHintsCount(InAppItem.HintsPack3));
                    break;
                case InAppItem.HintsPack4:
                    Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(settings.GetHintsCount(InAppItem.HintsPack4));
                    break;
                case InAppItem.HintsPackUnlim:
                    Singleton<PlayerProgressManager>.inst.SetUnlimitedHints();
                    break;
                  // The A/B pack-1 variant, credited with its own configured count.
                  case InAppItem.HintsPack1_1:
                Singleton<PlayerProgressManager>.inst.IncreaseHintsAvailible(settings.GetHintsCount(InAppItem.HintsPack1_1));
                break;
                default:
                    return;
            }

            Refill();

            if (!result.Restored)
            {
                Singleton<AnalyticsController>.inst.RegisterPurchase(result.TransactionId, result.Item.ToString(), result.Item.ToString(), result.Info.PriceInt, result.Info.PriceFloat, result.Receipt, result.Signature, result.Info.StoreId());
            }
            Singleton<SyncController>.inst.SendIAP();
        }
        else
        {
            if (result.FailureReason != PurchaseFailureReason.UserCancelled)
            {
                PopUp.inst.PopupInfo(Localization.GetText("util_requestError"));
            }
        }
    }

    /// <summary>
    /// Waits 1 s, then pulses the gift image every 5.4 s without end. Only StopCoroutine in OnShow
    /// or deactivating the object ends it, which is why OnShow restarts it on each show.
    /// </summary>
    IEnumerator AnimateOfferBtn()
    {
        yield return new WaitForSeconds(1f);

        while (true)
        {
            LeanTween.scale(giftImage.rectTransform, new Vector2(1f, SCALE), SCALE_TIME).setLoopPingPong(2);

            yield return new WaitForSeconds(5.4f);
        }
    }

    /// <summary>
    /// Activation comes before OnShow so its activeInHierarchy check passes and the offer animation
    /// can start.
    /// </summary>
    public void Show() {
        gameObject.SetActive(true);
        OnShow();
        Singleton<OfferPopup>.inst.ShowPopupWithCheck();
        Singleton<AnalyticsController>.inst.RegisterScreenView("Shop");
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reads activeSelf, so a shop under an inactive parent still counts as active.
    /// </summary>
    public bool isActive() {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Returns to whatever ViewManager recorded as the previous view.
    /// </summary>
    public void Back() {
        ViewManager.inst.Back();
    }
}
