/*
 * Asks the player to repair the current ship, showing its icon, HP bar, price and texts. Setup
 * must run first; it fills the fields and stores the yes/no callbacks. Each button runs its
 * callback and then closes.
 */
using UnityEngine;

public class PopupRepairShip : Popup
{
	PopupMessage.ResponseYes onYes;
	PopupMessage.ResponseNo onNo;

	public UILabel cancelLabel;
	public UILabel priceLabel;
	public UILabel description;
	public UISprite iconCurrency;
	public UITexture shipIcon;
	public UISprite lifeBar;
    public GameObject closeButton;

	public void Setup(string _body, string _price, string _no, PopupMessage.ResponseYes responseYes = null, PopupMessage.ResponseNo responseNo = null, bool showCloseButton = false)
	{
		ShipData shipData = InstanceManager.MyUserData.currentShip;
        description.text = _body;
        cancelLabel.text = _no;
        priceLabel.text = _price; 

        // Both values are cast to float so the division is not an integer one. Example: 30 of 120
        // HP gives a 0.25 fill.
        float hpPercent = (float) shipData.currentHP / (float) shipData.maxHP;
        lifeBar.fillAmount = hpPercent;
        MyUtils.LoadTexture("Textures/ShipIcons/" + shipData.ItemDefiniton.Get("iconName"), shipIcon);

        onYes = responseYes;
        onNo = responseNo;
        // The close button is hidden by default; OnBackPressed checks it to choose its behaviour.
        closeButton.SetActive(showCloseButton);
	}

	public override void OnDestroy ()
	{
		cancelLabel = null;
		priceLabel = null;
		description = null;
		iconCurrency = null;
		shipIcon = null;
		lifeBar = null;
		onYes = null;
		onNo = null;

		base.OnDestroy ();
	}

	public void OnYesClicked()
	{
		if(onYes != null)
		{
			onYes();
		}
	
		Close();
	}

	public void OnNoClicked()
	{
		if(onNo != null)
		{
			onNo();
		}

		Close();
	}

	public void OnCloseClicked()
	{
		Close();
	}

	/// <summary>
	/// With the close button shown, back acts as the base popup does. Without it, back only runs
	/// onNo; unlike OnNoClicked, it does not call Close.
	/// </summary>
	public override void OnBackPressed ()
	{
		if(closeButton.activeSelf)
		{
			base.OnBackPressed ();
		}
		else
		{
			if(onNo != null)
			{
				onNo();
			}
		}
	}
}
