/*
 * Wraps Unity IAP for a fixed catalog of hint and offer packs. Start and every Update call
 * InitializePurchasing until the store is connected or a connection is in progress. It registers
 * each item under the bundle-based ID, plus a Tizen ID where one is set. BuyItem and the Apple
 * branch of RestorePurchases store a single pending handler. The store listener methods
 * ProcessPurchase and OnPurchaseFailed deliver results through CallPurchaseCallback, which clears
 * that handler before calling it. ParceReceipt turns each store's receipt format into a receipt
 * string and an optional signature string for the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviNor.PlatformUtils;
using UnityEngine;
using UnityEngine.Purchasing;

public class InAppController : Singleton<InAppController>, IStoreListener
{
    /// <summary>
    /// Static, so every instance shares the store connection; IsInitialized needs both fields set.
    /// </summary>
    private static IStoreController storeController;
    private static IExtensionProvider storeExtensionProvider;

    /// <summary>
    /// The only pending result handler; a new BuyItem or RestorePurchases replaces whatever was
    /// waiting.
    /// </summary>
    private Action<bool, PurchaseResultData> purchaseCallback;
    /// <summary>
    /// Every InAppItem has an entry here; NoItem maps to null, and every loop over the values skips
    /// it.
    /// </summary>
    private Dictionary<InAppItem, InAppItemInfo> itemsInfoDictionary;

	public event Action<bool> OnInAppsInitialized;
	
	/// <summary>
	/// True from the Initialize request until OnInitialized or OnInitializeFailed runs, so that a
	/// second initialization is not started.
	/// </summary>
	public bool IsInitializing {get; private set;}

	public bool IsInitialized
	{
		get { return storeController != null && storeExtensionProvider != null; }
	}

    #region Buying

    /// <summary>
    /// Outer shape of the Unity IAP receipt: the store name plus that store's payload, which for
    /// Google Play and Tizen is itself JSON.
    /// </summary>
    private class ReceiptDO
	{
		public string Store;
		public string Payload;
	}

	private class GooglePayloadDO
	{
		public string json;
		public string signature;
	}

	private class AmazonPayloadDO
	{
		public string receiptId;
		public string userId;
	}

    private class TizenPayloadDO
    {
        public TizenPayloadJsonDO json;
    }

    private class TizenPayloadJsonDO
    {
        public string purchase_id;
        public string param1;
        public string param2;
        public string param3;
        public string param4;
        public string param5;
    }

    /// <summary>
    /// HintsPack1 has value 0, so default(InAppItem) is HintsPack1, not NoItem.
    /// </summary>
    public enum InAppItem
    {
        NoItem = -1,
        HintsPack1 = 0,
        HintsPack2,
        HintsPack3,
        HintsPack4,
        HintsPackUnlim,
        MasterPack1,
        OfferPack1,
        OfferPack2,
        OfferPack3,
        OfferPack4,
        HintsPack1_1

    };

	#endregion

    /// <summary>
    /// The catalog is filled here with fixed IDs, types and prices. LocalizedPrice and
    /// LocalizedTitle are set later, in OnInitialized. HintsPack1_1 has no TizenId, so it is
    /// registered without a Tizen mapping.
    /// </summary>
    public InAppController()
    {
        itemsInfoDictionary = new Dictionary<InAppItem, InAppItemInfo>
        {
            {InAppItem.NoItem, null},
            {
                InAppItem.HintsPack1,
                new InAppItemInfo
                {
                    StoreShortId = ".hints.pack1",
                    TizenId = "000000601122",
                    Type = ProductType.Consumable,
                    PriceInt = 199,
                    PriceFloat = 1.99f,
                    DefaultPrice = "$1.99"
                }
            },
            {
                InAppItem.HintsPack2,
                new InAppItemInfo
                {
                    StoreShortId = ".hints.pack2",
                    TizenId = "000000601123",
                    Type = ProductType.Consumable,
                    PriceInt = 399,
                    PriceFloat = 3.99f,
                    DefaultPrice = "$3.99"
                }
            },
            {
                InAppItem.HintsPack3,
                new InAppItemInfo
                {
                    StoreShortId = ".hints.pack3",
                    TizenId = "000000601124",
                    Type = ProductType.Consumable,
                    PriceInt = 599,
                    PriceFloat = 5.99f,
                    DefaultPrice = "$5.99"
                }
            },
            {
                InAppItem.HintsPack4,
                new InAppItemInfo
                {
                    StoreShortId = ".hints.pack4",
                    TizenId = "000000601125",
                    Type = ProductType.Consumable,
                    PriceInt = 1499,
                    PriceFloat = 14.99f,
                    DefaultPrice = "$14.99"
                }
            },
            {
                InAppItem.HintsPackUnlim,
                new InAppItemInfo
                {
                    StoreShortId = ".hints.unlimited_pack",
                    TizenId = "000000601126",
                    Type = ProductType.NonConsumable,
                    PriceInt = 1999,
                    PriceFloat = 19.99f,
                    DefaultPrice = "$19.99"
                }
            },
            {
                InAppItem.MasterPack1,
                new InAppItemInfo
                {
                    StoreShortId = ".master.pack1",
                    TizenId = "000000601127",
                    Type = ProductType.NonConsumable,
                    PriceInt = 199,
                    PriceFloat = 1.99f,
                    DefaultPrice = "$1.99"
                }
            },
            {
                InAppItem.OfferPack1,
                new InAppItemInfo
                {
                    StoreShortId = ".offers.pack1",
                    TizenId = "000000601128",
                    Type = ProductType.NonConsumable,
                    PriceInt = 199,
                    PriceFloat = 1.99f,
                    DefaultPrice = "$1.99"
                }
            },
            {
                InAppItem.OfferPack2,
                new InAppItemInfo
                {
                    StoreShortId = ".offers.pack2",
                    TizenId = "000000601129",
                    Type = ProductType.NonConsumable,
                    PriceInt = 299,
                    PriceFloat = 2.99f,
                    DefaultPrice = "$2.99"
                }
            },
            {
                InAppItem.OfferPack3,
                new InAppItemInfo
                {
                    StoreShortId = ".offers.pack3",
                    TizenId = "000000601130",
                    Type = ProductType.NonConsumable,
                    PriceInt = 1599,
                    PriceFloat = 15.99f,
                    DefaultPrice = "$15.99"
                }
            },
            {
                InAppItem.OfferPack4,
                new InAppItemInfo
                {
                    StoreShortId = ".offers.pack4",
                    TizenId = "000000601131",
                    Type = ProductType.NonConsumable,
                    PriceInt = 199,
                    PriceFloat = 1.99f,
                    DefaultPrice = "$1.99"
                }
            },
            {
                InAppItem.HintsPack1_1,
                new InAppItemInfo
                {
                    StoreShortId = ".hints.pack1.1",
                    TizenId = null,
                    Type = ProductType.Consumable,
                    PriceInt = 199,
                    PriceFloat = 1.99f,
                    DefaultPrice = "$1.99"
                }
            },
        };
    }

    void Start()
    {
        InitializePurchasing();
    }

    /// <summary>
    /// Runs every frame. Initialization is therefore retried once the internet is available or
    /// after a failure, and the guards return at once while it is connected or pending.
    /// </summary>
    void Update()
    {
        InitializePurchasing();
    }

    /// <summary>
    /// Each non-null entry is registered under its full StoreId for Google Play, Apple App Store
    /// and Amazon, and under its TizenId for the Tizen store when one is set. The answer arrives in
    /// OnInitialized or OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {
        if (this.IsInitialized
		    || this.IsInitializing)
			return;

        if (!Singleton<ApplicationController>.inst.IsInternetAvailable
		    || storeController != null)
			return;

        this.IsInitializing = true;

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (var info in itemsInfoDictionary.Values)
	    {
			if (info == null)
				continue;
			
            if (info.TizenId != null)
            {
                builder.AddProduct(info.StoreId(), info.Type,
                    new IDs()
                {
                    { info.StoreId(), GooglePlay.Name, AppleAppStore.Name, AmazonApps.Name },
                    { info.TizenId, TizenStore.Name },
                });
            }
            else
            {
                builder.AddProduct(info.StoreId(), info.Type,
                    new IDs()
                {
                    { info.StoreId(), GooglePlay.Name, AppleAppStore.Name, AmazonApps.Name }
				});

            }
	    }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Returns false when nothing was started, and then the callback will not hear from this
    /// request. A non-consumable that already has a receipt is reported at once as a restored
    /// success without opening the store. Otherwise InitiatePurchase starts a purchase, and its
    /// outcome comes later through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public bool BuyItem(InAppItem item, Action<bool, PurchaseResultData> callback)
    {
        if (item == InAppItem.NoItem || !IsInitialized)
            return false;

        try
        {
            var product = storeController.products.WithID(itemsInfoDictionary[item].StoreId());

            if (product != null)
            {
                if (product.definition.type == ProductType.NonConsumable && product.hasReceipt)
                {
                    this.purchaseCallback = callback;
                    CallPurchaseCallback(true, product.transactionID, item, null, null, PurchaseFailureReason.Unknown, true);
                    return true;
                }

                if (product.availableToPurchase)
                {
                    storeController.InitiatePurchase(product);
                    this.purchaseCallback = callback;
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            // Lookup or store exceptions are logged, and the method reports false.
            Debug.Log("BuyProduct: FAIL. Exception during purchase. " + e);
        }
        return false;
    }

    /// <summary>
    /// For Google Play, Amazon and Tizen builds, the current product list is scanned and callback
    /// runs for each non-consumable with a receipt before true is returned. On Apple builds,
    /// restored transactions arrive through ProcessPurchase. Other build types return false.
    /// </summary>
    public bool RestorePurchases(Action<InAppItem> callback)
    {
        if (!IsInitialized)
            return false;

        if (BuildConfigurator.Instance.CurrentBuildType == BuildConfigurator.BuildType.GooglePlay
            || BuildConfigurator.Instance.CurrentBuildType == BuildConfigurator.BuildType.Amazon
            || BuildConfigurator.Instance.CurrentBuildType == BuildConfigurator.BuildType.AmazonUnderground
            || BuildConfigurator.Instance.CurrentBuildType == BuildConfigurator.BuildType.Tizen)
        {
            foreach (var product in storeController.products.all)
            {
                var item = ItemById(product.definition.id);
                if (item == InAppItem.NoItem)
                    continue;
                if (product.definition.type == ProductType.NonConsumable
                    && product.hasReceipt
                    && product.receipt != null
                    && callback != null)
                {
                    callback(item);
                }
            }
            return true;
        }
        else
        if (BuildConfigurator.Instance.CurrentBuildType == BuildConfigurator.BuildType.AppleStore)
        {
            // The handler reinstalls itself on every call, because CallPurchaseCallback clears
            // purchaseCallback before invoking it. This way each restored transaction reaches
            // callback. It stays installed until a later BuyItem or RestorePurchases replaces it.
            Action<bool, PurchaseResultData> restorePurchasesCallback = null;
            restorePurchasesCallback = (result, data) =>
                {
                    if (callback != null)
                        callback(data.Item);
                    purchaseCallback = restorePurchasesCallback;
                };
            purchaseCallback = restorePurchasesCallback;
            // The completion flag is ignored; results are seen only through ProcessPurchase.
            storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(result => {});

            return true;
        }

        return false;
    }

    /// <summary>
    /// NoItem gives null.
    /// </summary>
    public InAppItemInfo GetItemInfo(InAppItem item)
    {
        return itemsInfoDictionary[item];
    }

    #region IStoreListener

    /// <summary>
    /// Called when Unity IAP is ready to make purchases.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensionProvider = extensions;

        // Store metadata is written into the shared catalog objects, so any InAppItemInfo already
        // handed out by GetItemInfo shows the localized price and title too.
        foreach (var product in storeController.products.all)
        {
            var info = ItemInfoById(product.definition.id);
            if (info != null)
            {
                info.LocalizedPrice = product.metadata.localizedPriceString;
                info.LocalizedTitle = product.metadata.localizedTitle;
            }
        }

        // Cleared before the event, so handlers see IsInitialized true and IsInitializing false.
        IsInitializing = false;
		if (OnInAppsInitialized != null)
		{
			OnInAppsInitialized(true);
		}
    }

    /// <summary>
    /// Called when Unity IAP encounters an unrecoverable initialization error.
    ///
    /// Note that this will not be called if Internet is unavailable; Unity IAP
    /// will attempt initialization until it becomes available.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // With the flag cleared, the next Update starts initialization again.
        IsInitializing = false;
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

		if (OnInAppsInitialized != null)
		{
			OnInAppsInitialized (false);
		}
	}

	/// <summary>
	/// Called when a purchase completes.
	/// May be called at any time after OnInitialized().
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
        // Receipt data is extracted before the pending handler is told of success. Returning
        // Complete tells Unity IAP the purchase is finished whether or not a handler was waiting.
        var item = ItemById(args.purchasedProduct.definition.id);
        string receipt;
        string signature;
        ParceReceipt(args.purchasedProduct.receipt, out receipt, out signature);
        CallPurchaseCallback(true, args.purchasedProduct.transactionID, item, receipt, signature, PurchaseFailureReason.Unknown, false);

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Called when a purchase fails.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        var item = ItemById(product.definition.id);
        Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                                product.definition.storeSpecificId, failureReason));

        // Failure carries the store's reason but no transaction ID or receipt.
        CallPurchaseCallback(false, null, item, null, null, failureReason, false);
    }

    #endregion

    #region Utility methods

    public class InAppItemInfo
    {
        public string StoreShortId;
        public string TizenId;
        public ProductType Type;
        public int PriceInt;
        public float PriceFloat;
        public string LocalizedPrice;
        public string LocalizedTitle;
        public string DefaultPrice;

        public string StoreId()
        {
            // Full product ID is the bundle identifier followed by the short ID, so bundle
            // "app.id" gives "app.id.hints.pack1". Store product IDs are matched against this
            // value.
            return BuildConfigurator.Instance.GetBundleId() + StoreShortId;
        }
    }

    /// <summary>
    /// Restored is true only for BuyItem's existing-receipt path; Receipt and Signature are null
    /// then and on failure.
    /// </summary>
    public class PurchaseResultData
    {
        public string TransactionId;
        public InAppItem Item;
        public InAppItemInfo Info;
        public string Receipt;
        public string Signature;
        public PurchaseFailureReason FailureReason;
        public bool Restored;
    }

    private void CallPurchaseCallback(bool success, string transactionId, InAppItem inAppItem, string receipt, string signature, PurchaseFailureReason failureReason, bool restored)
    {
        if (purchaseCallback == null)
            return;
        // Clearing first lets the handler install a new purchaseCallback, as the Apple restore
        // handler does, without it being wiped afterwards.
        var tempCallback = purchaseCallback;
        purchaseCallback = null;
        tempCallback(success, new PurchaseResultData
            {
                TransactionId = transactionId,
                Item = inAppItem,
                Info = itemsInfoDictionary[inAppItem],
                Receipt = receipt,
                Signature = signature,
                FailureReason = failureReason,
                Restored = restored
            });
    }

    /// <summary>
    /// Matches the full StoreId, and the null check skips NoItem. With no match, FirstOrDefault
    /// gives default(InAppItem), the value 0.
    /// </summary>
    private InAppItem ItemById(string itemId)
    {
        return itemsInfoDictionary.Keys.FirstOrDefault(item => itemsInfoDictionary[item] != null
                                             && itemsInfoDictionary[item].StoreId() == itemId);
    }

    private InAppItemInfo ItemInfoById(string itemId)
    {
        return itemsInfoDictionary.Values.FirstOrDefault(itemInfo => itemInfo != null
                                                     && itemInfo.StoreId() == itemId);
    }

    private void ParceReceipt(string jsonData, out string receipt, out string signature)
    {
        // Both outputs stay null for empty input, an unknown store or a payload that does not
        // deserialize.
        receipt = null;
        signature = null;

        if (String.IsNullOrEmpty(jsonData))
            return;

        var receiptObject = JsonFx.Json.JsonReader.Deserialize<ReceiptDO>(jsonData);
        if (receiptObject == null)
            return;

        // Apple's payload is used as the receipt as is, with no signature.
        if (receiptObject.Store == AppleAppStore.Name)
        {
            receipt = receiptObject.Payload;
        }
        else if (receiptObject.Store == GooglePlay.Name)
        {
            // Google Play's payload is a nested JSON string that carries the purchase data and its
            // signature.
            var googlePayload = JsonFx.Json.JsonReader.Deserialize<GooglePayloadDO>(receiptObject.Payload);
            if (googlePayload == null)
                return;
            receipt = googlePayload.json;
            signature = googlePayload.signature;
        }
        else if (receiptObject.Store == AmazonApps.Name)
        {
            // Amazon's receiptId becomes the receipt and userId goes in the signature slot.
            var amazonPayload = JsonFx.Json.JsonReader.Deserialize<AmazonPayloadDO>(receiptObject.Payload);
            if (amazonPayload == null)
                return;
            receipt = amazonPayload.receiptId;
            signature = amazonPayload.userId;
        }
        else if (receiptObject.Store == TizenStore.Name)
        {
            TizenPayloadDO payload = null;
            try
            {
                payload = JsonFx.Json.JsonReader.Deserialize<TizenPayloadDO>(receiptObject.Payload);
            }
            catch (Exception)
            {
                receipt = null;
                signature = null;
                return;
            }

            if (payload == null || payload.json == null)
                return;
            receipt = payload.json.purchase_id;
            // The signature becomes "param1=a&param2=b&param3=c&param4=d&param5=e" only when all
            // five params are non-empty; otherwise it is null.
            if (!String.IsNullOrEmpty(payload.json.param1)
                && !String.IsNullOrEmpty(payload.json.param2)
                && !String.IsNullOrEmpty(payload.json.param3)
                && !String.IsNullOrEmpty(payload.json.param4)
                && !String.IsNullOrEmpty(payload.json.param5))
            {
                signature = String.Format("param1={0}&param2={1}&param3={2}&param4={3}&param5={4}",
                    payload.json.param1, payload.json.param2, payload.json.param3, payload.json.param4, payload.json.param5);
            }
            else
            {
                signature = null;
            }
            
        }
    }

    #endregion
}
