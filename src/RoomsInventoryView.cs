/*
 * Shows the player's room inventory as a horizontally paged, swipeable strip of buttons filtered
 * by the attack or defense tab, with one page dot per page. Start sizes a page from the screen
 * aspect and pre-creates three pages of buttons. RefreshRooms rebuilds the filtered queue from the
 * inventory, then the page count, the dots and the button layout. Because only three pages of
 * buttons exist, UpdateButtonsPos reuses them for the window around the current page. Drag, tab
 * and inventory changes all route through SetPage and RefreshRooms. The EditShipUI reference must
 * be set before Start, because every button's input handlers point at it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomsInventoryView : MonoBehaviour, EventListener
{
	public GameObject 		roomButtonPrefab; // Reused for each button
	public GameObject 		buttonsRoot;
	public GameObject		dotPrefab;
	public GameObject		dotsRoot;
	public EditShipUI		editShipUI;

	List<RoomButton> 		buttons = new List<RoomButton>(); // List of reused buttons
	List<PageDot> 			dots = new List<PageDot>();
	private int 			currentPage = 0; // Inventory current page
	/// <summary>
	/// Rooms with a positive inventory amount that pass FitsFilter, read back by index in
	/// UpdateButtonsPos.
	/// </summary>
	PriorityQueue<RoomData>	filteredRooms = new PriorityQueue<RoomData>();
	PoolGameObjects			dotsPool;
	InventoryData 			userInventory;
	/// <summary>
	/// Page count from the last RefreshRooms, never below 1, so SetPage can always clamp into [0,
	/// maxPage-1].
	/// </summary>
	int						maxPage = 10;
	int 					pageSize = 0; // Width of a page (inventory is divided in pages)
	/// <summary>
	/// Recomputed in Start from the page width, for example 966 / 140 * 1 = 6.
	/// </summary>
	int 					itemsPerPage = 4;
	int 					xRoomDistance = 140; // Space between two buttons inside a page
    int 					xRoomInit = 0;
	/// <summary>
	/// Extra gap between pages, so page p starts at p * (pageSize + pageSeparation).
	/// </summary>
	int						pageSeparation = 150;
	int						numRows = 1;

	public UIToggle 		attackTab;
	public UIToggle			defenseTab;
	RoomData.ERoomCategory	selectedCategory = RoomData.ERoomCategory.ANY;
	RoomsInventoryCategory 	selectCategoryEvent = new RoomsInventoryCategory();
	/// <summary>
	/// Page remembered for each tab so that switching tabs in CategoryTab returns to where that tab
	/// was left.
	/// </summary>
	int						attackPage = 0;
	int						defensePage = 0;
	
	public UIScrollView		inventoryPanel;
	public UIPanel			roomsPanel;
	public BoxCollider		backDetector;

	ShipData 				referenceShip = null;

	bool					blablaFilter = false;

	void Start()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshRoomsInventory, this, false);

		// The template stays hidden, and dots only appear once RefreshDots activates the clones.
		dotPrefab.SetActive(false);

		dotsPool = gameObject.AddComponent<PoolGameObjects>();
		dotsPool.SetCreateCallback(CreateDotObject);

		userInventory = InstanceManager.MyUserData.inventoryData;
		
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		// Width in UI units. With an activeHeight of 640 on a 1920x1080 screen, 640 * 1.777 gives
		// 1137.
		int widthSize = (int)(root.activeHeight * ((float)Screen.width / (float)Screen.height));

		AdaptWidth(widthSize + 70);

		// With widthSize 1137: pageSize 966, itemsPerPage 6, and xRoomInit 70 + (966 % 140) / 2 =
		// 133, which centres the six buttons in the page.
		pageSize = (int)(widthSize * 0.85f);
		itemsPerPage = pageSize / xRoomDistance * numRows;
		xRoomInit = xRoomDistance / 2 + pageSize % xRoomDistance / 2;

		// Shifts page 0 half a page left so that it lines up with the panel's clip region.
		buttonsRoot.transform.localPosition = Vector3.left * (float)pageSize / 2;

		inventoryPanel.onDragFinished += PanelDragFinished;

		// Pre-create objects for three pages of buttons
		int	count = itemsPerPage*3;
		// With 6 items per page this makes 18 buttons, enough for the previous, current and next
		// page.
		for(int i = 0 ; i < count ; ++i)
		{
			GameObject go = CreatePoolObject();
			RoomButton _button = go.GetComponent<RoomButton>();

			buttons.Add(_button);
		}
	}

	void OnDestroy()
	{
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshRoomsInventory, this);
		}

		// Buttons are destroyed before editShipUI is nulled below, because DestroyPoolObject reads
		// editShipUI to unhook the click, drag and press handlers.
		if(buttonsRoot != null)
		{
			Transform buttonsRootTransform = buttonsRoot.transform;
			for(int childIndex = 0; childIndex < buttonsRootTransform.childCount ; ++childIndex)
			{
				Transform child = buttonsRootTransform.GetChild(childIndex);
				if(child != null)
				{
					DestroyPoolObject(child.gameObject);
				}
			}

			buttonsRoot = null;
		}

		roomButtonPrefab	= null;
		dotPrefab			= null;
		dotsRoot			= null;
		buttons				= null;
		filteredRooms		= null;
		editShipUI			= null;
		
		// Dots
		if(dotsPool != null)
		{
			if(dots != null)
			{
				int dotsCount = dots.Count;
				for(int dotIndex = 0 ; dotIndex < dotsCount ; ++dotIndex)
				{
					dotsPool.ReturnToPool(dots[dotIndex].gameObject);
				}
			}
			dotsPool = null;
		}

		dots				= null;
		
		userInventory		= null;
		selectCategoryEvent	= null;
		
		attackTab			= null;
		defenseTab			= null;
		
		inventoryPanel		= null;
		roomsPanel			= null;
		backDetector		= null;
		
		referenceShip		= null;
	}

	/// <summary>
	/// The back detector collider and the panel clip are both set to 85% of the given width,
	/// matching the pageSize factor used in Start.
	/// </summary>
	void AdaptWidth(int widthSize)
	{
		Vector3 size = backDetector.size;
		size.x = widthSize * 0.85f;
		backDetector.size = size;

		Vector4 clipRegion = roomsPanel.baseClipRegion;
		clipRegion.z = widthSize * 0.85f;
		roomsPanel.baseClipRegion = clipRegion;
	}

	GameObject CreatePoolObject()
	{
		// Each button is wired to editShipUI, so editShipUI must already be set when the pool is
		// filled.
		GameObject go = NGUITools.AddChild(buttonsRoot, roomButtonPrefab);
		go.transform.parent = buttonsRoot.transform;
		
		RoomButton button = go.GetComponent<RoomButton>();
		button.SetMode(RoomButton.EButtonMode.INVENTORY);
		button.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
		button.editShipUI = editShipUI;
		
		UIEventListener listener = UIEventListener.Get(go);
		listener.onClick 	+= editShipUI.OnRoomButtonInventory;
		listener.onDrag 	+= editShipUI.OnDragRoomButtonFromInventory;
		listener.onPress 	+= editShipUI.OnPressRoomButtonFromInventory;

		// Scroll-on-drag is turned off on the button, so dragging it goes to editShipUI's drag
		// handler and not to the panel.
		UIDragScrollView _dragScrollView = go.GetComponent<UIDragScrollView>();
		if(_dragScrollView != null)
		{
			_dragScrollView.enabled = false;
		}
		
		return go;
	}

	void DestroyPoolObject(GameObject go)
	{
		if(go != null)
		{
			UIEventListener listener = UIEventListener.Get(go);
			if(listener != null)
			{
				listener.onClick 	-= editShipUI.OnRoomButtonInventory;
				listener.onDrag 	-= editShipUI.OnDragRoomButtonFromInventory;
				listener.onPress 	-= editShipUI.OnPressRoomButtonFromInventory;
			}
			
			GameObject.Destroy(go);
		}
	}

	// CALLED FROM PARENT
	public void SetScrollIsEnabled(bool _value) 
	{
		if (inventoryPanel != null) 
		{
			inventoryPanel.enabled = _value;
		}
	}

	GameObject CreateDotObject()
	{
		return NGUITools.AddChild(dotsRoot, dotPrefab);
	}

	public void SetEditShipUIRef(EditShipUI edit)
	{
		editShipUI = edit;
	}

	/// <summary>
	/// Requires Start to have run, because userInventory is only assigned there.
	/// </summary>
	public void RefreshRooms()
	{
		if(userInventory != null)
		{
			filteredRooms.Clear();

			Dictionary<string, long> rooms = userInventory.GetItems(InventoryData.EItemType.ROOM);
			foreach(KeyValuePair<string, long> kvp in rooms)
			{
				if( kvp.Value > 0L)
				{
					RoomData roomData = RoomData.CreateRoomData(kvp.Key);
					if(FitsFilter(roomData))
					{
						// The queue is keyed by the negated room rating.
						filteredRooms.Enqueue(-roomData.GetRoomRating(), roomData);
					}
				}
			}
						
			// calculate the max page number
			maxPage = Mathf.CeilToInt((float)filteredRooms.size() / (float)itemsPerPage);
			if(maxPage == 0)
			{
				maxPage = 1;
			}
						
			// create dots
			RefreshDots();

			// SetPage clamps the remembered page, because the new page count may be smaller.
			SetPage(currentPage);

			// order by current page
			UpdateButtonsPos(true);

			// order by current page
			UpdateButtonsPos();
		}
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch(type)
		{
			case EventManager.EventName.HangarRefreshRoomsInventory:
			{
				RefreshRooms();
				break;
			}
		}
	}

	/// <summary>
	/// Dots are recycled through the pool, so repeated refreshes don't grow the dot hierarchy.
	/// </summary>
	void RefreshDots()
	{
		// free previous child dots
		int count = dots.Count;
		for(int i = 0 ; i < count ; ++i)
		{
			dots[i].gameObject.SetActive(false);
			dotsPool.ReturnToPool(dots[i].gameObject);
		}
		dots.Clear();
		
		// create child dots
		int dotDistance = 20;
		// The dot row is centred on x = 0 with 20 units between dots. For 3 pages it starts at
		// -30, giving dots at -30, -10 and 10.
		Vector3 pos = Vector3.left * ((float)maxPage / 2.0f) * dotDistance;
		pos.y = -200.0f;
		
		Vector3 pageSeparationVector = Vector3.right * (pageSize+pageSeparation);
		for(int i = 0 ; i < maxPage ; ++i)
		{
			GameObject go = dotsPool.GetFromPool();
			go.SetActive(true);
			go.transform.localPosition = pos + Vector3.right * i * dotDistance;
			
			PageDot dot = go.GetComponent<PageDot>();
			// Each dot stores its page's start offset along the strip.
			dot.offset = (pageSeparationVector * i);
			dots.Add(dot);
		}
	}

	public void RemoveRoom(RoomData roomData)
	{
		// An inventory amount of zero here means the room was never counted, and it is only
		// logged.
		if(userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) > 0L)
		{
			userInventory.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, -1L, true);
			
			RoomButton roomButton = SearchButton(roomData.sku);
			// When the last copy is gone the room leaves the filtered list, so pages and dots are
			// rebuilt. Otherwise only the quantity label changes.
			if(userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) <= 0L)
			{
				filteredRooms.Remove(roomData);
				RefreshRooms();
				SetPage(currentPage);
			}
			else if(roomButton != null)
			{
				roomButton.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku));
			}
		}
		else
		{
			Debug.LogError("ERROR " + roomData.sku);
		}
	}

	public void AddRoom(RoomData roomData)
	{
		// A sku already owned only needs its label updated. A sku that is new, or was at zero,
		// needs a rebuild so that it gets a slot.
		if(userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) > 0L)
		{
			userInventory.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, 1L, true);
			
			RoomButton roomButton = SearchButton(roomData.sku);
			if(roomButton != null)
			{
				roomButton.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku));
			}
		}
		else
		{
			userInventory.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, 1L, true);

			if(FitsFilter(roomData))
			{
				filteredRooms.Enqueue(roomData.cost, roomData);
				RefreshRooms();
				SetPage(currentPage);
			}
		}
	}

	/// <summary>
	/// Scans every pooled button, hidden ones included, and returns the first whose room sku
	/// matches, or null.
	/// </summary>
	public RoomButton SearchButton(string sku)
	{
		RoomButton button = null;
		
		for (int i = 0; i < buttons.Count && button== null; ++i)
		{
			if (buttons[i].data.sku == sku)
				button = buttons[i];
		}
		
		return button;
	}

	public List<RoomButton> GetRoomButtons()
	{
		return buttons;
	}

	bool FitsFilter(RoomData roomData)
	{
		// ANY lets every room through. Otherwise only rooms of exactly the selected category pass.
		if(selectedCategory == RoomData.ERoomCategory.ANY)
			return true;

		if(roomData.category != selectedCategory)
			return false;

		return true;
	}

	/// <summary>
	/// Lays out at most three pages of rooms, from the page before currentPage, onto the pooled
	/// buttons. A forced call lays out from index 0 with a temporary page, and restores currentPage
	/// at the end.
	/// </summary>
	public void UpdateButtonsPos(bool forced = false) 
	{
		Vector3 pos = Vector3.zero;

		int previousPage = currentPage;
		if(forced)
		{
			currentPage = 0;
			if(previousPage == 0)
			{
				currentPage = 1;
			}
		}
		
		// Page fisical buttons start and end index
		int backPage = currentPage-1;	// Left inventory, where are the rooms located
		if(backPage < 0)
			backPage = 0;
		
		int minIndex = itemsPerPage*backPage;
		// For example, with 6 per page, 14 rooms and page 2: minIndex 6, maxIndex 24 is cut to 6 *
		// ceil(14/6) = 18. Indices 14 to 17 become empty placeholders, and buttons 12 and up are
		// hidden.
		int maxIndex = minIndex+itemsPerPage*3;
		
		int itemsCount = filteredRooms.size();
		if(maxIndex > itemsCount)
		{
			int realMaxPage = Mathf.CeilToInt((float)itemsCount / (float)itemsPerPage);
			if(realMaxPage == 0)
				realMaxPage = 1;
			maxIndex = itemsPerPage * realMaxPage;
		}
		
		// Update buttons pos
		for(int i = minIndex ; i < maxIndex ; ++i)
		{
			RoomData roomData = null;
			if(i < itemsCount)
			{
				roomData = filteredRooms.GetAt(i);
			}
			
			// Button slots are relative to the window, so the first visible room always uses
			// buttons[0].
			RoomButton go = buttons[i-minIndex];
			go.gameObject.SetActive(true);
			
			// PAGE
			int p = i / itemsPerPage;
			int po = p * (pageSize+pageSeparation);
			// X
			int x = i - p * itemsPerPage;
			// Index 8 with 6 per page is page 1, column 2: 2 * 140 + 1 * 1116 + 133 = 1529.
			pos.x = x / numRows * xRoomDistance + po + xRoomInit;
			pos.y = 0f;
			go.transform.localPosition = pos;
			
			// SET ROOM DATA			
			if(roomData != null && roomData.IsEmpty() == false)
			{
				go.SetRoomData(roomData);
				
				// EDIT MODE 				
				if(referenceShip != null)
				{
					bool meetsReqs = roomData.MeetsRequierements(referenceShip);

					if(meetsReqs == false)
					{
						go.SetViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED, true);
					}
					else
					{
						go.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, true);
					}
				}
				else
				{
					go.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, true);
				}
				
				// NAME QUANTITY
				go.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku));

				// Every visible room is registered for its exclamation mark, but only rooms on the
				// current page have it cleared after a delay.
				InstanceManager.MyUserData.inventoryData.exclamationMark.RegisterSkuWithExclamationMarkGO(go.exclamationMark, roomData.sku);

				if(i >= currentPage*itemsPerPage && i < currentPage*itemsPerPage+itemsPerPage)
				{
					InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItemAfterDelay(roomData.sku);
				}
			}
			else
			{
				// Padding slots show the attack placeholder under the ATTACK filter and the
				// defense placeholder in every other case.
				if(selectedCategory == RoomData.ERoomCategory.ATTACK)
				{
					go.SetRoomData(RoomData.CreateRoomData(RoomData.EmptyRoomSKUAttack));
				}
				else
				{
					go.SetRoomData(RoomData.CreateRoomData(RoomData.EmptyRoomSKUDefense));
				}
				go.SetViewMode(RoomButton.EButtonViewMode.EDIT_EMPTY, true);

				InstanceManager.MyUserData.inventoryData.exclamationMark.UnRegisterSkuWithExclamationMarkGO(go.exclamationMark);
			}

			go.SetFlip(editShipUI.roomsFlipped);
		}
		
		// Hide unnecessary buttons
		for(int i = maxIndex - minIndex ; i < buttons.Count ; ++i)
		{
			buttons[i].gameObject.SetActive(false);
		}

		// Restores the page the caller had, undoing the temporary change from a forced layout.
		currentPage = previousPage;
	}

	public int GetPageByInventoryIndex(int _index)
	{
		return _index/itemsPerPage;
	}

	/////////////
	public int GetPage()
	{
		return currentPage;
	}

	public void SetReferenceShip(ShipData _ship)
	{
		referenceShip = _ship;
	}

	/// <summary>
	/// The layout and the shortcut reset only run when the page actually changes, but the panel
	/// always springs back to the page, so a short drag still snaps home.
	/// </summary>
	public void SetPage(int page)
	{
		page = Mathf.Clamp(page, 0, maxPage-1);
		if(currentPage != page)
		{
			currentPage = page;
			UpdateButtonsPos();
			editShipUI.RoomButtonShortCut_Clean();
		}
		SpringToPage();
	}

	int GetPageFromPosition()
	{
		int currentPageSeparation = (pageSize+pageSeparation);

		// The half-page offset turns truncation into rounding to the nearest page. With a 1116
		// gap, x = -600 gives 1158 / 1116, which is page 1. The result is clamped to valid pages.
		int page = (int)((-(inventoryPanel.transform.localPosition.x - (currentPageSeparation / 2)) / currentPageSeparation));

		// ajustamos el valor a lo aceptable
		if(page < 0)
			page = 0;
		else if(page >= maxPage)
			page = maxPage - 1;
		
		return page;
	}

	void PanelDragFinished()
	{
		// A drag still moving right goes back a page, one moving left goes forward a page, and a
		// drag that has stopped snaps to the nearest page.
		if(inventoryPanel.currentMomentum.x > 0.001)
		{
			SetPage(currentPage-1);
		}
		else if(inventoryPanel.currentMomentum.x < -0.001)
		{
			SetPage(currentPage+1);
		}
		else
		{
			SetPage(GetPageFromPosition());
		}
	}

	void SpringToPage()
	{
		// Page p rests at x = -p * (pageSize + pageSeparation), the negative of the button offset
		// used in UpdateButtonsPos.
		SpringPanel.Begin(inventoryPanel.gameObject, Vector3.left * currentPage * (pageSize+pageSeparation), 8);
	}

	public void Dump()
	{
		Debug.Log("============");
		Dictionary<string, long> rooms = userInventory.GetItems(InventoryData.EItemType.ROOM);
		foreach(KeyValuePair<string, long> kvp in rooms)
		{
			Debug.Log(kvp.Key + " " + kvp.Value);
		}
		Debug.Log("============");
	}

	/// <summary>
	/// Ser visualmente sin dar, indica sonde lo pondremos
	/// </summary>
	/// <param name="rd">Rd.</param>
	public void ViewAdding(RoomData rd)
	{
		int buttonsCount = buttons.Count;

		for (int i = 0; i < buttonsCount; ++i)
		{
			if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_EMPTY)
			{
				// Si no coincide.
				if(buttons[i].data != rd)
				{
					// Si estaba marcado vacío, indicamos que daríamos este al meterlo
					if(buttons[i].data == null)
					{
						buttons[i].SetRoomData(rd);
						buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL, false);
					}
					else if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_DISABLED)
					{
						buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL, false);
					}
				}
				// si estamos viendo el que tiene algo similar	
				else if(userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku) > 1L)
				{
					// Si no estabamos marcando el desactivado
					if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_DISABLED)
					{
						buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL, false);
					}

					// Cambiamos la cantidad
					buttons[i].SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku) - 1);
				}
				else
				{
					Debug.Log("RoomButton.EButtonViewMode.EDIT_INVISIBLE");

					buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_INVISIBLE, false);
				}
			}
		}
	}

	/// <summary>
	/// Undoes ViewAdding. Each non-placeholder button is checked again against the reference ship's
	/// requirements, and rd's quantity is read again from the inventory.
	/// </summary>
	public void ViewNormal(RoomData rd)
	{
		int buttonsCount = buttons.Count;
		
		for (int i = 0; i < buttonsCount; ++i)
		{
			if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_EMPTY)
			{
				RoomButton rb = buttons[i];
				if(rb.data != null)
				{
					// Si tiene requisitos reevaluamos si esta avilitado o no
					if(referenceShip != null && rb.data.MeetsRequierements(referenceShip) == false)
					{
						rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED, false);
					}
					else
						rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
					
					// SI hay cantidad la actualizamos
					if(rb.data.sku == rd.sku)
						rb.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku));
				}
			}
		}
	}

	public void SetViewMode(RoomButton.EButtonViewMode mode)
	{
		int buttonsCount = buttons.Count;

		for (int i = 0; i < buttonsCount; ++i)
		{
			buttons[i].SetViewMode(mode, false);
		}
	}

	/// <summary>
	/// Toggle callback. The event for the tab being switched off is ignored, and the page of the
	/// category being left is stored before the other category's page is restored.
	/// </summary>
	public void CategoryTab()
	{
		if(!UIToggle.current.value)
			return;

		if(UIToggle.current == attackTab && selectedCategory != RoomData.ERoomCategory.ATTACK)
		{
			if(selectedCategory == RoomData.ERoomCategory.DEFENSE)
			{
				defensePage = currentPage;
				currentPage = attackPage;
			}

			SetCategoryTab(RoomData.ERoomCategory.ATTACK);
			InstanceManager.AudioManager.PlayClip("sfx/Click_B");

			editShipUI.RoomButtonShortCut_Clean();
		}
		else if(UIToggle.current == defenseTab && selectedCategory != RoomData.ERoomCategory.DEFENSE)
		{
			if(selectedCategory == RoomData.ERoomCategory.ATTACK)
			{
				attackPage = currentPage;
				currentPage = defensePage;
			}

			SetCategoryTab(RoomData.ERoomCategory.DEFENSE);
			InstanceManager.AudioManager.PlayClip("sfx/Click_B");

			editShipUI.RoomButtonShortCut_Clean();
		}
	}

	public void SendSelectedCat()
	{
		selectCategoryEvent.selectedCategory = selectedCategory;
		selectCategoryEvent.flipped = editShipUI.roomsFlipped;
		EventManager.Instance.DispatchEvent(selectCategoryEvent);
	}

	public void OnFilterChangeEvent()
	{
		// The name "blabla" sets blablaFilter. Any toggle with a "check" child has that child
		// shown to match its value.
		switch(UIToggle.current.name)
		{
			case "blabla":		blablaFilter = UIToggle.current.value;		break;
		}

		Transform t = UIToggle.current.transform.FindChild("check");
		if(t != null)
		{
			t.gameObject.SetActive(UIToggle.current.value);
		}

		RefreshRooms();
	}

	public void SetTabsAreEnabled(bool _value)
	{
		if(attackTab != null)
		{
			BoxCollider _col = attackTab.gameObject.GetComponent<BoxCollider>();
			if(_col != null)
			{
				_col.enabled = _value;
			}
		}
		
		if(defenseTab != null)
		{
			BoxCollider _col = defenseTab.gameObject.GetComponent<BoxCollider>();
			if(_col != null)
			{
				_col.enabled = _value;
			}
		}
	}

	/// <summary>
	/// Counts distinct skus with a positive amount whose definition category matches, not the
	/// number of copies. Skus with no definition are skipped.
	/// </summary>
	public int GetRoomsAmountInCategory(RoomData.ERoomCategory category)
	{
		int res = 0;

		Dictionary<string, long> rooms = userInventory.GetItems(InventoryData.EItemType.ROOM);
		DefinitionsManager dm = DefinitionsManager.Instance;
		
		foreach(KeyValuePair<string, long> kvp in rooms)
		{
			if( kvp.Value > 0L)
			{
				DefinitionNode dn = dm.GetDefinitionFromCategory("rooms", kvp.Key);
				if(dn != null)
				{
					if(RoomData.GetCategoryFromString(dn.Get("category")) == category)
					{
						res++;
					}
				}
			}
		}

		return res;
	}


	public void SetCategoryTab(RoomData.ERoomCategory category)
	{
		// selectedCategory must be set before RefreshRooms, because FitsFilter reads it. Choosing
		// the current category again does nothing.
		if(selectedCategory != category)
		{
			switch(category)
			{
			case RoomData.ERoomCategory.ATTACK:
			{
				attackTab.value = true;
				defenseTab.value = false;
				break;
			}
			case RoomData.ERoomCategory.DEFENSE:
			{
				attackTab.value = false;
				defenseTab.value = true;
				break;
			}
			}
			
			selectedCategory = category;
			
			RefreshRooms();
			SendSelectedCat();
			editShipUI.RefreshShipRooms();
		}
	}
}
