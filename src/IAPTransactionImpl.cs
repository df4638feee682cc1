/*
 * Represents one store purchase as an ITransaction. The constructor subscribes to IapManager's
 * three purchase events. Start raises the manager's transaction lock and asks it to buy the
 * product. The first event whose ID matches this product sets Result and releases the lock.
 * Dispose detaches the handlers from the singleton and must be called once the result is known.
 */
using System;
using UniRx;
using UnityEngine;

public class IAPTransactionImpl : IDisposable, ITransaction
{
    public IAPTransactionImpl(string id)
    {
        productID = id;
        Result = new ReactiveProperty<ETransactionResult>();
        IapManager.Instance.WhenPurchaseSucceed += OnWhenPurchaseSucceed;
        IapManager.Instance.WhenPurchaseFailed += OnWhenPurchaseFailed;
        IapManager.Instance.WhenPurchaseCancelled += OnWhenPurchaseCancelled;
    }

    public ReactiveProperty<ETransactionResult> Result { get; private set; }
    private string productID { get; set; }

    public event Action<ITransaction> RequestTransactionStart;

    public void Dispose()
    {
        IapManager.Instance.WhenPurchaseSucceed -= OnWhenPurchaseSucceed;
        IapManager.Instance.WhenPurchaseFailed -= OnWhenPurchaseFailed;
        IapManager.Instance.WhenPurchaseCancelled -= OnWhenPurchaseCancelled;
    }

    public void Start()
    {
        // The lock is raised before the purchase call, because InitializePurchase can fail
        // synchronously and fire WhenPurchaseFailed at once.
        IapManager.Instance.TransactionLock.Value = true;
        IapManager.Instance.InitializePurchase(productID);
    }

    private void OnWhenPurchaseSucceed(string k)
    {
        // Events for other product IDs are ignored, since every live transaction receives every
        // event.
        if (k == productID)
        {
            IapManager.Instance.TransactionLock.Value = false;
            Result.Value = ETransactionResult.Success;
        }
    }

    private void OnWhenPurchaseFailed(string k)
    {
        if (k == productID)
        {
            IapManager.Instance.TransactionLock.Value = false;
            Result.Value = ETransactionResult.Error;
            // Any matching failure, including an unavailable product or a repeated transaction ID,
            // also raises the manager's no-internet event.
            IapManager.Instance.OnNoInternetConnection();
        }
    }

    private void OnWhenPurchaseCancelled(string k)
    {
        if (k == productID)
        {
            IapManager.Instance.TransactionLock.Value = false;
            Result.Value = ETransactionResult.Cancelled;
        }
    }
}
