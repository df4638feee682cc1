/*
 * Links an IAPModel pack to a purchase. MakeHCTransaction creates an IAPTransactionImpl for the
 * pack's ProductID, watches its Result and starts it. The wasStarted flag blocks a second purchase
 * while one is pending. On success both reward slots are granted through ModelManager, and after
 * any result the transaction is disposed.
 */
using System;
using UniRx;

public class ShopItem
{
    private ITransaction ongoingTransaction;
    
    public IAPModel Model;
    private bool wasStarted;
        
    public ShopItem(IAPModel model)
    {
        Model = model;
    }

    public void MakeHCTransaction()
    {
        if (wasStarted == false)
        {
            wasStarted = true;
            ongoingTransaction = new IAPTransactionImpl(Model.ProductID);

            // Only results other than Ongoing reach the handler.
            ongoingTransaction.Result
                .Where(t => t != ETransactionResult.Ongoing)
                .Subscribe(HCTransactionResult);

            ongoingTransaction.Start();
        }
    }
    
    private void HCTransactionResult(ETransactionResult result)
    {
        if(wasStarted) {
            wasStarted = false;

            // Cancelled and Error grant nothing but still reach the disposal below.
            switch (result)
            {
                case ETransactionResult.Cancelled:
                case ETransactionResult.Error:
                    break;
                case ETransactionResult.Success:
                {
                    // Each slot is granted independently, and a slot of type none grants nothing.
                    // For example, VG1 diamond 100 with VG2 key 2 calls BuyDiamonds(100) and then
                    // BuyTickets(2).
                    switch (Model.VG1)
                    {
                        case GameProductType.diamond:
                            ModelManager.Instance.BuyDiamonds(Model.VG1Amount);
                            break;
                        case GameProductType.key:
                            ModelManager.Instance.BuyTickets(Model.VG1Amount);
                            break;
                    }

                    switch (Model.VG2)
                    {
                        case GameProductType.diamond:
                            ModelManager.Instance.BuyDiamonds(Model.VG2Amount);
                            break;
                        case GameProductType.key:
                            ModelManager.Instance.BuyTickets(Model.VG2Amount);
                            break;
                    }
                }
                    break;
            }
        }

        // Disposing unsubscribes the transaction from IapManager's events, so later purchases of
        // the same product no longer reach it.
        ongoingTransaction.Dispose();
        ongoingTransaction = null;
    }
}
