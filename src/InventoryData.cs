/*
 * Keeps the player's owned amounts per sku in three separate ItemManager stores, one for rooms,
 * one for items and one for tuning, and routes every query or change to one store by item type. A
 * type of ANY is resolved from the sku's definition category, which only ever yields ROOM or
 * UNKOWN, so ANY never reaches the item or tuning store. LoadData empties all three stores and
 * then fills them from the "room", "item" and "tuning" keys, and ToJSON writes those same keys
 * back. The room-count helpers combine stored amounts with room definitions and, when given a
 * ship, that ship's requirements.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class InventoryData
{
    /// <summary>
    /// ANY asks for the type to be looked up from the sku; UNKOWN has no store, so reads of it
    /// return 0 and adds to it are dropped.
    /// </summary>
    public enum EItemType
    {
        ANY = 0,
        ROOM,
        ITEM,
        TUNING,
        UNKOWN
    }

    /// <summary>
    /// Only fires with ROOM, ITEM or TUNING, because AddAmount calls it only after finding a store
    /// for the type.
    /// </summary>
    public delegate void OnAmountAdded(EItemType type, string _sku, long _off, bool _notifyUI);
    public OnAmountAdded onAmountAdded;

    public ExclamationMark exclamationMark;

    ItemManager roomsManager;
    ItemManager itemsManager;
    ItemManager tuningManager;

    public InventoryData()
    {
        roomsManager = new ItemManager(false);
        itemsManager = new ItemManager(false);
        // The tuning store is a set, so each tuning sku can be held at most once.
        tuningManager = new ItemManager(true);
        exclamationMark = new ExclamationMark();
    }

    public void Clear()
    {
        roomsManager.Clear();
        itemsManager.Clear();
        tuningManager.Clear();
    }

    public void LoadData(JSONNode _data)
    {
        // ItemManager.LoadData adds onto existing counts, so clearing first makes a load replace
        // the inventory instead of adding to it.
        Clear();

        Debug.Log(_data["room"].ToString());
        Debug.Log(_data["item"].ToString());

        roomsManager.LoadData(_data["room"]);
        itemsManager.LoadData(_data["item"]);
        tuningManager.LoadData(_data["tuning"]);
    }


    public JSONNode ToJSON()
    {
        JSONNode ret = new JSONClass();

        ret["room"] = roomsManager.ToJSON();
        ret["item"] = itemsManager.ToJSON();
        ret["tuning"] = tuningManager.ToJSON();
        
        return ret;
    }

    /// <summary>
    /// Returns 0 when the type has no store or the sku is not held.
    /// </summary>
    public long GetAmount(EItemType type, string _sku)
    {
        long ret = 0;

        if (type == EItemType.ANY)
            type = GetItemTypeFromSku(_sku);

        ItemManager manager = GetManagerFromType(type);
        if (manager != null)
            ret = manager.GetAmount(_sku);
        
        return ret;
    }

    /// <summary>
    /// A negative off removes units. The callback receives the requested off and fires whenever a
    /// store exists for the type.
    /// </summary>
    public void AddAmount(EItemType type, string sku, long off, bool _notifyUI = true)
    {
        if (type == EItemType.ANY)
            type = GetItemTypeFromSku(sku);

        ItemManager manager = GetManagerFromType(type);
        if (manager != null)
        {
            manager.AddAmount(sku, off);

            if (onAmountAdded != null)
                onAmountAdded(type, sku, off, _notifyUI);
        }        
    }


    public bool HasItem(EItemType type, string sku)
    {
        return GetAmount(type, sku) > 0;
    }

    /// <summary>
    /// Grants the ship's skin and its five part slots, indices 0 to 4, as tuning items, one unit
    /// each. Skus that are empty or already held are skipped, which keeps them within the tuning
    /// set's one-unit limit. The UI is not notified.
    /// </summary>
    public void AddTunningFromData(ShipData s)
    {
        string skin = s.GetSkin();
        if (!string.IsNullOrEmpty(skin) && !HasItem(InventoryData.EItemType.TUNING, skin))
            AddAmount(InventoryData.EItemType.TUNING, skin, 1, false);

        for (int i = 0; i < 5; ++i)
        {
            string part = s.GetPartSku(i);
            if (!string.IsNullOrEmpty(part) && !HasItem(InventoryData.EItemType.TUNING, part))
                AddAmount(InventoryData.EItemType.TUNING, part, 1, false);
        }
    }

    /// <summary>
    /// Returns an empty dictionary for ANY or UNKOWN, because neither has a store; otherwise it
    /// returns the store's copy.
    /// </summary>
    public Dictionary<string, long> GetItems(EItemType type)
    {
        ItemManager manager = GetManagerFromType(type);
        if (manager != null)
            return manager.GetAllItems();

        return new Dictionary<string, long>();
    }

    /// <summary>
    /// Only the five listed categories map to ROOM. Any other category, including null, gives
    /// UNKOWN, so non-room skus must be passed with an explicit type.
    /// </summary>
    public EItemType GetItemTypeFromSku(string sku)
    {
        EItemType ret = EItemType.UNKOWN;

        string category = DefinitionsManager.Instance.GetCategoryForSku(sku);
        switch (category)
        {
            case "attack":
            case "defense":
            case "special":
            case "drone":
            case "empty":
                ret = EItemType.ROOM;
                break;
        }

        return ret;
    }

    /// <summary>
    /// Returns null for ANY and UNKOWN; every caller checks for null before use.
    /// </summary>
    public ItemManager GetManagerFromType(EItemType type)
    {
        ItemManager manager = null;

        switch (type)
        {
            case EItemType.ITEM:
                manager = itemsManager;
                break;
            case EItemType.ROOM:
                manager = roomsManager;
                break;

			case EItemType.TUNING:
                manager = tuningManager;
                break;

            default:
                break;
        }


        return manager;
    }

    public string GetRoomItemCategory(string sku)
    {
        return DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", sku).Get("category");
    }

    /// <summary>
    /// Sums the held amounts of rooms whose definition category matches and whose type is not
    /// EMPTY. With a ship, only rooms whose requirements that ship meets are counted. Example:
    /// holding a:2 and b:3, both in the category, with a ship that meets only b's requirements, the
    /// result is 3.
    /// </summary>
    public long GetNumRoomsOfCategory(RoomData.ERoomCategory category, ShipData ship)
    {
        long num = 0;
        ItemManager manager = GetManagerFromType(EItemType.ROOM);
        if(manager != null)
        {
            Dictionary<string, long> availableRooms = manager.GetAllItems();
            if(availableRooms != null)
            {
                // One RoomData is created for the first sku that needs checking and is then
                // reloaded for each later sku.
                RoomData auxRoomData = null;

                RulesManager rulesMgr = RulesManager.Instance;
                DefinitionsManager defMgr = DefinitionsManager.Instance;
                foreach (KeyValuePair<string, long> pair in availableRooms)
                {
                    if (pair.Value > 0)
                    {
                        string sku = pair.Key;
                        DefinitionNode roomDef = defMgr.GetDefinitionFromCategory("rooms", sku);
                        // Skus with no room definition are not counted.
                        if (roomDef != null)
                        {
                            RoomData.ERoomCategory itemCategory = rulesMgr.Rooms_GetCategory(roomDef);
                            RoomData.ERoomType roomType = rulesMgr.Rooms_GetType(roomDef);
                            if (itemCategory == category && roomType != RoomData.ERoomType.EMPTY)
                            {
                                if (ship == null)
                                    num += pair.Value;
                                else
                                {
                                    if (auxRoomData == null)
                                        auxRoomData = RoomData.CreateRoomData(sku);
                                    else
                                        auxRoomData.LoadSkuData(sku);

                                    if (auxRoomData.MeetsRequierements(ship))
                                        num += pair.Value;
                                }
                            }
                        }
                    }
                }
            }    
        }

        return num;
    }

    /// <summary>
    /// Returns the whole held count of that one sku, or 0 when a ship is given and fails the room's
    /// requirements; the check passes or fails for the whole count.
    /// </summary>
    public long GetNumRoomsOfSku(string roomSku, ShipData ship)
    {
        long num = 0;
        ItemManager manager = GetManagerFromType(EItemType.ROOM);
        if (manager != null)
        {
            Dictionary<string, long> availableRooms = manager.GetAllItems();
            if (availableRooms != null && availableRooms != null && availableRooms.ContainsKey(roomSku))
            {
                num = availableRooms[roomSku];

                //Find items that are compatible for this specific ship
                if (ship != null)
                {
                    RoomData data = RoomData.CreateRoomData(roomSku);
                    if (!data.MeetsRequierements(ship))
                        num = 0;
                }
            }
        }

        return num;
    }

    /// <summary>
    /// Like GetNumRoomsOfCategory but matches on the rule name, so rooms of different skus that
    /// share a name are added together. Rooms of type EMPTY are not excluded here.
    /// </summary>
    public long GetNumRoomsOfName(string name, ShipData ship)
    {
        long num = 0;
        ItemManager manager = GetManagerFromType(EItemType.ROOM);
        if (manager != null)
        {
            Dictionary<string, long> availableRooms = manager.GetAllItems();
            if (availableRooms != null)
            {
                RoomData auxRoomData = null;

                RulesManager rulesMgr = RulesManager.Instance;
                DefinitionsManager defMgr = DefinitionsManager.Instance;
                foreach (KeyValuePair<string, long> pair in availableRooms)
                {
                    if (pair.Value > 0)
                    {
                        string sku = pair.Key;
                        DefinitionNode roomDef = defMgr.GetDefinitionFromCategory("rooms", sku);
                        if (roomDef != null && rulesMgr.Rooms_GetName(roomDef) == name)
                        {
                            if (ship == null)
                                num += pair.Value;
                            else
                            {
                                if (auxRoomData == null)
                                    auxRoomData = RoomData.CreateRoomData(sku);
                                else
                                    auxRoomData.LoadSkuData(sku);

                                if(auxRoomData.MeetsRequierements(ship))
                                    num += pair.Value;
                            }
                        }
                    }
                }
            }
        }

        return num;
    }
}
