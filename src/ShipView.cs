using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The ship object, in the hangar and in battle: holds the ShipModel, one SlotView per room (rooms
/// in the order of the model, special room first) with each room's RoomView, and the hangar looks
/// (skin and parts, smoke, bobbing). SetAs builds model, slots and rooms from a ShipData.
/// </summary>
public class ShipView : MonoBehaviour
{
	public delegate void LoadCallback(GameObject go);

	/// <summary>
	/// Number of customizable parts: front, engine, lateral, cabin, back wing.
	/// </summary>
	public const int NUM_PARTS = 5;

	public ShipModel model;
	public List<SlotView> slots = new List<SlotView>();
	/// <summary>
	/// What the ship's context marker follows in battle; the ship itself when unset.
	/// </summary>
	public GameObject shipTarget;
	public float hangarFov = 60f;
	/// <summary>
	/// Particle played in the hangar when the ship is bought, under Prefabs/Particles/.
	/// </summary>
	public string onBuyParticle = string.Empty;
	public GameObject hangarSmoke;
	public float movementAmplitude = 0.05f;
	public float movementSpeed = 1.0f;

	private ShipModel builtModel = null;
	private float originalMovementAmplitude;
	private float movementTime = 0;
	private Vector3 basePosition;
	private bool baseCaptured = false;
	private bool unlocked = true;
	private bool buyable = true;
	private float smokeTime = 0;
	private GameObject skinObject = null;
	private GameObject[] parts = new GameObject[NUM_PARTS];
	private string[] partSkus = new string[NUM_PARTS];
	private bool[] partLoading = new bool[NUM_PARTS];

	void Awake()
	{
		originalMovementAmplitude = movementAmplitude;
		if (hangarSmoke != null)
		{
			hangarSmoke.SetActive(false);
		}
	}

	void Update()
	{
		EnsureBuilt();

		if (!baseCaptured)
		{
			basePosition = transform.localPosition;
			baseCaptured = true;
		}
		if (movementAmplitude > 0)
		{
			movementTime += Time.deltaTime * movementSpeed;
			transform.localPosition = basePosition + Vector3.up * Mathf.Sin(movementTime) * movementAmplitude;
		}

		if (smokeTime > 0)
		{
			smokeTime -= Time.deltaTime;
			if (smokeTime <= 0)
			{
				EndHangarSmoke();
			}
		}
	}

	#region Building
	/// <summary>
	/// Makes a ship object for the data: root "Ship" with the ship prefab (the ships definition's
	/// assetName through the asset loader), or a blank "Profile" object when there is none, as
	/// child 0 carrying the ShipView; then SetAs(data) with the given owner.
	/// </summary>
	public static GameObject CreateShipObject(ShipData data, long owner)
	{
		GameObject root = new GameObject("Ship");
		GameObject profile = null;
		string assetName = data.shipDefinition != null ? data.shipDefinition.Get("assetName") : null;
		if (!string.IsNullOrEmpty(assetName) && InstanceManager.AssetLoader != null)
		{
			GameObject prefab = InstanceManager.AssetLoader.Load(assetName) as GameObject;
			if (prefab != null)
			{
				profile = Instantiate(prefab) as GameObject;
			}
		}
		if (profile == null)
		{
			profile = new GameObject("Profile");
		}
		profile.transform.parent = root.transform;
		profile.transform.localPosition = Vector3.zero;
		profile.transform.localRotation = Quaternion.identity;

		ShipView view = profile.GetComponent<ShipView>();
		if (view == null)
		{
			view = profile.AddComponent<ShipView>();
		}
		view.SetAs(data);
		view.SetOwner(owner);
		return root;
	}

	/// <summary>
	/// Shows the ship as the given data: a new model (keeping the owner), the rooms padded with
	/// empty rooms up to the ship's slots, one slot per room and one room object per slot.
	/// </summary>
	public void SetAs(ShipData data)
	{
		ShipModel ship = new ShipModel(data);
		ship.owner = model != null ? model.owner : 0;
		Build(ship);
	}

	/// <summary>
	/// A model given from outside (with its ship data) gets its rooms, slots and room objects.
	/// </summary>
	public void EnsureBuilt()
	{
		if (model != null && builtModel != model && model.shipData != null)
		{
			Build(model);
		}
	}

	private void Build(ShipModel ship)
	{
		ClearRooms();
		model = ship;
		long owner = model.owner;
		ShipData data = model.shipData;
		if (model.rooms.Count == 0 && data.rooms != null)
		{
			for (int i = 0; i < data.rooms.Count; i++)
			{
				// A ship without a special room has nothing at rooms[0]; an empty room stands in.
				RoomData roomData = data.rooms[i] != null ? data.rooms[i] : RoomData.CreateRoomData(RoomData.EmptyRoomSKUAttack);
				RoomModel room = new RoomModel(roomData);
				room.parentShip = model;
				room.roomId = i;
				model.rooms.Add(room);
			}
		}
		model.FillRoomsWithEmpties();
		for (int i = 0; i < model.rooms.Count; i++)
		{
			model.rooms[i].roomId = i;
			model.rooms[i].parentShip = model;
			model.rooms[i].owner = owner;
		}
		model.calculateDamagesForShieldAndFlaresPercent();

		CollectSlots();
		for (int i = 0; i < model.rooms.Count; i++)
		{
			SlotView slot = i < slots.Count ? slots[i] : CreateSlot(i);
			slot.slotType = GetSlotType(i, model.rooms[i].roomData);
			PlaceRoom(slot, model.rooms[i]);
		}
		builtModel = model;
	}

	/// <summary>
	/// Gives the ship, its rooms and its drones the owner.
	/// </summary>
	public void SetOwner(long owner)
	{
		if (model == null)
		{
			return;
		}
		model.owner = owner;
		for (int i = 0; i < model.rooms.Count; i++)
		{
			model.rooms[i].owner = owner;
		}
		for (int i = 0; i < model.drones.Count; i++)
		{
			model.drones[i].owner = owner;
		}
	}

	private void CollectSlots()
	{
		slots.RemoveAll(s => s == null);
		if (slots.Count == 0)
		{
			slots.AddRange(GetComponentsInChildren<SlotView>(true));
		}
		for (int i = 0; i < slots.Count; i++)
		{
			slots[i].parentShip = this;
		}
	}

	/// <summary>
	/// A new slot for room i: attack slots on the left, defense slots on the right, one above the
	/// other, so each shows at its own place on screen.
	/// </summary>
	private SlotView CreateSlot(int index)
	{
		GameObject go = new GameObject("Slot_" + index);
		go.transform.parent = transform;
		go.transform.localRotation = Quaternion.identity;
		SlotView slot = go.AddComponent<SlotView>();
		slot.parentShip = this;
		slot.roomAnchor = go.transform;
		RoomData.ERoomCategory category = model.rooms[index].roomData.category;
		float side = index == 0 ? 0 : (category == RoomData.ERoomCategory.DEFENSE ? 1 : -1);
		go.transform.localPosition = new Vector3(side * 2.0f, index * 1.5f, 0);
		slots.Add(slot);
		return slot;
	}

	private SlotView.ESlotType GetSlotType(int index, RoomData data)
	{
		if (index == 0)
		{
			return SlotView.ESlotType.SPECIAL;
		}
		if (data.category == RoomData.ERoomCategory.DEFENSE)
		{
			return SlotView.ESlotType.DEFENSE;
		}
		return SlotView.ESlotType.ATTACK;
	}

	/// <summary>
	/// Puts a room object for the model in the slot: the room's prefab (assetName) when the asset
	/// loader has it, a blank object otherwise.
	/// </summary>
	private RoomView PlaceRoom(SlotView slot, RoomModel room)
	{
		GameObject go = null;
		if (!string.IsNullOrEmpty(room.roomData.prefabName) && InstanceManager.AssetLoader != null)
		{
			GameObject prefab = InstanceManager.AssetLoader.Load(room.roomData.prefabName) as GameObject;
			if (prefab != null)
			{
				go = Instantiate(prefab) as GameObject;
			}
		}
		if (go == null)
		{
			go = new GameObject(room.roomData.sku);
		}
		Transform anchor = slot.roomAnchor != null ? slot.roomAnchor : slot.transform;
		go.transform.parent = anchor;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		RoomView rv = go.GetComponent<RoomView>();
		if (rv == null)
		{
			rv = go.AddComponent<RoomView>();
		}
		rv.model = room;
		rv.parentSlot = slot;
		slot.roomView = rv;
		return rv;
	}

	private void ClearRooms()
	{
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i] != null && slots[i].roomView != null)
			{
				Destroy(slots[i].roomView.gameObject);
				slots[i].roomView = null;
			}
		}
	}
	#endregion

	#region Battle
	/// <summary>
	/// Announces the ship and each of its slots, so the battle HUD builds their markers.
	/// </summary>
	public void StartEvent()
	{
		EnsureBuilt();
		ShipStart shipStart = new ShipStart();
		shipStart.ship = this;
		EventManager.Instance.DispatchEvent(shipStart);
		for (int i = 0; i < slots.Count; i++)
		{
			SlotStart slotStart = new SlotStart();
			slotStart.slot = slots[i];
			EventManager.Instance.DispatchEvent(slotStart);
		}
	}

	/// <summary>
	/// The slot holding the room with that id, or null.
	/// </summary>
	public SlotView GetSlotFromRoomId(int roomId)
	{
		EnsureBuilt();
		for (int i = 0; i < slots.Count; i++)
		{
			if (slots[i] != null && slots[i].roomView != null && slots[i].roomView.model != null && slots[i].roomView.model.roomId == roomId)
			{
				return slots[i];
			}
		}
		return null;
	}
	#endregion

	#region Hangar edition
	/// <summary>
	/// Installs a room in slot slotIndex as room roomIndex of the ship (model and ship data).
	/// </summary>
	public void Assemble(RoomData roomData, int slotIndex, int roomIndex)
	{
		if (model == null || slotIndex < 0 || slotIndex >= slots.Count)
		{
			return;
		}
		RoomModel room = new RoomModel(roomData);
		room.parentShip = model;
		room.roomId = roomIndex;
		room.owner = model.owner;
		room.workingMode = model.workingMode;
		if (roomIndex >= 0 && roomIndex < model.rooms.Count)
		{
			model.rooms[roomIndex] = room;
		}
		else
		{
			model.rooms.Add(room);
		}
		if (model.shipData != null && roomIndex >= 0 && roomIndex < model.shipData.rooms.Count)
		{
			model.shipData.rooms[roomIndex] = roomData;
		}

		SlotView slot = slots[slotIndex];
		if (slot.roomView != null)
		{
			Destroy(slot.roomView.gameObject);
			slot.roomView = null;
		}
		PlaceRoom(slot, room);
	}

	/// <summary>
	/// Takes out the room object showing that room data; the slot stays empty until Assemble.
	/// </summary>
	public void Disassemble(RoomData roomData)
	{
		for (int i = 0; i < slots.Count; i++)
		{
			SlotView slot = slots[i];
			if (slot != null && slot.roomView != null && slot.roomView.model != null && slot.roomView.model.roomData == roomData)
			{
				Destroy(slot.roomView.gameObject);
				slot.roomView = null;
				return;
			}
		}
	}
	#endregion

	#region Hangar looks
	public void SetColliderToTrigger(bool trigger)
	{
		Collider c = GetComponent<Collider>();
		if (c != null)
		{
			c.isTrigger = trigger;
		}
	}

	public void SetMovementAmplitude(float amplitude)
	{
		movementAmplitude = amplitude;
		if (amplitude <= 0 && baseCaptured)
		{
			transform.localPosition = basePosition;
		}
	}

	public void SetOriginalMovementAmplitude()
	{
		movementAmplitude = originalMovementAmplitude;
	}

	public void StartHangarSmoke(float duration)
	{
		if (hangarSmoke != null)
		{
			hangarSmoke.SetActive(true);
		}
		smokeTime = duration;
	}

	public void EndHangarSmoke()
	{
		smokeTime = 0;
		if (hangarSmoke != null)
		{
			hangarSmoke.SetActive(false);
		}
	}

	/// <summary>
	/// Marks the ship as one the player cannot buy yet.
	/// </summary>
	public void SetNotBuyable()
	{
		buyable = false;
	}

	public void SetUnlocked(bool _unlocked)
	{
		unlocked = _unlocked;
	}

	/// <summary>
	/// Loads the skin ("ship_skins" definition, its assetName) over the ship and calls back with
	/// the object, which is null when the skin has no art.
	/// </summary>
	public IEnumerator LoadSkinAsync(string skinSku, LoadCallback callback)
	{
		yield return null;
		GameObject loaded = LoadLook("ship_skins", skinSku);
		if (skinObject != null)
		{
			Destroy(skinObject);
		}
		skinObject = loaded;
		if (callback != null)
		{
			callback(loaded);
		}
	}

	/// <summary>
	/// Loads part partIndex (0 front, 1 engine, 2 lateral, 3 cabin, 4 back wing) from its
	/// "ship_parts" definition and calls back with the object, which is null without art.
	/// </summary>
	public IEnumerator LoadPartAsync(int partIndex, string partSku, LoadCallback callback)
	{
		if (partIndex < 0 || partIndex >= NUM_PARTS)
		{
			yield break;
		}
		partLoading[partIndex] = true;
		partSkus[partIndex] = partSku;
		yield return null;
		GameObject loaded = LoadLook("ship_parts", partSku);
		if (partSkus[partIndex] != partSku)
		{
			// A newer request for this part came in meanwhile.
			if (loaded != null)
			{
				Destroy(loaded);
			}
			yield break;
		}
		if (parts[partIndex] != null)
		{
			Destroy(parts[partIndex]);
		}
		parts[partIndex] = loaded;
		partLoading[partIndex] = false;
		if (callback != null)
		{
			callback(loaded);
		}
	}

	public bool IsPartLoaded(int partIndex)
	{
		return partIndex >= 0 && partIndex < NUM_PARTS && !partLoading[partIndex];
	}

	public void RemovePartAt(int partIndex)
	{
		if (partIndex < 0 || partIndex >= NUM_PARTS)
		{
			return;
		}
		if (parts[partIndex] != null)
		{
			Destroy(parts[partIndex]);
		}
		parts[partIndex] = null;
		partSkus[partIndex] = null;
		partLoading[partIndex] = false;
	}

	private GameObject LoadLook(string category, string sku)
	{
		if (string.IsNullOrEmpty(sku) || InstanceManager.AssetLoader == null)
		{
			return null;
		}
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(category, sku);
		string assetName = def != null ? def.Get("assetName") : null;
		if (string.IsNullOrEmpty(assetName))
		{
			return null;
		}
		GameObject prefab = InstanceManager.AssetLoader.Load(assetName) as GameObject;
		if (prefab == null)
		{
			return null;
		}
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		return go;
	}
	#endregion
}
