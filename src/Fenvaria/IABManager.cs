/*
 * Turns the OpenIAB billing events into one notify event. Start subscribes the handlers before
 * initialising, so the billing-supported answer is caught; that answer starts an inventory query,
 * whose result is kept in inventory and then announced. Purchase records the SKU before buying,
 * because the failure callback carries only an error code and a message, while success takes the
 * SKU from the purchase itself. OnDestroy removes the same handlers from the static events.
 */
using System;
using UnityEngine;
using OnePF;

namespace Fenvaria {
/// <summary>
/// In-app billing over OpenIAB: refreshes the inventory on start and makes purchases.
/// </summary>
public class IABManager : MonoBehaviour {

    public enum Message {
        InventoryRefreshed,
        PurchaseSucceeded,
        PurchaseFailed,
        ConsumeSucceeded,
        ConsumeFailed
    }

    /// <summary>
    /// Listeners get the message and its arguments: none for InventoryRefreshed, and the SKU for
    /// purchase results.
    /// </summary>
    public event Action<Message, object[]> notify;

    public Inventory inventory {
        get; private set;
    }

    private string _purchasingSku;

    private void Notify(Message what, params object[] args) {
        if (notify != null) {
            notify(what, args);
        }
    }

    private void Start() {
        OpenIABEventManager.billingSupportedEvent += HandleBillingSupported;
        OpenIABEventManager.queryInventorySucceededEvent += HandleQueryInventorySucceeded;
        OpenIABEventManager.purchaseSucceededEvent += HandlePurchaseSucceeded;
        OpenIABEventManager.purchaseFailedEvent += HandlePurchaseFailed;
        OpenIAB.init();
    }

    private void OnDestroy() {
        OpenIABEventManager.billingSupportedEvent -= HandleBillingSupported;
        OpenIABEventManager.queryInventorySucceededEvent -= HandleQueryInventorySucceeded;
        OpenIABEventManager.purchaseSucceededEvent -= HandlePurchaseSucceeded;
        OpenIABEventManager.purchaseFailedEvent -= HandlePurchaseFailed;
    }

    public void Purchase(string sku) {
        _purchasingSku = sku;
        OpenIAB.purchaseProduct(sku);
    }

    private void HandleBillingSupported() {
        OpenIAB.queryInventory();
    }

    private void HandleQueryInventorySucceeded(Inventory inventory) {
        this.inventory = inventory;
        Notify(Message.InventoryRefreshed);
    }

    private void HandlePurchaseSucceeded(Purchase purchase) {
        Notify(Message.PurchaseSucceeded, purchase.Sku);
    }

    private void HandlePurchaseFailed(int errorCode, string message) {
        Debug.Log("[i] Purchase failed: " + errorCode + " " + message);
        Notify(Message.PurchaseFailed, _purchasingSku);
    }
}
}
