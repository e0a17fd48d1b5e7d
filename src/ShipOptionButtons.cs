/*
 * Drives the hangar action buttons for the selected ship: buy for ships not owned, edit, upgrade
 * and tuning for idle ships, and speed-up, cancel and a countdown for ships that are repairing or
 * upgrading. A slot selection or a state change seen in Update runs ChangeOptions, which disables
 * the colliders, shrinks buttonsRoot to zero, swaps which buttons exist in SetShipOptions, grows
 * it back and only then re-enables input through DoEnableOptions. The mode field narrows which
 * buttons accept input during tutorials and places the tutorial arrow after a short delay. Fleet
 * exploration events disable or restore the upgrade, tuning and edit buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipOptionButtons : MonoBehaviour, EventListener {
    /// <summary>
    /// Normal allows every action the ship state permits and AllButtonsDisabled blocks them; the
    /// tutorial modes enable only the buttons a step needs and point the arrow at one of them.
    /// </summary>
    public enum EMode {
		Normal
		, SuggestEdit
		, TeachEdit
		, AllButtonsDisabled
		, TeachSpeedUp
		, TeachUpgrade
    }

    public GameObject buttonsRoot;
    public ButtonSupport speedUpBtn;
    public GameObject editBtn;
    public GameObject upgradeBtn;
    public GameObject tunningBtn;
    public GameObject cancelBtn;
    public GameObject buyBtn;

    public UILabel shipDescription;
    public GameObject timerSection;
    public UISprite timerIcon;
    public UILabel timerLabel;
    public UILabel timerTitle;

    private ShipData currentShip;
    /// <summary>
    /// State seen at the last option refresh; a difference in Update triggers a new ChangeOptions.
    /// </summary>
    private ShipData.EState lastKnownState;

    /// <summary>
    /// sid of the ship whose prices were last refreshed, -1 for none; a different sid forces the
    /// speed-up price to be redrawn.
    /// </summary>
    private int lastCurrentShip = -1;

    public VALLARAButton navigatorLeftBtn;
    public VALLARAButton navigatorRightBtn;

    /// <summary>
    /// Seconds left before the tutorial arrow appears; zero or less means no arrow is pending.
    /// </summary>
    private float timeToShowArrow = -1f;

	private Color ambientLightColor;
	private Light shipLight;
	private float shipLightIntensity = 0f;

	/// <summary>
	/// Callback supplied with a mode; only EnableOptions invokes it, in TeachSpeedUp once the ship
	/// is idle after the button animation.
	/// </summary>
	private EventDelegate.Callback onModeDone = null;

	private EMode mode = EMode.Normal;

	void Awake () {
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.FleetExplorationStart, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.FleetExplorationCancelled, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.FleetExplorationCompleted, this, false);

		// DoEnableOptions, run through SetMode, only sets the navigation arrows while no ship is
		// selected.
		ClearMode();
    }

    void OnDestroy() {
        // Clearing the mode first hides any tutorial arrow a tutorial mode was showing.
        ClearMode();
        if(EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FleetExplorationStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FleetExplorationCancelled, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FleetExplorationCompleted, this);
        }
    }

    void Update() {
        if(currentShip != null) {
			bool forceRefresh = false;
			if(currentShip == null && lastCurrentShip > -1) {
				if(lastCurrentShip > -1) {
					lastCurrentShip = -1;
					forceRefresh = true;
				}
			} else {
				if(currentShip.sid != lastCurrentShip) {
					lastCurrentShip = currentShip.sid;
					forceRefresh = true;
				}
			}
			
            // A state change, such as an upgrade finishing, rebuilds the buttons with the
            // animation and forces the price text to refresh below.
            if(lastKnownState != currentShip.CurrentState) {
                ChangeOptions();
                lastKnownState = currentShip.CurrentState;
				forceRefresh = true;
            }
            
            switch(lastKnownState) {
                case ShipData.EState.REPAIRING:
					// The speed-up price is redrawn on a ship or state change, or when the ship
					// reports its price needs updating; in the repair case a forced refresh resets
					// the stored price first.
					if(forceRefresh || currentShip.NeedsToUpdateLatestPrice()) {
						if(forceRefresh) currentShip.ResetLatestPrice();
                        speedUpBtn.SetTextText(currentShip.GetRepairPrice().ToString());
						speedUpBtn.Reshape();
                    }
                    // The countdown text is rewritten every frame while the ship is busy.
                    timerLabel.text = currentShip.GetTimeStrToChangeState();
                    break;
                case ShipData.EState.UPGRADING:
                    if(forceRefresh || currentShip.NeedsToUpdateLatestPrice()) {
                        speedUpBtn.SetTextText(currentShip.GetUpgradePrice().ToString());
						speedUpBtn.Reshape();
                    }
                    timerLabel.text = currentShip.GetTimeStrToChangeState();
                    break;
            }

			// The arrow countdown runs only while a ship is selected; when it expires the arrow is
			// placed on the button the tutorial mode targets, at the button's arrowAnchor when it
			// has one.
			if(timeToShowArrow > 0) {
				timeToShowArrow -= Time.deltaTime;
				if(timeToShowArrow <= 0) {
					timeToShowArrow = -1;
					GameObject goArrow = null;
					switch(mode) {
						case EMode.TeachEdit:
						case EMode.SuggestEdit: goArrow = editBtn; break;
						case EMode.TeachUpgrade: goArrow = upgradeBtn; break;
						case EMode.TeachSpeedUp: goArrow = speedUpBtn.gameObject; break;
					}
					if(goArrow != null) {
						UISceneController uiController = UISceneController.Instance;
						if(uiController != null) {
							if(goArrow != null) {
								uiController.ShowTutorialArrow(0);
							} else {
								uiController.HideTutorialArrow();
							}
							if(goArrow != null  && uiController != null) {
								Transform T = null;
								VALLARAButton btn = goArrow.GetComponent<VALLARAButton>();
								if(btn != null) T = btn.arrowAnchor;
								uiController.SetTutorialArrowAtWorldPosition(goArrow.transform.position, T, true);
							}
						}
					}
				}
			}
        }
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
        switch(type) {
            case EventManager.EventName.ShipSlotSelected: {
                ShipSlotSelected sss = ev as ShipSlotSelected;
                // Reselecting the same ship is ignored unless forceReload is set. Storing the old
                // sid lets Update notice the new ship and refresh its prices.
                if(sss.ship != currentShip || sss.forceReload) {
					lastCurrentShip = (currentShip == null) ? -1 : currentShip.sid;
                    currentShip = sss.ship;
                    ChangeOptions();
                    if(currentShip != null) lastKnownState = currentShip.CurrentState;
                }

            } break;
			case EventManager.EventName.FleetExplorationStart: {
				//if isExploring -> disable changes
				upgradeBtn.GetComponent<VALLARAButton>().isEnabled = false;
				tunningBtn.GetComponent<VALLARAButton>().isEnabled = false;
				editBtn.GetComponent<VALLARAButton>().isEnabled = false;
			} break;
			case EventManager.EventName.FleetExplorationCancelled:
			case EventManager.EventName.FleetExplorationCompleted: {
				// Restores buttons from the current mode and ship state rather than enabling them
				// outright; DoEnableOptions keeps them off while the ship is still exploring.
				DoEnableOptions();
			} break;
        }
    }

    /// <summary>
    /// Colliders are disabled so nothing can be clicked mid-animation, then buttonsRoot shrinks
    /// over 0.1 s and ChangeOptionsStep runs once when the tween finishes.
    /// </summary>
    public void ChangeOptions() {
        editBtn.GetComponent<Collider>().enabled = false;
        upgradeBtn.GetComponent<Collider>().enabled = false;
        tunningBtn.GetComponent<Collider>().enabled = false;
        speedUpBtn.GetComponent<Collider>().enabled = false;
        cancelBtn.GetComponent<Collider>().enabled = false;
        buyBtn.GetComponent<Collider>().enabled = false;

        TweenScale ts = TweenScale.Begin(buttonsRoot, 0.1f, Vector3.zero);
        EventDelegate.Add(ts.onFinished, ChangeOptionsStep, true);
    }

    /// <summary>
    /// Swaps button visibility while the root is hidden, then scales back to full size over 0.1 s
    /// before EnableOptions restores input.
    /// </summary>
    private void ChangeOptionsStep() {
        SetShipOptions(currentShip);

        TweenScale ts = TweenScale.Begin(buttonsRoot, 0.1f, Vector3.one);
        EventDelegate.Add(ts.onFinished, EnableOptions, true);
    }

    private void EnableOptions() {
		DoEnableOptions();
		// An idle ship at the end of the swap completes the TeachSpeedUp step, so that mode's
		// callback fires.
		if(mode == EMode.TeachSpeedUp && currentShip.CurrentState == ShipData.EState.IDLE) {
			if(onModeDone != null) onModeDone();
		}
	}

	/// <summary>
	/// Sets which visible buttons accept input from ownership, ship state, mode and tutorial
	/// history; which buttons exist is left to SetShipOptions.
	/// </summary>
	private void DoEnableOptions() {
		if(currentShip != null) {
			UserData u = InstanceManager.MyUserData;
			if(!currentShip.IsOwned()) {
				// Buying is possible only in Normal mode and only for ships already unlocked.
				bool enabled = currentShip.IsUnlocked() && mode == EMode.Normal;
                buyBtn.GetComponent<Collider>().enabled = enabled;
                VALLARAButton btn = buyBtn.GetComponent<VALLARAButton>();
                if(btn != null) {
                    btn.isEnabled = enabled;
                }
			} else if(currentShip.CurrentState == ShipData.EState.IDLE) {
				// Edit is enabled by the edit tutorial modes, or in Normal mode once the edit-ship
				// tutorial has been played; u only gates the tutorial-history check.
				bool enable = mode == EMode.TeachEdit || mode == EMode.SuggestEdit;
				if(!enable && u != null) {
					enable = mode == EMode.Normal && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.EditShip);
				}
				editBtn.GetComponent<VALLARAButton>().isEnabled = enable;

				enable = mode == EMode.TeachUpgrade;
				if(!enable && u != null) {
					enable = (mode == EMode.Normal || mode == EMode.SuggestEdit) && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip);
				}
				upgradeBtn.SetActive(true);
				upgradeBtn.GetComponent<VALLARAButton>().isEnabled = enable;

				// Tuning needs Normal mode, the upgrade tutorial played, a ship above level 1, and
				// tuning turned on in the config.
				enable =  mode == EMode.Normal && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip) && currentShip.level > 1;
				tunningBtn.SetActive(true);
				tunningBtn.GetComponent<VALLARAButton>().isEnabled = enable && InstanceManager.Config.UseTunning();

                speedUpBtn.gameObject.SetActive(false);
				speedUpBtn.GetComponent<Collider>().enabled = false;
                timerSection.SetActive(false);
				// A ship out on a fleet exploration keeps upgrade, tuning and edit disabled even
				// in Normal mode.
				if(InstanceManager.Config.UseFleetManagement() && InstanceManager.FleetManager.IsShipExploring(currentShip.sku)) {
					upgradeBtn.GetComponent<VALLARAButton>().isEnabled = false;
					tunningBtn.GetComponent<VALLARAButton>().isEnabled = false;
					editBtn.GetComponent<VALLARAButton>().isEnabled = false;
				}
            } else {
                upgradeBtn.GetComponent<Collider>().enabled = false;
				// While busy, speed-up is allowed in Normal, TeachSpeedUp and SuggestEdit, and in
				// TeachEdit only during the room-bought tutorial step.
				speedUpBtn.GetComponent<VALLARAButton>().isEnabled = mode == EMode.Normal || mode == EMode.TeachSpeedUp || mode == EMode.SuggestEdit || 
					(mode == EMode.TeachEdit && InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachInstallRoomBought);

                timerSection.SetActive(true);
                if(currentShip.CurrentState == ShipData.EState.UPGRADING) {
					editBtn.GetComponent<Collider>().enabled = false;
					cancelBtn.GetComponent<VALLARAButton>().isEnabled = mode == EMode.Normal;

                    timerIcon.spriteName = "icon_upgrade";
                    timerTitle.Tid = "TID_HANGAR_SHIP_UPGRADED_IN";
                } else if(currentShip.CurrentState == ShipData.EState.REPAIRING) {
                    bool canRepair = mode != EMode.TeachSpeedUp && mode != EMode.AllButtonsDisabled;
                    editBtn.GetComponent<VALLARAButton>().isEnabled = canRepair;
                    timerIcon.spriteName = "icon_repair";
                    timerTitle.Tid = "TID_HANGAR_SHIP_REPAIRED_IN";
                }
            }
		}
        // Navigation arrows are set even when no ship is selected.
        bool navigationEnabled = IsNavigationEnabled();
        if(navigatorLeftBtn != null) {
            navigatorLeftBtn.isEnabled = navigationEnabled;
        }
        if(navigatorRightBtn != null) {
            navigatorRightBtn.isEnabled = navigationEnabled;
        }
	}

	public bool IsNavigationEnabled() {
		return mode == EMode.Normal || mode == EMode.SuggestEdit;
	}
    
    /// <summary>
    /// Chooses which buttons exist for the ship's state without changing whether they accept input.
    /// For a ship not owned it shows buy and the description, taken from the first ship item whose
    /// useAction sku loads a ship of the same type, along with that item's priceSC on the buy
    /// label.
    /// </summary>
    public void SetShipOptions(ShipData ship) {
            if(ship == null) return;
            if(!ship.IsOwned()) {
                editBtn.SetActive(false);
                upgradeBtn.SetActive(false);
				tunningBtn.SetActive(false);
                speedUpBtn.gameObject.SetActive(false);                
                cancelBtn.gameObject.SetActive(false);
                buyBtn.SetActive(true);
                shipDescription.gameObject.SetActive(true);
                timerSection.SetActive(false);

				List<DefinitionNode> items = DefinitionsManager.Instance.GetDefinitionsWithType("items", "ship");
				DefinitionNode itemNode = null;
				// Each candidate item is loaded into a temporary ShipData; if none matches,
				// itemNode stays null and the description and price text keep their old values.
				foreach(DefinitionNode dn in items) {
					ShipData tempShip = new ShipData();
					tempShip.LoadDataFromSku(dn.Get("useAction"), true);
					if(tempShip.type == ship.type) {
						itemNode = dn;
						break;
					}
				}

				if(itemNode != null) {
					shipDescription.SetText(Localization.Get(itemNode.Get("tidDesc")), true);
				}
				Transform t = buyBtn.transform.FindChild("Label");
				if(t != null) {
					UILabel label = t.GetComponent<UILabel>();
					if(label != null && itemNode != null) {
						label.SetText(itemNode.Get("priceSC"), true);
					}
				}
			} else if(ship.CurrentState == ShipData.EState.IDLE) {
                editBtn.SetActive(true);
                upgradeBtn.SetActive(true);
				tunningBtn.SetActive(true);
                speedUpBtn.gameObject.SetActive(false);                
                cancelBtn.gameObject.SetActive(false);
                buyBtn.gameObject.SetActive(false);
                shipDescription.gameObject.SetActive(false);
            } else {
				if(currentShip != null) {
					currentShip.ResetLatestPrice();
				}
                upgradeBtn.SetActive(false);
				tunningBtn.SetActive(false);                
                speedUpBtn.gameObject.SetActive(true);

                // Repairing keeps edit visible and uses the coins icon; upgrading hides edit and
                // shows cancel. DoEnableOptions sets timerTitle again through Tid.
                if(ship.CurrentState == ShipData.EState.REPAIRING) {
                    editBtn.SetActive(true);
                    speedUpBtn.SetTitleTid("TID_HANGAR_REPAIR_NOW");
                    speedUpBtn.SetIcon("icon_coins", null);
					speedUpBtn.SetIconScale(0.65f);
                    cancelBtn.gameObject.SetActive(false);
                    timerTitle.text = Localization.Get("TID_HANGAR_SHIP_REPAIRED_IN");
                } else if(ship.CurrentState == ShipData.EState.UPGRADING) {
                    editBtn.SetActive(false);
                    speedUpBtn.SetTitleTid("TID_UPGRADE_SPEEDUP_BUTTON");
                    speedUpBtn.SetIcon("icon_currency", null);
					speedUpBtn.SetIconScale(0.65f);
                    cancelBtn.gameObject.SetActive(true);
                    timerTitle.text = Localization.Get("TID_HANGAR_SHIP_UPGRADED_IN");
                }

                buyBtn.gameObject.SetActive(false);
                shipDescription.gameObject.SetActive(false);
            }
    }

	private void ClearMode() {
		SetMode(EMode.Normal);
		onModeDone = null;
	}

	public EMode GetMode() {
		return mode;
	}

	/// <summary>
	/// Hides the outgoing tutorial mode's arrow before switching, then arms a 0.5 s delay for the
	/// new mode's arrow and reapplies button enabling. Any earlier callback is replaced, with null
	/// when none is passed.
	/// </summary>
	public void SetMode(EMode _value, EventDelegate.Callback _onModeDone = null) {
		switch(mode) {
			case EMode.SuggestEdit:
			case EMode.TeachEdit:
			case EMode.TeachSpeedUp:
			case EMode.TeachUpgrade: {
				UISceneController.Instance.HideTutorialArrow();
			} break;
		}

		mode = _value;
		onModeDone = _onModeDone;

		switch(mode) {
			case EMode.SuggestEdit:
			case EMode.TeachEdit:
			case EMode.TeachSpeedUp:
			case EMode.TeachUpgrade: {
				//show arrow
				timeToShowArrow = 0.5f;	//To let the animations to be over
			} break;
			default: {
				// Zero leaves Update's countdown idle, so no arrow appears.
				timeToShowArrow = 0f;
			} break;
		}
		DoEnableOptions();
	}
}
