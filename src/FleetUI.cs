/*
 * A popup for sending ships on fleet explorations and collecting their rewards. Start picks the
 * ship to offer, and Populate fills in its picture, special-room icon, power and next reward tier,
 * builds one widget per exploration slot and sets the message. Every frame, LogicUpdate redraws
 * all widgets by slot state (READY, RUNNING, COMPLETED) when FleetManager reports a change, and
 * otherwise only updates the running countdowns. The button handlers check the slot's state before
 * calling FleetManager and then redraw the widgets. Accepting also closes the popup, and
 * cancelling goes through a confirmation popup that receives this popup and the slot index.
 */
using UnityEngine;
using System.Collections.Generic;

public class FleetUI : Popup {
	public GameObject exploreScrollGO;
	public GameObject exploreGridGO;
	public GameObject exploreWidgetGO;

	public UITexture		shipGraphicTexture;
	public UITexture		shipIconTexture;

	public UILabel			shipNameLabel;
	public UILabel			shipTierLabel;
	public UILabel			shipPowerLabel;
	public UILabel			shipNextPowerLabel;
	public UILabel			shipLootIncreaseLabel;

	public UILabel			messageLabel;

	private FleetExploreWidget[] fleetExploreWidgets;

	private ShipData shipDataForExplore;

	/// <summary>
	/// When true, every READY widget's accept button is disabled, whatever the ship's availability.
	/// </summary>
	private bool lowLevel_disableAllAcceptExplorationButtons = false;

	/// <summary>
	/// Set to true, so each button handler logs its call.
	/// </summary>
	private bool debug = true;

	private FleetManager fleetManager
	{
		get{ return InstanceManager.FleetManager; }
	}
		
	protected override void Start() {
		base.Start();

		// Determine which ship we are going to populate with.
		ShipData ship = InstanceManager.MyUserData.currentShip;
		
		// When the current ship is busy, the first idle available ship that is not already
		// exploring is used; if there is none, the busy current ship stays.
		if(ship.CurrentState != ShipData.EState.IDLE)
		{
			List<ShipData> availableShips = InstanceManager.MyUserData.availableShips;
			foreach(ShipData s in availableShips)
			{
				if(s.CurrentState == ShipData.EState.IDLE && !InstanceManager.FleetManager.IsShipExploring(s.sku))
				{
					ship = s; // Found an available ship
					break;
				}
			}
		}
		Populate(ship);
	}
	
	protected override void Update() {
		base.Update();

		LogicUpdate();
	}

	protected override void OnOpenAnimationDone() {
		base.OnOpenAnimationDone();

		exploreGridGO.GetComponent<UIGrid>().Reposition();
		exploreScrollGO.GetComponent<UIScrollView>().ResetPosition();
	}

	private void Populate(ShipData shipData) {
		// Stored first because UpdateExplorationWidget and the accept handler read it.
		shipDataForExplore = shipData;

		// Obtain this ship reward data given its current power.
		FleetRewardsDef rewardData = FleetRewardsDef.FindFleetRewardDef(shipDataForExplore.GetShipPower());

		MyUtils.LoadTexture( RulesManager.Instance.GetShipIconTexturePath(shipData.shipDefinition), shipGraphicTexture);
		MyUtils.OptimizeImageScale(shipGraphicTexture, new Vector2(shipGraphicTexture.width, shipGraphicTexture.height));

		// Only the first sku of the comma-separated list is used for the icon.
		string specialRoomSku = shipData.shipDefinition.Get("specialRoomSku").Split(',')[0];
		string iconName = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", specialRoomSku).Get("iconName");
		MyUtils.LoadTexture("Textures/RoomIcons/" + iconName, shipIconTexture);
		
		shipNameLabel.Tid = shipData.shipDefinition.Get ("tidName");
		shipTierLabel.text = Localization.ReplaceParameters("TID_HANGAR_SHIP_LEVEL", new string[]{"" + shipData.level});
		shipPowerLabel.text = "" + shipDataForExplore.GetShipPower();	

		// The reward entry after this one in the sku list is treated as the next tier; the last
		// entry, or an unknown sku at index -1, shows no next-tier data.
		int myRewardDataIndex = FleetRewardsDef.GetSkuList().IndexOf(rewardData.sku);
		if(myRewardDataIndex >= 0 && myRewardDataIndex < FleetRewardsDef.GetSkuList().Count - 1)
		{
			// Obtain next ship reward data.
			FleetRewardsDef nextRewardData = Rules.GetFleetRewardDef(FleetRewardsDef.GetSkuList()[myRewardDataIndex + 1]); 

			// Calculate SC bonus to the next tier and show it on screen.
			int maxLootableBonusPercent = 0; // [0..100] %
			if(nextRewardData.GetFullLootableSC() > 0)
			{
				// Integer math: current loot 800 against next 1000 gives 100 - 80 = 20, shown as
				// "+20%"; 700 against 900 gives 100 - 77 = 23. The Max below keeps a smaller next
				// value from going negative.
				maxLootableBonusPercent = 100 - ((rewardData.GetFullLootableSC() * 100) / nextRewardData.GetFullLootableSC());
				maxLootableBonusPercent = Mathf.Max(0, maxLootableBonusPercent); // Just in case, keep in [0..100]
			}
			shipLootIncreaseLabel.text = Localization.Get("TID_FLEET_POPUP_REWARD_CONDITIONS",
			                                              new string[]{"" + nextRewardData.powerRequirement, "+" + maxLootableBonusPercent + "%"});

			shipNextPowerLabel.text = "" + nextRewardData.powerRequirement;
		}
		else
		{
			// Max fleet ship level already achieved. No more SC bonus possible.
			shipLootIncreaseLabel.text = string.Empty; 
			shipNextPowerLabel.text = string.Empty; 
		}

		Populate_Message();

		fleetExploreWidgets = new FleetExploreWidget[FleetRewardsDef.totalExplorations];
		for(int i = 0; i < FleetRewardsDef.totalExplorations; i++)
		{
			// One widget per slot, cloned from exploreWidgetGO into the grid and then filled
			// according to its slot's current state.
			GameObject plantationBoxGO = NGUITools.AddChild(exploreGridGO, exploreWidgetGO); 

			fleetExploreWidgets[i] = plantationBoxGO.GetComponent<FleetExploreWidget>();
			fleetExploreWidgets[i].explorationIndex = i;
			fleetExploreWidgets[i].fleetUI = this;

			UpdateExplorationWidget (i);
		}

		exploreGridGO.GetComponent<UIGrid>().Reposition();
		exploreScrollGO.GetComponent<UIScrollView>().ResetPosition();

		fleetManager.ResetExclamationMark();
	}

	private void Populate_Message()
	{
		int numOfShipsAvailableForExploring = fleetManager.GetShipsAvailableForExploring();

		string messageTid = "TID_FLEET_POPUP_TXT_SENDSHIP";
		// Priority: all slots busy first, then the last-ship warning, else the send prompt. The <=
		// 1 threshold matches the > 1 check that enables the accept buttons.
		if(fleetManager.GetNumOfCurrentExplorations() >= FleetRewardsDef.totalExplorations)
		{
			messageTid = "TID_FLEET_POPUP_TXT_MAXIMUMSHIPS";
		}
		else if(numOfShipsAvailableForExploring <= 1) // last ship! Remember that the Hangar ship does not count
		{
			messageTid = "TID_FLEET_POPUP_TXT_LASTSHIP";			
		}
		messageLabel.Tid = messageTid;
	}

	private void LogicUpdate()
	{
		if(fleetExploreWidgets != null)
		{
			// A reported change rebuilds every widget and the message; otherwise only the running
			// timers tick, once per frame.
			if(fleetManager.WereExplorationsUpdated())
			{
                UpdateExplorationWidgets();
			}
			else
			{
				// Only update the exploration time for running widgets
				if(fleetExploreWidgets != null)
				{
					for(int i = 0; i < fleetExploreWidgets.Length; i++)
					{
						if(fleetManager.GetExplorationState(i) == FleetManager.EExplorationState.RUNNING)
						{
							float explorationTimeLeft = fleetManager.GetExplorationTimeLeft(i);
							fleetExploreWidgets[i].Update_Running(explorationTimeLeft);
						}
					}
				}
			}
		}
	}

	private void UpdateExplorationWidgets()
	{
		if(fleetExploreWidgets != null)
		{
			// Update all exploration widgets
			for(int i = 0; i < fleetExploreWidgets.Length; i++)
			{
				UpdateExplorationWidget(i);
			}
		}
		Populate_Message(); // Populate message after exploration button states are updated
	}

	private void UpdateExplorationWidget(int explorationIndex)
	{
		// Update widget data all all exploration widgets (only when a state changed)
		FleetManager.EExplorationState explorationState = fleetManager.GetExplorationState(explorationIndex);
		switch(explorationState) // FIRST STATE: READY
		{
		case FleetManager.EExplorationState.READY:
			FleetRewardsDef rewardData = FleetRewardsDef.FindFleetRewardDef(shipDataForExplore.GetShipPower());
			// A ship can be sent only if it is idle, not already exploring, and more than one ship
			// is available to explore, so the last available ship is never offered.
			bool isShipAvailableForExploring = shipDataForExplore.CurrentState == ShipData.EState.IDLE && fleetManager.GetShipsAvailableForExploring() > 1 && !fleetManager.IsShipExploring(shipDataForExplore.sku);
			fleetExploreWidgets[explorationIndex].Populate_Ready(rewardData, isShipAvailableForExploring && !lowLevel_disableAllAcceptExplorationButtons);
			break;

		case FleetManager.EExplorationState.RUNNING: // SECOND STATE: RUNNING
			float explorationTimeLeft = fleetManager.GetExplorationTimeLeft(explorationIndex);
			
			FleetManager.ExplorationData explorationData = fleetManager.GetExplorationData(explorationIndex);
			fleetExploreWidgets[explorationIndex].Populate_Running(explorationTimeLeft, explorationData.shipSku);
			break;

		case FleetManager.EExplorationState.COMPLETED:
			// explorationData is the variable declared in the RUNNING section, since all switch
			// sections share one scope. Any other state leaves the widget unchanged.
			explorationData = fleetManager.GetExplorationData(explorationIndex);
			fleetExploreWidgets[explorationIndex].Populate_CollectReward(explorationData.lootSC, explorationData.lootR1, explorationData.lootR2, explorationData.lootR3);
			break;
		}
	}

	//-------------------------------------------------------
	// Close Button
	//-------------------------------------------------------
	public void OnCloseButton() {
		// Close the popup
		Close(false);
	}

	//-------------------------------------------------------
	// Buttons for exploration widgets
	//-------------------------------------------------------

	public void OnAcceptExploration(int explorationIndex)
	{
		if(debug) Debug.Log("[FLEET] OnAcceptExploration: index: " + explorationIndex );

		FleetManager.EExplorationState explorationState = fleetManager.GetExplorationState(explorationIndex);
		if(explorationState == FleetManager.EExplorationState.READY)
		{
			// Obtain this ship reward data given its current power.
			FleetRewardsDef rewardData = FleetRewardsDef.FindFleetRewardDef(shipDataForExplore.GetShipPower());

			// The reward sku comes from the selected ship's current power at the moment of
			// acceptance.
			fleetManager.AcceptExploration(explorationIndex, rewardData.sku, shipDataForExplore.sku, shipDataForExplore.sid);
			
			// Update all exploration widgets
			UpdateExplorationWidgets();

			Close(false);
		}
	}

	public void OnAskForCancelExploration(int explorationIndex)
	{
		if(debug) Debug.Log("[FLEET] OnAskForCancelExploration: index: " + explorationIndex );

		FleetManager.EExplorationState explorationState = fleetManager.GetExplorationState(explorationIndex);
		if(explorationState == FleetManager.EExplorationState.RUNNING)
		{
			FleetCancelConfirmationPopup fleetCancellationConfirmationPopup = InstanceManager.PopupFactory.GetPopupFleetCancelConfirmation();
			fleetCancellationConfirmationPopup.fleetUI = this;
			fleetCancellationConfirmationPopup.explorationIndex = explorationIndex;

			// Finds the exploring ship by the slot's ship sku; if it is not in availableShips, the
			// popup data falls back to the ship chosen for exploring.
			ShipData currentExplorationShipdata = shipDataForExplore; // Default case: same as shipDataForExplore variable
			List<ShipData> availableShips = InstanceManager.MyUserData.availableShips;
			foreach(ShipData s in availableShips)
			{
				if(s.sku == fleetManager.GetExplorationData(explorationIndex).shipSku)
				{
					currentExplorationShipdata = s; // Found the exploring ship
					break;
				}
			}

			// Populate conrirmation popup
			int powerRequirement = currentExplorationShipdata.GetShipPower();
			// The reward tier comes from the exploring ship's power, which can differ from the
			// selected ship's.
			FleetRewardsDef fleetData = FleetRewardsDef.FindFleetRewardDef(powerRequirement);
			fleetCancellationConfirmationPopup.Populate(currentExplorationShipdata, powerRequirement, fleetData);
			
			InstanceManager.PopupManager.EnqueuePopup(fleetCancellationConfirmationPopup);
		}
	}

	public void OnCancelExploration(int explorationIndex)
	{
		if(debug) Debug.Log("[FLEET] OnCancelExploration: index: " + explorationIndex );
		
		FleetManager.EExplorationState explorationState = fleetManager.GetExplorationState(explorationIndex);
		// Re-checked because the slot may have finished while the confirmation popup was open; in
		// that case nothing is cancelled.
		if(explorationState == FleetManager.EExplorationState.RUNNING)
		{
			fleetManager.CancelExploration(explorationIndex);

			// Update all exploration widgets
			UpdateExplorationWidgets(); // Update all so that the ship explorer button list updates without having to close and open the explore screen again
		}
	}

	public void OnCollectExplorationReward(int explorationIndex)
	{
		if(debug) Debug.Log("[FLEET] OnCollectExplorationReward: index: " + explorationIndex );
		
		FleetManager.EExplorationState explorationState = fleetManager.GetExplorationState(explorationIndex);
		if(explorationState == FleetManager.EExplorationState.COMPLETED)
		{
			fleetManager.CollectExplorationReward(explorationIndex);
			
			// The loot is read after collecting, so this relies on the slot's data still holding
			// the collected SC.
			UISceneController.Instance.PlayCurrencies("sc", fleetManager.GetExplorationData(explorationIndex).lootSC, fleetExploreWidgets[explorationIndex].Completed_RewardSCLabel.transform.position, true, null, 6);
				
			// Disable this collection reward button so the user cannot collect the reward more than once while the animation lasts.
			fleetExploreWidgets[explorationIndex].buttonCollect.isEnabled = false; 
			// The button stays disabled until this delayed full refresh, 1.5 s later, redraws the
			// slot from its new state after the currency animation.
			InstanceManager.Instance.DelayedMethodCall(OnCollectRewardAnimOver, 1.5f);
		}
	}

	private void OnCollectRewardAnimOver()
	{
		UpdateExplorationWidgets();
	}

	public void lowLevel_SetAcceptExplorationsButtonsToDisabled(bool forceToDisable)
	{
		this.lowLevel_disableAllAcceptExplorationButtons = forceToDisable;
		// Refreshes at once so the READY widgets pick up the new flag.
		UpdateExplorationWidgets();
	}

}
