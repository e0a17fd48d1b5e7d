/*
 * Fills a shop button from a pack definition: title, description, price or free label, item count,
 * and a box prefab scaled into the texture's slot. It then centres the price icon and label side
 * by side. For the room-pack context checked in SetInfo, it compares the time elapsed since the
 * last free room pack with the rules' free room pack time. Once that time is reached, the free
 * pack definition is shown. Until then, a countdown runs, which Update advances each frame until
 * it calls SetInfo again with the free pack. Definition exposes whichever definition is currently
 * displayed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PackShopButton : MonoBehaviour
{
	[System.Serializable]
	public struct SStripe
	{
		public GameObject stripe;
		public UILabel amount;
		public UILabel tier;
	}

	public SStripe[] stripes;
	public UILabel title;
	public UILabel description;
	public UITexture boxTexture;
	public UISprite currencyIcon;
	public UILabel currencyValue;
	public UILabel timer;
	public GameObject timerContainer;
	public UILabel itemsAmount;
	public GameObject exclamationMark;

	/// <summary>
	/// The definition currently displayed; SetInfo may replace the one it was given with the free
	/// pack.
	/// </summary>
	private DefinitionNode definition;
	private GameObject boxObj;
	/// <summary>
	/// Elapsed time since the last free room pack was bought. SetInfo seeds it from server time,
	/// and Update advances it by Time.deltaTime.
	/// </summary>
	private double freeRoomTimer;
	/// <summary>
	/// True only while a countdown is running; Update does nothing otherwise.
	/// </summary>
	private bool checkTimer;

	public void SetInfo(DefinitionNode _def)
	{
		definition = _def;

		string context = definition.Get("sequenceContext");
		if(context == "room_pack_2b")
		{
			double serverTime = InstanceManager.RequestNetwork.GetServerTime();
			double lastBought = InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp;

			// For example, with a free pack time of 3600 and 3000 elapsed, the countdown starts,
			// and Update shows 600 remaining.
			freeRoomTimer = serverTime - lastBought;
			
			if(freeRoomTimer >= RulesManager.Instance.GetFreeRoomPackTime())
			{
				definition = RulesManager.Instance.GetFreePack();
				timerContainer.gameObject.SetActive(false);
				checkTimer = false;
			}
			else
			{
				timerContainer.gameObject.SetActive(true);
				checkTimer = true;
			}
		}
		else
		{
			timerContainer.gameObject.SetActive(false);
			checkTimer = false;
		}

		if(definition.Has("tidName"))
		{
			title.Tid = definition.Get("tidName");
		}
		else
		{
			title.text = string.Empty;
		}
		
		if(definition.Has("tidDesc"))
		{
			description.Tid = definition.Get("tidDesc");
		}
		else
		{
			description.text = string.Empty;
		}
		
		CheckEnoughCurrencies checkCurrencies = currencyValue.GetComponent<CheckEnoughCurrencies>();

		// A soft price wins if both price keys exist. With neither key, the pack is shown as free,
		// the icon is hidden, and the exclamation mark is registered under the pack's sku.
		if(definition.Has("priceSC"))
		{
			currencyIcon.spriteName = "icon_coins";
			currencyValue.text = definition.Get("priceSC");
		}
		else if(definition.Has("pricePC"))
		{
			if(checkCurrencies != null)
			{
				checkCurrencies.softCurrencies = false;
			}
			currencyValue.text = definition.Get("pricePC");
		}
		else
		{
			currencyValue.Tid = "TID_GENERAL_FREE";
			currencyIcon.gameObject.SetActive(false);
			InstanceManager.ShopManager.exclamationMark.RegisterSkuWithExclamationMarkGO(exclamationMark, definition.Get("sku"));
		}		
		
		string skinName = "box_01_shop_image";
		if(definition.Has("iconName"))
		{
			skinName = definition.Get("iconName");
		}

        itemsAmount.text = Localization.ReplaceParameters("TID_PACK_ROOM_AMOUNT", GetPackAmount().ToString()); 

		// A missing prefab leaves the placeholder texture as it is. A found prefab replaces any
		// box instantiated by an earlier call.
		GameObject loadedObj = Resources.Load("Prefabs/Shop_pack_destroyer_2d/" + skinName) as GameObject;
		if(loadedObj != null)
		{
			if(boxObj != null) Destroy(boxObj);
			GameObject newObj = NGUITools.AddChild(boxTexture.transform.parent.gameObject, loadedObj);
			boxObj = newObj;
			Rect containerSize = MyUtils.GetContainerRect(newObj, false);

			float diffWidth = containerSize.width - boxTexture.width;
			float diffHeight = containerSize.height - boxTexture.height;

			float scaleRatio = 1.0f;
			float modelWidth = containerSize.width;
			float modelHeight = containerSize.height;
			if(modelWidth == 0) modelWidth = 1;
			if(modelHeight == 0) modelHeight = 1;
			// The model is scaled by whichever side overshoots the texture more. For example, a
			// 200x100 model in a 100x100 slot gives diffWidth 100 > diffHeight 0, so the scale is
			// 100/200 = 0.5, giving 100x50. Zero sizes become 1 to avoid a division by zero.
			if(diffWidth > diffHeight)
			{
				scaleRatio = boxTexture.width / modelWidth;
			}
			else
			{
				scaleRatio = boxTexture.height / modelHeight;
			}
			
			newObj.transform.localScale = Vector3.one * scaleRatio;

			newObj.transform.localPosition = boxTexture.transform.localPosition;
			boxTexture.gameObject.SetActive(false);
		}

		// Runs last, after the price text is set, because the label width comes from its printed
		// size.
		RepositionFields(currencyValue.transform.parent.gameObject);
	}

	/// <summary>
	/// Counts the room pack element definitions whose context matches this pack's sequenceContext.
	/// Returns 0 when the context is empty or no list is found.
	/// </summary>
	int GetPackAmount()
	{
		string context = definition.Get("sequenceContext");
		if (!string.IsNullOrEmpty(context)) 
		{
			List<DefinitionNode> roomPackDefinition = DefinitionsManager.Instance.GetDefinitionsListByVariable("roomPackElementDefinitions", "context", context);

			if(roomPackDefinition != null)
			{
				return roomPackDefinition.Count;
			}
		}

		return 0;
	}

	void OnDestroy()
	{
		currencyIcon = null;
		currencyValue = null;
		title = null;
		description = null;
		boxTexture = null;
		stripes = null;
	}

	public DefinitionNode Definition
	{
		get { return definition; }
	}

	private void RepositionFields(GameObject child)
	{
		UILabel buttonLabel = child.GetComponentInChildren<UILabel>();
		UISprite iconSprite = child.GetComponentInChildren<UISprite>();

		Vector3 iconPosition = Vector3.zero;

		// The label width becomes its printed text width, rounded up, plus 2.
		buttonLabel.width = (int)Mathf.Ceil(buttonLabel.printedSize.x) + 2;
		
		if(iconSprite != null)
		{
			// Places the icon and label side by side, centred on x = 0, treating each position as
			// the widget's centre. For example, with label 60 and icon 40: delta is 50, the icon
			// goes to -30, and the label to -30 + 50 = 20, so the pair spans -50 to 50.
			float fieldXDelta = (buttonLabel.width + iconSprite.width) / 2f;
			
			// move icon
			iconPosition = iconSprite.transform.localPosition;
			iconPosition.x = -fieldXDelta + iconSprite.width / 2f; 

			iconSprite.transform.localPosition = iconPosition;

			// move text
			iconPosition.x += (iconSprite.width + buttonLabel.width) / 2f;

			iconPosition.y = buttonLabel.transform.localPosition.y;
			buttonLabel.transform.localPosition = iconPosition;
		}
		else
		{
			// move text
			iconPosition = buttonLabel.transform.localPosition;
			// With no icon, the label alone is centred.
			iconPosition.x = 0;
			buttonLabel.transform.localPosition = iconPosition;
		}	
	}


	private void Update()
	{
		if(checkTimer)
		{
			freeRoomTimer += Time.deltaTime;
			if(freeRoomTimer >= RulesManager.Instance.GetFreeRoomPackTime())
			{
				// SetInfo runs again and sees the time has passed, so it loads the free pack and
				// stops the timer. Each call replaces the prefab under the texture's parent.
				SetInfo(RulesManager.Instance.GetFreePack());
			}
			else
			{
				if(timer != null)
				{
                    // Shows the remaining time, the rules' time minus elapsed, formatted by
                    // MyUtils.formatTime.
                    timer.text = MyUtils.formatTime((float)(RulesManager.Instance.GetFreeRoomPackTime() - freeRoomTimer), 3, false);
				}
			}
		}
	}
}
