using UnityEngine;

/// <summary>
/// The short toasts that slide in at the top of the screen: features unlocked, items bought or
/// unlocked, rooms upgraded, ships repaired, mission progress. Each scene's UISceneController
/// gives them a place (Awake) and moves them (Update).
/// </summary>
public class FastNotificationsManager
{
	private FastNotificationsEngine engine = new FastNotificationsEngine();

	/// <summary>
	/// Builds the toast slots of the new scene under the given parent, from a prefab that carries
	/// a FastNotificationView; without one the toasts wait for a scene that has it.
	/// </summary>
	public void Awake(GameObject _fastNotificationPrefab, GameObject _parent)
	{
		if(_fastNotificationPrefab != null && _parent != null && _fastNotificationPrefab.GetComponent<FastNotificationView>() != null)
		{
			engine.RenderInit(_fastNotificationPrefab, _parent);
		}
	}

	public void Update()
	{
		engine.RenderUpdate();
	}

	public void Launch_FeatureUnlocked_Arena()
	{
		Launch("TID_FAST_NOTIFICATION_FEATURE_UNLOCKED", Localization.Get("TID_FAST_NOTIFICATION_ARENA_UNLOCKED"));
	}

	public void Launch_FeatureUnlocked_Tavern()
	{
		Launch("TID_FAST_NOTIFICATION_FEATURE_UNLOCKED", Localization.Get("TID_FAST_NOTIFICATION_TAVERN_UNLOCKED"));
	}

	public void Launch_ItemsPurchased_Ship(ShipData _ship)
	{
		if(_ship != null)
		{
			LaunchShip("TID_FAST_NOTIFICATION_ITEM_PURCHASED", _ship.sku);
		}
	}

	public void Launch_ItemsPurchased_Room(DefinitionNode _roomDef)
	{
		LaunchRoom("TID_FAST_NOTIFICATION_ITEM_PURCHASED", _roomDef);
	}

	public void Launch_ItemsPurchased_SC(DefinitionNode _itemDef)
	{
		if(_itemDef != null)
		{
			Launch("TID_FAST_NOTIFICATION_ITEM_PURCHASED", Localization.Get(_itemDef.Get("tidName")));
		}
	}

	public void Launch_Room_Upgraded(DefinitionNode _roomDef)
	{
		LaunchRoom("TID_FAST_NOTIFICATION_ROOM_UPGRADED", _roomDef);
	}

	/// <summary>
	/// An item ("items" definition) that the last mission unlocked; its useAction is the ship.
	/// </summary>
	public void Launch_ShipUnlocked(DefinitionNode _itemDef)
	{
		if(_itemDef != null)
		{
			LaunchShip("TID_FAST_NOTIFICATION_SHIP_UNLOCKED", _itemDef.Get("useAction"));
		}
	}

	/// <summary>
	/// An item ("items" definition) that the last mission unlocked; its useAction is the room.
	/// </summary>
	public void Launch_RoomsUnlocked(DefinitionNode _itemDef)
	{
		if(_itemDef != null)
		{
			LaunchRoom("TID_FAST_NOTIFICATION_ROOM_UNLOCKED", DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", _itemDef.Get("useAction")));
		}
	}

	public void Launch_ShipStatus_Repaired(string _shipSku)
	{
		LaunchShip("TID_FAST_NOTIFICATION_SHIP_REPAIRED", _shipSku);
	}

	/// <summary>
	/// The kills counted so far for a mission that accumulates them, as "3/5".
	/// </summary>
	public void Launch_MissionProgress(Mission _mission)
	{
		if(_mission != null)
		{
			DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_mission.Sku);
			string name = (missionDef != null) ? Localization.Get(missionDef.Get("tidName")) : _mission.Sku;
			Launch("TID_FAST_NOTIFICATION_MISSION_PROGRESS", name + " " + _mission.AccumCurrentAmount + "/" + _mission.AccumTargetAmount);
		}
	}

	private void Launch(string _titleTid, string _body)
	{
		engine.Launch(Localization.Get(_titleTid), _body);
	}

	private void LaunchShip(string _titleTid, string _shipSku)
	{
		DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _shipSku);
		if(shipDef == null)
		{
			Launch(_titleTid, _shipSku);
			return;
		}

		string body = Localization.Get(shipDef.Get("tidName"));
		string iconName = shipDef.Get("iconName");
		if(string.IsNullOrEmpty(iconName))
		{
			Launch(_titleTid, body);
		}
		else
		{
			engine.Launch(Localization.Get(_titleTid), body, RulesManager.Instance.GetShipIconTexturePath(shipDef), FastNotificationsEngine.EIconType.RESOURCE_ID_TEXTURE);
		}
	}

	private void LaunchRoom(string _titleTid, DefinitionNode _roomDef)
	{
		if(_roomDef == null)
		{
			return;
		}

		string body = Localization.Get(_roomDef.Get("tidName"));
		string iconName = _roomDef.Get("iconName");
		if(string.IsNullOrEmpty(iconName))
		{
			Launch(_titleTid, body);
		}
		else
		{
			engine.Launch(Localization.Get(_titleTid), body, iconName, FastNotificationsEngine.EIconType.RESOURCE_ID_PREFAB);
		}
	}
}
