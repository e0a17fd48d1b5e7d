// Stand-in for Prime31's GoogleSkuInfo (Prime31 Google In-App Billing plugin): a product's store data.
namespace Prime31
{
	/// <summary>
	/// Store data of a product. Without a store there is no price: price and priceCurrencyCode are null
	/// (the shop then shows the game's own USD price), and the title is the sku.
	/// </summary>
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string price;
		public string priceCurrencyCode;

		internal GoogleSkuInfo(string sku)
		{
			productId = sku;
			title = sku;
		}
	}
}
