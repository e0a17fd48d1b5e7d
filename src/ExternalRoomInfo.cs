/*
 * Shows a room's icon sprite and spawns a floating damage number when a ShipDamageImpact event
 * names its room. SetRoom must run before the icon is set. The listener is added in Start and
 * removed in OnDestroy.
 */
using UnityEngine;

public class ExternalRoomInfo : MonoBehaviour, EventListener{

	public GameObject roomAnchor;

	public UISprite roomIcon;

	public GameObject slotHealth;
	
	public UISprite roomFillBar;

	private RoomView room;

	public GameObject damageNumber;

	// Use this for initialization
	void Start () {
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this);
	}
	
	void OnDestroy()
	{
		if(EventManager.Instance != null)
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact, this);

	}

	// Update is called once per frame
	void LateUpdate () {

		if(room != null)
		{

		}
	}

	public void OnCustomEvent (EventManager.EventName type, CustomEvent ev)
	{
		if (type == EventManager.EventName.ShipDamageImpact) {
			ShipDamageImpact sd = ev as ShipDamageImpact;
			// Each matching impact shows a fixed -10, whatever the real damage.
			if(room == sd.to)
			{
				SpawnDamageSign(-10);
			}
		}

	}
	
	public void SetRoom(RoomView r)
	{
		room = r;
		roomIcon.spriteName = room.model.roomData.definition.Get("iconName");
		roomIcon.MakePixelPerfect();
	}

	/// <summary>
	/// The number is placed at this object's local origin with no rotation, and its RaisingText
	/// gets the value.
	/// </summary>
	public void SpawnDamageSign(int val)
	{
		GameObject obj = NGUITools.AddChild (this.gameObject, damageNumber);
		obj.transform.parent = this.gameObject.transform;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		RaisingText rt = obj.GetComponent<RaisingText>();
		rt.SetValue (val);
	}
}
