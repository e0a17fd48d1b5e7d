/*
 * Shows the stats of one hangar ship and, on request, a preview of that ship against an upgraded
 * version. Events from the EventManager pick the mode: a selected slot or an upgrade of the shown
 * ship goes through SetShipInfo, while a show-upgrade event goes through SetCompareShips. Both set
 * currentShip and maxShipLevel before UpdateNumRooms and UpdateNumDrones read them. The comparing
 * flag stops Update from overwriting the preview health bar, and Update polls the ship state each
 * frame so the bar keeps moving during a repair.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipInfoPanel : MonoBehaviour, EventListener {
	private ShipData currentShip;
	private DefinitionNode maxShipLevel;
	/// <summary>
	/// True between SetCompareShips and the next SetShipInfo; while set, Update leaves the health
	/// bar at the current-to-upgrade ratio instead of redrawing current HP.
	/// </summary>
	private bool comparing;

	/// <summary>
	/// Back color for room and drone marks of the shown ship; the filled variant below colors the
	/// fill sprite of slots the ship already has.
	/// </summary>
	public static Color ELECTRIC_BLUE = MyUtils.RGBAColor(39, 73, 69, 255);
	public static Color ELECTRIC_BLUE_FILLED = MyUtils.RGBAColor(41, 158, 157, 255);

	public UILabel nameLabel;
	public UILabel levelLabel;
	public UITexture specialIcon;
	/// <summary>
	/// Layout size of the special icon, captured in Awake and passed to MyUtils.OptimizeImageScale
	/// after MakePixelPerfect, so each newly loaded icon is scaled against the designed size.
	/// </summary>
	private Vector2 specialIconSize;
	public UILabel powerLabel;
	public GameObject powerContainer;

	public UILabel healthLabel;
	public UISprite healthBar;
	public UISprite healthPlusBar;
	public UILabel healthPlusLabel;
	public GameObject healthFrame;

	public UILabel energyLabel;
	public UISprite energyBar;
	public UISprite energyPlusBar;
	public UILabel energyPlusLabel;

	public List<UISprite> defenseMarks;
	public List<UISprite> attackMarks;
	public List<UISprite> droneMarks;

	public List<UISprite> defenseMarksFill;
	public List<UISprite> attackMarksFill;
	public List<UISprite> droneMarksFill;

	public GameObject healthRoot;
	public GameObject energyRoot;
	public GameObject roomsRoot;

	public ShipOptionButtons shipOptions;

	public UITexture shipIcon;
	private Vector3 shipIconOriginalTextureSize;
	/// <summary>
	/// Ship state seen at the last UpdateHealthBar; Update compares it with the live state to
	/// redraw once after any state change.
	/// </summary>
	private ShipData.EState lastState;

	public GameObject lockSymbol;

	/// <summary>
	/// Glyph width of the digit '8' in healthLabel's font, used to place healthFrame just after the
	/// HP text; 0 means it has not been measured yet.
	/// </summary>
	private int characterSize;

	/// <summary>
	/// Subscribes to four events and records the designed widget sizes before any texture is loaded
	/// into them; OnDestroy removes the same four listeners.
	/// </summary>
	public void Awake () {
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarShowUpgrade, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipRepaired, this, false);

		if(specialIcon != null) {
			specialIconSize = new Vector2(specialIcon.width, specialIcon.height);
		}

		if(shipIcon != null) {
			shipIconOriginalTextureSize = new Vector2(shipIcon.width, shipIcon.height);
		}
	}

	public void Start() {
		CalculateCharacterSize();
	}

	private void CalculateCharacterSize() {
		if(healthLabel != null) {
			// '8' stands in for every digit's width. The glyph is requested in the font texture
			// first so GetCharacterInfo can find it for this size and style.
			Font f = healthLabel.trueTypeFont;
			char c = '8';
			f.RequestCharactersInTexture(c+"", healthLabel.fontSize, healthLabel.fontStyle);
			CharacterInfo ci;
			f.GetCharacterInfo(c, out ci, healthLabel.fontSize, healthLabel.fontStyle);
			characterSize = ci.glyphWidth;
		}
	}
	
	/// <summary>
	/// OnDestroy is called when the MonoBehaviour will be destroyed.
	/// </summary>
	void OnDestroy() {
		//Remove from EventManager
		if(EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShowUpgrade, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipRepaired, this);
		}

		//Null reference variables
		currentShip = null;
		maxShipLevel = null;

		nameLabel = null;
		levelLabel = null;
		specialIcon = null;

		healthLabel = null;
		healthBar = null;
		healthPlusBar = null;
		healthPlusLabel = null;
		
		energyLabel = null;
		energyBar = null;
		energyPlusBar = null;
		energyPlusLabel = null;
		
		defenseMarks = null;
		attackMarks = null;
		droneMarks = null;

		defenseMarksFill = null;
		attackMarksFill = null;
		droneMarksFill = null;

		healthRoot = null;
		energyRoot = null;
		roomsRoot = null;

		shipOptions = null;
		shipIcon = null;

	}

	void Update() {
		if(currentShip != null) {
			// While repairing, HP changes over time, so the bar is redrawn every frame; in other
			// states it is redrawn only on the frame the state differs from lastState. In
			// comparison mode the ratio set by SetCompareShips is left alone.
			if(!comparing && (currentShip.CurrentState == ShipData.EState.REPAIRING || lastState != currentShip.CurrentState)) {
				UpdateHealthBar();
			}

		}
	}

	void OnLocalize() {
		if(healthLabel != null) {
			// After a localization change the label is cleared and the digit width measured again
			// before the bar and frame are redrawn.
			healthLabel.text = string.Empty;
		}

		CalculateCharacterSize();
		UpdateHealthBar();
	}

	/// <summary>
	/// Shows or hides the lock symbol; when a transform is given and the symbol has a Follow3D, it
	/// follows that transform. Passing null keeps the previous target.
	/// </summary>
	public void SetLockSymbolVisible(bool value, Transform follow = null) {
		if(lockSymbol != null) {
			lockSymbol.SetActive(value);

			if(follow != null) {
				Follow3D follow3d = lockSymbol.GetComponent<Follow3D>();
				if(follow3d != null) {
					follow3d.follow = follow;
				}
			}
		}
	}

	public void UpdateHealthBar() {
		if(currentShip != null) {

			// Fill is current over max HP, e.g. 300 of 1200 gives 0.25. healthBar is not
			// null-checked here, so it must be assigned whenever a ship is set.
			healthBar.fillAmount = (float)currentShip.currentHP / (float)currentShip.maxHP;
			if(healthLabel != null) {
				string currentHPStr = currentShip.currentHP.ToString();
				healthLabel.text = currentHPStr;
				if(healthFrame != null) {
					if(characterSize == 0) {
						CalculateCharacterSize();
					}
					// For 1250 HP and an 8-pixel digit, the frame sits 8*4+10 = 42 units right of
					// the label, treating every digit as wide as '8'.
					healthFrame.transform.localPosition = healthLabel.transform.localPosition + Vector3.right*(characterSize*currentHPStr.Length + 10);
				}
			}
			// Recording the state here keeps Update from redrawing again until the state changes.
			lastState = currentShip.CurrentState;
		}
	}

	/// <summary>
	/// Notifies the subscriber that an event he had subscribed to has just occurred.
	/// </summary>
	/// <param name="type">Event Identifier.</param>
	/// <param name="ev">Variable number of arguments, dependent on the event being broadcasted.</param>
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch(type) {
			case EventManager.EventName.ShipSlotSelected: {
				ShipSlotSelected sss = ev as ShipSlotSelected;

				// SetShipInfo also clears comparing, so selecting a slot ends any upgrade preview.
				SetShipInfo(sss.ship);

			}break;

			case EventManager.EventName.HangarUpgradeShip: {
				HangarUpgradeShip hus = ev as HangarUpgradeShip;
				// An upgrade that arrives before any ship has been shown is ignored, because
				// currentShip is still null.
				if(currentShip != null && currentShip.sid == hus.upgrade.sid) {
					//Si la actualización es sobre el barco que estamos visualizando actualizamos la información
					SetShipInfo(hus.upgrade);
				}
			}break;

			case EventManager.EventName.HangarShowUpgrade: {
				HangarShowUpgrade hsu = ev as HangarShowUpgrade;
				// The preview uses the user's current ship as its baseline, not the ship last
				// shown by this panel.
				currentShip = InstanceManager.MyUserData.currentShip;
				SetCompareShips(currentShip, hsu.shipUpgrade);
			}break;

			case EventManager.EventName.ShipRepaired: {
				ShipRepaired sr = ev as ShipRepaired;
				// Reference comparison: only a repair of the very instance on display refreshes
				// the bar.
				if(sr.ship == currentShip) {
					UpdateHealthBar();
				}
			}break;

		}
	}

	/// <summary>
	/// Fills the panel for one ship outside comparison: name, power, level, special icon, health,
	/// full energy, room and drone marks and ship picture. A null ship only stores null and clears
	/// comparing, leaving the widgets as they were.
	/// </summary>
	public void SetShipInfo(ShipData ship) {
		currentShip = ship;
		comparing = false;
		if(currentShip != null) {

			// The top level of this ship type sets how many room and drone slots are visible.
			// UpdateNumRooms and UpdateNumDrones depend on it having been set first.
			maxShipLevel = DefinitionsManager.Instance.GetMaxLevelByType("ships", currentShip.shipDefinition.Get("type"));

			// nameLabel and levelLabel are not null-checked, unlike the optional widgets below, so
			// both must be assigned.
			nameLabel.Tid = ship.shipDefinition.Get("tidName");
			if(powerLabel != null) {
				powerLabel.text = ship.GetShipPower().ToString();
			}
			
			levelLabel.Tid = "TID_HANGAR_SHIP_LEVEL";
			levelLabel.SetUParamText(0, ship.shipDefinition.Get("levelId"),true);
			levelLabel.MarkAsChanged();
			
			if(specialIcon != null) {
				specialIcon.mainTexture = InstanceManager.AssetLoader.Load(ship.GetPrimarySpecialIcon()) as Texture;
				specialIcon.MakePixelPerfect();
				MyUtils.OptimizeImageScale(specialIcon, specialIconSize);
			}
			
			if(healthPlusBar != null) {
				healthPlusBar.enabled = false;
			}
			if(healthPlusLabel != null) {
				healthPlusLabel.enabled = false;
			}
			UpdateHealthBar();
			
			if(energyLabel != null) {
				// Outside comparison the energy bar is full and shows the maximum; "#." prints no
				// decimals, and a maximum of 0 prints an empty string.
				energyLabel.text = currentShip.maxEnergy.ToString("#.");
			}
			
			if(energyBar != null) {
				energyBar.fillAmount = 1;
			}
			
			if(energyPlusBar != null) {
				energyPlusBar.enabled = false;
			}
			if(energyPlusLabel != null) {
				energyPlusLabel.enabled = false;
			}
			
			UpdateNumRooms();

			UpdateNumDrones();

			if(shipIcon != null) {
				string texturePath = RulesManager.Instance.GetShipIconTexturePath(ship.shipDefinition);
				MyUtils.LoadTexture(texturePath, shipIcon);
				// The picture is only activated and rescaled when a texture was loaded; otherwise
				// the icon keeps its previous active state.
				if(shipIcon.mainTexture != null) {
					shipIcon.gameObject.SetActive(true);
					shipIcon.MakePixelPerfect();
					MyUtils.OptimizeImageScale(shipIcon, shipIconOriginalTextureSize);
				}
			}
		}
	}

	/// <summary>
	/// Colors the defense row, then the attack row. The top level decides how many back marks are
	/// visible; each slot is then owned by the current ship (blue with blue fill), gained only by
	/// compareShip (white), still reachable (blue, empty) or past the top level (hidden). Example:
	/// top 4, current 2, upgrade 3 gives blue, blue, white, empty blue. Each Fill list needs at
	/// least as many entries as its marks list.
	/// </summary>
	private void UpdateNumRooms(ShipData compareShip = null) {
		int maxDefense = maxShipLevel.GetAsInt("maxDefenseRooms", 0);
		int sCount = defenseMarks.Count;
		for(int i = 0; i < sCount; i++) {
			UISprite sBack = defenseMarks[i]; 
			sBack.enabled = i < maxDefense;
			UISprite sFill = defenseMarksFill[i];
			
			if(i < currentShip.maxDefenseRooms) {
				sBack.color = ELECTRIC_BLUE;
				sFill.gameObject.SetActive(true);
				sFill.color = ELECTRIC_BLUE_FILLED;
			} else if(compareShip != null && i < compareShip.maxDefenseRooms) {
				sBack.color = Color.white;
				sFill.gameObject.SetActive(true);
				sFill.color = Color.white;
			} else if(i < maxDefense) {
				sBack.color = ELECTRIC_BLUE;
				sFill.gameObject.SetActive(false);
			} else {
				// Past the top level the back sprite is already disabled, so only the fill needs
				// hiding and its color is left untouched.
				sFill.gameObject.SetActive(false);
			}
		}
		
		int maxAttack = maxShipLevel.GetAsInt("maxAttackRooms", 0);
		sCount = attackMarks.Count;
		for(int i = 0; i < sCount; i++) {
			UISprite sBack = attackMarks[i];
			sBack.enabled = i < maxAttack;
			UISprite sFill = attackMarksFill[i];
			if(i < currentShip.maxAttackRooms) {
				sBack.color = ELECTRIC_BLUE;
				sFill.gameObject.SetActive(true);
				sFill.color = ELECTRIC_BLUE_FILLED;
			} else if(compareShip != null && i < compareShip.maxAttackRooms) {
				sBack.color = Color.white;
				sFill.gameObject.SetActive(true);
				sFill.color = Color.white;
			} else if(i < maxAttack) {
				sBack.color = ELECTRIC_BLUE;
				sFill.gameObject.SetActive(false);
			} else {
				sFill.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Same four-case coloring as UpdateNumRooms, for drone slots against the top level's
	/// maxDrones.
	/// </summary>
	private void UpdateNumDrones(ShipData compareShip = null) {
		int maxDrones = maxShipLevel.GetAsInt("maxDrones", 0);
		int sCount = droneMarks.Count;
		for(int i = 0; i < sCount; i++) {
			UISprite sBack = droneMarks[i];
			sBack.enabled = i < maxDrones;
			UISprite sFill = droneMarksFill[i];			
			if(i < currentShip.maxDrones) {
				sFill.gameObject.SetActive(true);
				sFill.color = ELECTRIC_BLUE_FILLED;
				sBack.color = ELECTRIC_BLUE;
			} else if(compareShip != null && i < compareShip.maxDrones) {
				sFill.gameObject.SetActive(true);
				sFill.color = Color.white;
				sBack.color = Color.white;
			} else if(i < maxDrones) {
				sFill.gameObject.SetActive(false);
				sBack.color = ELECTRIC_BLUE;
			} else {
				sFill.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Turns the panel into a preview of upgrading current into upgrade. Base bars show current as
	/// a fraction of the upgrade value and the plus bars and labels show the gain, e.g. 800 HP
	/// against 1000 gives fill 0.8 and "+200". Name, icons and picture stay as the previous
	/// SetShipInfo left them.
	/// </summary>
	public void SetCompareShips(ShipData current, ShipData upgrade) {
		currentShip = current;
		comparing = true;
		maxShipLevel = DefinitionsManager.Instance.GetMaxLevelByType("ships", current.shipDefinition.Get("type"));
		if(levelLabel != null) {
			levelLabel.Tid = "TID_HANGAR_SHIP_LEVEL";
			levelLabel.SetUParamText(0, current.shipDefinition.Get("levelId"),true);
		}
		
		if(healthPlusBar != null) {
			healthPlusBar.enabled = true;
		}
		if(healthBar != null) {
			healthBar.fillAmount = (float)current.maxHP/(float)upgrade.maxHP;
		}
		int diffStat = upgrade.maxHP - current.maxHP;
		if(healthPlusLabel != null) {
			// A gain of zero or less hides the label while its text is still set.
			healthPlusLabel.enabled = diffStat > 0;
			healthPlusLabel.text = '+'+diffStat.ToString("#.");
		}
		
		if(energyPlusBar != null) {
			energyPlusBar.enabled = true;
		}
		if(energyBar != null) {
			energyBar.fillAmount = (float)current.maxEnergy/(float)upgrade.maxEnergy;
		}
		if(energyPlusLabel != null) {
			diffStat = upgrade.maxEnergy - current.maxEnergy;
			energyPlusLabel.enabled = diffStat > 0;
			energyPlusLabel.text = '+'+diffStat.ToString("#.");
		}
		UpdateNumRooms(upgrade);
		UpdateNumDrones(upgrade);
	}

	/// <summary>
	/// Returns "+5" for 5, "-5" for -5 and an empty string for 0.
	/// </summary>
	private string GetSignedText(int v) {
		if(v > 0) {
			return '+' + v.ToString();
		} else if(v < 0) {
			return v.ToString();
		} else {
			return string.Empty;
		}
	}

}
