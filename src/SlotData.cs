/*
 * Describes one slot. LoadSkuData reads the slot's category and fixed flag from the definition for
 * a sku. IsValidRoom then decides which rooms the slot accepts by comparing the room's category
 * with the slot's category.
 */
using System;
using SimpleJSON;

[Serializable]
public class SlotData {
	
	public enum ECategoryType {
		NONE,
		SPECIAL,
		DEFENSE,
		ATTACK
	};
	
	public string       sku;
	public RoomData     room;
	public ECategoryType slotCategory;
	public bool			isFixed;
	
	public SlotData() {}
	
	public void LoadSkuData(string _sku) {
		sku = _sku;
		
		DefinitionNode slotDef = DefinitionsManager.Instance.GetDefinition(sku);
		// A category other than the three matched keeps slotCategory at its previous value, which
		// is NONE for a new instance.
		switch(slotDef.Get("category")) {
			case "special":
				slotCategory = ECategoryType.SPECIAL;
			break;
			
			case "attack":
				slotCategory = ECategoryType.ATTACK;
			break;
			
			case "defense":
				slotCategory = ECategoryType.DEFENSE;
			break;
		}
		isFixed = slotDef.GetAsBool("fixed", false);
	}
	
	public void SetRoomData(RoomData r) {
	  room = r;
	}
	
	public RoomData GetRoomData() {
		return room;
	}
	
	
	public SlotData Clone() {
		SlotData objClone = new SlotData();
		objClone.sku = sku;
		objClone.room = room;
		objClone.slotCategory = slotCategory;
		return objClone;
	}
	
	public bool IsValidRoom(RoomData room) {
		if(room.category == RoomData.ERoomCategory.ATTACK && slotCategory == ECategoryType.ATTACK) return true;
		if(room.category == RoomData.ERoomCategory.DEFENSE && slotCategory == ECategoryType.DEFENSE) return true;
		if(room.IsSpecial() && slotCategory == ECategoryType.SPECIAL) return true;
		// An EMPTY room fits a slot of any category.
		if(room.category == RoomData.ERoomCategory.EMPTY) return true;
		
		return false;
	}
	
}
