/*
 * Connects the game's store requests to Google Play in-app billing through the Prime31 plugin.
 * Awake registers the event handlers and starts billing. Once billing is supported, the SKUs from
 * Definitions.IAPs are queried, and owned purchases that the query reports are kept in
 * m_activePurchases. A purchase request consumes a matching owned purchase if one is held, and
 * otherwise starts a new purchase. Each result goes back through EventController under the product
 * id of the last request, and the inventory is then queried again unless the query handler itself
 * started the consume.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;

public class AndroidStore : MonoBehaviour
{
	bool m_canPurchase;
	List<string> m_products = new List<string>();
	/// <summary>
	/// True while a consume started by HandleQuerrySucceeded is pending. The next result handler
	/// clears it instead of querying again, so a consume started by a query doesn't start yet
	/// another query.
	/// </summary>
	bool m_fromQuerry;
	string m_orderId = string.Empty, m_currentId = string.Empty;
	List<GooglePurchase> m_activePurchases = new List<GooglePurchase>();
	/// <summary>
	/// Set by Awake and cleared by OnDestroy, so Exists reports whether a live store object is
	/// present.
	/// </summary>
	static AndroidStore s_instance = null;
	public static bool Exists()
	{
		return s_instance != null;
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		s_instance = this;
		EventController.StorePurchaseRequest += HandlePurchaseRequest;

		GoogleIABManager.billingSupportedEvent += HandleBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += HandleBillingUnsupported;

		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += HandlePurchaseStarted;
		GoogleIABManager.purchaseSucceededEvent += HandlePurchaseSuccess;
		GoogleIABManager.purchaseFailedEvent += HandlePurchaseFailed;

		GoogleIABManager.consumePurchaseFailedEvent += HandlePurchaseConsumeFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += HandlePurchaseConsumed;

		GoogleIABManager.queryInventorySucceededEvent += HandleQuerrySucceeded;
		GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
		GoogleIAB.enableLogging(!Definitions.IsRelease);
	}

	void OnDestroy()
	{
		GoogleIAB.unbindService();
		s_instance = null;
		EventController.StorePurchaseRequest -= HandlePurchaseRequest;
		EventController.DefinitionLoaded -= HandleDefinitionsLoaded;
		EventController.GameLoaded -= HandleDefinitionsLoaded;

		GoogleIABManager.billingSupportedEvent -= HandleBillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= HandleBillingUnsupported;

		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= HandlePurchaseStarted;
		GoogleIABManager.purchaseSucceededEvent -= HandlePurchaseSuccess;
		GoogleIABManager.purchaseFailedEvent -= HandlePurchaseFailed;

		GoogleIABManager.consumePurchaseFailedEvent -= HandlePurchaseConsumeFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= HandlePurchaseConsumed;

		GoogleIABManager.queryInventorySucceededEvent -= HandleQuerrySucceeded;
	}

	void HandleBillingSupported()
	{
		m_canPurchase = true;
		// With no HUD yet, or while in the game scene, the product list is built only when
		// GameLoaded fires; otherwise the definitions are read straight away.
		if (GameController.GetHudController() == null || GameController.GetHudController().GetCurrentScene() == GameScenes.GAME)
		{
			EventController.GameLoaded += HandleDefinitionsLoaded;
		}
		else
		{
			HandleDefinitionsLoaded();
		}
	}

	void HandleBillingUnsupported(string error)
	{
		DebugTool.LogError("Can't do purchases: " + error);
		m_canPurchase = false;
	}

	void QueryInventory()
	{
		GoogleIAB.queryInventory(m_products.ToArray());
	}

	void HandleDefinitionsLoaded()
	{
		// Cleared first so that repeated loads don't put the same SKU into the query twice.
		m_products.Clear();
		List<IAPDefinition> p_defs = Definitions.IAPs;
		for (int i = 0; i < p_defs.Count; ++i)
		{
			m_products.Add(p_defs[i].sku);
		}

		QueryInventory();
	}

	void HandleQuerrySucceeded(List<GooglePurchase> purchases,List<GoogleSkuInfo> skus)
	{
		for(int i = 0; i < purchases.Count; ++i)
		{
			if(!m_activePurchases.Contains(purchases[i]))
			{
				m_activePurchases.Add(purchases[i]);
			}
		}

		StorePanel.UpdateIAPS();

		// Walks backwards so that RemoveAt doesn't shift entries that are still to be checked. Any
		// owned purchase of the last requested product is consumed here, so a pending request
		// completes once the query returns.
		for (int i = m_activePurchases.Count - 1; i >= 0; --i)
		{
			if(m_activePurchases[i].productId == m_currentId)
			{
				m_fromQuerry = true;
				GoogleIAB.consumeProduct(m_activePurchases[i].productId);
				m_activePurchases.RemoveAt(i);
			}
		}

	}

	void HandlePurchaseRequest(string id, string orderId)
	{
        m_orderId = orderId;
		m_currentId = id;
		bool found = false;

		// An owned but unconsumed purchase of the product is consumed instead of starting a new
		// purchase. The flag is not set on this path, so the consume result triggers a fresh
		// inventory query.
		for (int i = m_activePurchases.Count - 1; i >= 0; --i)
		{
			if (m_activePurchases[i].productId == m_currentId)
			{
				found = true;
			    GoogleIAB.consumeProduct(m_activePurchases[i].productId);
				m_activePurchases.RemoveAt(i);
			}
		}

		if(!found)
			GoogleIAB.purchaseProduct(id);
	}

	void HandlePurchaseStarted(string data, string signature)
	{
		// Forwards the purchase data and signature together with the ids stored by
		// HandlePurchaseRequest.
		EventController.OnStorePurchaseInitiated(m_currentId, m_orderId, data, signature);
	}

	void HandlePurchaseSuccess(GooglePurchase purchase)
	{
		// A successful purchase is consumed at once; the game learns the outcome through
		// HandlePurchaseConsumed or HandlePurchaseConsumeFailed.
		GoogleIAB.consumeProduct(purchase.productId);
	}

	void HandlePurchaseFailed(string error, int response)
	{
		EventController.OnStorePurchaseResult(m_currentId, false, error);
		if (!m_fromQuerry)
		{
			QueryInventory();
		}
		else
		{
			m_fromQuerry = false;
		}
	}

	void HandlePurchaseConsumed(GooglePurchase purchase)
	{
		EventController.OnStorePurchaseResult(m_currentId, true, string.Empty);
		if (!m_fromQuerry)
		{
			QueryInventory();
		}
		else
		{
			m_fromQuerry = false;
		}
	}

	void HandlePurchaseConsumeFailed(string error)
	{
		EventController.OnStorePurchaseResult(m_currentId, false, error);
		if (!m_fromQuerry)
		{
			QueryInventory();
		}
		else
		{
			m_fromQuerry = false;
		}
	}
}
