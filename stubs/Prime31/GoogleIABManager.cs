// Stand-in for Prime31's GoogleIABManager (Prime31 Google In-App Billing plugin): the billing events,
// raised on the main thread in a later frame as the plugin's own game object does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// Billing events. A hidden instance on a kept game object raises, in its next Update, the answers
	/// GoogleIAB posts.
	/// </summary>
	public class GoogleIABManager : MonoBehaviour
	{
		public static event Action billingSupportedEvent;
		// Billing is always supported and inventory queries always succeed, so these two are never
		// raised.
		#pragma warning disable CS0067
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<string> queryInventoryFailedEvent;
		#pragma warning restore CS0067
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		private static GoogleIABManager instance;

		private List<Action> pending = new List<Action>();

		internal static void Post(Action action)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("GoogleIABManager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<GoogleIABManager>();
			}
			instance.pending.Add(action);
		}

		/// <summary>
		/// The plugin's object lives as long as the game (it is kept across scenes, so only a new
		/// start of the engine ends it); its listeners and the billing state end with it.
		/// </summary>
		void OnDestroy()
		{
			if (instance != this)
			{
				return;
			}
			instance = null;
			billingSupportedEvent = null;
			billingNotSupportedEvent = null;
			queryInventoryFailedEvent = null;
			queryInventorySucceededEvent = null;
			purchaseCompleteAwaitingVerificationEvent = null;
			purchaseSucceededEvent = null;
			purchaseFailedEvent = null;
			consumePurchaseSucceededEvent = null;
			consumePurchaseFailedEvent = null;
			GoogleIAB.ResetState();
		}

		void Update()
		{
			if (pending.Count == 0)
			{
				return;
			}
			List<Action> now = pending;
			pending = new List<Action>();
			foreach (Action action in now)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void RaiseBillingSupported()
		{
			if (billingSupportedEvent != null)
			{
				billingSupportedEvent();
			}
		}

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null)
			{
				queryInventorySucceededEvent(purchases, skus);
			}
		}

		internal static void RaisePurchaseCompleteAwaitingVerification(string originalJson, string signature)
		{
			if (purchaseCompleteAwaitingVerificationEvent != null)
			{
				purchaseCompleteAwaitingVerificationEvent(originalJson, signature);
			}
		}

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
		{
			if (purchaseSucceededEvent != null)
			{
				purchaseSucceededEvent(purchase);
			}
		}

		internal static void RaisePurchaseFailed(string error, int errorCode)
		{
			if (purchaseFailedEvent != null)
			{
				purchaseFailedEvent(error, errorCode);
			}
		}

		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			if (consumePurchaseSucceededEvent != null)
			{
				consumePurchaseSucceededEvent(purchase);
			}
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null)
			{
				consumePurchaseFailedEvent(error);
			}
		}
	}
}
