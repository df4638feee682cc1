/*
 * Connects the game to Unity IAP. Init registers eight consumable products and starts store
 * initialization, with this object receiving the store callbacks as IStoreListener. Purchases
 * start through InitializePurchase. Outcomes leave through the WhenPurchaseSucceed,
 * WhenPurchaseFailed and WhenPurchaseCancelled events, which per-purchase transactions subscribe
 * to. ProcessPurchase screens repeated transaction IDs using the SavedTransactions list on the
 * game model. It then reports successes on an observable event for analytics observers. The store
 * controller is static and stays null until OnInitialized runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.IAP;
using Assets._CrimeStories._Scripts.Managers;
using static Assets._CrimeStories._Scripts.Managers.DeltaDNAManager;
using Assets._CrimeStories._Scripts.Observers.Events;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;

public class IapManager : ManagerBase, IStoreListener, IOnGetIAPConfig
{
    /// <summary>
    /// Maps the game's offer keys to store product IDs. The same map also defines ALL_PRODUCTS and
    /// GameProductTypes, and it is handed to IAPConfig in OnGetIAPConfig.
    /// </summary>
    public static readonly Dictionary<string, string> Offers = new Dictionary<string, string>()
    {
        {"Diamond_1", "cs_diamonds_1"},
        {"Diamond_2", "cs_diamonds_2"},
        {"Diamond_3", "cs_diamonds_3"},
        {"Diamond_4", "cs_diamonds_4"},
        {"Diamond_5", "cs_diamonds_5"},
        {"Key_1", "cs_tickets_1"},
        {"Key_2", "cs_tickets_2"},
        {"Key_3", "cs_tickets_3"}
    };

    /// <summary>
    /// A new product needs an entry in Offers, here and in GameProductTypes, or it won't be
    /// registered or categorized.
    /// </summary>
    private static readonly List<ProductDefinition> ALL_PRODUCTS = new List<ProductDefinition>
    {
        new ProductDefinition(Offers["Diamond_1"], ProductType.Consumable),
        new ProductDefinition(Offers["Diamond_2"], ProductType.Consumable),
        new ProductDefinition(Offers["Diamond_3"], ProductType.Consumable),
        new ProductDefinition(Offers["Diamond_4"], ProductType.Consumable),
        new ProductDefinition(Offers["Diamond_5"], ProductType.Consumable),
        new ProductDefinition(Offers["Key_1"], ProductType.Consumable),
        new ProductDefinition(Offers["Key_2"], ProductType.Consumable),
        new ProductDefinition(Offers["Key_3"], ProductType.Consumable)
    };
    
    /// <summary>
    /// Store product IDs not listed here resolve to GameProductType.none in GetProductType.
    /// </summary>
    private static readonly Dictionary<string, GameProductType> GameProductTypes =
        new Dictionary<string, GameProductType>()
        {
            {Offers["Diamond_1"], GameProductType.diamond},
            {Offers["Diamond_2"], GameProductType.diamond},
            {Offers["Diamond_3"], GameProductType.diamond},
            {Offers["Diamond_4"], GameProductType.diamond},
            {Offers["Diamond_5"], GameProductType.diamond},
            {Offers["Key_1"], GameProductType.key},
            {Offers["Key_2"], GameProductType.key},
            {Offers["Key_3"], GameProductType.key}
        };
    public System.Action<bool> ShowShopAction;
    public System.Action HideShopAction;
    /// <summary>
    /// Set true by IAPTransactionImpl.Start and back to false when a matching purchase event ends
    /// the transaction.
    /// </summary>
    public UniRx.ReactiveProperty<bool> TransactionLock = new UniRx.ReactiveProperty<bool>();

    public event Action<string> WhenPurchaseFailed;
    public event Action<string> WhenPurchaseCancelled;
    public event Action<string> WhenPurchaseSucceed;

    /// <summary>
    /// The empty default handler lets ReportPurchase invoke the event without a null check.
    /// </summary>
    [EventObservable(typeof(IPurchaseSucceed))]
    private event Action<GameProductType, PurchaseEventArgs> OnPurchaseSucceed = 
        (a, b) => { };

    [EventObservable(typeof(INoInternet))]
    private event Action NoInternetConnection = () => { };
    
    /// <summary>
    /// Null until OnInitialized; GetPrice and InitializePurchase rely on catching the resulting
    /// exception.
    /// </summary>
    private static IStoreController m_StoreController { get; set; } //provides interface for products and purchases
    private static IExtensionProvider m_StoreExtensionProvider { get; set; }
    public IAPConfig IAPConfig { get; private set; }
    public static IapManager Instance { get; private set; }

    public interface IPurchaseSucceed : IEventObserver
    {
        void OnPurchaseSucceed(GameProductType type, PurchaseEventArgs purchaseEvent);
    }

    public interface INoInternet : IEventObserver
    {
        void NoInternetConnection();
    }

    protected override void Awake()
    {
        
        // The bool argument is ignored; opening the shop passes HideShopAction to
        // InputManager.OnOpenWindow.
        ShowShopAction += b =>
        {
            InputManager.OnOpenWindow(HideShopAction);
        };

        HideShopAction += InputManager.OnCloseWindow;
        // Instance is assigned before base.Awake so it is available as early as possible to code
        // that reaches the singleton.
        Instance = this;

        base.Awake();
    }

    public override IEnumerator Init()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProducts(ALL_PRODUCTS);
        // Store initialization is asynchronous and finishes in OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);

        // Marked Initialized right away, so startup does not wait on the store. Both store
        // callbacks set the same state again.
        InitializationState.Value = EManagerInitState.Initialized;

        yield return null;
    }

    public string GetPrice(string iapName)
    {
        try
        {
            // Throws while the controller is null; the catch then returns the fallback label
            // "BUY".
            var p = m_StoreController.products.WithID(iapName);
            return p.metadata.localizedPriceString;
        }
        catch
        {
            return "BUY";
        }
    }

    public void InitializePurchase(string id)
    {
        try
        {
            var p = m_StoreController.products.WithID(id);

            // An unknown ID or an unavailable product is turned into an exception, so it takes the
            // same failure path as an uninitialized store.
            if (p != null && p.availableToPurchase)
            {
                m_StoreController.InitiatePurchase(p);
            }
            else
                throw new InvalidOperationException();
        }
        catch
        {
            // Raising WhenPurchaseFailed with the ID lets a waiting IAPTransactionImpl finish with
            // Error instead of staying open.
            Debug.LogErrorFormat(
                "Error while trying to initialize product id:{0} purchase. Product not availebla or null", id);

            WhenPurchaseFailed?.Invoke(id);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        InitializationState.Value = EManagerInitState.Initialized;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        InitializationState.Value = EManagerInitState.Initialized;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        // Every store failure reason, not only a user cancel, is reported as cancelled, so the
        // transaction ends with Cancelled.
        WhenPurchaseCancelled?.Invoke(i.definition.id);
        Debug.LogErrorFormat("Failed to buy product {0}, with reason {1}", i.definition.id, p);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // WhenPurchaseSucceed has subscribers only while an IAPTransactionImpl is alive to grant
        // the goods.
        if (WhenPurchaseSucceed != null)
        {
            // An ID counts as already seen when any saved entry contains it as a substring.
            if (ModelManager.Instance.Model.SavedTransactions == null ||
                !ModelManager.Instance.Model.SavedTransactions.Exists(x=>x.Contains(args.purchasedProduct.transactionID)))
            {
                if (ModelManager.Instance.Model.SavedTransactions == null)
                {
                    ModelManager.Instance.Model.SavedTransactions = new List<string>();
                }
                // The ID is recorded before goods are granted, so a repeated callback with the
                // same transaction takes the failed branch.
                ModelManager.Instance.Model.SavedTransactions.Add(args.purchasedProduct.transactionID);

                
                // Every subscriber gets the product ID and checks it against its own, so only the
                // matching transaction reacts.
                WhenPurchaseSucceed(args.purchasedProduct.definition.id);
                try
                {
                    // Analytics errors are logged and swallowed so the purchase still returns
                    // Complete.
                    ReportPurchase(args);
                } catch (Exception e)
                {
                    Debug.LogError("Problem with report purchase to analitics. Check Tenjin or DeltaDNA implementation. " + e.Message);
                }
                
            }
            else
            {
                // A repeated transaction is reported as failed. It still falls through to
                // Complete, so the store treats it as consumed.
                WhenPurchaseFailed(args.purchasedProduct.definition.id);
            }
        }
        else
        {
            // No transaction is there to deliver the goods, so the purchase stays pending with the store.
            return PurchaseProcessingResult.Pending;
        }

        Debug.Log("Send consume product to shop");
        
        // Complete tells Unity IAP the consumable was delivered.
        return PurchaseProcessingResult.Complete;
    }

    public void ReportPurchase(PurchaseEventArgs args)
    {
        OnPurchaseSucceed(GetProductType(args.purchasedProduct.definition.id), args);
    }

    private GameProductType GetProductType(string productId)
    {
        if(GameProductTypes.ContainsKey(productId))
            return GameProductTypes[productId];
        return GameProductType.none;
    }

    public void OnGetIAPConfig(IAPConfig iapConfig)
    {
        IAPConfig = iapConfig;
        // Hands the config the offer-key to product-ID map.
        IAPConfig.SetProductIds(Offers);
    }
    
    public void OnNoInternetConnection()
    {
        NoInternetConnection?.Invoke();
    }
}
