/*
 * Handles Google Play in-app purchases through the Prime31 GoogleIAB plugin and passes every
 * purchase to the game server for verification. The constructor subscribes to the billing support
 * events that set initialized, starts the plugin and hooks the inventory, purchase and consume
 * handlers. Until billing is reported as supported, the request and buy methods only log or show a
 * popup. Store product IDs come from the "credits" and "starterPacks" definitions through their
 * googleID field. Each purchase waits in CheckLoggedIn until the player is logged in, and the
 * server's reply then drives spend tracking, metrics and closing the waiting popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using SimpleJSON;
using MyUserModel;

public class StoreManager {
	#region Enums

	#endregion

	#region Events
	#endregion

	#region Public Member Variables

	public static bool debug = true;

	#endregion

	#region Private Member Variables
	/// <summary>
	/// PlayerPrefs key under which SavePendingTransactions stores the purchase list as JSON.
	/// </summary>
	private const string KEY_PENDING_TRANSACTIONS = "pendingTransactions";
	const float TIME_TO_RETRY_REQUEST_DATA = 60f;
	const int TIME_TO_WAIT_FOR_BUY = 600;
	private bool initialized = false;
	private string itemToBuy;

	/// <summary>
	/// Filled by SetPremiumCurrencyAvailability, keyed by the first field of each server entry.
	/// </summary>
	private Dictionary<string, float> itemsTimeToBuy; // key = productID
	/// <summary>
	/// Rebuilt on every product query with each product's useAction value.
	/// </summary>
	private Dictionary<string, int> itemsAmountToGive;// key = productID
	private string[] itemsTimeSkus;

	private List<GoogleSkuInfo> productsList;
	private List<GooglePurchase> pendingTransactions;
	#endregion

	#region Setup & Initialization
	public StoreManager() {
		// Billing support is reported after init, so initialized stays false until
		// billingSupportedEvent fires.
		GoogleIABManager.billingNotSupportedEvent += delegate(string obj) {
			if(debug)
				Debug.Log("[IAB] Billing IS NOT supported");
			initialized = false;
		};
		
		GoogleIABManager.billingSupportedEvent += delegate() {
			if(debug)
				Debug.Log("[IAB] Billing IS supported");
			initialized = true;
		};
		
		GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
		
		SetEventHandlers();
	}
	
	public void RequestProducData() {
		// Before billing is supported this only logs, and nothing is queued.
		if(initialized)
		{
			if(debug)
				Debug.Log("[IAB] Requesting products");
			
			string[] productIds = GetProductsIdsFromDefinitions();
			
			GoogleIAB.queryInventory(productIds);
		}
		else
		{
			if(debug)
				Debug.Log("[IAB] In App Billing not initialized");
		}
	}
	
	public void Destroy() {
		RemoveEventHandlers();
	}
	
	private string[] GetProductsIdsFromDefinitions(){
		
		Dictionary<string, DefinitionNode> credits = DefinitionsManager.Instance.GetDefinitions("credits");
		
		// The amounts map is replaced on each query; a product without useAction gets 0, and a
		// repeated googleID overwrites the earlier amount while both IDs stay in the array.
		itemsAmountToGive = new Dictionary<string, int>(credits.Count);
		string[] productIds = new string[credits.Count];
		
		int j = 0;
		foreach (DefinitionNode node in credits.Values)
		{
			string itemID =  node.Get(GetStoreDefinitionsID());
			productIds[j] = itemID;
			itemsAmountToGive[itemID] = node.GetAsInt("useAction", 0);
			j++;
		}
		return productIds;
	}
	
	public void SetEventHandlers(){
		GoogleIABManager.queryInventorySucceededEvent += OnInventoryReceivedEvent;
		GoogleIABManager.queryInventoryFailedEvent += OnInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnProductPurchaseSucceededAwaitingVerification;
		GoogleIABManager.purchaseFailedEvent += OnProductPurchaseFailed;
		GoogleIABManager.purchaseSucceededEvent += OnProductPurchaseSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent += OnProductConsumeFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += OnProductConsumeSucceeded;
	}
	
	public void RemoveEventHandlers(){
		// Remove all event handlers
		GoogleIABManager.queryInventorySucceededEvent -= OnInventoryReceivedEvent;
		GoogleIABManager.queryInventoryFailedEvent -= OnInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= OnProductPurchaseSucceededAwaitingVerification;
		GoogleIABManager.purchaseFailedEvent -= OnProductPurchaseFailed;
		GoogleIABManager.purchaseSucceededEvent -= OnProductPurchaseSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent -= OnProductConsumeFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= OnProductConsumeSucceeded;
	}

	
	public bool Initialized {
		get {
			return initialized;
		}
	}
	#endregion
	
	#region Public Methods

	public void BuyPremiumCurrency(string productsku)
	{
		// Without billing the player sees a failure popup and the waiting popup is closed at once.
		if(!initialized)
		{
			InstanceManager.PopupFactory.ShowNotificationPopup(null, Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"), null, null);
			UISceneController.Instance.CloseWaitingPopup();
			
			return;
		}
		
		string itemId = GetStoreProductIdFromSku(productsku);
		
		// "undefined" is the not-found value returned by GetStoreProductIdFromSku.
		if(itemId != "undefined")
		{
			GoogleIAB.purchaseProduct(itemId);
		}
		else
		{
			InstanceManager.PopupFactory.ShowNotificationPopup(null, Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"), null, null);
		}
	}

	public void BuyStarterPack(string productsku)
	{
		if(!initialized)
		{
			InstanceManager.PopupFactory.ShowNotificationPopup(null, Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"), null, null);
			UISceneController.Instance.CloseWaitingPopup();
			
			return;
		}
		
		string itemId = "undefined";
		
		// Starter packs are looked up in their own category rather than in "credits".
		DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory("starterPacks", productsku);
		if(node != null)
		{
			itemId = node.Get(GetStoreDefinitionsID());
		}
		
		if(itemId != "undefined")
		{
			GoogleIAB.purchaseProduct(itemId);
		}
		else
		{
			InstanceManager.PopupFactory.ShowNotificationPopup(null, Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"), null, null);
		}
	}
	
	
	#endregion
	
	#region Private Methods
	
	/// <summary>
	/// As an iterator it only runs when started as a coroutine; it waits 60 s and then queries
	/// products again.
	/// </summary>
	IEnumerator RetryRequestProductData()
	{
		yield return new WaitForSeconds(TIME_TO_RETRY_REQUEST_DATA);
		
		RequestProducData();
	}
	
	IEnumerator CloseWaitingPopup()
	{
		yield return new WaitForSeconds(3.0f);
		
		UISceneController.Instance.CloseWaitingPopup();
	}
	
	/// <summary>
	/// Expects "sku:seconds" pairs separated by commas, e.g. "a:30,b:120" gives times {a: 30, b:
	/// 120} and skus [a, b].
	/// </summary>
	public void SetPremiumCurrencyAvailability(string response) {
		string[] itemsTimes = response.Split(',');
		itemsTimeToBuy = new Dictionary<string, float>(itemsTimes.Length);
		itemsTimeSkus = new string[itemsTimes.Length];
		int j = 0;
		foreach (string item in itemsTimes)
		{
			// An entry without ':' throws on itemTime[1], and float.Parse throws on non-numeric
			// text and reads it in the current culture; a repeated sku overwrites its time but
			// appears twice in itemsTimeSkus.
			string[] itemTime = item.Split(':');
			
			itemsTimeToBuy[itemTime[0]] = float.Parse(itemTime[1]);
			itemsTimeSkus[j] = itemTime[0];
			
			j++;
		}
	}
	#endregion

#region Transactions

	public void CleanTransactions()
	{
	}
	#endregion
	
	
	
	private void CheckPendingTransactions(){
		
		if(pendingTransactions != null && pendingTransactions.Count > 0)
		{
		}

	}

	private void GetPendingTransactions(){
		
		// Only reads and logs the saved list; nothing is restored from it.
		string purchases = PlayerPrefs.GetString (KEY_PENDING_TRANSACTIONS);
		if(debug)
			Debug.Log("Getting pending transactions: " + purchases);
		
		if(initialized)
		{
			if(debug)
				Debug.Log("[IAB] GetPendingTransactions - not necessary since it comes with the pending transactions");
		}
		else
		{
			if(debug)
				Debug.Log("[IAB] GetPendingTransactions - In App Billing not initialized");
		}
		
	}


	    private void SavePendingTransactions(){

		
		// An empty or null list writes nothing, so any earlier saved value stays.
		if(pendingTransactions != null && pendingTransactions.Count > 0)
		{
			string purchases = Prime31.JsonExtensions.toJson((IList)pendingTransactions);
		    Debug.Log ("Saving Pending transactions: " + purchases);
		    PlayerPrefs.SetString (KEY_PENDING_TRANSACTIONS, purchases);
		    // Flushes PlayerPrefs to disk right away.
		    PlayerPrefs.Save ();
		}
	    }

	#region Basic Getters

	public string GetProductFormattedPriceByProductId(string productId){
		// productsList is null until the first inventory result, so this returns null before then
		// or when no product matches.
		if(productsList != null && productsList.Count > 0)
		{
			foreach(GoogleSkuInfo product in productsList)
			{
				if(product.productId == productId)
					return product.price;
			}
		}
		return null;
	}

	public string GetProductPrice(string productId){
		// Does the same linear search and also returns the store's formatted price string.
		if(productsList != null && productsList.Count > 0)
		{
			foreach(GoogleSkuInfo product in productsList)
			{
				if(product.productId == productId)
					return product.price;
			}
		}
		return null;
	}

	public string GetPriceLocale(){
		return string.Empty;
	}

	#endregion

#region IAP Event Handlers

	private void OnInventoryReceivedEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> products ) {
		productsList = products;
		// The purchases listed here are owned but not yet consumed.
		pendingTransactions = purchases;
		Debug.Log( "[IAB] Inventory query succeeded\n[IAB] Products: " );
		foreach( GoogleSkuInfo product in products )
			Debug.Log( "[IAB] " + product.productId + " - " + product.title + " : " + product.price + product.priceCurrencyCode);

		Debug.Log( "[IAB]----------\n[IAB] Purchases: " );
		foreach( GooglePurchase purchase in purchases ){
			Debug.Log( "[IAB] " + purchase.productId + " - " + purchase.orderId + " - " + purchase.purchaseState);
			// Each owned purchase is sent again for server verification, and purchased ones are
			// consumed in the same pass.
			OnProductPurchaseSucceededAwaitingVerification(purchase.originalJson, purchase.signature);
			if(purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased){
				GoogleIAB.consumeProduct( purchase.productId );
			}
		}
	}

	private void OnInventoryFailedEvent( string reason ) {
		Debug.Log( "[IAB] Inventory query failed : " + reason );
	}

	private void OnProductPurchaseSucceededAwaitingVerification( string json, string signature ) {
		Debug.Log( "[IAB] Product Purchase Awaiting confirmation Succeeded:\njson - " + json + "\ntoken - " + signature );
		
		JSONNode jsonData = JSONNode.Parse(json);
		
		// StoreManager isn't a MonoBehaviour, so the coroutine runs on InstanceManager.
		InstanceManager.Instance.StartChildCoroutine(CheckLoggedIn(json, null, signature));
	}

	private void OnProductPurchaseSucceeded( GooglePurchase purchase ) {
		Debug.Log( "[IAB] Product Purchase Succeeded: " + purchase.productId );
		// Consuming lets the same consumable product be bought again.
		GoogleIAB.consumeProduct( purchase.productId );
		UISceneController.Instance.CloseWaitingPopup();
	}

	private void OnProductPurchaseFailed( string error, int errorCode ) {
		Debug.Log( "[IAB] Product Purchase Failed[" + errorCode + "]: " + error );
		// Every code except -1005 shows the failure popup; the metrics outcome and the closing of
		// the waiting popup happen for all codes.
		if(errorCode != -1005)
			InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_POPUP_WARNING_PVP_MISMATCH_NAME"),Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"), null, null);
		InstanceManager.MetricsManager.parameters.SetStoreOutCome(Metrics.Parameters.StoreOutcome.fail);
		UISceneController.Instance.CloseWaitingPopup();

	}

	private void OnProductConsumeFailed( string reason ) {
		Debug.Log( "[IAB] Product Consume Failed: " + reason );
	}

	private void OnProductConsumeSucceeded( GooglePurchase purchase ) {
		Debug.Log( "[IAB] Product Consume Succeeded: " + purchase.productId );
		// This only logs the saved purchase list.
		GetPendingTransactions();
	}

	IEnumerator CheckLoggedIn(string receiptData, string orderId, string signature = null) {
		
		// Polls once per frame until the player is authenticated and the network layer reports a
		// login.
		while(!LoginManager.Instance.isAuthenticated() || InstanceManager.Instance == null || !InstanceManager.RequestNetwork.IsLogged())
		{
			yield return null;
		}
		
		
		string jsonData = receiptData;
		
		// The receipt JSON and signature go to the server, and its reply comes back in the two
		// handlers below.
		InstanceManager.RequestNetwork.VerifyPurchaseTransaction(jsonData, signature, OnVerifyPurchaseTransactionSuccess, OnVerifyPurchaseTransactionFailed);
		
	}

	void OnVerifyPurchaseTransactionSuccess(string response, string cmd, string responseStatus)
	{
		Debug.Log("OnVerifyPurchaseTransactionSuccess : " + response);
		
		JSONNode json = JSONNode.Parse(response);
		Debug.Log (json["status"]);
		string resultStatus = (string) json["status"];
		// Any status other than "PAID" only closes the waiting popup.
		if(resultStatus == "PAID")
		{
			string orderID = (string) json["orderId"];
			Debug.Log("Finish pending transaction " + orderID);
			InstanceManager.RequestNetwork.PendingTransactions(false);


			if(InstanceManager.MyUserData != null)
			{
				// Adds the product's USD price from the definitions, e.g. a credits node with
				// priceUSD "4.99" adds 4.99; an unknown product adds 0.
				InstanceManager.MyUserData.inAppPurchaseSpent += GetCreditsPrizeUSD((string) json["productId"]);
			}
			

			string noTrack = (string) json["noTrack"];
			// A missing noTrack field, or any value other than "true", records the purchase in
			// metrics.
			if(noTrack == null || !noTrack.Equals("true"))
			{
				InstanceManager.MetricsManager.Purchase("USD", GetCreditsPrizeUSD((string) json["productId"]), GetCreditsSku((string) json["productId"]), orderID);
			}
		}

		UISceneController.Instance.CloseWaitingPopup();
		
	}
	
	void OnVerifyPurchaseTransactionFailed(int errorCode, string errorDesc, string response, string cmd)
	{
		Debug.Log("Product Purchase Verification Transaction has failed - Error Code: " + errorCode);
		
		// For 409 and 403 the orderId from the response is passed to consumeProduct; other codes
		// leave the purchase unconsumed.
		if(errorCode == 409 || errorCode == 403)
		{
			if(!string.IsNullOrEmpty(response))
			{
				JSONNode json = JSONNode.Parse(response);
				if(json != null)
				{
					string orderId = (string) json["orderId"];
					Debug.Log("Discarding " + orderId);
					GoogleIAB.consumeProduct(orderId);
					
				}
			}
		}


		UISceneController.Instance.CloseWaitingPopup();
	}

	float GetCreditsPrizeUSD(string productId)
	{
		Debug.Log("[IAP] Getting value definition for productId : " + productId);
		
		// Linear scan over the credits definitions; a null, empty or unmatched ID returns 0, and a
		// priceUSD that isn't a number makes float.Parse throw.
		if(productId != null && productId.Length > 0)
		{
			Dictionary<string, DefinitionNode> credits = DefinitionsManager.Instance.GetDefinitions("credits");
			Debug.Log("[IAP] Credits definitions length : " + credits.Count);
			
			foreach (DefinitionNode node in credits.Values)
			{
				Debug.Log("[IAP] Comparing with : " + node.Get(GetStoreDefinitionsID()));
				if(productId.Equals(node.Get(GetStoreDefinitionsID())))
				{
					return float.Parse(node.Get("priceUSD"));
				}
			}
		}
		
		Debug.Log("[IAP] GetCreditsPrizeUSD : not found");
		return 0f;
	}

	string GetCreditsSku(string productId)
	{
		if(productId != null && productId.Length > 0)
		{
			Dictionary<string, DefinitionNode> credits = DefinitionsManager.Instance.GetDefinitions("credits");
			
			foreach (DefinitionNode node in credits.Values)
			{
				if(productId.Equals(node.Get(GetStoreDefinitionsID())))
				{
					return node.Get("sku");
				}
			}
		}
		
		// The same "undefined" fallback that the purchase methods check for.
		return "undefined";
	}

	#endregion

	#region Utils

	public static string GetStoreDefinitionsID()
	{
		// Name of the definition field that holds the Google Play product ID; every product lookup
		// in this class goes through it.
		return "googleID";
	}

	private string GetStoreProductIdFromSku(string sku)
	{
		if(!string.IsNullOrEmpty(sku))
		{
			DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory("credits", sku);
			
			if(node != null)
			{
				return node.Get(GetStoreDefinitionsID());
			}
		}
		
		return "undefined";
	}

	#endregion

}
