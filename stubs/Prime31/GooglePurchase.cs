// Stand-in for Prime31's GooglePurchase (Prime31 Google In-App Billing plugin): one purchase.
namespace Prime31
{
	/// <summary>
	/// A purchase as the billing service reports it; originalJson and signature are the receipt sent
	/// to the server for verification.
	/// </summary>
	public class GooglePurchase
	{
		public enum GooglePurchaseState
		{
			Purchased,
			Canceled,
			Refunded
		}

		public string orderId;
		public string productId;
		public string originalJson;
		public string signature;
		public GooglePurchaseState purchaseState;

		internal GooglePurchase(string orderId, string productId, string originalJson, string signature, GooglePurchaseState purchaseState)
		{
			this.orderId = orderId;
			this.productId = productId;
			this.originalJson = originalJson;
			this.signature = signature;
			this.purchaseState = purchaseState;
		}
	}
}
