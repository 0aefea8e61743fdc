using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManagerScript : MonoBehaviour, IStoreListener
{
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private PackModel packModel;

    // Use this for initialization
    void Start()
    {
        if (!IsInitialized())
        {
            packModel = Camera.main.GetComponent<PackModel>();
            packModel.LoadStorePacks((bool success) =>
            {
            });
            InitializePurchasing();
        }
    }

    public bool HasProduct(Pack pack)
    {
        return !IsInitialized() || m_StoreController.products.WithID(pack.IAP) != null;
    }

    public void AddProduct(Pack pack, Action callback)
    {
        if (!IsInitialized())
        {
            InitializePurchasing();
        }

        HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();
        products.Add(new ProductDefinition(pack.IAP, ProductType.NonConsumable));
        m_StoreController.FetchAdditionalProducts(products, () =>
        {
            callback.Invoke();
        }, (InitializationFailureReason e) =>
        {
            callback.Invoke();
        });
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        PackModel packModel = Camera.main.GetComponent<PackModel>();

        foreach (Pack pack in packModel.GetAllPacks())
        {
            builder.AddProduct(pack.IAP, ProductType.NonConsumable);
        }

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    //using Product ID to initiate a purchase
    public void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                AnalyticsManager.LogStartCheckout(productId);

                m_StoreController.InitiatePurchase(product);
            }
        }
    }

    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... stop restoring.
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            EventManager.TriggerEvent("loading.show");
            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                EventManager.TriggerEvent("loading.hide");
            });
        }
    }

    //
    // --- IStoreListener
    //
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        AnalyticsManager.LogPurchase(args.purchasedProduct.definition.id, true);
        packModel.CompletePurchase(args.purchasedProduct);
        Invoke("HideLoading", 10);
        return PurchaseProcessingResult.Complete;
    }

    private void HideLoading()
    {
        EventManager.TriggerEvent("loading.hide");
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        AnalyticsManager.LogPurchase(product.definition.id, false);
        EventManager.TriggerEvent("loading.hide");
    }

    public decimal GetProductPrice(string productId)
    {
        Product product = m_StoreController.products.WithID(productId);
        return product.metadata.localizedPrice;
    }

    public string GetProductPriceString(string productId)
    {
        Product product = m_StoreController.products.WithID(productId);
        return product.metadata.localizedPriceString;
    }
}
