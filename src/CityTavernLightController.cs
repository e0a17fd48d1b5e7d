/// <summary>
/// Decides whether the player's current ship may enter a fight and, if not, shows a popup with
/// options. The PvE checks include hit points, while the PvP checks only look at upgrading. Setup
/// stores the hangar callback, and each check stores the ready callback used when the fight may go
/// ahead. While a repair popup is open, the ship's own repair is paused, and the response handlers
/// resume it before continuing.
/// </summary>
public class CityTavernLightController {


	private EventDelegate.Callback onGoToHangar;
	private EventDelegate.Callback onShipIsReady;	
	
	private bool repairingShipHasBeenPaused;

	

	public enum EFightConstraint {
		None,
		ShipDestroyed,
		ShipDamaged,
		ShipUpgrading
	}



	public void Setup(EventDelegate.Callback _onGoToHangar){
		onGoToHangar = _onGoToHangar;

		if (InstanceManager.WorldMapManager.EndBattle_NeedsToBeResumed()) {
			InstanceManager.WorldMapManager.EndBattle_Reset();
		}
	}

	public void OnDestroy() {
		onGoToHangar = null;
	}

	/// <summary>
	/// HP limits are fractions of max HP from the rules, and the lower one is tested first; e.g.
	/// max 1000, minHP 0.1, askForRepair 0.5, current 300 gives ShipDamaged, current 80 gives
	/// ShipDestroyed.
	/// </summary>
	private static EFightConstraint GetFightConstraint(bool _checkHP){
		EFightConstraint constraint = EFightConstraint.None;
		ShipData myShip = InstanceManager.MyUserData.currentShip;
		// The ship is refreshed before its HP and state are read.
		myShip.Update();
		if (_checkHP && myShip.currentHP <= myShip.GetMaxHP() * RulesManager.Instance.minHP){
			constraint = EFightConstraint.ShipDestroyed;
		}else if (_checkHP && myShip.currentHP <= myShip.GetMaxHP() * RulesManager.Instance.askForRepair){
			constraint = EFightConstraint.ShipDamaged;
		}else if (myShip.CurrentState == ShipData.EState.UPGRADING){
			constraint = EFightConstraint.ShipUpgrading;
		} 
		return constraint;
	}

	public static EFightConstraint PvP_GetFightConstraint(){
		return GetFightConstraint(false);
	}

	public static EFightConstraint PvE_GetFightConstraint(){
		return GetFightConstraint(true);
	}

	public void PvP_CheckIfShipIsReadyToFight(EventDelegate.Callback _onReady){
		CheckIfShipIsReadyToFight(false, _onReady);
	}

	public void PvE_CheckIfShipIsReadyToFight(EventDelegate.Callback _onReady){
		CheckIfShipIsReadyToFight(true, _onReady);
	}

	private void CheckIfShipIsReadyToFight(bool _checkHP, EventDelegate.Callback _onReady){
		// Each call replaces the ready callback and clears the paused flag; with no constraint the
		// callback runs at once through OnShipIsReady.
		onShipIsReady = _onReady;
		repairingShipHasBeenPaused = false;
		EFightConstraint constraint = GetFightConstraint(_checkHP);
		switch (constraint) {
			case EFightConstraint.ShipDestroyed:
				ShowYourShipIsDestroyed();
				break;

			case EFightConstraint.ShipDamaged:
				ShowYourShipIsDamaged();
				break;

			case EFightConstraint.ShipUpgrading:
				ShowYourShipIsUpgrading();
				break;

			default:
				OnShipIsReady();
				break;
		}
	}

	private void PauseRepairingShip(){
		// The flag records that this controller did the pausing, so the handlers only undo their
		// own pause.
		repairingShipHasBeenPaused = true;
		InstanceManager.MyUserData.currentShip.repairingPaused = true;
	}

	private void ResumeRepairingShip(){
		repairingShipHasBeenPaused = false;		
		InstanceManager.MyUserData.currentShip.repairingPaused = false;
	}

	private void ShowYourShipIsDestroyed(){
		string message = Localization.Get("TID_UPGRADE_CANT_BATTLE_WHILE_LOW_HP");
		string responseNo = Localization.Get("TID_BUTTON_GO_TO_HANGAR");
		long priceToSpeedUp = InstanceManager.MyUserData.currentShip.GetRepairPrice();
		PauseRepairingShip();

		// A destroyed ship can only be repaired for the price or sent to the hangar; there is no
		// option to fight anyway.
		InstanceManager.PopupFactory.ShowConfirmationSpeedUp(message, responseNo, OnRepairShipBtn, OnGoToHangar, priceToSpeedUp, false);
	}

	private void ShowYourShipIsDamaged(){
		string message = Localization.Get("TID_POPUP_LOW_HP");
		string responseNo = Localization.Get("TID_BUTTON_GO");
		PauseRepairingShip();
		// A damaged ship may still fight: the decline button goes to OnShipIsReady, and closing
		// the popup resumes the paused repair.
		InstanceManager.PopupFactory.ShowConfirmationSpeedUp(message, responseNo, OnRepairShipBtn, OnShipIsReady, InstanceManager.MyUserData.currentShip.GetRepairPrice(), true);
		InstanceManager.PopupManager.GetLastPopup().onClosed = OnRepairPopupClosed;
	}

	private void ShowYourShipIsUpgrading(){
		string message = Localization.Get("TID_UPGRADE_CANT_BATTLE_WHILE_UPGRADING");
		string responseNo = Localization.Get("TID_BUTTON_GO_TO_HANGAR");
		InstanceManager.PopupFactory.ShowConfirmationPopupShort(null, message, responseNo, null, OnGoToHangar);
	}

	

	#region responses

	private void OnRepairShipBtn(){
		int repairPrice = InstanceManager.MyUserData.currentShip.GetRepairPrice();
		// The price is negated to make a spending transaction, and the result comes back through
		// OnSpeedUpRepairTransaction.
		Transaction transaction = Transaction.GetSoftCurrencyTransaction(-repairPrice);
		InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnSpeedUpRepairTransaction, MetricsManager.ESpentCurrency.ship_repair, InstanceManager.MyUserData.currentShip.sku);
	}

	/// <summary>
	/// On success the repair is sent to the server, the transaction performed, HP set to max,
	/// ShipRepaired dispatched and the fight allowed; on failure only the repair is resumed and no
	/// ready callback runs.
	/// </summary>
	private void OnSpeedUpRepairTransaction(Transaction _tr, bool _success){
		if (_success){
			UserData userData = InstanceManager.MyUserData;
			int newHp = userData.currentShip.GetMaxHP();
			userData.currentShip.Debug_RepairEnd("SpeedUp from CityTavern");
			InstanceManager.RequestNetwork.RepairShip(userData.currentShip.sid, newHp, _tr);
			InstanceManager.FastNotificationsManager.Launch_ShipStatus_Repaired(userData.currentShip.sku);
			_tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_repair, "notAnItem");
			_tr.Perform(true);
			userData.currentShip.SetHP(newHp, true);			

			ShipRepaired ev = new ShipRepaired();
			ev.ship = userData.currentShip;
			EventManager.Instance.DispatchEvent(ev);

			OnShipIsReady();
		}else{
			ResumeRepairingShip();
		}
	}

	private void OnGoToHangar(){
		if (repairingShipHasBeenPaused){
			ResumeRepairingShip();
		}
		if (onGoToHangar != null)onGoToHangar();
	}

	private void OnRepairPopupClosed(Popup _popup){
		if (repairingShipHasBeenPaused){
			ResumeRepairingShip();
		}
	}

	private void OnShipIsReady(){
		if (repairingShipHasBeenPaused){
			ResumeRepairingShip();
		}
		if (onShipIsReady != null){			
			onShipIsReady();
			// Clearing after the call stops a later path from running the same callback twice.
			onShipIsReady = null;	// Reset just in case
		}
	}

	#endregion
}
