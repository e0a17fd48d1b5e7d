/*
 * Shows a stat comparison between the player's current ship and an upgrade candidate. It
 * subscribes to the HangarShowUpgrade event in Awake and unsubscribes in OnDestroy. Each event
 * reads the user's current ship and passes it, with the event's upgrade ship, to SetCompareShips.
 * That method shows the panel only when the upgrade's level is higher, fills the name and tier
 * labels from the current ship, then runs CompareSection once per stat section. CompareSection
 * finds children by name and sets a fill bar, the current value and a "+difference" label.
 */
using UnityEngine;

public class CompareShipPanel : MonoBehaviour, EventListener {

	public UILabel nameLabel;
	public UILabel tierLabel;

	public GameObject root;

	public GameObject healthSection;
	public GameObject energySection;
	public GameObject attackSection;
	public GameObject defenseSection;
	public GameObject dronesSection;

	ShipData currentShip;


	void Awake () {
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarShowUpgrade, this);
	}

	void OnDestroy() {
		// EventManager.Instance can be null while this object is being destroyed; removal is then
		// skipped instead of throwing.
		if(EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShowUpgrade, this);
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch(type) {
		case EventManager.EventName.HangarShowUpgrade:
			HangarShowUpgrade hangarShipsEvent = ev as HangarShowUpgrade;
			currentShip = InstanceManager.MyUserData.currentShip;
			SetCompareShips(currentShip, hangarShipsEvent.shipUpgrade);
			break;
		}
	}

	public void SetCompareShips(ShipData current, ShipData upgrade) {
		// An equal or lower upgrade level hides the whole root and leaves the section contents as
		// they were.
		if(upgrade.level > current.level)
		{
			root.SetActive(true);

			// Name, tier
			if(nameLabel != null)
			{
				nameLabel.Tid = current.shipDefinition.Get("tidName");	
			}

			if(tierLabel != null)
			{
				tierLabel.Tid = "TID_HANGAR_SHIP_LEVEL";
				tierLabel.SetUParamText(0,current.shipDefinition.Get("levelId"));
			}

			CompareSection(healthSection, current.GetMaxHP(), upgrade.GetMaxHP());
			CompareSection(energySection, current.maxEnergy, upgrade.maxEnergy);
			CompareSection(attackSection, current.maxAttackRooms, upgrade.maxAttackRooms);
			CompareSection(defenseSection, current.maxDefenseRooms, upgrade.maxDefenseRooms);
			CompareSection(dronesSection, current.maxDrones, upgrade.maxDrones);
		}
		else
		{
			root.SetActive(false);
		}
	}

	private void CompareSection(GameObject section, int currentValue, int upgradeValue)
	{
		Transform fillValue = section.transform.FindChild("fill_value");
		if(fillValue != null)
		{
			UISprite sprite = fillValue.GetComponent<UISprite>();
			if(sprite != null)
			{
				// The fill is current over upgrade: 300 HP against 400 gives 0.75.
				sprite.fillAmount = (float)currentValue/(float)upgradeValue;
			}
		}

		Transform currentValueTr = section.transform.FindChild("current_value_label");
		if(currentValueTr != null)
		{
			UILabel currentValueLabel = currentValueTr.GetComponent<UILabel>();
			if(currentValueLabel != null)
			{
				// The "#." custom format prints the integer without grouping; a value of 0 prints
				// as an empty string.
				currentValueLabel.text = currentValue.ToString("#.");

				Transform nextValueTr = section.transform.FindChild("next_value_label");
				if(nextValueTr != null)
				{
					// The bonus label shows only for a strict increase and is hidden when the
					// values are equal.
					if(upgradeValue > currentValue)
					{
						nextValueTr.gameObject.SetActive(true);
						UILabel nextValueLabel = nextValueTr.GetComponent<UILabel>();
						if(nextValueLabel != null)
						{
							nextValueLabel.text = " +" + (upgradeValue - currentValue).ToString("#.");
							// Places the bonus label right after the current label's printed
							// width, so this must come after that label's text is assigned.
							nextValueTr.transform.localPosition = currentValueTr.localPosition + Vector3.right * currentValueLabel.printedSize.x;
						}
					}
					else
					{
						nextValueTr.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
