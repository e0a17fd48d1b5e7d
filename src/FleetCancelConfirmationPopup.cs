using UnityEngine;

/// <summary>
/// Asks whether to call an exploring ship back, showing the ship and the loot it would lose; yes
/// cancels the exploration through the fleet popup or the hangar that opened it.
/// </summary>
public class FleetCancelConfirmationPopup : Popup
{
	/// <summary>
	/// Set by whoever opens the popup: the fleet popup, or else the hangar.
	/// </summary>
	[HideInInspector]
	public FleetUI fleetUI;
	[HideInInspector]
	public NewHangarUI hangarUI;
	[HideInInspector]
	public int explorationIndex = -1;

	public UILabel shipNameLabel;
	public UILabel shipLevelLabel;
	public UILabel shipPowerLabel;
	public UILabel lootSCLabel;
	public UITexture shipTexture;
	public GameObject yesButton;
	public GameObject noButton;

	protected override void Start()
	{
		base.Start();
		UIEventListener.Get(yesButton).onClick += OnYesButton;
		UIEventListener.Get(noButton).onClick += OnNoButton;
	}

	public void Populate(ShipData _ship, int _power, FleetRewardsDef _reward)
	{
		if(_ship != null && _ship.shipDefinition != null)
		{
			shipNameLabel.Tid = _ship.shipDefinition.Get("tidName");
			shipLevelLabel.text = Localization.ReplaceParameters("TID_HANGAR_SHIP_LEVEL", new string[] { _ship.level.ToString() });
			MyUtils.LoadTexture(RulesManager.Instance.GetShipIconTexturePath(_ship.shipDefinition), shipTexture);
		}
		shipPowerLabel.text = _power.ToString();
		lootSCLabel.text = (_reward != null) ? _reward.GetFullLootableSC().ToString() : "0";
	}

	private void OnYesButton(GameObject _go)
	{
		if(fleetUI != null)
		{
			fleetUI.OnCancelExploration(explorationIndex);
		}
		else if(hangarUI != null)
		{
			hangarUI.FleetManager_OnCancelExploration(explorationIndex);
		}
		Close();
	}

	private void OnNoButton(GameObject _go)
	{
		Close();
	}
}
