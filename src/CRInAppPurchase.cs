/*
 * Wraps the Soomla store for the rest of the app. RequestProducts initializes the store once and
 * routes its events into this component's public callbacks. Price, IsPurchased and DoPayment read
 * or act on the store inventory and on the market item list cached from the last refresh.
 * RestorePurshases swaps the store's restore handler for one call and then puts the previous
 * handler back. The underscore-prefixed methods take string messages and forward them to the same
 * callbacks, some after splitting them on slashes. The object survives scene loads, so its
 * handlers and cached list last for the life of the app.
 */
using Soomla;
using Soomla.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CRInAppPurchase : MonoBehaviour  
{	
    private bool isRequestProductsAccepted = false;
    
    /// <summary>
    /// Callers assign these delegates, and the store event handlers installed in RequestProducts
    /// invoke them.
    /// </summary>
    public Action OnRequestProductsFinished;
    public Action<string> OnRequestProductsError;
    public Action<string, bool> OnPaymentComplete;
    public Action<string> OnPaymentCancel;
    public Action<string, int, float> OnDownloadActive;
    public Action<string> OnDownloadFailed;

    private List<VirtualGood> goods;

    /// <summary>
    /// Filled by the market refresh handler; it starts empty so Price can search it before any
    /// refresh has happened.
    /// </summary>
    private List<MarketItem> marketItems = new List<MarketItem>();

    private void Awake()
    {
        // Keeps this component, and the store handlers whose lambdas capture it, alive across
        // scene changes.
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// Does nothing, and never calls the callback, until the store has been initialized through
    /// RequestProducts.
    /// </summary>
    public void RestorePurshases(Action<bool> onRestoreTransactionsFinished = null)
    {
        // Restore process is available after initialization only
        if (SoomlaStore.Initialized)
        {
            // The current handler is saved and put back once this restore reports, so the handler
            // installed by RequestProducts works again for later restores.
            Action<bool> savedEvent = StoreEvents.OnRestoreTransactionsFinished;
            StoreEvents.OnRestoreTransactionsFinished = (bool status) =>
            {
                Debug.Log("LB: OnRestoreTransactionsFinished in RestorePurshases => " + status);

                // Call full products verification
                if (onRestoreTransactionsFinished != null)
                {
                    onRestoreTransactionsFinished(status);
                }

                // Return default method when RestorePurshases procedure is finished
                StoreEvents.OnRestoreTransactionsFinished = savedEvent;
            };

            SoomlaStore.RestoreTransactions();
        }
    }

    /// <summary>
    /// The identifier list is not read. The first call initializes the store and installs every
    /// event handler, and later calls report completion at once.
    /// </summary>
    public void RequestProducts(List<string> productIdentifiers)
    {
        if (!SoomlaStore.Initialized)
        {
            SoomlaStore.Initialize(new LiveBook3dStore());
            SoomlaStore.StartIabServiceInBg();

            // Handlers are attached after Initialize is called; the initialized event then
            // triggers an inventory refresh.
            StoreEvents.OnSoomlaStoreInitialized = () =>
            {
                SoomlaStore.RefreshInventory();
            };

            StoreEvents.OnUnexpectedStoreError = (int code) =>
            {
                Debug.LogError("LB: OnUnexpectedStoreError => " + code);
            };

            StoreEvents.OnItemPurchaseStarted = (PurchasableVirtualItem item) =>
            {
                Debug.Log("LB: OnItemPurchaseStarted => " + item.ItemId);
            };

            StoreEvents.OnItemPurchased = (PurchasableVirtualItem item, string payload) =>
            {
                Debug.Log("LB: OnItemPurchased => " + item.ItemId + " - " + payload);
                // The payload is the product id, because DoPayment passes the same string as both
                // item id and payload.
                OnPaymentComplete(payload, true);

                GoogleAnalyticsV3.instance.LogItem("ID", item.Name, payload, string.Empty, 0, 1);
            };
            
            StoreEvents.OnMarketPurchaseCancelled = (PurchasableVirtualItem item) =>
            {
                OnPaymentCancel(item.ItemId);
            };

            StoreEvents.OnCurrencyBalanceChanged = (VirtualCurrency item, int newBalance, int amountAdded) =>
            {
                Debug.Log("LB: OnCurrencyBalanceChanged => " + item.ItemId + " - " + item + " - " + newBalance);
            };
			
			StoreEvents.OnMarketRefund = (PurchasableVirtualItem item) =>
			{
				Debug.Log("LB: OnMarketRefund => " + item.ItemId);
			};
			
			// A positive balance on any good also counts as a completed payment, so one purchase
			// can be reported here and again in OnItemPurchased.
			StoreEvents.OnGoodBalanceChanged = (VirtualGood item, int balance, int amountAdded) => 
			{
				if (item.GetBalance() > 0) 
                {
                    OnPaymentComplete(item.ItemId, true);
                }
			};
			
			StoreEvents.OnMarketItemsRefreshFinished = (List<MarketItem> list) =>
			{
				Debug.Log("LB: OnMarketItemsRefreshFinished => " + list.Count);

				// Replaces the cache that Price searches, then signals that products are ready.
				marketItems = list;

                OnRequestProductsFinished();
			};

			StoreEvents.OnRestoreTransactionsFinished = (bool x) =>
			{
				Debug.Log("LB: OnRestoreTransactionsFinished => " + x);

				// A successful restore also signals that products are ready; a failed one reports
				// nothing.
				if (x) {
					OnRequestProductsFinished();	
				}
			};
        }
        else
        {
            OnRequestProductsFinished();
        }
    }

    /// <summary>
    /// Returns true as soon as the purchase is started; the outcome arrives later through the
    /// purchase or cancel handlers.
    /// </summary>
    public bool DoPayment(string productIdentifier)
    {
        StoreInventory.BuyItem(productIdentifier, productIdentifier);
        return true;
    }

    public bool IsPurchased(string productIdentifier)
    {
        bool isPurchased = false;
        
        // Owned means a balance above zero in the local store inventory.
        isPurchased = StoreInventory.GetItemBalance(productIdentifier) > 0;

        return isPurchased;
    }

    public string Price(string productIdentifier)
    {
        // Falls back to "$" when the product is missing from the cached list or has no price text,
        // for example before the first refresh.
        string price = "$";

        MarketItem item = marketItems.Find((x) => { return x.ProductId == productIdentifier; });

        Debug.Log("Market items count -> " + marketItems.Count + " finded item -> " + item);

        if (item == null) {
            Debug.LogError("Can't find item with product id -> " + productIdentifier);
        }
        else if (!string.IsNullOrEmpty(item.MarketPriceAndCurrency))
        {
            price = item.MarketPriceAndCurrency;
        }

        return price;
    }

    /// <summary>
    /// Sets the flag and forwards to OnRequestProductsFinished; the message text is not read.
    /// </summary>
    public void _OnRequestProductsFinished(string message)
    {
        isRequestProductsAccepted = true;

        if (OnRequestProductsFinished != null)
        {
            OnRequestProductsFinished();
        }
    }

    public void _OnRequestProductsError(string errorText)
    {
        if (OnRequestProductsError != null)
        {
            OnRequestProductsError(errorText);
        }
    }

    public void _OnPaymentEvent(string message)
    {
        // Expects productId/state/transactionState/isRestore. For example, "book1/1/2/False"
        // reports book1 as completed and not restored, and "book1/0/0/False" reports a cancel. A
        // message with fewer than four parts throws.
        List<string> values = message.Split('/').ToList<string>();

        string productId = values[0];
        int state = Convert.ToInt32(values[1]);
        int transactionState = Convert.ToInt32(values[2]);
        bool isRestore = Convert.ToBoolean(values[3]);

        // A negative transaction state, or a missing listener, reports nothing.
        if (transactionState > 0 && OnPaymentComplete != null)
        {
            OnPaymentComplete(productId, isRestore);
        }
        else if (transactionState == 0 && OnPaymentCancel != null)
        {
            OnPaymentCancel(productId);
        }
    }

    /// <summary>
    /// Expects "productId/contentLength/percent", e.g. "book1/2048/0.5"; the percent is read with
    /// a dot, whatever the device's culture.
    /// </summary>
    public void _OnDownloadActive(string message)
    {
        List<string> values = message.Split('/').ToList<string>();

        string productId = values[0];
        int contentLen = Convert.ToInt32(values[1]);
        float percent = Convert.ToSingle(values[2], System.Globalization.CultureInfo.InvariantCulture);

        if (OnDownloadActive != null)
        {
            OnDownloadActive(productId, contentLen, percent);
        }
    }

    public void _OnDownloadFailed(string productIdentifier)
    {
        if (OnDownloadFailed != null)
        {
            OnDownloadFailed(productIdentifier);
        }
    }
}
