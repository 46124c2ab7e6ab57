/*
 * Runs in-app purchases through Unity IAP using a single persistent component. Awake registers
 * every product and starts asynchronous store initialization. The IStoreListener callbacks then
 * store the controller or raise a failure flag. Purchase and product queries run as coroutines
 * that wait for initialization. A purchase records its outcome in itemsEnded by product id from
 * the store callbacks, and PurchaseCoroutine polls that dictionary each frame, reports the result,
 * and removes the entry.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;

public class InAppPlugin : MonoBehaviour, IStoreListener
{
    public static InAppPlugin s_instance = null;
    /// <summary>
    /// Lazily creates a persistent GameObject carrying this component, and Awake on that component
    /// begins store initialization.
    /// </summary>
    public static InAppPlugin Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("InAppPlugin");
                s_instance = go.AddComponent<InAppPlugin>();
                DontDestroyOnLoad(go);
            }
            return s_instance;
        }
    }

    // Unity IAP objects 
    private IStoreController m_storeController;
    private IExtensionProvider m_storeExtensionProvider;

    #region products ids

    /// <summary>
    /// The starter pack is registered in Awake separately from the consumables array, but it is
    /// also a consumable.
    /// </summary>
    public const string starterPack = "kingboom_offer_starter1";
    
    string[] consumables = new string[]
    {
        "kingboom_coins_1","kingboom_coins_2","kingboom_coins_3","kingboom_coins_4", 
        "kingboom_spins_1","kingboom_spins_2","kingboom_spins_3","kingboom_spins_4", 
        "kingboom_gems_1","kingboom_gems_2","kingboom_gems_3","kingboom_gems_4", "kingboom_gems_5","kingboom_gems_6",
        "kingboom_offer_spinscoins_1", "kingboom_offer_gemsupgrade_1","kingboom_offer_petsgems_1", "kingboom_offer_gems_3"
    };
    #endregion

    /* purchase results by product id, set when a purchase ends */
    private Dictionary<string, bool> itemsEnded = new Dictionary<string, bool>();

    void Awake()
    {
        // An instance that is placed in a scene also claims the static slot if it is empty. Every
        // Awake still builds its own configuration and starts initialization.
        if (!s_instance)
        {
            s_instance = this;
        }
        
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        
        foreach (string product in consumables)
        {
            builder.AddProduct(product, ProductType.Consumable);
        }
        builder.AddProduct(starterPack, ProductType.Consumable);
        // Initialization is asynchronous and ends in either OnInitialized or OnInitializeFailed.
        // The coroutines below wait on those callbacks.
        UnityPurchasing.Initialize(this, builder);
    }
    
    public void GetProduct(string id, System.Action<Product> productCB)
    {
        StartCoroutine(GetProductsCoroutine((object result)=>
        {
            productCB((Product)result);
        }, id));
    }
    
    public void GetProducts(System.Action<Product[]> productsCB)
    {
        StartCoroutine(GetProductsCoroutine((object result)=>
        {
            productsCB((Product[])result);
        }));
    }
    
    /// <summary>
    /// Purchase the specified itemId item.
    /// </summary>
    /// <param name="itemId">Item identifier.</param>
    /// <param name="purchaseCB">Purchase result callback.</param>
    public void BuyProduct(string itemId, System.Action<string, bool> purchaseCB)
    {
        StartCoroutine(PurchaseCoroutine(itemId, purchaseCB));
    }

    #region IStoreListener implementations

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
		// Clears the failure flag so that waiting coroutines continue with the controller instead
		// of aborting.
		m_forceFinish = false;
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_storeController = controller;
        m_storeExtensionProvider = extensions;
    }

	private bool m_forceFinish = false;
    public void OnInitializeFailed(InitializationFailureReason error)
    {
		// Setting this flag releases CheckInit's wait loop, and PurchaseCoroutine then reports
		// false right away.
		m_forceFinish = true;
        // Purchasing set-up has failed for an unrecoverable reason (?). Not expecting this to happen.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("OnPurchaseFailed : " + failureReason);
        
        // Recording false for the product id ends the wait loop in PurchaseCoroutine for that id.
        // Only one pending result per id can exist until that coroutine removes it.
        itemsEnded.Add(product.definition.id, false);
    }
    
	/// <summary>
	/// verify the purchase with a CrossPlatformValidator offline
	/// </summary>
	/// <returns>The purchase ProcessingResult.</returns>
	/// <param name="args">Purchase args.</param>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Receipts are checked offline against the Google Play and Apple tangle data. The result
        // is keyed by the product id in the first validated receipt, falling back to the product
        // definition id. An IAPSecurityException records false. Either way the purchase is marked
        // Complete, so the store will not deliver it again.
        bool validPurchase = true; // Presume valid for platforms with no R.V.
        
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
            AppleTangle.Data(), Application.identifier);
        
        string purchasedId = args.purchasedProduct.definition.id;
        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] results = validator.Validate(args.purchasedProduct.receipt);
            
            foreach (IPurchaseReceipt productReceipt in results)
            {
                purchasedId = productReceipt.productID;
                break;
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        if (validPurchase == true)
        {
            itemsEnded.Add(purchasedId, true);
        }
        else
        {
            itemsEnded.Add(purchasedId, false);
        }
        
        return PurchaseProcessingResult.Complete;
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// wait until we have been initialized from Unity IAP
    /// </summary>
    IEnumerator CheckInit()
    {
        // Waits frame by frame until initialization succeeds or fails. Because the conditions are
        // joined with &&, setting either store reference alone also ends the wait.
        while(m_storeController == null && m_storeExtensionProvider == null && !m_forceFinish)
        {
            yield return null;
        }
    }
    
    IEnumerator GetProductsCoroutine(System.Action<object> productsCB, string id = "")
    {
        yield return CheckInit();
        
        if(string.IsNullOrEmpty(id))
        {
            productsCB(m_storeController.products.all);
        }
        else
        {
            // A single product is looked up by store-specific id, while PurchaseCoroutine looks
            // products up by the product id.
            productsCB(m_storeController.products.WithStoreSpecificID(id));
        }
    }
    
    /// <summary>
    /// The coroutine waits for initialization, starts the purchase, and then polls itemsEnded each
    /// frame until a store callback records this id. It reports the recorded value and finally
    /// removes the entry so the same product can be bought again.
    /// </summary>
    IEnumerator PurchaseCoroutine(string id, System.Action<string, bool> purchaseCB)
    {
        string itemId = id;

        yield return CheckInit();
        if(m_forceFinish)
        {
            purchaseCB(id, false);
        }
        else
        {
            Product product = m_storeController.products.WithID(itemId);
            
            if(product != null && product.availableToPurchase)
            {
                m_storeController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                // Recording the failure immediately makes the wait loop below exit on its first
                // check.
                itemsEnded.Add(itemId, false);
            }
            
            while(!itemsEnded.ContainsKey(itemId))
            {
                yield return null;
            }

            // The callback receives the caller's id along with the result recorded by
            // ProcessPurchase, OnPurchaseFailed, or the unavailable-product branch.
            purchaseCB(id, itemsEnded[id]);
            
        }
        itemsEnded.Remove(itemId);
    }
    #endregion
}
