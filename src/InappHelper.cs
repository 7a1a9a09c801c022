using System;
using SimpleJson;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases through the store, set up with the game's products (the special offers'
/// too) on the first purchase. A paid purchase is sent to the backend, which checks the receipt
/// and grants it. Every purchase's end is raised on OnPurchase and handed, with the backend's
/// answer, to the activities.
/// </summary>
public class InappHelper : Singleton<InappHelper>, IStoreListener
{
    public static event Action<Product, bool> OnPurchase;

    IStoreController store;

    /// <summary>
    /// The product asked for while the store is being set up.
    /// </summary>
    string pending;

    public void Purchase(string productId)
    {
        if (store != null)
        {
            store.InitiatePurchase(productId);
            return;
        }
        pending = productId;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance())
            .AddProduct("removeads", ProductType.NonConsumable)
            .AddProduct("bundlepack1", ProductType.Consumable)
            .AddProduct(ActivityUtils.Key_ProductId_AE86, ProductType.NonConsumable)
            .AddProduct(ActivityUtils.Key_ProductId_FootBall_AE86, ProductType.NonConsumable);
        foreach (SpecialOfferInfo offer in LocalDataManager.Instance.SpecialOfferInfos)
        {
            builder.AddProduct(offer.productId, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        store = controller;
        if (pending != null)
        {
            string productId = pending;
            pending = null;
            store.InitiatePurchase(productId);
        }
    }

    /// <summary>
    /// Sends {"productId", "receipt"} to the backend; the purchase counts once it accepts, and
    /// its answer's economy is kept.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Product product = e.purchasedProduct;
        var input = new JsonObject();
        input["productId"] = product.definition.id;
        input["receipt"] = product.receipt;
        // The answer's economy holds what the product gave (a car's parts).
        Backend.Instance.BackendPurchase(input, response => EconomyHelper.Apply(response, r => Finish(product, r.success, r.json)));
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchase of " + product.definition.id + " failed: " + reason);
        Finish(product, false, null);
    }

    void Finish(Product product, bool success, JsonObject json)
    {
        OnPurchase?.Invoke(product, success);
        ActivityManager.Instance.OnPurchaseWithResponse(product, success, json);
    }
}
