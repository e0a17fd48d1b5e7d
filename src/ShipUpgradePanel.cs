/*
 * Lets the player browse the levels above the current ship's level and buy an upgrade. A timed
 * upgrade costs soft currency and goes one level up; an instant upgrade costs premium currency and
 * reaches up to two levels up. UpdateCurrentShip builds shipLevels, a SortedList keyed by levelId
 * that holds one ShipData per definition of the ship's type, then selects the next level.
 * OnLevelUp and OnLevelDown, driven by buttons or swipes, move currentUpgradeLevel between
 * minLevel and maxLevel. UpdateInterface then refreshes labels and buttons and dispatches
 * HangarShowUpgrade. Purchases pass through LackOfResourcesController, and their callbacks send
 * the network request, perform the transaction and update the ship. EMode lets a tutorial restrict
 * which buttons respond.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShipUpgradePanel : MonoBehaviour
{
	public UILabel 			levelsLabel;
	public UILabel			powerLabel;
	public UILabel 			timeToUpgradeTitle;
	public UILabel			timeToUpgradeValue;
	public UILabel			inmediateTitle;
	public UILabel 			inmediateLabel;
	public UILabel			alreadyUpgradedLabel;
	public ButtonSupport	startUpgradeBtn;
	public ButtonSupport	instantUpgradeBtn;
	public GameObject  		levelUpBtn;
	public GameObject		levelDownBtn;

	private UserData		userData;
	private ShipData		currentShip;
	private ShipData		currentUpgradeSelected;
	private int				currentLevel;
	private int				currentUpgradeLevel;

	/// <summary>
	/// The sentinels are reset on each rebuild and stay at these extremes if no definition of the
	/// type exists.
	/// </summary>
	private int				minLevel = int.MaxValue;
	private int				maxLevel = int.MinValue;
	private	SortedList		shipLevels = new SortedList();

	/// <summary>
	/// One event instance is reused for every dispatch; only its shipUpgrade field changes.
	/// </summary>
	private HangarShowUpgrade 		showUpgradeEvent = new HangarShowUpgrade();


	public GameObject 		upgradePanelRoot;
	public GameObject		levelSelectorRoot;

	/// <summary>
	/// The back button (BtnArrowLeft).
	/// </summary>
	public UBIButton 		backBtn;

	/// <summary>
	/// The back name sprite.
	/// </summary>
	public UISprite 		backName;

	/// <summary>
	/// The separation bar object between upgrade buttons.
	/// </summary>
	public GameObject 		buttonsSeparationBar;

	public enum EMode
	{
		Normal
		, TeachStartUpgrade
		, AllButtonsDisabled
	}

	private EMode mode = EMode.Normal;

	private List<UIButton> buttonsToUpdate = new List<UIButton>();

	private void Start()
	{
		userData = InstanceManager.MyUserData;

		buttonsToUpdate.Add( startUpgradeBtn.GetComponent<UIButton>() );
		buttonsToUpdate.Add( instantUpgradeBtn.GetComponent<UIButton>() );
		buttonsToUpdate.Add( levelUpBtn.GetComponent<UIButton>() );
		buttonsToUpdate.Add( levelDownBtn.GetComponent<UIButton>() );

		// ADD SWIPE DETECTION
		UISceneController.Instance.sceneTouchController.onSwipe += OnSwipe;
	}

	public void OnDestroy()
	{
		if( UISceneController.Instance != null )
		{
			UISceneController.Instance.sceneTouchController.onSwipe -= OnSwipe;
		}
		
		buttonsSeparationBar = null;
	}
	
	public void OnSwipe( int id, Vector2 startPos, Vector2 dir )
	{
		if ( IsNavigationEnabled() &&
		     gameObject.activeSelf )
		{
			// Only the x direction counts, with a 0.5 threshold each way: (0.8, 0.1) moves up a
			// level, while (0.3, 0.9) does nothing.
			if( dir.x > 0.5f )
			{
				OnLevelUp();
			}
			else			
			if( dir.x < -0.5 )
			{
				OnLevelDown();
			}
		}
	}

	public void UpdateCurrentShip()
	{
		userData = InstanceManager.MyUserData;
		currentShip = userData.currentShip;
		minLevel = int.MaxValue;
		maxLevel = int.MinValue;
		shipLevels.Clear ();

		// Collects every ship definition sharing the current ship's type; each one is treated as
		// one level of that ship.
		List<DefinitionNode> ships = DefinitionsManager.Instance.GetDefinitionsWithType( "ships", currentShip.shipDefinition.Get("type") );

		for( int i = 0, count = ships.Count; i < count; i++ )
		{
			int levelId = ships[i].GetAsInt("levelId", 0);

			// A duplicated levelId is logged and skipped, so the first definition found for a
			// level wins.
			if(!shipLevels.ContainsKey( levelId ))
			{
				minLevel = Mathf.Min( levelId, minLevel );
				maxLevel = Mathf.Max( levelId, maxLevel );

				// Every other level gets a fresh ShipData that copies the current ship's rooms,
				// skin, parts and sid, so the preview matches the player's ship.
				if( ships[i] != currentShip.shipDefinition )
				{
					ShipData tmp = new ShipData();
					tmp.LoadDataFromDefinition( ships[i], false );
                    tmp.ApplyRoomDistribution(currentShip);

                    tmp.SetSkin(currentShip.GetSkin());
                    // Copies part slots 0 to 4.
                    for (int pi = 0; pi < 5; ++pi)
                    {
                        tmp.SetPartSku(pi, currentShip.GetPartSku(pi));
                    }
                    
                    tmp.sid = currentShip.sid;

					shipLevels.Add( levelId, tmp );
				}
				else
				{
					// The current ship's own level maps to the live currentShip object rather than
					// a copy.
					shipLevels.Add( currentShip.shipDefinition.GetAsInt("levelId", 0), currentShip );
				}
			}
			else
			{
				Debug.LogError( "Level " + levelId + " already exists for type " + currentShip.shipDefinition.Get("type") );
			}
		}

		// Starts at the current level, and OnLevelUp then moves to the next level, or stays on
		// maxLevel when the ship is already there.
		currentLevel = currentShip.level;
		currentUpgradeLevel = currentLevel;
		OnLevelUp();
	}

	private void OnLevelUp()
	{
		// Clamped at maxLevel; there is no wrap-around.
		currentUpgradeLevel++;

		if( currentUpgradeLevel >= maxLevel )
			currentUpgradeLevel = maxLevel;

		currentUpgradeSelected = shipLevels[currentUpgradeLevel] as ShipData;

		UpdateInterface();
	}

	private void OnLevelDown()
	{
		// Swipes reach this without the down button's visibility check, so the selection can fall
		// to the current level or below, which UpdateInterface shows as unavailable.
		currentUpgradeLevel--;

		if( currentUpgradeLevel <= minLevel )
			currentUpgradeLevel = minLevel;

		currentUpgradeSelected = shipLevels[currentUpgradeLevel] as ShipData;

		UpdateInterface();
	}
	
	private void UpdateInterface()
	{
		showUpgradeEvent.shipUpgrade = currentUpgradeSelected;
		EventManager.Instance.DispatchEvent( showUpgradeEvent );

		// Only levels above the current one can be bought.
		if( currentUpgradeLevel > currentLevel )
		{
			alreadyUpgradedLabel.gameObject.SetActive( false );
			alreadyUpgradedLabel.enabled = false;

			/* Time to upgrade */
			if( currentUpgradeLevel == currentLevel + 1 )
			{
				timeToUpgradeTitle.gameObject.SetActive( true );
				timeToUpgradeTitle.enabled = true;
				timeToUpgradeValue.enabled = true;
				timeToUpgradeValue.text = "" + MyUtils.formatTime( currentUpgradeSelected.shipDefinition.GetAsFloat("timeToUpgrade", 1f), 3, true );

				startUpgradeBtn.gameObject.SetActive( true );
				startUpgradeBtn.SetTextText( currentUpgradeSelected.shipDefinition.Get("gameCurrencyCost") );
			}
			else
			{
				timeToUpgradeTitle.enabled = false;
				timeToUpgradeValue.enabled = false;
				timeToUpgradeTitle.gameObject.SetActive( false );

				startUpgradeBtn.gameObject.SetActive( false );
				startUpgradeBtn.SetTextText( "000" );
			}

			// Immediate upgrade
			bool	active = currentUpgradeLevel <= currentLevel + 2;

			instantUpgradeBtn.gameObject.SetActive( active );
			inmediateTitle.enabled = active;
			inmediateLabel.enabled = active;
			inmediateTitle.gameObject.SetActive( active );

			alreadyUpgradedLabel.gameObject.SetActive( true );
			alreadyUpgradedLabel.Tid = "TID_UPGRADE_ALREADY_UPGRADED";

			instantUpgradeBtn.GetComponent<Collider>().enabled = true;
			int instantPrice = CalculateInstantPrice();
			instantUpgradeBtn.SetTextText( instantPrice.ToString() );
		}
		else
		{
			/* UNAVAILABLE */
			timeToUpgradeTitle.gameObject.SetActive( false );
			timeToUpgradeTitle.enabled = false;
			timeToUpgradeValue.enabled = false;

			inmediateTitle.gameObject.SetActive( false );
			inmediateTitle.enabled = false;
			inmediateLabel.enabled = false;

			alreadyUpgradedLabel.gameObject.SetActive( true );
			alreadyUpgradedLabel.enabled = true;

			// Below maxLevel the label keeps whatever Tid it last had.
			if( currentLevel == maxLevel )
			{
				alreadyUpgradedLabel.Tid = "TID_UPGRADE_MAX_LVL";
			}

			startUpgradeBtn.gameObject.SetActive( false );
			instantUpgradeBtn.gameObject.SetActive( false );
		}

		UpdateLevelBtns ();

		levelsLabel.text = currentUpgradeLevel.ToString( );
		powerLabel.text = currentShip.GetShipPower( ).ToString( );

		// At max level there is nothing to browse, so the selector and arrows are hidden and the
		// back name is shown.
		if( currentLevel == maxLevel )
		{
			if( buttonsSeparationBar != null )
			{
				buttonsSeparationBar.SetActive (false);
			}
			
			levelSelectorRoot.SetActive (false);

			levelDownBtn.SetActive(false);
			levelUpBtn.SetActive(false);

			backName.enabled = true;
		}
		else
		{
			if( buttonsSeparationBar != null )
			{
				buttonsSeparationBar.SetActive (true);
			}

			levelSelectorRoot.SetActive (true);

			backName.enabled = false;
		}
	}

	private void UpdateLevelBtns ()
	{
		// Update Level Up btn
		levelDownBtn.SetActive( currentUpgradeLevel - 1 > currentLevel );
		levelUpBtn.SetActive( currentUpgradeLevel < maxLevel );

		// Update enables 
		UIButton tmpButton = levelDownBtn.GetComponent<UIButton>();
		
		// Both arrows are enabled only in Normal mode.
		tmpButton.isEnabled = (mode == EMode.Normal);
		
		tmpButton = levelUpBtn.GetComponent<UIButton>();
		
		tmpButton.isEnabled = IsNavigationEnabled();
	}

	private bool IsNavigationEnabled ()
	{
		return (mode == EMode.Normal);
	}

	/// <summary>
	/// Sums, for each level from current+1 to the selected one, the soft cost and the upgrade time,
	/// each converted to premium currency. When more than one level is bought, it removes a
	/// percentage discount: multipleUpgradeDiscount, plus discountIncrement for each level beyond
	/// two. Example: current 3, selected 6, base 10, increment 5 gives 10 + 5 × 1 = 15 percent.
	/// </summary>
	private int CalculateInstantPrice()
	{
		int price = 0;

		for( int i = currentLevel+1; i <= currentUpgradeLevel; i++ )
		{
			// Looked up by level number, so every level from current+1 up to the selection is read
			// from shipLevels.
			ShipData u = shipLevels[i] as ShipData;

			price += RulesManager.Instance.SoftToPC( u.shipDefinition.GetAsInt("gameCurrencyCost", 0) );
			price += RulesManager.Instance.TimeToPC( u.shipDefinition.GetAsLong("timeToUpgrade", 0) );
		}

		if( currentUpgradeLevel > currentLevel + 1 )
		{
			int discount = RulesManager.Instance.settings.GetAsInt("multipleUpgradeDiscount", 0);
			
			// Counts the levels beyond two; selecting exactly two levels up gives 0 and uses only
			// the base discount.
			int numLevelsToUpgrade = currentUpgradeLevel - (currentLevel + 2);
			
			if( numLevelsToUpgrade > 0 )
			{
				discount += RulesManager.Instance.settings.GetAsInt("discountIncrement", 0) * numLevelsToUpgrade;
			}

			// The discount is rounded up, so the price is rounded down: a price of 95 at 10
			// percent loses ceil(9.5) = 10 and becomes 85.
			price -= (int) Math.Ceiling( price * ( discount / 100f ) );
		}


		return price;
	}


	private void OnStartUpgrade()
	{
		int price = currentUpgradeSelected.shipDefinition.GetAsInt("gameCurrencyCost", 0);

		// The amount is negative because it is a cost.
		Transaction tr = Transaction.GetSoftCurrencyTransaction( - price );

		InstanceManager.LackOfResourcesController.ProcessTransaction( tr, OnStartUpgradeProcessTransaction, MetricsManager.ESpentCurrency.ship_upgrade, currentUpgradeSelected.shipDefinition.Get("sku") );
	}

	private void OnStartUpgradeProcessTransaction( Transaction _transaction, bool _success )
	{
		if( _transaction == null )
		{
			Debug.LogError("Transaction shouldn't be null.");
			return;
		}

		if( _success )
		{
			InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.StartUpgrade );
			InstanceManager.RequestNetwork.StartUpgradeShip( currentShip.sid, currentUpgradeSelected.sku, _transaction );
			_transaction.Metrics_NotifySpentCurrency( MetricsManager.ESpentCurrency.ship_upgrade, currentUpgradeSelected.sku );
			// The transaction is performed only after the network request has been issued.
			_transaction.Perform(true);

			// A missing timeToUpgrade value is treated as 1.
			currentShip.StartUpgrade( currentUpgradeSelected.sku, currentUpgradeSelected.shipDefinition.GetAsFloat("timeToUpgrade", 1f) );
		
			EventManager.Instance.DispatchEvent( EventManager.EventName.HangarBackFromUpgrade );
		}
	}



	private void OnInstantUpgrade()
	{
		int price = CalculateInstantPrice();

		Transaction tr = Transaction.GetPremiumCurrencyTransaction( -price );
		
		InstanceManager.LackOfResourcesController.ProcessTransaction( tr, OnInstantUpgradeProcessTransaction );
	}

	private void OnInstantUpgradeProcessTransaction ( Transaction _tr, bool _success ) 
	{
		if( _success && _tr != null )
		{
			InstanceManager.RequestNetwork.InstantUpgradeShip( currentShip.sid, currentUpgradeSelected.sku, _tr );
			_tr.Metrics_NotifySpentCurrency( MetricsManager.ESpentCurrency.ship_premium_upgrade, currentUpgradeSelected.sku );
			_tr.Perform(true);

			// The upgrade is started and ended straight away, so the ship reaches the new level at
			// once.
			currentShip.StartUpgrade( currentUpgradeSelected.sku, 1f );
			currentShip.EndUpgrade();

			HangarUpgradeShip evnt = new HangarUpgradeShip();
			evnt.upgrade = currentUpgradeSelected;

			// Rebuilds shipLevels and the selection, because the current level has changed.
			UpdateCurrentShip(); // Update necessary ui values
		}
	}

	private void ClearMode()
	{
		SetMode( EMode.Normal );
	}

	/// <summary>
	/// Leaving TeachStartUpgrade hides its tutorial arrow first. Entering TeachStartUpgrade enables
	/// only the start button and leaves the other buttons as they were. UpdateLevelBtns then
	/// reapplies the arrow enables for the new mode.
	/// </summary>
	public void SetMode( EMode _value )
	{
		if( mode == EMode.TeachStartUpgrade )
		{
			HideArrow();
		}

		mode = _value;

		switch ( mode )
		{
			case EMode.Normal:
			{
				SetAllButtonsAreEnabled( true );
			}
			break;

			case EMode.TeachStartUpgrade:
			{
				UBIButton button = GetUBIButtonFromButtonSupport( startUpgradeBtn );
				if( button != null )
				{
					button.isEnabled = true;
				}

				ShowArrowOnButtonSupport( startUpgradeBtn );
			}
			break;

			case EMode.AllButtonsDisabled:
			{
				SetAllButtonsAreEnabled( false );
			}
			break;
		}	

		UpdateLevelBtns();
	}

	private void SetAllButtonsAreEnabled( bool _value )
	{
		if( backBtn != null )
		{
			backBtn.isEnabled = _value;
		}

		UBIButton button = null;

		if( startUpgradeBtn != null )
		{
			button = GetUBIButtonFromButtonSupport( startUpgradeBtn );
			if( button != null )
			{
				button.isEnabled = _value;
			}
		}

		if( instantUpgradeBtn != null )
		{
			button = GetUBIButtonFromButtonSupport( instantUpgradeBtn );
			if( button != null )
			{
				button.isEnabled = _value;
			}
		}
		
		if( levelUpBtn != null )
		{
			button = levelUpBtn.GetComponentInChildren<UBIButton>();
			if( button != null )
			{
				button.isEnabled = _value;
			}
		}
		
		if( levelDownBtn != null )
		{
			button = levelDownBtn.GetComponentInChildren<UBIButton>();
			if( button != null )
			{
				button.isEnabled = _value;
			}
		}
	}

	private UBIButton GetUBIButtonFromButtonSupport ( ButtonSupport buttonSupport )
	{
		UBIButton result = null;
		
		if( buttonSupport != null )
		{
			// Inactive children are searched too, and the first button found is used.
			UBIButton[] buttons = buttonSupport.GetComponentsInChildren<UBIButton>(true);
			if( buttons != null &&
			    buttons.Length > 0 )
			{
				result = buttons[0];
			}
		}

		return result;
	}

	private UBIButton GetUBIButton ( GameObject go )
	{
		UBIButton result = null;
		
		if( go != null )
		{
			result = go.GetComponentInChildren<UBIButton>();
		}

		return result;
	}

	private void ShowArrowOnButtonSupport( ButtonSupport btn )
	{
		UISceneController sceneController = UISceneController.Instance;
		if( sceneController != null )
		{
			sceneController.ShowTutorialArrow( 0 );

			Transform arrowAnchor = null;
			// The arrow sits at the button support's world position, and uses the child button's
			// anchor when there is one.
			UBIButton button = btn.GetComponentInChildren<UBIButton>();
			if( button != null )
			{
				arrowAnchor = button.arrowAnchor;
			}

			sceneController.SetTutorialArrowAtWorldPosition( btn.transform.position, arrowAnchor );
		}
	}

	private void HideArrow( )
	{
		UISceneController sceneController = UISceneController.Instance;
		if( sceneController != null )
		{
			sceneController.HideTutorialArrow();
		}
	}
}
