/*
 * Decides whether a marker object is shown for one UI location by querying the inventory, shop,
 * fleet, mission, daily mission and tuning managers, and shows or hides it by toggling its own
 * GameObject. Instances with an assigned location join a static registry in Start and leave it in
 * OnDestroy. The static update methods re-run the check for every registered instance or for one
 * location. A static availability table can suppress locations, and each change to it refreshes
 * every registered instance. UpdateTimers advances the inventory or shop mark logic depending on
 * the two static visibility flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExclamationMarkController : MonoBehaviour 
{
	/// <summary>
	/// Read only by UpdateTimers; when both flags are true, only the shop mark is advanced.
	/// </summary>
	public static bool editShipIsVisible = false;
	public static bool shopIsVisible = false;
	
	#region Vars
	public ELocation location;
	
	/** Not all exclamation marks belong to a specific character, in that case the sku will be null. */
	[HideInInspector] public string sku;
	
    /// <summary>
    /// Starts true so that SetIsVisible, which only acts on a change, deactivates the object the
    /// first time the check comes out false.
    /// </summary>
    private bool isVisible = true;

	/// <summary>
	/// Registry used by the static update methods; an instance hidden by SetActive(false) stays in
	/// it, so a later update can show it again.
	/// </summary>
	private static List<ExclamationMarkController> allExclamationMarkViews = new List<ExclamationMarkController>();
	#endregion
	
	#region Methods
	
	public enum ELocation
	{
		NOT_ASSIGNED,
		CITY_GO_TO_HANGAR_ICON,
		HANGAR_EDIT_SHIP_BUTTON,
		EDIT_ROOM_TAB_ATTACK,
		EDIT_ROOM_TAB_DEFENSE,
		EDIT_ROOM_ITEM,
		SHOP_MAIN_BUTTON,
		SHOP_TAB_ATTACK,
		SHOP_TAB_SUPPORT,
		SHOP_TAB_SHIP,
		SHOP_ITEM,
		DAILY_MISSIONS_MAJOR_UPDATE,
		HANGAR_GO_TO_CITY_BUTTON,
		GO_TO_MAP_BUTTON,
		TUNNIN_ELEMENT,
		FLEET_MANAGEMENT_BUTTON,
		CUSTOMIZATION_SKIN,
		CUSTOMIZATION_FRONT,
		CUSTOMIZATION_ENGINE,
		CUSTOMIZATION_BODY,
		CUSTOMIZATION_CABIN,
		CUSTOMIZATION_TAIL,
		CUSTOMIZATION_ITEM
	}
	
    /// <summary>
    /// Instances left at NOT_ASSIGNED are never registered or evaluated, so they keep their scene
    /// state.
    /// </summary>
    void Start()
	{
        isVisible = true;
        if (location != ELocation.NOT_ASSIGNED) {
            AddListener(this);
            LogicUpdate();
        }
    }
	private void OnDestroy()
	{
		if (location != ELocation.NOT_ASSIGNED) {
            RemoveListener(this);
        }
	}
	/// <summary>
	/// The result defaults to hidden and stays hidden when user data, its inventory or mission data
	/// is missing, when the location is unavailable, or when no case matches (NOT_ASSIGNED,
	/// CUSTOMIZATION_SKIN).
	/// </summary>
	private void LogicUpdate()
	{
		bool value = false;
		
		UserData userData = InstanceManager.MyUserData;
		if (userData != null
		    && userData.inventoryData != null
		    && userData.missionData != null)
		{
			ExclamationMark missionStateExclamationMark = userData.inventoryData.exclamationMark;
			ExclamationMark shopExclamationMark = InstanceManager.ShopManager.exclamationMark;
			
			if (LocationIsAvailable(location))
			{
				switch(location)
				{
				case ELocation.CITY_GO_TO_HANGAR_ICON:
					value = missionStateExclamationMark.HasNewItems() || InstanceManager.FleetManager.IsExclamationMarkNeeded();
					break;
					
				case ELocation.HANGAR_EDIT_SHIP_BUTTON:
					value = missionStateExclamationMark.HasNewItems();
					break;
					
				case ELocation.HANGAR_GO_TO_CITY_BUTTON:
					value = userData.missionData.NeedsMainMissionToBeOffered();
					break;
					
				case ELocation.GO_TO_MAP_BUTTON:
					value = userData.missionData.NeedsAnyMissionToBePresented();
					break;
					
				case ELocation.EDIT_ROOM_TAB_ATTACK:
					value = missionStateExclamationMark.HasNewItemsOfCategory("attack");
					break;
					
				case ELocation.EDIT_ROOM_TAB_DEFENSE:
					value = missionStateExclamationMark.HasNewItemsOfCategory("defense");
					break;

				case ELocation.EDIT_ROOM_ITEM:
					// Per-item check uses this instance's sku.
					value = missionStateExclamationMark.ShowNewItemExclamationMark(sku);
					break;
					
				case ELocation.SHOP_MAIN_BUTTON:
					value = shopExclamationMark.HasNewItems();
					break;
					
				case ELocation.SHOP_TAB_ATTACK:
					value = shopExclamationMark.HasNewItemsOfCategory("attack");
					break;
					
				case ELocation.SHOP_TAB_SUPPORT:
					// The support tab queries the "defense" category.
					value = shopExclamationMark.HasNewItemsOfCategory("defense");
					break;
					
				case ELocation.SHOP_TAB_SHIP:
					value = shopExclamationMark.HasNewItemsOfCategory("ship");
					break;
					
				case ELocation.SHOP_ITEM:
					value = shopExclamationMark.ShowNewItemExclamationMark(sku);
					break;
					
				case ELocation.DAILY_MISSIONS_MAJOR_UPDATE:
					value = InstanceManager.DailyMissionsController.IsThereMajorUpdatePending;
					break;
					
				case ELocation.FLEET_MANAGEMENT_BUTTON:
					value = InstanceManager.FleetManager.IsExclamationMarkNeeded();
					break;
					
				case ELocation.TUNNIN_ELEMENT:
				// Both locations share the check for any new tuning item, whatever its category.
				case ELocation.CUSTOMIZATION_ITEM:
					value = InstanceManager.TuningManager.exclamationMark.HasNewItems();
					break;
					
				case ELocation.CUSTOMIZATION_FRONT:
					value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("front");
					break;
					
				case ELocation.CUSTOMIZATION_ENGINE:
					value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("engine");
					break;
					
				case ELocation.CUSTOMIZATION_BODY:
					value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("lateral");
					break;
					
				case ELocation.CUSTOMIZATION_CABIN:
					value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("cabin");
					break;
					
				case ELocation.CUSTOMIZATION_TAIL:
					value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("back");
					break;
				}
			}
		}
		
		SetIsVisible(value);
	}
	
	public void UpdateExclamationMark()
	{
		LogicUpdate();
	}
    private void SetIsVisible(bool value) {
        if (isVisible != value) {
            isVisible = value;
            this.gameObject.SetActive(isVisible);
        }
    }
    /// <summary>
    /// Duplicate adds are ignored, so calling this again for the same instance has no effect.
    /// </summary>
    public static void AddListener(ExclamationMarkController controller) {
		if (!allExclamationMarkViews.Contains(controller))
		{
			allExclamationMarkViews.Add(controller);
		}
	}
	
	public static void RemoveListener(ExclamationMarkController controller) {
		if (allExclamationMarkViews.Contains(controller))
		{
			allExclamationMarkViews.Remove(controller);
		}
	}

    public static void UpdateAllExclamationsMarkViews() {
        // The null test also skips controllers Unity has already destroyed.
        foreach (ExclamationMarkController controller in allExclamationMarkViews) {
            if (controller != null) {
                controller.UpdateExclamationMark();
            }
        }
    }

    public static void UpdateLocationExclamationsMarkViews(ELocation location) {
        foreach (ExclamationMarkController controller in allExclamationMarkViews) {
            if (controller != null && controller.location == location) {
                controller.UpdateExclamationMark();
            }
        }
    }
    public static void UpdateTimers() {
        if (allExclamationMarkViews.Count > 0) {
            if (editShipIsVisible && !shopIsVisible) {
                ExclamationMark exclamation = InstanceManager.MyUserData.inventoryData.exclamationMark;
                if (exclamation != null) {
                    exclamation.LogicUpdate();
                }
            }
            if (shopIsVisible) {
                ExclamationMark exclamation = InstanceManager.ShopManager.exclamationMark;
                if (exclamation != null) {
                    exclamation.LogicUpdate();
                }
            }
        }
    }

	/**
	* Locations availability are not supposed to be saved, this methods are part of a temporal solution to avoid unlogical exclamation Marks.
	*/
	static Dictionary<ELocation, bool> locationsAvailability;
	/// <summary>
	/// Created lazily. The SetAllLocationsAreAvailable call runs over an empty table and changes
	/// nothing, so every location counts as available only because LocationIsAvailable defaults
	/// missing keys to true.
	/// </summary>
	static Dictionary<ELocation, bool> GetLocationsAvailability()
	{
		if (locationsAvailability == null)
		{
			locationsAvailability = new Dictionary<ELocation, bool>();
			SetAllLocationsAreAvailable(true);
		}
		return locationsAvailability;
	}
	/// <summary>
	/// The next lookup rebuilds an empty table, so all locations become available again, but no
	/// refresh of the views is triggered here.
	/// </summary>
	public static void ResetLocationsAvailability()
	{
		locationsAvailability = null;
	}

	/**
	* This method is useful to avoid showing a lot of logically sequential exclamation marks.
	*/
    public static void SetAllLocationsAreAvailable(bool value) {
	    Dictionary<ELocation, bool> dict = GetLocationsAvailability();
        if (dict != null)
        {		
		    // Iterates over a copy of the keys because SetLocationIsAvailable writes into the
		    // dictionary, and changing it while enumerating its own Keys would throw. Only
		    // locations already stored are touched.
		    foreach(ELocation key in new List<ELocation>(dict.Keys))
		    {
                SetLocationIsAvailable(key, value);
		    }
	    }
    }


	/// <summary>
	/// Writes and refreshes all views only on a real change. For example,
	/// SetLocationIsAvailable(SHOP_ITEM, false) finds no entry (default true), adds false, and
	/// refreshes. A second identical call changes nothing.
	/// </summary>
	public static void SetLocationIsAvailable(ELocation location, bool value)
	{
		bool currentValue = LocationIsAvailable(location);

        if (currentValue != value) {
            Dictionary<ELocation, bool> dict = GetLocationsAvailability();
			if (dict != null)
			{
				if (dict.ContainsKey(location))
				{
					dict[location] = value;
				}
				else
				{
					dict.Add(location, value);
				}
				
				UpdateAllExclamationsMarkViews();
			}
		}
	}
	
	public static bool LocationIsAvailable(ELocation location)
	{
		// By default all locations are available.
		bool value = true;
		
		Dictionary<ELocation, bool> dict = GetLocationsAvailability();
		if (dict != null && dict.ContainsKey(location))
		{
			value = dict[location];
		}
		
		return value;
	}

	#endregion
}
