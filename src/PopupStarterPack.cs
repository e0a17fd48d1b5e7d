/*
 * Shows two fixed starter-pack offers with a countdown. Start reads the pack duration and the user
 * data, then fills each offer's Worth label. Update refreshes the time left every frame and closes
 * the popup once the user should no longer see the pack. Each offer button starts the purchase of
 * its sku and closes the popup.
 */
using UnityEngine;

public class PopupStarterPack : Popup
{

	public UILabel m_TimeLeft;
	public GameObject m_LeftOffer;
	public GameObject m_RightOffer;

	long starterPackDuration;
	UserData userdata;

	protected override void Start()
	{
		base.Start();
		starterPackDuration = RulesManager.Instance.GetStarterPackDuration();
		userdata = InstanceManager.MyUserData;

		SetupOffer(m_LeftOffer, "starter_pack_01");
		SetupOffer(m_RightOffer, "starter_pack_02");
	}

	private void SetupOffer(GameObject root, string starterPackSku)
	{
		DefinitionNode starterPack = DefinitionsManager.Instance.GetDefinitionFromCategory("starterPacks", starterPackSku);
		// The Worth label is optional; without it, or without a UILabel on it, the offer is left
		// untouched.
		Transform oldPriceTransform = root.transform.FindChild("Worth");
		if (oldPriceTransform != null)
		{
			UILabel oldPriceLabel = oldPriceTransform.GetComponent<UILabel>();
			if (oldPriceLabel != null)
			{
				string olPriceString = InstanceManager.StoreManager.GetProductPrice(starterPack.Get(StoreManager.GetStoreDefinitionsID()));
				float olPrice = 0;
				// The label shows the store price times discountPrice, which defaults to 1. For
				// example, a price of 4.99 with a discountPrice of 2 shows 9.98, formatted for the
				// store's locale. A price string that does not parse leaves the label unchanged
				// and logs an error.
				if (float.TryParse(olPriceString, out olPrice))
				{
					
					string priceLocale = InstanceManager.StoreManager.GetPriceLocale();
					oldPriceLabel.text = PlatformUtils.Instance.FormatPrice(olPrice * starterPack.GetAsFloat("discountPrice", 1), priceLocale);
				}
				else
				{
					Debug.Log ("Error retrieving price");
				}
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		if (userdata.ShouldSeeStarterPack()) 
		{
			// The time left is the duration minus the server time elapsed since
			// timeSinceStartPack. For example, a duration of 3600 with 600 elapsed leaves 3000,
			// which is passed to formatTime as it is.
			long deltaTime = (long)InstanceManager.RequestNetwork.GetServerTime() - userdata.timeSinceStartPack;
			long timeLeft = starterPackDuration - deltaTime;
			m_TimeLeft.SetText( MyUtils.formatTime(timeLeft, 3, false), true);
		} 
		else 
		{
			Close(false);
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
	}

	public void OnClose()
	{
		Close(false);
	}

	public void OnLeftOffer()
	{
		InstanceManager.ShopManager.BuyStarterPack("starter_pack_01");
		Close(false);
	}

	public void OnRightOffer()
	{
		InstanceManager.ShopManager.BuyStarterPack("starter_pack_02");
		Close(false);
	}
}
