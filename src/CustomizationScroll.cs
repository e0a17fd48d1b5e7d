/*
 * Shows a horizontally paged scroll of customization item boxes, with one page indicator dot per
 * page. Only three pages of boxes exist at once. As the page changes, RelocateItemBoxes
 * re-positions and re-fills them from the current definitions list. SetupScroll must run before
 * SetItemsDefinitionsList, because it builds the boxes and sets itemsPerPage, which the page count
 * divides by. Clicking a box previews its item through CustomizationUI and shows a loading state
 * until CustomizationUI calls ElementLoaded. Hovering a box turns the scene touch controller off
 * so the ship does not react during the drag.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizationScroll : MonoBehaviour
{
	public CustomizationUI customizationUI;
	public GameObject itemsContainer;
	public GameObject dotPrefab;
	public GameObject dotsRoot;
	/// <summary>
	/// Created in SetupScroll; supplies and takes back the dot objects made by CreateDotObject.
	/// </summary>
	private PoolGameObjects dotsPool;

	private UIPanel panel;
	private float panelWidth;
	private UIScrollView scrollPanel;
	private CustomizationItemBox[] itemBoxes;
	/// <summary>
	/// Horizontal gap in UI units between pages; a whole page step is panelWidth plus this.
	/// </summary>
	private int pageSeparation = 140;
	private int maxPage = 10;
	private int itemsPerPage;
	private int totalPages;
	/// <summary>
	/// Number of boxes created, three pages' worth, so the previous, current and next page can be
	/// drawn.
	/// </summary>
	private int itemsCountToDraw;

	/// <summary>
	/// -1 means no page is set yet, so the next SetPage call relocates the boxes for any page.
	/// </summary>
	private int currentPage;

	private float XInit;
	private float itemBoxesOffsetX;

	[HideInInspector]
	public GameObject selectedBox;

	List<DefinitionNode> definitionsList;
	List<PageDot> dots = new List<PageDot>();

	void Awake()
	{
		// First we compute the screen width in UI units
		UIRoot rootPanel = NGUITools.FindInParents<UIRoot>(gameObject);
		// Example: activeHeight 720 on a 1920x1080 screen gives 720 * 1.777 = 1280 units, so
		// panelWidth becomes 1152.
		int screenWidth = (int)(rootPanel.activeHeight * ((float)Screen.width / Screen.height));

		panel = GetComponent<UIPanel>();
		Vector4 region = panel.baseClipRegion;

		panelWidth = screenWidth * .9f;
		// Then we resize it to the new desired size
		region.z = panelWidth;
		panel.baseClipRegion = region;
	}

	public void SetupScroll()
	{
		currentPage = -1;

		scrollPanel = GetComponent<UIScrollView>();
		// Called when the user lets go of the scroll, to snap to a page.
		scrollPanel.onDragFinished = PanelDragFinished;

		dotPrefab.SetActive(false);
		dotsPool = gameObject.AddComponent<PoolGameObjects>();
		dotsPool.SetCreateCallback(CreateDotObject);

		LoadItemBoxes();
	}

	void OnDestroy()
	{
		if(dotsPool != null)
		{
			if(dots != null)
			{
				int count = dots.Count;
				for (int i = 0; i < count; i++) {
					dotsPool.ReturnToPool(dots[i].gameObject);
				}
			}
			dotsPool = null;
		}

		if(scrollPanel != null)
		{
			scrollPanel.onDragFinished = null;
		}

		DestroyBoxes();

		if(definitionsList != null)
		{
			definitionsList.Clear ();
			definitionsList = null;
		}
	}

	public void SetItemsDefinitionsList(List<DefinitionNode> list)
	{
		definitionsList = list;
		currentPage = -1;
		// Number of pages needed for the list, at least one.
		maxPage = Mathf.CeilToInt((float)definitionsList.Count / (float)itemsPerPage);
		if (maxPage == 0)
		{
			maxPage = 1;
		}

		RefreshDots();

		// Resetting currentPage to -1 makes the following SetPage relocate boxes even for the same
		// page number.
		selectedBox = null;
	}

	void PanelDragFinished()
	{
		// Positive x momentum moves to the previous page and negative to the next. A near-still
		// release snaps to the page nearest the current position.
		if (scrollPanel.currentMomentum.x > 0.001)
		{
			SetPage(currentPage - 1);
		}
		else if (scrollPanel.currentMomentum.x < -0.001)
		{
			SetPage(currentPage + 1);
		}
		else
		{
			SetPage (GetPageFromPosition());
		}

		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
	}

	int GetPageFromPosition()
	{
		float pageWidth = panelWidth + pageSeparation;
		// Page n rests at x = -n * pageWidth, so adding half a page rounds to the nearest page.
		// With pageWidth 1292 and x = -1000: 1646 / 1292 = 1.27, so page 1.
		int page = (int)(-(transform.localPosition.x - pageWidth / 2) / pageWidth);
		page = Mathf.Clamp(page, 0, maxPage - 1);
		return page;
	}

	void AddEventsToItemBox(GameObject go)
	{
		UIEventTrigger trigger = go.AddComponent<UIEventTrigger>();
		UIEventListener.Get(go).onClick += OnSelectBox;
		// NGUI resolves these delegates by method name, so renaming OnStartDrag or OnStopDrag
		// breaks the hover hooks.
		trigger.onHoverOver.Add (new EventDelegate(this, "OnStartDrag"));
		trigger.onHoverOut.Add(new EventDelegate(this, "OnStopDrag"));
	}

	void RemoveEventFromItemBox(GameObject go)
	{
		UIEventListener.Get(go).onClick -= OnSelectBox;
		UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
		// Removes the first entry of each list, which this class expects to be the one
		// AddEventsToItemBox added.
		trigger.onHoverOver.RemoveAt(0);
		trigger.onHoverOut.RemoveAt(0);

		DestroyImmediate(trigger);
	}

	void LoadItemBoxes()
	{
		GameObject piece;

		GameObject prefab = Resources.Load<GameObject>("Prefabs/UI/Customization/CustomizationItemBox");
		// The first box is also used to measure a box's size before the rest are created.
		piece = NGUITools.AddChild(itemsContainer, prefab);

		Rect containerRect = MyUtils.GetContainerRect(piece, true);
		// Example: a panel 1152 wide and boxes 200 wide give 5 per page and 15 boxes in all.
		itemsPerPage = Mathf.FloorToInt(panelWidth / containerRect.width);
		itemsCountToDraw = itemsPerPage * 3;
		itemBoxes = new CustomizationItemBox[itemsCountToDraw];

		itemBoxes[0] = piece.GetComponent<CustomizationItemBox>();
		AddEventsToItemBox(piece);

		int i;
		for(i = 1; i < itemsCountToDraw; ++i)
		{
			piece = NGUITools.AddChild(itemsContainer, prefab);
			AddEventsToItemBox(piece);
			itemBoxes[i] = piece.GetComponent<CustomizationItemBox>();
		}

		// Spreads the leftover width evenly between boxes. Example: 1152 - 5 * 200 = 152, 152 / 4
		// gaps = 38, so boxes sit 238 apart. XInit = (-1152 + 200) / 2 + 7 = -469 centres the
		// first box at the left edge.
		float widthGap = ((int)panelWidth) - containerRect.width * itemsPerPage;
		float nextTabOffsetX = Mathf.FloorToInt(widthGap/(itemsPerPage - 1)); //This creates (itemsPerPage - 1) gaps, one before every tab except the first one.
		itemBoxesOffsetX = nextTabOffsetX + containerRect.width;
		XInit = ((-panelWidth + containerRect.width) * .5f) + 7;

		prefab = null;
	}

	/// <summary>
	/// Callable more than once: after the first run itemBoxes is null and the method does nothing.
	/// </summary>
	public void DestroyBoxes()
	{
		if(itemBoxes != null)
		{
			{
				GameObject go;
				int i = 0;
				for(; i < itemsCountToDraw; ++i)
				{
					go = itemBoxes[i].gameObject;
					RemoveEventFromItemBox(go);

					itemBoxes[i].iconId = -1;
					// Unity destroys objects at the end of the frame, so the box is also reset and
					// unhooked at once.
					Destroy(itemBoxes[i].gameObject);
					itemBoxes[i] = null;
				}
			}
			itemBoxes = null;
		}
	}

	void OnSelectBox(GameObject box)
	{
		// Clicking the already selected box does nothing.
		if(box != selectedBox)
		{
			CustomizationItemBox itemBox;
			if(selectedBox != null)
			{
				itemBox = selectedBox.GetComponent<CustomizationItemBox>();
				itemBox.SetSelected(false, true);
			}

			selectedBox = box;
			itemBox = selectedBox.GetComponent<CustomizationItemBox>();
			itemBox.SetSelected(true, true);
			itemBox.ShowLoading(true);

			if(customizationUI.currentCustomizationPage == CustomizationUI.ECustomizationPage.Skins)
			{
				customizationUI.SetSkin(itemBox.GetSku());
			}
			else if(customizationUI.currentCustomizationPage == CustomizationUI.ECustomizationPage.Pieces)
			{
				customizationUI.SetPart(itemBox.GetSku(), customizationUI.piecesPage.TabIndex);
			}

			// The buy button is offered only for items that are unlocked but not owned.
			customizationUI.SetBuyButton(!itemBox.IsOwned() && itemBox.IsUnlocked(), itemBox.Definition);
		}
	}

	/// <summary>
	/// Called by CustomizationUI when the previewed skin or part finishes loading, to clear the
	/// selected box's loading state.
	/// </summary>
	public void ElementLoaded()
	{
		if(selectedBox != null)
		{
			CustomizationItemBox itemBox = selectedBox.GetComponent<CustomizationItemBox>();
			if(itemBox != null)
			{
				itemBox.ShowLoading(false);
			}
		}
	}

	public void RelocateItemBoxes(bool forced = false)
	{
		if(itemBoxes == null || (itemBoxes != null && itemBoxes.Length == 0))
			return;

		Vector3 tempPos = Vector3.zero;
		// currentPage is changed only for the layout below and restored at the end.
		int oldPage = currentPage;
		// Forcing with no page set yet lays the boxes out for page 0. The old page is restored at
		// the end.
		if(forced && currentPage < 0) {
			currentPage = 0;
			if(oldPage == currentPage)
			{
				currentPage = 1;
			}
		}

		// The drawn window starts one page before the current page, or at page 0. Example: page 3
		// at 5 per page draws items 10 to 24.
		int pageIndex = currentPage-1;
		if(pageIndex < 0)
		{
			pageIndex = 0;
		}
		int indexToStart = itemsPerPage * pageIndex;
		int indexToFinish = indexToStart + itemsCountToDraw;
		
		int i = indexToStart;
		for(; i < indexToFinish && i < definitionsList.Count; ++i)
		{
			CustomizationItemBox itemBox = itemBoxes[i-indexToStart];
			itemBox.gameObject.SetActive(true);

			// Places each item by its absolute page. Example: item 12 is on page 2, slot 2, at x =
			// 2 * 238 + 2 * 1292 - 469 = 2591.
			int boxPage = (int)((float)i/(float)itemsPerPage);
			int pageOffsetX = (int)(boxPage * (panelWidth + pageSeparation));
			int boxIndex = i - (boxPage * itemsPerPage);
			tempPos.x = boxIndex * (itemBoxesOffsetX) + pageOffsetX + XInit;
			tempPos.y = 0;
			itemBox.transform.localPosition = tempPos;
			itemBox.SetInfo(definitionsList[i]);
		}

		// Boxes left over when the list ends inside the window are hidden.
		for(; i - indexToStart < itemBoxes.Length; ++i)
		{
			itemBoxes[i - indexToStart].gameObject.SetActive(false);
		}
		currentPage = oldPage;
	}

	public void SetPage(int page)
	{
		// Clamped to the pages that exist; the spring still runs when the page is unchanged, so a
		// partial drag snaps back.
		page = Mathf.Clamp(page, 0, maxPage - 1);
		if (currentPage != page)
		{
			currentPage = page;
		
			RelocateItemBoxes();
		}

		SpringToPage();
	}

	void SpringToPage()
	{
		// Moves the panel so page n sits at x = -n * (panelWidth + pageSeparation), matching
		// GetPageFromPosition.
		SpringPanel.Begin(gameObject, Vector3.left * (currentPage * (panelWidth + pageSeparation)), 8);
	}

	void RefreshDots()
	{
		// Earlier dots go back to the pool before the new set is taken out.
		int count = dots.Count;
		for (int i = 0; i < count; i++) {
			dots[i].gameObject.SetActive(false);
			dotsPool.ReturnToPool(dots[i].gameObject);
		}
		dots.Clear();

		int gap = 20;
		
		// Centres the row of dots. Example: 4 pages with a gap of 20 put dots at -40, -20, 0 and
		// 20.
		Vector3 startPosition = Vector3.left * maxPage * 0.5f * gap;
		Vector3 offset = Vector3.right * (panelWidth + pageSeparation);
		for (int i = 0; i < maxPage; i++) {
			GameObject go = dotsPool.GetFromPool();
			go.SetActive(true);
			go.transform.localPosition = startPosition + Vector3.right * i * gap;
			PageDot dot = go.GetComponent<PageDot>();
			// Each dot keeps its page's scroll offset.
			dot.offset = offset * i;
			dots.Add(dot);
		}
	}

	public void SetBoxSelected(string sku)
	{
		int count = definitionsList.Count;

		DefinitionNode node;
		int i = 0;
		// An sku that is not in the list selects the first item.
		int indexOfSelected = 0;
		for(; i < count; ++i)
		{
			node = definitionsList[i];
			if(node.Get("sku") == sku)
			{
				indexOfSelected = i;
				break;
			}
		}

		count = itemBoxes.Length;
		for(i = 0; i < count; ++i)
		{
			itemBoxes[i].SetSelected(false, false);
			itemBoxes[i].SetFlipped(false);
		}

		selectedBox = null;

		// The division is integer division before the floor. indexOnPage is the index relative to
		// the start of the box window, one page before the selected page, and indexes itemBoxes.
		int pageToSelect = Mathf.FloorToInt((float)(indexOfSelected/itemsPerPage));
		int indexOnPage = indexOfSelected - itemsPerPage * Mathf.Max(pageToSelect - 1, 0);
		// Must run before the box is picked, so itemBoxes holds the window for pageToSelect.
		SetPage(pageToSelect);

		OnSelectBox(itemBoxes[indexOnPage].gameObject);
	}

	public GameObject CreateDotObject()
	{
		return NGUITools.AddChild(dotsRoot, dotPrefab);
	}

	public void OnStartDrag()
	{
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
	}

	
	public void OnStopDrag()
	{
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(customizationUI.allowDragShip);
	}
}
