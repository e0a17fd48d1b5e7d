// Stand-in for Prime31's GoogleIAB (Prime31 Google In-App Billing plugin): billing that answers
// unpaid. Purchases fail unless a test has called TestMarkNextPurchasePaid first.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// The billing calls. Results arrive on a later frame through GoogleIABManager's events. Paid
	/// purchases stay owned (listed by queryInventory) until consumed.
	/// </summary>
	public static class GoogleIAB
	{
		/// <summary>Code and message of the unpaid answer to purchaseProduct.</summary>
		public const int UNPAID_ERROR_CODE = 6;
		public const string UNPAID_ERROR_MESSAGE = "Purchase not paid: no billing service is available here";

		private const string LOG_TAG = "[IAB stand-in] ";

		private static bool nextPurchasePaid = false;
		private static int orderCounter = 0;
		private static List<GooglePurchase> owned = new List<GooglePurchase>();

		/// <summary>
		/// Test hook, called by tests only: the next purchaseProduct succeeds as if paid.
		/// </summary>
		public static void TestMarkNextPurchasePaid()
		{
			nextPurchasePaid = true;
		}

		/// <summary>Forgets the owned purchases and a pending paid mark (the plugin's object ended).</summary>
		internal static void ResetState()
		{
			nextPurchasePaid = false;
			owned.Clear();
		}

		public static void init(string publicKey)
		{
			Debug.Log(LOG_TAG + "init");
			GoogleIABManager.Post(delegate()
			{
				GoogleIABManager.RaiseBillingSupported();
			});
		}

		/// <summary>Answers the owned purchases and one sku info per sku asked for (title = sku, no price).</summary>
		public static void queryInventory(string[] skus)
		{
			Debug.Log(LOG_TAG + "queryInventory " + (skus == null ? 0 : skus.Length) + " skus");
			List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
			if (skus != null)
			{
				foreach (string sku in skus)
				{
					infos.Add(new GoogleSkuInfo(sku));
				}
			}
			List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
			GoogleIABManager.Post(delegate()
			{
				GoogleIABManager.RaiseQueryInventorySucceeded(purchases, infos);
			});
		}

		public static void purchaseProduct(string sku)
		{
			if (!nextPurchasePaid)
			{
				Debug.Log(LOG_TAG + "purchaseProduct " + sku + ": unpaid");
				GoogleIABManager.Post(delegate()
				{
					GoogleIABManager.RaisePurchaseFailed(UNPAID_ERROR_MESSAGE, UNPAID_ERROR_CODE);
				});
				return;
			}
			nextPurchasePaid = false;
			GooglePurchase purchase = MakePurchase(sku);
			owned.Add(purchase);
			Debug.Log(LOG_TAG + "purchaseProduct " + sku + ": paid (test), order " + purchase.orderId);
			GoogleIABManager.Post(delegate()
			{
				GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
				GoogleIABManager.RaisePurchaseSucceeded(purchase);
			});
		}

		/// <summary>Consumes an owned purchase of that product; anything else fails as not owned.</summary>
		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = owned.Find(p => p.productId == sku);
			if (purchase == null)
			{
				Debug.Log(LOG_TAG + "consumeProduct " + sku + ": not owned");
				GoogleIABManager.Post(delegate()
				{
					GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
				});
				return;
			}
			owned.Remove(purchase);
			Debug.Log(LOG_TAG + "consumeProduct " + sku);
			GoogleIABManager.Post(delegate()
			{
				GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
			});
		}

		private static GooglePurchase MakePurchase(string sku)
		{
			orderCounter++;
			string orderId = "LOCAL." + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "." + orderCounter;
			JSONClass json = new JSONClass();
			json["orderId"] = orderId;
			json["productId"] = sku;
			json.Add("purchaseTime", new JSONData((double)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
			json.Add("purchaseState", new JSONData(0f));
			json["purchaseToken"] = "local-token-" + orderCounter;
			string originalJson = json.ToString();
			// A locally made signature (SHA-256 of the receipt); no store key signs it.
			string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(originalJson)));
			return new GooglePurchase(orderId, sku, originalJson, signature, GooglePurchase.GooglePurchaseState.Purchased);
		}
	}
}
