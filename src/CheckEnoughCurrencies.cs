/*
 * Tints a price label or button with colorNoMoneyEnough when the player's balance is below the
 * shown price. softCurrencies selects whether the soft or premium balance is compared. Start
 * caches the components and their original colours, then runs a first check. Every
 * UpdateCurrencies event repeats the check.
 */
using UnityEngine;

public class CheckEnoughCurrencies : MonoBehaviour, EventListener
{
	VALLARAButton button;
	UILabel label;
	
	long value;
	
	public bool softCurrencies = true;
	
	/// <summary>
	/// Channels 180, 41 and 38 out of 255, scaled into Unity's 0 to 1 colour range.
	/// </summary>
	public Color colorNoMoneyEnough = new Color(180.0f/(float)255.0f,41.0f/(float)255.0f,38.0f/(float)255.0f);
	
	Color originalLabelColor = Color.grey;
	Color originalButtonColor = Color.grey;
	
	void Awake()
	{
		if (EventManager.Instance != null)
		{
			EventManager.Instance.AddEventListener(EventManager.EventName.UpdateCurrencies, this);
		}
	}
	
	void OnDestroy()
	{
		if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateCurrencies, this);
        }
	}
	
	void Start()
	{
		button = GetComponent<VALLARAButton>();
		label = GetComponent<UILabel>();
		
		
		if (label != null)
		{
			originalLabelColor = label.color;
		}
		
		if (button != null)
		{
			originalButtonColor = button.GetColorValueState(VALLARAButton.ColorState.Normal);
		}
		
		CheckCurrencies();
	}
	
	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {
        switch (_type)
        {
			case EventManager.EventName.UpdateCurrencies:
			{
				CheckCurrencies();
			}
			break;
		}
	}
	
	public void CheckCurrencies()
	{
		// First, look for a UILabel on this GameObject. Otherwise, on the VALLARAButton's targets. If not found, we can't do anything
		value=0;
		if(label != null)
		{
			// TryParse sets value to 0 when the text is not a number, and a price of 0 is never
			// unaffordable.
			long.TryParse(label.text, out value);
		}
		else if(button != null)
		{
			foreach(GameObject target in button.labelTargets)
			{
				UILabel targetLabel = target.GetComponent<UILabel>();
				// The first target whose text parses sets the price. A failed parse also sets
				// value to 0 before the loop moves on.
				if(targetLabel != null && long.TryParse(targetLabel.text, out value))
				{
					break;
				}
			}
		}
		
		// Clearing first lets a balance that has become sufficient remove an earlier tint.
		ResetColors();
		
		// For example, with softCurrencies true, a softCurrency of 90 and a parsed price of 100,
		// the red colour is applied.
		if((softCurrencies && InstanceManager.MyUserData.softCurrency < value) ||
			(!softCurrencies && InstanceManager.MyUserData.premiumCurrency < value))
		{
			if(label != null)
			{
				label.color = colorNoMoneyEnough;
			}
			
			if(button != null)
			{
				button.SetColorValueState(colorNoMoneyEnough, VALLARAButton.ColorState.Normal);
			}
		}
		
		if(button != null)
		{
			// Runs after every check, whether or not the Normal colour value was changed above.
			button.SetColorState(VALLARAButton.ColorState.Hover, true);
			button.SetColorState(VALLARAButton.ColorState.Normal, true);
		}
	}
	
	public void ResetColors()
	{
		if(label != null)
		{
			label.color = originalLabelColor;
		}
		
		if(button != null)
		{
			button.SetColorValueState(originalButtonColor, VALLARAButton.ColorState.Normal);
		}
	}
	
}
