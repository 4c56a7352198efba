using System;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

namespace CompleteProject
{
    /// <summary>
    /// Handles Unity IAP for the single non-consumable product. The controller and extensions are
    /// static, so every instance shares one store connection.
    /// </summary>
    public class PurchaseManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Stays null until OnInitialized runs. It is never cleared, so after one successful start
        /// later instances skip initialization.
        /// </summary>
        private static IStoreController m_StoreController;          
        private static IExtensionProvider m_StoreExtensionProvider; 

        /// <summary>
        /// This id is both registered with the builder and compared ordinally in ProcessPurchase.
        /// Changing it affects both places.
        /// </summary>
        public static string PRODUCT_NOADS = "noads";

        void Start()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }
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

            // Add a product to sell / restore by way of its identifier.
            builder.AddProduct(PRODUCT_NOADS, ProductType.NonConsumable);
            
            
            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        private bool IsInitialized()
        {
            // Both are assigned together in OnInitialized. If either is null, initialization is
            // still pending or has failed.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

       

       

    


        public void BuyNonConsumable()
        {
            BuyProductID(PRODUCT_NOADS);
        }

        private void BuyProductID(string productId)
        {
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
                    // ... report the product look-up failure situation  
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initiailization.
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
          
            Debug.Log("OnInitialized: PASS");

           
            // Purchases are refused by BuyProductID until these two assignments have happened.
            m_StoreController = controller;
            m_StoreExtensionProvider = extensions;
        }


        public void OnInitializeFailed(InitializationFailureReason error)
        {
           
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }


        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
           
            // The comparison is ordinal, so the id must match exactly, including case.
            if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_NOADS, StringComparison.Ordinal))
            {
                // Saved in PlayerPrefs so the purchase outlasts this session and the current
                // scene.
                PlayerPrefs.SetInt("noads", 1);

                // Find only returns active objects, so the banner is hidden only if it is present
                // and visible right now.
                GameObject adsBanner = GameObject.Find("AdsBanner");
                if (adsBanner != null)
                {
                    adsBanner.SetActive(false);
                }
            }
         
            else
            {
                Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }

         
            // Complete is returned for recognized and unrecognized ids alike. This tells the store
            // the transaction is finished, so it is not delivered again.
            return PurchaseProcessingResult.Complete;
        }


        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }
    }
}
