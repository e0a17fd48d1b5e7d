/*
 * Builds and runs a tabbed, paged shop popup. Tabs come from the "shopCategories" definitions.
 * Opening a category reads that category's comma-separated item keys, filters them by the user's
 * unlock state, and lays them out in reusable boxes across horizontally scrolled pages, with dots
 * marking the pages. OpenShopCategory is the main entry point: it creates the tabs once, sets the
 * grid shape, rebuilds the boxes and page width, then fills the pages through GetTabItems and
 * RefreshItems. Drags end in OnDragFinished, which picks a page through SetPage. Box clicks go
 * through OnClickBuyButton, which actionIsInProgress guards until onCloseInfo runs. An optional
 * tutorial state machine, advanced by an Update timer and by clicks, focuses the player on one
 * configured item and then closes the shop.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using MM;

/// <summary>
/// In charge of the Shop UI
/// </summary>
public class ShopUI : Popup
{
    #region Const Values
    /// <summary>
    /// These skus are compared with the "sku" field of the shopCategories definitions. The currency
    /// and packs skus also choose a different box prefab, grid shape and button component.
    /// </summary>
    public const string CATEGORY_CURRENCY = "shop_category_1";
    public const string CATEGORY_ROOMS = "shop_category_3";
    public const string CATEGORY_ROOMS_DEFENSE = "shop_category_4";
    public const string CATEGORY_SHIPS = "shop_category_5";
    public const string CATEGORY_PACKS = "shop_category_6";
    #endregion

    #region Public Values
    /// <summary>
    /// Box prefab for every category other than currency and packs. Boxes built from it are read
    /// through their RoomShopButton component.
    /// </summary>
    public GameObject itemButton;
    public GameObject currencyItemButtonPrefab;
    public GameObject packShopButtonPrefab;

    public GameObject tabButtonPrefab;
    /// <summary>
    /// tabButtons is index-aligned with categories: tabButtons[i] is the toggle for categories[i].
    /// CreateTabs fills both arrays together.
    /// </summary>
    private UIToggle[] tabButtons;
    private UIToggle currentTabButton;

    /// <summary>
    /// Only_Currencies limits the tabs to the currency category. Whole shows every category whose
    /// "active" check passes.
    /// </summary>
    public enum ShopType { Only_Currencies, Whole };
    public ShopType shopType = ShopType.Whole;
    
    public Transform tabButtonsTransform;
    public Transform itemsContainer;
    public GameObject closeButton;
    #endregion

    #region Private Values		

    /// <summary>
    /// Comma-separated item keys taken from the selected category's "items" field. OpenShopCategory
    /// sets it before GetItemsNodesToShow splits it.
    /// </summary>
    string itemsLisInTab;
    /// <summary>
    /// Filtered and sorted nodes, keyed by category sku. Once a category has an entry, later
    /// openings return it without checking unlock state again.
    /// </summary>
    private Dictionary<string, DefinitionNode[]> itemsInTab;
    private string[] categories;
    private string currentCategory;
    /// <summary>
    /// Holds three pages' worth of boxes that are reused when paging. Layout reads the BoxCollider
    /// of element 0, so the list must not be empty when the page width or item positions are
    /// computed.
    /// </summary>
    private List<GameObject> itemBoxes;
    private DefinitionNode[] itemsNodes;
    private bool tabsCreated;
    /// <summary>
    /// Starts as the currency tab. GetShopCategories switches it to packs when the packs tab is
    /// active in a Whole shop.
    /// </summary>
    private string DEFAULT_CATEGORY = CATEGORY_CURRENCY;
    public RoomData.ERoomCategory roomTypeSelected = RoomData.ERoomCategory.ANY;
    
    //paint of
    private int rows = 2;
    /// <summary>
    /// OpenShopCategory reassigns rows, cols and itemsPerPage for each category. These starting
    /// values match the default 2x3 grid.
    /// </summary>
    private int cols = 3;
    private int itemsPerPage = 6;
    /// <summary>
    /// SetPage clamps currentPage to 0..totalPages-1. GetTabItems sets totalPages from the item
    /// count.
    /// </summary>
    private int currentPage;
    private int totalPages;

    private bool isCurrencyTab;

    //paging
    public GameObject dotPrefab;
    public GameObject dotsRoot;
    /// <summary>
    /// Dots shown for the current page count. dotsPool recycles their GameObjects between
    /// categories.
    /// </summary>
    private List<PageDot> dots = new List<PageDot>();
    private PoolGameObjects dotsPool;

    /// <summary>
    /// Screen width in UI root units, taken from the root's active height scaled by the screen
    /// aspect ratio.
    /// </summary>
    private int screenWidth;

    private float pageWidth;

    private float pageHeight;
    /// <summary>
    /// Extra gap between pages. One page step is pageWidth + pagesOffset, and the item layout,
    /// SpringToPage, GetPageFromPosition and the dot offsets all use this step.
    /// </summary>
    public float pagesOffset = 180;
    private UIPanel pagePanel;

    public UIScrollView scrollPanel;
    /// <summary>
    /// Set when a box click starts handling. It is cleared by onCloseInfo, or at once when a locked
    /// room is clicked. While it is true, further box clicks are ignored.
    /// </summary>
    private bool actionIsInProgress;
   
    /// <summary>
    /// The room or ship info popup currently open from the shop, if any. onCloseInfo clears it.
    /// </summary>
    private Popup infoPopup;
    
    //temp 
    private Camera camera3D;
    #endregion

    #region Tutorial Values
    /// <summary>
    /// Current tutorial step. None means no tutorial is running, and close clicks are then handled
    /// normally.
    /// </summary>
    private ETutorialStep tutorialStep = ETutorialStep.None;
    /// <summary>
    /// Counts down in TutorialUpdate. For timed steps, reaching zero moves the tutorial to its next
    /// step.
    /// </summary>
    private float tutorialTimer;
    /// <summary>
    /// Usual order: WaitingForTheShopToBeOpen, then ShowFocusOnRoomInfoBtn after the open
    /// animation, then ClickOnRoomInfoBtn after 1.5 s, then BuyRoom on click, then
    /// WaitForFastNotificationToBeDone when the popup reports done, then ClickOnCloseBtn after 3 s,
    /// which closes the shop and returns to None.
    /// </summary>
    private enum ETutorialStep
    {
        None,
        WaitingForTheShopToBeOpen,
        ShowFocusOnRoomInfoBtn,
        ClickOnRoomInfoBtn,
        BuyRoom,
        WaitForFastNotificationToBeDone,
        ClickOnCloseBtn
    }
    #endregion

    #region Unity methods
    protected override void Awake()
    {
        base.Awake();
        minDepth = 4;
        itemBoxes = new List<GameObject>();
        UIRoot root = GameObject.FindObjectOfType<UIRoot>();
        // Example: activeHeight 640 on a 1920x1080 screen gives 640 * 1.777... = 1137.7, truncated
        // to 1137.
        screenWidth = (int)(root.activeHeight * ((float)Screen.width / (float)Screen.height));
        // Places the tab strip 70 units in from the left edge, for example at x = -1137 / 2 + 70 =
        // -498.5.
        SetTabsPosition(screenWidth);
        dotsPool = gameObject.AddComponent<PoolGameObjects>();
        // The pool calls CreateDotObject when it has no free dot to hand out.
        dotsPool.SetCreateCallback(CreateDotObject);
        // Hides the template dot so it never shows. RefreshDots sets each pooled copy's active
        // state itself.
        dotPrefab.SetActive(false);              
    }

    /// <summary>
    /// Needs itemBoxes[0] and the current cols. Example: box width 200, cols 3, screenWidth 1137
    /// gives 600 for the columns, 537 free, 134.25 per gap (truncated to 134), so pageWidth = 1137
    /// - 268 = 869. The scroll panel is then clipped to that width.
    /// </summary>
    private void CalculatePageWidth()
    {
        BoxCollider col = itemBoxes[0].GetComponent<BoxCollider>();
        float boxWidth = col.size.x;
        float boxesColumnsWidth = boxWidth * cols;
        float screeSpaceAvailable = screenWidth - boxesColumnsWidth;
        float spaceBetweenBoxes = screeSpaceAvailable / (cols + 1);
        // The gap is truncated to an int before it is doubled, so pageWidth is always the screen
        // width minus an even whole number.
        pageWidth = screenWidth - (int)spaceBetweenBoxes * 2;
        pagePanel = scrollPanel.GetComponent<UIPanel>();
        if (pagePanel != null)
        {
            pagePanel.baseClipRegion = new Vector4(0, 0, pageWidth, pagePanel.height);
            pageHeight = pagePanel.height;
        }
    }

    private void CreateBoxes()
    {
        // Three pages' worth of boxes, because RefreshItems fills the previous, current and next
        // page at once. For example, the currency grid of 1x5 gives 15 boxes and the default 2x3
        // grid gives 18.
        int num = itemsPerPage * 3;

        for (int i = 0; i < num; i++)
        {
            GameObject o = CreateItem();
            itemBoxes.Add(o);

        }
    }

    protected override void Start()
    {
        base.Start();
        // OnDestroy removes this handler again.
        scrollPanel.onDragFinished += OnDragFinished;    
    }

    protected override void Update()
    {
        base.Update();
        TutorialUpdate();
    }

    private void SetTabsPosition(int widthSize) 
    {
        Vector3 pos = tabButtonsTransform.localPosition;
        pos.x = -widthSize / 2f + 70;
        tabButtonsTransform.localPosition = pos; 
    }
    #endregion

    #region Init, close and destroy methods
    /// <summary>
    /// Call after the popup is created. With playTutorial, the scroll panel is disabled and the
    /// tutorial waits for the open animation. The close button handler is attached here and removed
    /// in OnDestroy.
    /// </summary>
    public void Init(bool playTutorial)
    {
        if (playTutorial)
        {
            StartTutorial();
        }
        UIEventListener.Get(closeButton).onClick += OnCloseClicked;
    }

    /// <summary>
    /// While a tutorial step other than ClickOnCloseBtn is running, close clicks do nothing. The
    /// ClickOnCloseBtn step calls this itself with a null object to finish the tutorial and close
    /// the shop.
    /// </summary>
    private void OnCloseClicked(GameObject go)
    {
        if (tutorialStep == ETutorialStep.None || tutorialStep == ETutorialStep.ClickOnCloseBtn)
        {
            if (tutorialStep == ETutorialStep.ClickOnCloseBtn)
            {
                SetTutorialStep(ETutorialStep.None);
            }
            OnCloseShop();
        }
    }

    /// <summary>
    /// The handlers are detached before the references they use are set to null.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();

        UIEventListener.Get(closeButton).onClick -= OnCloseClicked;
        scrollPanel.onDragFinished -= OnDragFinished;
        itemButton = null;
        currencyItemButtonPrefab = null;
        tabButtonPrefab = null;
        tabButtons = null;
        currentTabButton = null;
        tabButtonsTransform = null;
        itemsContainer = null;
        closeButton = null;
        itemsInTab = null;
        categories = null;
        itemBoxes = null;
        itemsNodes = null;
        dotPrefab = null;
        dotsRoot = null;
        dots = null;
        if (dotsPool != null)
        {
            dotsPool = null;
        }
        pagePanel = null;
        scrollPanel = null;
        infoPopup = null;
        camera3D = null;
    }

    /// <summary>
    /// Closes only when the popup's back-button flag allows it.
    /// </summary>
    public override void OnBackPressed()
    {
        if (m_bCanBeClosedWIthBackButton)
        {
            OnCloseShop();
        }
    }


    /// <summary>
    /// Undoes what opening did. It re-enables the 3D camera that OnOpenAnimationDone turned off,
    /// ends the primary or secondary store metrics session only if one is marked open, closes the
    /// popup, and resets the shop's new-item markers.
    /// </summary>
    public void OnCloseShop()
    {
        if (camera3D != null)
        {
            camera3D.enabled = true;
        }

        if(InstanceManager.MetricsManager.parameters.mPrimaryStoreIsNowOpened)
            InstanceManager.MetricsManager.ShopClosed();

        if(InstanceManager.MetricsManager.parameters.mSecondaryStoreIsNowOpened)
            InstanceManager.MetricsManager.parameters.SecondaryStoreClosed();
      
        Close(false);
     
        InstanceManager.ShopManager.exclamationMark.ResetNewItemsList();
        ExclamationMarkController.shopIsVisible = false; //At least for now there is only one exclamationMarkController scene
    }
    #endregion

    #region Paging
    /// <summary>
    /// Pool callback that clones the dot template under dotsRoot.
    /// </summary>
    private GameObject CreateDotObject()
    {
        return NGUITools.AddChild(dotsRoot, dotPrefab);
    }

    /// <summary>
    /// Returns every current dot to the pool, then takes one dot per page. Example: 4 pages with
    /// spacing 20 puts dots at x = -40, -20, 0 and 20 with y = -230. With one page, its single dot
    /// stays hidden.
    /// </summary>
    private void RefreshDots()
    {
        int c = dots.Count;
        for (int i = 0; i < c; i++)
        {
            dots[i].gameObject.SetActive(false);
            dotsPool.ReturnToPool(dots[i].gameObject);
        }
        dots.Clear();

        int dotsSpaceBetween = 20;
        Vector3 center = Vector3.left * ((float)totalPages / 2f) * dotsSpaceBetween;
        center.y = -230;
        Vector3 pageOffset = Vector3.right * (pageWidth + pagesOffset);
  
        for(int i=0; i< totalPages; i++)
        {
            GameObject go = dotsPool.GetFromPool();
            go.SetActive(totalPages > 1);
            go.transform.localPosition = center + Vector3.right * i * dotsSpaceBetween;
            PageDot pageDot = go.GetComponent<PageDot>();
            // Each dot stores the scroll distance of its page: page i sits i * (pageWidth +
            // pagesOffset) to the right.
            pageDot.offset = pageOffset * i;
            dots.Add(pageDot);
        }
    }

    /// <summary>
    /// Gets the nodes list of the current category and check if the user has unlocked it. 
    /// For now we use categories as tabs. We will see at a future time.
    /// </summary>
    DefinitionNode[] GetItemsNodesToShow()
    {                         
        List<DefinitionNode> nodesToShow = null;
        // The cache is created lazily on the first call.
        if (itemsInTab == null)
            itemsInTab = new Dictionary<string, DefinitionNode[]>();
        // A cached array is returned as it is, even when it is empty.
        if (itemsInTab.ContainsKey(currentCategory))
        {
            //if the array doesn't have any element means that there are no items to show
            return itemsInTab[currentCategory];
        }
        // Keys are split on commas only, with no trimming, so each key must match a definition key
        // exactly.
        string[] itemName = itemsLisInTab.Split(',');
        int num = itemName.Length;
        nodesToShow = new List<DefinitionNode>();

        DefinitionNode item;
        // Keys are looked up first in the "items" definitions and, failing that, in the "credits"
        // definitions.
        Dictionary<string, DefinitionNode> itemsDefinitions = DefinitionsManager.Instance.GetDefinitions("items");//item (without currencies)
        Dictionary<string, DefinitionNode> currencyDefinitions = DefinitionsManager.Instance.GetDefinitions("credits");//currency
        List<DefinitionNode> defaultRooms = null;
        // Only the attack and defense room tabs load a list of room definitions. The room filter
        // below checks against this list.
        if (currentCategory == CATEGORY_ROOMS)
        {
            defaultRooms = DefinitionsManager.Instance.GetDefinitionsListByVariable("rooms", "category", "attack");
        }
        else if(currentCategory == CATEGORY_ROOMS_DEFENSE)
        {
            defaultRooms = DefinitionsManager.Instance.GetDefinitionsListByVariable("rooms", "category", "defense");
        }
      
        UserData data = InstanceManager.MyUserData;
        for (int i = 0; i < num; i++)
        {
            item = null;
            if (itemsDefinitions.ContainsKey(itemName[i]))
            {
                item = itemsDefinitions[itemName[i]];
            }
            if (item != null)
            {
                string type = item.Get("type");
                string sku = item.Get("sku");
                // Room packs appear only when unlocked. Other items appear when unlocked, when
                // they unlock with the next mission, or when they are ships, whatever their state.
                if (type == "roomPack")
                {
                    if (data.IsItemUnlocked(sku))
                        nodesToShow.Add(item);                    
                }
                else if (data.IsItemUnlocked(sku) || data.IsItemUnlockedWithTheNextMission(sku) || type == "ship")
                {
                    // A room item appears only if its "useAction" equals the sku of a room in this
                    // tab's room category, so attack rooms stay out of the defense tab and the
                    // other way round.
                    if (type == "room")
                    {
                        string roomKey = item.Get("useAction");
                        foreach (DefinitionNode r in defaultRooms)
                        { 
                            string rKey = r.Get("sku");
                            if (rKey == roomKey)
                            {
                                nodesToShow.Add(item);
                                break;
                            }
                        }
                    }
                    else
                    {
                        nodesToShow.Add(item);
                    }                   
                }                      
            }
            else
            {
               //if there is no item with the key, maybe there is a currency with that key instead
                if (currencyDefinitions.ContainsKey(itemName[i]))
                {
                    item = currencyDefinitions[itemName[i]];
                }
                // Currency entries are added without any unlock check. A key found in neither
                // dictionary is skipped.
                if (item != null)
                {
                    nodesToShow.Add(item);
                }
            }
        }

        //in case of room packages check the sequenceContext variable
        if (currentCategory == CATEGORY_PACKS)    
        {
            // Collects every node whose sequenceContext is room_pack_1, in list order. The loop
            // below removes all of them except the last. Example: packs p1, p2, p3 with that
            // context leave only p3.
            List<DefinitionNode> packages = new List<DefinitionNode>();
            string context;
            string roomPackTwoSku = "room_pack_2";
            DefinitionNode roomPackTwoObject = null;   
            foreach (DefinitionNode p in nodesToShow)
            {
                context = p.Get("sequenceContext");
                if (context == "room_pack_1")
                {
                    packages.Add(p);
                }
                else if(context == roomPackTwoSku)
                {
                    // The node with sequenceContext room_pack_2 is remembered and then taken out
                    // of the list. If no such node was found, Remove finds nothing to remove.
                    roomPackTwoObject = p;
                }
            }
            //only the last package of the sequence stays in the list
            for (int i = 0; i < packages.Count - 1; i++)
            {
                nodesToShow.Remove(packages[i]);
            }

            if (roomPackTwoSku != null)
            {
                nodesToShow.Remove(roomPackTwoObject);
            }
        }

        //sort the rooms by their rating, the highest first
        for (int i = 0; i < nodesToShow.Count; i++)
        {
            // Selection-style pass. For each room at slot i, every later room with a higher
            // roomRating is swapped into slot i. Non-room entries keep their slots. Example:
            // ratings [2, 5, 3] become [5, 2, 3] and then [5, 3, 2]. int.Parse throws if a
            // roomRating is missing or not numeric.
            DefinitionNode node = nodesToShow[i];
            if (node.Get("type") == "room")
            {
                for (int j = i + 1; j < nodesToShow.Count; j++)
                {
                    if (i != j)
                    {
                        // Slot i is read again on each j, because a swap on an earlier j may have
                        // placed a different room there.
                        node = nodesToShow[i];
                        DefinitionNode roomOne = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", node.Get("useAction"));
                        DefinitionNode node2 = nodesToShow[j];
                        if (node2.Get("type") == "room")
                        {
                            DefinitionNode roomTwo = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", node2.Get("useAction"));
                            int ratingOne = int.Parse(roomOne.Get("roomRating"));
                            int ratingTw = int.Parse(roomTwo.Get("roomRating"));
                            if (ratingTw > ratingOne)
                            {
                                nodesToShow[i] = node2;
                                nodesToShow[j] = node;
                            }
                        }
                    }
                   
                }
            }
        }
        // ToArray builds a new array on each call, so the cached array and the returned array are
        // separate copies.
        itemsInTab[currentCategory] = nodesToShow.ToArray();
       
        return nodesToShow.ToArray();
    }

    #endregion


    #region Create and destroy Shop
    /// <summary>
    /// Creates a new item inside the shop panel.
    /// </summary>
    private GameObject CreateItem()
    {
        // The prefab is chosen from currentCategory at the moment of creation. Boxes must
        // therefore be rebuilt after the category changes, which OpenShopCategory does through
        // RemoveBoxes and CreateBoxes.
        GameObject itemGO;
        GameObject go = null;
        if (currentCategory == CATEGORY_CURRENCY)
        {
            go = currencyItemButtonPrefab;
        }
        else if (currentCategory == CATEGORY_PACKS)
        {
            go = packShopButtonPrefab;
        }
        else 
        {
            go = itemButton;
        }
        itemGO = NGUITools.AddChild(itemsContainer.gameObject, go);
        // Every box sends its clicks to OnClickBuyButton. RemoveBoxes detaches this handler before
        // destroying the box.
        UIEventListener.Get(itemGO).onClick += OnClickBuyButton;
        itemGO.tag = "ShopItemButton";
        return itemGO;
    }

    /// <summary>
    /// Removes all boxes from the shop.
    /// </summary>
    private void RemoveBoxes()
    {
        // Detaches each click handler before destroying the box, then empties the list so
        // CreateBoxes starts from zero.
        int count = itemBoxes.Count;
        if (count > 0)
        {
            for (int i = 0; i < count; i++)
            {
                UIEventListener.Get(itemBoxes[i]).onClick -= OnClickBuyButton;          
                NGUITools.Destroy(itemBoxes[i]);             
            }
            itemBoxes.Clear();
        }
    }

    /// <summary>
    /// A tab is shown when it has no "active" field, or when "active" reads as the integer 1 or as
    /// true.
    /// </summary>
    private bool HasToCreateTab(DefinitionNode def)
    {
        return (!def.Has("active") || (def.Has("active") && (def.GetAsInt("active", 0) == 1 || def.GetAsBool("active", false))));
    }

    /// <summary>
    /// Gets the categories to show.
    /// </summary>
    /// <returns>The shop categories.</returns>
    DefinitionNode[] GetShopCategories()
    {
        // Tab order follows the dictionary's enumeration order. OpenShopCategory calls this again
        // and indexes the result by a position found in categories, so both calls must give the
        // same filtered order.
        Dictionary<string, DefinitionNode> categoriesDefs = DefinitionsManager.Instance.GetDefinitions("shopCategories");
        List<DefinitionNode> list = new List<DefinitionNode>();
        DefinitionNode[] finalList;
        if (shopType == ShopType.Only_Currencies)
        {
            foreach (KeyValuePair<string, DefinitionNode> tab in categoriesDefs)
            {
                if (tab.Key == CATEGORY_CURRENCY)
                {
                    list.Add(tab.Value);
                }
            }
            finalList = list.ToArray();
        }
        else
        {
            foreach (KeyValuePair<string, DefinitionNode> tab in categoriesDefs)
            {
                if (HasToCreateTab(tab.Value))
                {
                    if (tab.Key == CATEGORY_PACKS)
                    {
                        // Side effect: when the packs tab is active, the shop opens on packs by
                        // default instead of currency.
                        DEFAULT_CATEGORY = CATEGORY_PACKS;
                    }
                    list.Add(tab.Value);
                }
            }
            finalList = list.ToArray();
        }
        return finalList;
    }

    /// <summary>
    /// Clones the tab prefab once per category under the prefab's own parent, fills categories and
    /// tabButtons, and sets each tab's depths and exclamation mark. It then destroys the template
    /// so it is never cloned again. tabsCreated keeps this from running twice.
    /// </summary>
    private void CreateTabs()
    {
        DefinitionNode[] list = GetShopCategories();
        int catSize = list.Length;
        int depthMargin = 5;
       
        tabButtons = new UIToggle[catSize];
        categories = new string[catSize];
        Transform gridParent = tabButtonPrefab.transform.parent;
        GameObject button;
        UILocalize localize;

        DefinitionNode def;
        UITabBehavior bh;
        for (int i = 0; i < catSize; i++)
        {
            button = NGUITools.AddChild(gridParent.gameObject, tabButtonPrefab);          
            def = list[i];
           
            localize = button.GetComponentInChildren<UILocalize>();
            if(localize != null)
            {
                localize.Key = def.Get("tidName");
            }
            categories[i] = def.Get("sku");
            tabButtons[i] = button.GetComponentInChildren<UIToggle>();
            //Have to update the prefab always to set it depth paramenters accordingly with the number of tabs in the list.           
            bh = button.GetComponent<UITabBehavior>();
            if (bh != null)
            {
                // Example with 4 tabs: tab 0 gets back depth 16 off and 21 on, and text depth 17
                // off and 22 on. Tab 3 gets back depth 13 off and 18 on. Earlier tabs draw over
                // later ones, and a selected tab rises by depthMargin.
                bh.backSettings.depthOff = 13 + catSize - 1 - i;
                bh.backSettings.depthOn = 13 + catSize - 1 - i + depthMargin;
                bh.textSettings.depthOff = 14 + catSize - 1 - i;//the text widget is always over the back widget of the tab so the depth has to be in increment of one
                bh.textSettings.depthOn = 14 + catSize - 1 - i + depthMargin;
                bh.ApplyBehavior();
            }

            string tabSku = def.Get("sku");
            if (tabSku != null)
            {
                // Only the attack, support and ship tabs keep an exclamation mark, each bound to
                // its own location. Any other tab hides its mark.
                ExclamationMarkController exclamationMark = button.GetComponentInChildren<ExclamationMarkController>();
                if (exclamationMark != null)
                {
                    //Set the proper location for every tab
                    if (tabSku.Equals (CATEGORY_ROOMS))
                    {
                        exclamationMark.location = ExclamationMarkController.ELocation.SHOP_TAB_ATTACK;
                    }
                    else if (tabSku.Equals(CATEGORY_ROOMS_DEFENSE))
                    {
                        exclamationMark.location = ExclamationMarkController.ELocation.SHOP_TAB_SUPPORT;
                    }
                    else if (tabSku.Equals (CATEGORY_SHIPS))
                    {
                        exclamationMark.location = ExclamationMarkController.ELocation.SHOP_TAB_SHIP;
                    }
                    else
                    {
                        exclamationMark.gameObject.SetActive(false);
                    }
                }
            }
        }

        Destroy(tabButtonPrefab);
        UIGrid grid = gridParent.GetComponent<UIGrid>();
        if (grid != null)
        {
            // Lays out the new tab buttons in the grid.
            grid.Reposition();
        }

        tabsCreated = true;
    }
    #endregion

    #region Shop methods
    /// <summary>
    /// A null category opens DEFAULT_CATEGORY. The category must be the sku of a created tab,
    /// because its index is used to read both the category list and tabButtons.
    /// </summary>
    public void OpenShopCategory(string category=null)
    {
        if (!tabsCreated)
        {
            CreateTabs();
        }    
        DefinitionNode[] list = GetShopCategories();
        if (category == null)
        {
            category = DEFAULT_CATEGORY;
        }    
        int selectCatPos = GetCategoryIndex(category);
        currentCategory = category;
        DefinitionNode def = list[selectCatPos];
        itemsLisInTab = def.Get("items");
        //set what type of room we are showing. By default it's showing any type of room
        if (currentCategory == CATEGORY_ROOMS)
        {
            roomTypeSelected = RoomData.ERoomCategory.ATTACK;
        }
        else if (currentCategory == CATEGORY_ROOMS_DEFENSE)
        {
            roomTypeSelected = RoomData.ERoomCategory.DEFENSE;
        }
        else
        {
            roomTypeSelected = RoomData.ERoomCategory.ANY;
        }

        // Grid shapes: currency is 1x5 (5 per page), packs 1x4 (4 per page), every other tab 2x3
        // (6 per page).
        if (currentCategory == CATEGORY_CURRENCY)
        {
            rows = 1;//different number of columns for the currency shop
            cols = 5;
        }
        else if (currentCategory == CATEGORY_PACKS)
        {
            rows = 1;
            cols = 4;
        }
        else
        {
            rows = 2;
            cols = 3;
        }
        itemsPerPage = rows * cols;
               
        // The order matters. CreateBoxes uses the new category and itemsPerPage.
        // CalculatePageWidth needs box 0 and the new cols. GetTabItems needs the page width for
        // layout.
        RemoveBoxes();
        CreateBoxes();
        CalculatePageWidth();        
        GetTabItems();

        //Here is when we begin and end the currency shop
        if (currentCategory == CATEGORY_CURRENCY)
        {
            // The primary store session is logged only when PrimaryStoreOpened returns true. Page
            // 0 then counts as visited. Every other tab marks the secondary store as opened.
            if (InstanceManager.MetricsManager.parameters.PrimaryStoreOpened())
            {
                InstanceManager.MetricsManager.ShopOpened();
                InstanceManager.MetricsManager.parameters.SetStorePageVisited(0);
            }
        }
        else
        {
            InstanceManager.MetricsManager.parameters.SecondaryStoreOpened();
        }
        
        // currentTabButton is set before the toggle is switched on. If the toggle's change
        // callback reaches CategoryTab, its equality check then stops the category from reopening.
        currentTabButton = tabButtons[selectCatPos];
        currentTabButton.value = true;
        //We tell the exclamation mark manager if the shop is visible so it doesn't hide any notification otherwise it does.
        //That's because the shop is a popup and the exclamation mark controller is not a child of that popup.
        ExclamationMarkController.shopIsVisible = true;
    }
    
    private void GetTabItems()
    {
        // Gets the filtered nodes and derives the page count. Example: 14 items at 6 per page give
        // ceil(2.33) = 3 pages, and 0 items give 0.
        itemsNodes = GetItemsNodesToShow();        
        int size = itemsNodes.Length;     
        
        totalPages = Mathf.CeilToInt((float)size / (float)itemsPerPage);        
        RefreshDots();
        // currentPage is reset to 0 before SetPage(0), so SetPage sees no change and skips its
        // refresh. The explicit RefreshItems call below fills the boxes.
        currentPage = 0;
        SetPage(0, currentCategory == CATEGORY_CURRENCY);
        RefreshItems();
    }

    /// <summary>
    /// isCurrencyTab is written only on calls with page 0. Drags that end on page 0 also reach this
    /// with the default false.
    /// </summary>
    public void SetPage(int page, bool _isCurrencyTab=false)
    {
        if (page == 0)
            isCurrencyTab = _isCurrencyTab;
              
        page = Mathf.Clamp(page, 0, totalPages - 1);
        // Items are re-laid only when the page changes. The spring always runs, so a short drag
        // snaps back to the current page.
        if (currentPage != page)
        {
            currentPage = page;
            RefreshItems();
        }
        SpringToPage();
        FocusOnNewPageCallBack(page);
    }

    private void SpringToPage()
    {
        // Target x is minus the page index times the page step. Example: pageWidth 869 and
        // pagesOffset 180 put page 2 at x = -2098.
        SpringPanel.Begin(scrollPanel.gameObject, Vector3.left * (currentPage * (pageWidth + pagesOffset)), 8);
    }

    /// <summary>
    /// Fills boxes for a three-page window that starts at the previous page (or page 0). Example: 6
    /// per page with currentPage 2 gives pageMultiplier 6 and nodeMultiplier 24, so items 6..23 go
    /// into boxes 0..17.
    /// </summary>
    private void RefreshItems()
    {
        Vector3 positionOffset = Vector3.zero; 

        int previousPage = currentPage - 1;
        if (previousPage < 0)
        {
            previousPage = 0;        
        }
        int pageMultiplier = itemsPerPage * previousPage;
        //We only take to page that the current one + the prev and the next
        int nodeMultiplier = pageMultiplier + itemsPerPage * 3;
        int totalItemsToShow = itemsNodes.Length;
        BoxCollider col = itemBoxes[0].GetComponent<BoxCollider>();
        float boxWidth = col.size.x;
        float boxHeight = col.size.y;
        float boxesMarginLeft = 40;
        // With one row this is 0. With two rows the first row moves up by half of (pageHeight -
        // boxHeight).
        float boxesMarginTop = (-pageHeight + boxHeight) / 2 * (rows - 1);

        float boxesColumnsWidth = boxWidth * cols;
        // The horizontal gap here also takes off the 40-unit left margin, so it is a little
        // smaller than the one CalculatePageWidth uses.
        float screenMargin = screenWidth - boxesMarginLeft - boxesColumnsWidth;
        float spaceBetweenBoxes = screenMargin / (cols + 1);
        float boxesColumnsHeight = boxHeight * rows;
        float screenMarginHeight = pageHeight - boxesColumnsHeight;
        float spaceBetweenBoxesHeight = screenMarginHeight / (rows + 1);
        float pageStartX = (-pageWidth  + boxesMarginLeft) / 2;
        
        {
            GameObject boxGameObject;
            int i = 0;
            for (i = pageMultiplier; i < totalItemsToShow && i < nodeMultiplier; i++)
            {
                DefinitionNode currentDefinitionNode = itemsNodes[i];

                boxGameObject = itemBoxes[i - pageMultiplier];
                boxGameObject.SetActive(true);
                RoomShopButton shopButtonComponent;
                PackShopButton packButtonComponent;
                if (currentCategory != CATEGORY_PACKS)
                {
                    shopButtonComponent = boxGameObject.GetComponent<RoomShopButton>();
                    shopButtonComponent.SetInfo(currentDefinitionNode);
                }
                else
                {
                    packButtonComponent = boxGameObject.GetComponent<PackShopButton>();
                    packButtonComponent.SetInfo(currentDefinitionNode);
                }
                
                int page = i / itemsPerPage;
                // Column is i % cols and page is i / itemsPerPage, so each box lands on its own
                // page. Example: boxWidth 200, pageWidth 869, gap 124.25, offset 180, item 7 at 6
                // per page gives page 1, column 1 and x = -414.5 + 100 + 324.25 + 1049 = 1058.75.
                positionOffset.x = pageStartX + boxWidth / 2 + (spaceBetweenBoxes + boxWidth) * (i % cols) + (pageWidth + pagesOffset) * page;
                positionOffset.y = boxesMarginTop + (spaceBetweenBoxesHeight + boxHeight) * ((i / cols) % rows);
                // The net effect negates y, so later rows go downward.
                positionOffset.y = pageHeight - positionOffset.y - pageHeight;
                boxGameObject.transform.localPosition = positionOffset;
           
                // Only items on the current page are removed from the new-item markers, after a
                // delay.
                if (i >= currentPage * itemsPerPage && i< (currentPage + 1) * itemsPerPage)       
                    InstanceManager.ShopManager.exclamationMark.RemoveItemAfterDelay(currentDefinitionNode.Get("useAction")); 
            }       
        }
        // Example: 14 items on page 0 give pageMultiplier 0, so boxes 14..17 are hidden.
        int boxesCount = itemBoxes.Count;
        // The loop starts at the first box past the filled range. It hides the boxes
        // left over when the three-page window is not full.
        for (int i = Mathf.Max(0, totalItemsToShow - pageMultiplier); i < boxesCount; i++)
        {
            itemBoxes[i].SetActive(false);            
        }
    }

    private void OnDragFinished()
    {
        // Positive momentum (dragging right) moves back a page and negative momentum moves
        // forward. Near-zero momentum snaps to the page nearest the panel's position.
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
            SetPage(GetPageFromPosition());
        }

        // On the currency tab, a scroll that ends past page 0 is reported to metrics.
        if (isCurrencyTab && currentPage > 0)
        {
            InstanceManager.MetricsManager.parameters.PrimaryStore_scrollDone();
        }
    }

    private int GetPageFromPosition()
    {
        // The integer page step is used, so the half step below is also an integer division.
        int pageWidth = (int)(this.pageWidth + pagesOffset);
        // Adding half a step rounds to the nearest page. Example: step 1049 at x = -1600 gives
        // (1600 + 524) / 1049 = 2.02, so page 2. At x = -400 it gives 0.88, so page 0.
        int v = (int)(-(scrollPanel.transform.localPosition.x - (pageWidth / 2)) / pageWidth);

        v = Mathf.Clamp(v, 0, totalPages - 1);

        return v;
    }

    /// <summary>
    /// Returns the position of value in categories, or -1 when no tab has that sku.
    /// </summary>
    private int GetCategoryIndex(string value)
    {
        int i = 0;
        foreach (string cat in categories)
        {           
            if (cat == value)
            {                
                return i;
            }
            i++;
        }
        return -1;
    }


    /// <summary>
    /// Steps in order: ignore clicks while another action runs; ignore locked rooms; show room info
    /// for rooms; show ship info for ships; otherwise buy. The room and ship paths keep
    /// actionIsInProgress set until the info popup closes. The buy path hands onCloseInfo to the
    /// shop manager so the flag clears when buying ends.
    /// </summary>
    private void OnClickBuyButton(GameObject button)
    {
        if (actionIsInProgress)
        {
            return;
        }
        actionIsInProgress = true;
        string sku;
        string type;
        if (currentCategory == CATEGORY_PACKS)
        {
            // GetComponentInParent searches the clicked object and then its parents for the button
            // component.
            PackShopButton component = button.GetComponentInParent<PackShopButton>();
            sku = component.Definition.Get("sku");
            type = component.Definition.Get("type");
        }
        else
        {
            RoomShopButton component = button.GetComponentInParent<RoomShopButton>();
            sku = component.Definition.Get("sku");
            type = component.Definition.Get("type");
        }
       
        if(!InstanceManager.MyUserData.IsItemUnlocked(sku) && type=="room")
        {
            //we don't show the pop up info for rooms that are not unlocked yet
            actionIsInProgress = false;
            return;
        }

        if (type == "room")
        {
            //this is a room so we need to show the info for the room
            OnClickInfoButton(button);
            return;
        }

        if (type== "ship")
        {
            RoomShopButton component = button.GetComponentInParent<RoomShopButton>();
            if (component != null)
            {
                DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", component.Definition.Get("sku"));
                if (item != null)
                {
                    ShipData shipSelected = ShipData.GetShipDataBySku(item.Get("useAction"));

                    infoPopup = InstanceManager.PopupManager.OpenPopupInfoShip(shipSelected);
                    if (infoPopup != null)
                    {
                        infoPopup.onClosed += new OnClosed(onCloseInfo);
                    }
                }
            }
            return;
        }

        // In the tutorial, clicking a room pack at the info-button step logs the funnel steps,
        // saves the tutorial as finished and closes the shop. The purchase below still runs.
        if(type == "roomPack" && tutorialStep == ETutorialStep.ClickOnRoomInfoBtn)
        {
            InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickInfoBuyRoom, null, TutorialFunnel.EChapter.None);
            InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.BuyRoom, null, TutorialFunnel.EChapter.None);
            InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);

            SetTutorialStep(ETutorialStep.BuyRoom);
            Close(false);
        }

        InstanceManager.ShopManager.OnFinishBuyProcess = onCloseInfo;
        InstanceManager.ShopManager.BuyItem(sku, true, false);

    }    

    /// <summary>
    /// Closes the current info popup if one is open. onCloseInfo then clears the reference through
    /// the popup's close event.
    /// </summary>
    public void CloseInfoPopup() {
        if (infoPopup != null) {
            infoPopup.Close(false);
        }
    }

    /// <summary>
    /// Serves both as a popup's onClosed handler and as the shop manager's finish callback, so p
    /// may be null. Either way it frees the click guard.
    /// </summary>
    private void onCloseInfo(Popup p) {
        infoPopup = null;
        actionIsInProgress = false;
        if (p != null) {
            p.onClosed -= onCloseInfo;
        }
    }

    /// <summary>
    /// Clicks during the focus animation are ignored. A click at the info-button step moves the
    /// tutorial to BuyRoom before the popup opens, so CreatePopInfoRoom then starts the popup's buy
    /// tutorial.
    /// </summary>
    private void OnClickInfoButton(GameObject button)
    {
        if(tutorialStep == ETutorialStep.ShowFocusOnRoomInfoBtn)
        {
            return;
        }

        if(tutorialStep == ETutorialStep.ClickOnRoomInfoBtn)
        {
            SetTutorialStep(ETutorialStep.BuyRoom);
        }

        RoomShopButton roomButton = button.GetComponentInParent<RoomShopButton>();
        if (roomButton != null)
        {
            CreatePopInfoRoom(roomButton.roomData, button);
        }

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickInfoBuyRoom, null, TutorialFunnel.EChapter.None);
    }

    /// <summary>
    /// Opens the room info popup with the shop as its origin and remembers it so CloseInfoPopup can
    /// reach it. In the BuyRoom step, the popup is asked to play its buy tutorial and to report
    /// back through OnTutorialStepDone.
    /// </summary>
    public void CreatePopInfoRoom(RoomData roomData, GameObject boxOrigin)
    {
        PopInfoRoom popup = InstanceManager.PopupManager.OpenPopupInfoRoom(roomData, HangarSellRoom.EOrigin.Shop, boxOrigin, null, false);
        infoPopup = popup;
        if (popup != null)
        {
            popup.onClosed += this.onCloseInfo;
            if (tutorialStep == ETutorialStep.BuyRoom)
            {
                popup.PlayTutorialBuyRoom(this.OnTutorialStepDone);
            }
        }
    }

    /// <summary>
    /// With a tutorial pending, the focus step starts now that the shop is fully open. Otherwise
    /// the main camera is turned off while the shop covers the screen, and OnCloseShop turns it
    /// back on.
    /// </summary>
    protected override void OnOpenAnimationDone()
    {
        if(tutorialStep == ETutorialStep.WaitingForTheShopToBeOpen)
        {
            SetTutorialStep(ETutorialStep.ShowFocusOnRoomInfoBtn);
        }
        else
        {
            camera3D = Camera.main;
            if (camera3D != null)
            {
                camera3D.enabled = false;
            }
        }

        SetTabsPosition(screenWidth);
        base.OnOpenAnimationDone();
    }

    #endregion

    #region Category
    /// <summary>
    /// Category tab click method.
    /// </summary>
    public void CategoryTab()
    {
        // Toggles also fire when switching off. Only the newly checked toggle, and only if it
        // differs from the current tab, opens a category.
        if (!UIToggle.current.value)
        {
            return;
        }
        int size = tabButtons.Length;
        bool found = false;
        for (int i = 0; i < size && !found; i++)
        {
            if (tabButtons[i] == UIToggle.current && currentTabButton != UIToggle.current)
            {                
                currentTabButton = UIToggle.current;
                found = true;
                currentCategory = GetTabCategory(currentTabButton);                
                OpenShopCategory(currentCategory);

                InstanceManager.AudioManager.PlayClip("sfx/Click_B");
            }
        }
    }
    /// <summary>
    /// Gets the category from the category button
    /// </summary>
    /// <returns>The tab category.</returns>
    /// <param name="button">Button.</param>
    private string GetTabCategory(UIToggle button)
    {
        // Maps a toggle back to its category sku through the shared index. It returns null for a
        // toggle that is not in tabButtons.
        int size = tabButtons.Length;
        UIToggle tab;
        for (int i = 0; i < size; i++)
        {
            tab = tabButtons[i];          
            if (tab == button)
            {                
                return categories [i];
            }
        }

        return null;
    }

    #endregion

    #region Fastripp
    private void FocusOnNewPageCallBack(int pageNumber)
    {
        // Only the currency tab records each page it focuses.
        if (currentCategory == CATEGORY_CURRENCY)
        {
            InstanceManager.MetricsManager.parameters.SetStorePageVisited(pageNumber);
        }
    }

    #endregion

    #region Tutorial
    /// <summary>
    /// The scroll panel is disabled so pages cannot be dragged while the tutorial runs.
    /// </summary>
    private void StartTutorial()
    {
        if(scrollPanel != null)
        {
            scrollPanel.enabled = false;
        }        
        SetTutorialStep(ETutorialStep.WaitingForTheShopToBeOpen);
    }

    public bool IsPlayingTutorial()
    {
        return tutorialStep != ETutorialStep.None;
    }

    /// <summary>
    /// Scans boxes in list order and returns the first one whose definition sku matches the
    /// tutorial sku in the shop settings. It reads the component that matches the current
    /// category's box type, and returns null when nothing matches.
    /// </summary>
    private GameObject GetRoomShopButtonToClickOnTutorial()
    {
        if(itemBoxes != null && itemBoxes.Count > 0)
        {
            RulesManager rulesMgr = RulesManager.Instance;
            string sku = rulesMgr.GetSettingsShopTutorialItemSku();
            for(int i = 0; i < itemBoxes.Count; i++)
            {
                GameObject gameObject = itemBoxes[i];
                if(gameObject != null)
                {
                    if (currentCategory != CATEGORY_PACKS)
                    {
                        RoomShopButton roomButton = gameObject.GetComponent<RoomShopButton>();
                        if (roomButton.Definition != null && rulesMgr.GetSku(roomButton.Definition) == sku)
                        {
                            return gameObject;
                        }
                    }
                    else
                    {
                        PackShopButton packButton = gameObject.GetComponent<PackShopButton>();
                        if (packButton.Definition != null && rulesMgr.GetSku(packButton.Definition) == sku)
                        {
                            return gameObject;
                        }
                    }                 
                }
            }
        }
        return null;
    }

    /// <summary>
    /// First undoes what the outgoing step set up (curtain, per-object unlocks, arrow, or the UI
    /// lock). It then stores the new step, resets the timer to 0, and applies the new step's setup.
    /// </summary>
    private void SetTutorialStep(ETutorialStep _value)
    {
        UISceneController sceneCtrl = UISceneController.Instance;

        switch (tutorialStep)
        {
            case ETutorialStep.ClickOnRoomInfoBtn:
                sceneCtrl.HideTutorialCurtain();
                sceneCtrl.UndoUnlockAllGOs();
                sceneCtrl.HideTutorialArrow();
                break;

            case ETutorialStep.ClickOnCloseBtn:
                sceneCtrl.UnlockUI();
                break;
        }

        tutorialStep = _value;
        tutorialTimer = 0;

        switch (tutorialStep)
        {
            case ETutorialStep.ShowFocusOnRoomInfoBtn:
                {
                    // The focus animation and the countdown to the next step both use this 1.5 s.
                    tutorialTimer = 1.5f;
                    GameObject roomButtonToClickOnTutorial = GetRoomShopButtonToClickOnTutorial();
                    if (roomButtonToClickOnTutorial == null)
                    {
                        string sku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
                        Debug.LogError("ERROR: Item with sku " + sku + " needed for shop tutorial not found");
                    }
                    else
                    {
                        sceneCtrl.ShowTutorialCurtain();
                        sceneCtrl.LockUI();
                        // Default focus sizes are 180 and 180. The room-packages tutorial type
                        // uses 140 and 310.
                        float blackCircleBorderSize = 180f;
                        float zoomScale = 180;
                        if(RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.RoomsPackages)
                        {
                            blackCircleBorderSize = 140f;
                            zoomScale = 310f;
                        }
                        sceneCtrl.ShowTutorialFocusInWorldPos(roomButtonToClickOnTutorial.transform.position, blackCircleBorderSize, zoomScale, tutorialTimer);
                    }
                }
                break;

            case ETutorialStep.ClickOnRoomInfoBtn:
                {
                    GameObject roomButtonToClickOnTutorial = GetRoomShopButtonToClickOnTutorial();
                    if (roomButtonToClickOnTutorial == null)
                    {
                        string sku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
                        Debug.LogError("ERROR: Item with sku " + sku + " needed for shop tutorial not found");
                    }
                    else
                    {
                        // Only the target box is unlocked, and the arrow points at it, using the
                        // button's arrow anchor when it has one.
                        sceneCtrl.UnlockGO(roomButtonToClickOnTutorial, false);
                        sceneCtrl.ShowTutorialArrow();
                        Transform arrowAnchorTransf = null;
                        VALLARAButton rsrBtn = roomButtonToClickOnTutorial.GetComponent<VALLARAButton>();
                        if (rsrBtn != null)
                        {
                            arrowAnchorTransf = rsrBtn.arrowAnchor;
                        }
                        sceneCtrl.SetTutorialArrowAtWorldPosition(roomButtonToClickOnTutorial.transform.position, arrowAnchorTransf, true);
                    }
                }
                break;
            case ETutorialStep.WaitForFastNotificationToBeDone:
                // The UI stays locked for 3 s before the close step.
                tutorialTimer = 3f;
                sceneCtrl.LockUI();
                break;
            case ETutorialStep.ClickOnCloseBtn:
                // OnCloseClicked(null) sets the step back to None, which runs the UnlockUI exit
                // above, and then calls OnCloseShop.
                Close(false);
                OnCloseClicked(null);
                break;
        }
    }

    /// <summary>
    /// Called by the room info popup when its buy tutorial finishes. It acts only in the BuyRoom
    /// step: it starts the timed wait and saves the tutorial as finished.
    /// </summary>
    void OnTutorialStepDone()
    {
        switch(tutorialStep)
        {
            case ETutorialStep.BuyRoom:
                SetTutorialStep(ETutorialStep.WaitForFastNotificationToBeDone);
                InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
                break;
        }
    }

    /// <summary>
    /// pressed is true only on the frame the timer crosses zero. The timer is then held at 0, so
    /// each timed step advances once. Example: after 1.5 s in the focus step, the tutorial moves to
    /// ClickOnRoomInfoBtn.
    /// </summary>
    private void TutorialUpdate()
    {
        if (tutorialStep != ETutorialStep.None)
        {
            bool pressed = false;
            if (tutorialTimer > 0f)
            {
                tutorialTimer -= Time.deltaTime;
                if (tutorialTimer <= 0f)
                {
                    tutorialTimer = 0f;
                    pressed = true;
                }
            }
            switch (tutorialStep)
            {
                case ETutorialStep.WaitForFastNotificationToBeDone:
                    if (pressed)
                    {
                        SetTutorialStep(ETutorialStep.ClickOnCloseBtn);
                    }
                    break;
                
                case ETutorialStep.ShowFocusOnRoomInfoBtn:
                    if (pressed)
                    {
                        SetTutorialStep(ETutorialStep.ClickOnRoomInfoBtn);
                    }
                    break;
            }
        }
    }
    #endregion
    
}
