// Plain stand-in for the store (billing) plug-in, written for this project: it talks to no market
// and charges nothing. Like the real service it answers on a later frame, never inside the call,
// and it answers every purchase as cancelled (unpaid) unless a test has set SoomlaStore.AnswersPaid.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Soomla.Store
{
    /// <summary>
    /// The catalogue the store sells from.
    /// </summary>
    public interface IStoreAssets
    {
        VirtualGood[] GetGoods();
    }

    /// <summary>
    /// Anything the store knows by an item id.
    /// </summary>
    public abstract class VirtualItem
    {
        public string Name;
        public string ItemId;

        public override string ToString()
        {
            return GetType().Name + " " + ItemId;
        }
    }

    /// <summary>
    /// How an item is paid for.
    /// </summary>
    public abstract class PurchaseType
    {
    }

    /// <summary>
    /// Paid for with real money through the market, as the market item.
    /// </summary>
    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem;

        public PurchaseWithMarket(string productId, double price)
        {
            MarketItem = new MarketItem(productId, price);
        }
    }

    /// <summary>
    /// A product as the market sells it; MarketPriceAndCurrency is filled in by RefreshInventory.
    /// </summary>
    public class MarketItem
    {
        public string ProductId;
        public double Price;
        public string MarketPriceAndCurrency;

        public MarketItem(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }

        public override string ToString()
        {
            return "MarketItem " + ProductId;
        }
    }

    /// <summary>
    /// An item that can be bought.
    /// </summary>
    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
        {
            Name = name;
            ItemId = itemId;
            PurchaseType = purchaseType;
        }
    }

    /// <summary>
    /// A good the user owns a number of.
    /// </summary>
    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }

        public int GetBalance()
        {
            return StoreInventory.GetItemBalance(ItemId);
        }
    }

    /// <summary>
    /// A good bought once and owned for good.
    /// </summary>
    public class LifetimeVG : VirtualGood
    {
        public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }

    /// <summary>
    /// A currency of the app; this stand-in sells none.
    /// </summary>
    public class VirtualCurrency : VirtualItem
    {
    }

    /// <summary>
    /// The store's answers; each is raised only when set, read at the time it is raised.
    /// </summary>
    public static class StoreEvents
    {
        public static Action OnSoomlaStoreInitialized;
        public static Action<int> OnUnexpectedStoreError;
        public static Action<PurchasableVirtualItem> OnItemPurchaseStarted;
        public static Action<PurchasableVirtualItem, string> OnItemPurchased;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
        public static Action<PurchasableVirtualItem> OnMarketRefund;
        public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
        public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
        public static Action<bool> OnRestoreTransactionsFinished;
    }

    /// <summary>
    /// The store: it takes its goods from the catalogue and answers through StoreEvents on a later
    /// frame.
    /// </summary>
    public static class SoomlaStore
    {
        private const string Tag = "SOOMLA SoomlaStore";

        /// <summary>
        /// When true, purchases are answered as paid. Only tests set it, by their own call; no
        /// start, setting or scene of the app does.
        /// </summary>
        public static bool AnswersPaid;

        private static readonly List<VirtualGood> goods = new List<VirtualGood>();
        private static readonly Dictionary<string, int> balances = new Dictionary<string, int>();
        private static SoomlaStoreAnswers answers;

        public static bool Initialized { get; private set; }

        /// <summary>
        /// Takes the goods from the catalogue; OnSoomlaStoreInitialized follows on a later frame.
        /// </summary>
        public static void Initialize(IStoreAssets storeAssets)
        {
            Initialized = true;
            goods.Clear();
            goods.AddRange(storeAssets.GetGoods());

            Debug.Log(Tag + ": Initialized with " + goods.Count + " goods");

            Answer(() =>
            {
                if (StoreEvents.OnSoomlaStoreInitialized != null)
                {
                    StoreEvents.OnSoomlaStoreInitialized();
                }
            });
        }

        /// <summary>
        /// There is no billing service to start; only logs.
        /// </summary>
        public static void StartIabServiceInBg()
        {
            Debug.Log(Tag + ": StartIabServiceInBg");
        }

        /// <summary>
        /// Answers OnMarketItemsRefreshFinished with the market item of each good bought through
        /// the market, its price text made from its price, e.g. "$1.99".
        /// </summary>
        public static void RefreshInventory()
        {
            Answer(() =>
            {
                var marketItems = new List<MarketItem>();
                foreach (VirtualGood good in goods)
                {
                    var purchaseWithMarket = good.PurchaseType as PurchaseWithMarket;
                    if (purchaseWithMarket != null && purchaseWithMarket.MarketItem != null)
                    {
                        MarketItem marketItem = purchaseWithMarket.MarketItem;
                        marketItem.MarketPriceAndCurrency = "$" + marketItem.Price.ToString("0.00", CultureInfo.InvariantCulture);
                        marketItems.Add(marketItem);
                    }
                }

                if (StoreEvents.OnMarketItemsRefreshFinished != null)
                {
                    StoreEvents.OnMarketItemsRefreshFinished(marketItems);
                }
            });
        }

        /// <summary>
        /// Answers OnRestoreTransactionsFinished(true); there is nothing to restore.
        /// </summary>
        public static void RestoreTransactions()
        {
            Answer(() =>
            {
                if (StoreEvents.OnRestoreTransactionsFinished != null)
                {
                    StoreEvents.OnRestoreTransactionsFinished(true);
                }
            });
        }

        /// <summary>
        /// Forgets the goods, balances and queued answers, clears every StoreEvents field and sets
        /// the store uninitialized and unpaid; tests call it between runs, as the store is global.
        /// </summary>
        public static void Reset()
        {
            goods.Clear();
            balances.Clear();

            if (answers != null)
            {
                answers.Clear();
                UnityEngine.Object.Destroy(answers.gameObject);
            }
            answers = null;

            Initialized = false;
            AnswersPaid = false;

            StoreEvents.OnSoomlaStoreInitialized = null;
            StoreEvents.OnUnexpectedStoreError = null;
            StoreEvents.OnItemPurchaseStarted = null;
            StoreEvents.OnItemPurchased = null;
            StoreEvents.OnMarketPurchaseCancelled = null;
            StoreEvents.OnCurrencyBalanceChanged = null;
            StoreEvents.OnMarketRefund = null;
            StoreEvents.OnGoodBalanceChanged = null;
            StoreEvents.OnMarketItemsRefreshFinished = null;
            StoreEvents.OnRestoreTransactionsFinished = null;
        }

        internal static VirtualGood FindGood(string itemId)
        {
            return goods.Find(x => x.ItemId == itemId);
        }

        internal static int GetBalance(string itemId)
        {
            int balance;
            return itemId != null && balances.TryGetValue(itemId, out balance) ? balance : 0;
        }

        internal static void SetBalance(string itemId, int balance)
        {
            balances[itemId] = balance;
        }

        /// <summary>
        /// Queues an answer for a later frame, on a hidden object kept across scene loads.
        /// </summary>
        internal static void Answer(Action answer)
        {
            if (answers == null)
            {
                var answersObject = new GameObject("SoomlaStoreAnswers");
                UnityEngine.Object.DontDestroyOnLoad(answersObject);
                answers = answersObject.AddComponent<SoomlaStoreAnswers>();
            }

            answers.Enqueue(answer);
        }
    }

    /// <summary>
    /// Buying goods and reading what the user owns.
    /// </summary>
    public static class StoreInventory
    {
        private const string Tag = "SOOMLA StoreInventory";

        /// <summary>
        /// Starts a purchase: OnItemPurchaseStarted, then OnMarketPurchaseCancelled with the balance
        /// left as it was; only when a test has set SoomlaStore.AnswersPaid is the good paid for:
        /// its balance becomes 1, with OnItemPurchased and OnGoodBalanceChanged.
        /// </summary>
        public static void BuyItem(string itemId, string payload)
        {
            VirtualGood good = SoomlaStore.FindGood(itemId);
            bool paid = SoomlaStore.AnswersPaid;
            Debug.Log(Tag + ": BuyItem " + itemId + (paid ? " (answered paid)" : " (answered cancelled)"));

            SoomlaStore.Answer(() =>
            {
                if (StoreEvents.OnItemPurchaseStarted != null)
                {
                    StoreEvents.OnItemPurchaseStarted(good);
                }
            });

            if (!paid)
            {
                SoomlaStore.Answer(() =>
                {
                    if (StoreEvents.OnMarketPurchaseCancelled != null)
                    {
                        StoreEvents.OnMarketPurchaseCancelled(good);
                    }
                });
                return;
            }

            SoomlaStore.Answer(() =>
            {
                int amountAdded = 1 - SoomlaStore.GetBalance(itemId);
                SoomlaStore.SetBalance(itemId, 1);

                if (StoreEvents.OnItemPurchased != null)
                {
                    StoreEvents.OnItemPurchased(good, payload);
                }

                if (StoreEvents.OnGoodBalanceChanged != null)
                {
                    StoreEvents.OnGoodBalanceChanged(good, 1, amountAdded);
                }
            });
        }

        /// <summary>
        /// The number of the good the user owns; 0 for an unknown item id.
        /// </summary>
        public static int GetItemBalance(string itemId)
        {
            return SoomlaStore.GetBalance(itemId);
        }
    }

    /// <summary>
    /// Raises the store's queued answers from Update: those queued before the current frame, in
    /// order; answers queued while raising wait for the next frame.
    /// </summary>
    internal sealed class SoomlaStoreAnswers : MonoBehaviour
    {
        private readonly Queue<KeyValuePair<float, Action>> queue = new Queue<KeyValuePair<float, Action>>();

        /// <summary>
        /// Queues an answer, marked with the frame it was queued in; the frame's time stands for
        /// the frame, as it is the same all through a frame and grows from one to the next.
        /// </summary>
        public void Enqueue(Action answer)
        {
            queue.Enqueue(new KeyValuePair<float, Action>(Time.time, answer));
        }

        public void Clear()
        {
            queue.Clear();
        }

        private void Update()
        {
            while (queue.Count > 0 && queue.Peek().Key < Time.time)
            {
                queue.Dequeue().Value();
            }
        }
    }
}
