/*
 * A slot in the ship editor that shows or hides its assigned room button and pointer according to
 * the room category picked in the inventory. It registers for RoomsInventoryCategory events in
 * Awake and unregisters in OnDestroy. Each event sets isValid, toggles visibility, passes the flip
 * state to the button and recolors the pointer. SetCategory places the slot above or below its
 * anchor, and SetAssignedRoombutton links a button and recolors.
 */
using UnityEngine;

public class EditShipSlot : MonoBehaviour, EventListener {
    public RoomData.ERoomCategory category;
    public int slotIndex = -1;
    public int roomIndex = -1;
    public RoomButton asignedButton;
    public bool isValid;
    public GameObject buttonRoot;
    public GameObject pointer;

	void Awake() {
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomsInventoryCategory, this, false);
	}

    /// <summary>
    /// Colors the pointer once at start; if no button is assigned yet, SetAssignedRoombutton
    /// recolors it later.
    /// </summary>
    void Start()
    {
        UIWidget color = this.pointer.GetComponent<UIWidget>();
        if (color != null && this.asignedButton != null)
        {
            color.color = this.asignedButton.GetBackColor();
        }
    }

	void OnDestroy()
	{
        // The manager may already be destroyed during scene teardown, so removal is skipped then.
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomsInventoryCategory, this);
        }

        this.asignedButton = null;
        this.buttonRoot = null;
        this.pointer = null;
	}

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.RoomsInventoryCategory:
                RoomsInventoryCategory e = ev as RoomsInventoryCategory;

                // Only slots whose category matches the selection become valid and visible.
                if (this.category == e.selectedCategory)
                {
                    this.isValid = true;

                    if (this.asignedButton != null)
                    {
                        this.asignedButton.gameObject.SetActive(true);
                    }
                    if (this.pointer != null)
                    {
                        this.pointer.gameObject.SetActive(true);
                    }
                }
                else
                {
                    this.isValid = false;

                    if (this.asignedButton != null)
                    {
                        this.asignedButton.gameObject.SetActive(false);
                    }
                    if (this.pointer != null)
                    {
                        this.pointer.gameObject.SetActive(false);
                    }
                }

                // Flip is applied whether or not the slot matched, so hidden buttons stay in step
                // with visible ones.
                if (this.asignedButton != null)
                {
                    this.asignedButton.SetFlip(e.flipped);
                }
                break;
        }

        // Runs after any event type, not just the category case.
        this.UpdateColor();
    }

    public void SetCategory(RoomData.ERoomCategory cat)
    {
        this.category = cat;
        // Only ATTACK and DEFENSE change layout; other categories only store the value.
        switch (this.category)
        {
            case RoomData.ERoomCategory.ATTACK:
                Follow3D offs = this.GetComponent<Follow3D>();
                if (offs != null)
                {
                    offs.offset = Vector3.up * 1f;
                }
                break;
            case RoomData.ERoomCategory.DEFENSE:
                Follow3D offs1 = this.GetComponent<Follow3D>();
                if (offs1 != null)
                {
                    offs1.offset = Vector3.down * 1f;
                }
                // Example: a pointer at (0, 20, 0) moves to (0, -20, 0) and turns 180° about z.
                // Each DEFENSE call negates the current positions, so two calls return them to
                // where they started.
                this.pointer.transform.localPosition = -this.pointer.transform.localPosition;
                this.pointer.transform.Rotate(Vector3.forward * 180f);
                this.buttonRoot.transform.localPosition = -this.buttonRoot.transform.localPosition;
                break;
        }
    }

    public void SetAssignedRoombutton(RoomButton rb)
    {
        this.asignedButton = rb;
        this.UpdateColor();
    }

    /// <summary>
    /// Without an assigned button the pointer keeps its current color.
    /// </summary>
    public void UpdateColor()
    {
        if (this.asignedButton != null)
        {
            UIWidget color = this.pointer.GetComponent<UIWidget>();
            if (color != null)
            {
                color.color = this.asignedButton.GetBackColor();
            }
        }
    }
}
