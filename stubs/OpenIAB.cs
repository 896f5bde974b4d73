// Stand-in for the OpenIAB billing plugin (OnePF). Billing is not rebuilt: it answers unpaid. The
// inventory holds no purchase and a purchase fails, unless code among the tests sets purchaseAnswer.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF {
    public class Purchase {
        public Purchase(string sku) { Sku = sku; }
        public string Sku { get; private set; }
        public override string ToString() { return "Purchase " + Sku; }
    }

    public class Inventory {
        readonly List<Purchase> _purchases;
        internal Inventory(List<Purchase> purchases) { _purchases = new List<Purchase>(purchases); }

        public Purchase GetPurchase(string sku) {
            return _purchases.Find(p => p.Sku == sku);
        }

        public override string ToString() { return "Inventory of " + _purchases.Count + " purchases"; }
    }

    public static class OpenIABEventManager {
        public static event Action billingSupportedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;

        internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
        internal static void InventoryQueried(Inventory i) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(i); }
        internal static void PurchaseSucceeded(Purchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
        internal static void PurchaseFailed(int code, string message) { if (purchaseFailedEvent != null) purchaseFailedEvent(code, message); }

        internal static void Reset() {
            billingSupportedEvent = null;
            queryInventorySucceededEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
        }
    }

    public static class OpenIAB {
        /// <summary>The billing service's answer to a purchase of a sku; null: the purchase fails.</summary>
        public static Func<string, Purchase> purchaseAnswer = Unpaid;

        static readonly List<Purchase> _owned = new List<Purchase>();

        static Purchase Unpaid(string sku) { return null; }

        /// <summary>
        /// Billing is always reported as supported here; OpenIAB takes options in init and can
        /// report that billing is not supported.
        /// </summary>
        public static void init() { Engine.Later(OpenIABEventManager.BillingSupported); }

        public static void queryInventory() {
            // The inventory lists only what was bought since Reset, not what the store holds.
            Engine.Later(() => OpenIABEventManager.InventoryQueried(new Inventory(_owned)));
        }

        public static void purchaseProduct(string sku) {
            Console.WriteLine("[billing] purchase of " + sku + " asked");
            Engine.Later(() => {
                var p = purchaseAnswer(sku);
                if (p == null) {
                    OpenIABEventManager.PurchaseFailed(-1005, "purchase of " + sku + " not paid");
                    return;
                }
                _owned.Add(p);
                OpenIABEventManager.PurchaseSucceeded(p);
            });
        }

        internal static void Reset() {
            purchaseAnswer = Unpaid;
            _owned.Clear();
            OpenIABEventManager.Reset();
        }
    }
}
