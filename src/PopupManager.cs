/*
 * Tracks the game's open popups and keeps them layered on screen. Popups enter through
 * EnqueuePopup, usually from one of the Open* helpers that fetch an instance from
 * InstanceManager.PopupFactory and configure it. Opening adds the popup to openedPopups,
 * dispatches a PopupOpen event and bumps popupCount. When EventManager reports PopupClosed, the
 * popup is hidden or destroyed and removed again. openedPopups is kept in opening order, so its
 * last entry is the topmost popup; back-button handling and depth sorting rely on that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupManager : EventListener 
{
	/// <summary>
	/// One event object shared by every PopupOpen dispatch; its fields are overwritten before each
	/// DispatchEvent, so listeners should not keep it.
	/// </summary>
	static PopupEvent popupEvent;

	/// <summary>
	/// Kept separately from openedPopups: SortPopupsByDepth drops dead entries from the list
	/// without touching this counter, so the two can differ.
	/// </summary>
	public int popupCount;
    
    /// <summary>
    /// Opening order, with the newest popup last.
    /// </summary>
    private List<Popup> openedPopups;

    /// <summary>
    /// Local z of the last popup placed by SortPopupsByDepth.
    /// </summary>
    public float lastPopupDepth;


    // ------------------ Public --------------------

    public PopupManager()
    {        
        // Add Listeners
        EventManager.Instance.AddEventListener(EventManager.EventName.PopupClosed, this);
        // Registration above happens before the list exists, so a PopupClosed arriving in between
        // would hit a null list.
        openedPopups = new List<Popup>();
    }
    
    /// <summary>
    /// Once this runs, openedPopups is null and any method that reads it throws, so nothing else on
    /// this manager may be called afterwards.
    /// </summary>
    public void Destroy()
    {
        if (EventManager.Instance != null)
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupClosed, this);

        openedPopups = null;
    }

    /// <summary>
    /// In-scene popups are reused objects that sit inactive while closed, so they are switched on
    /// here; factory-instantiated ones are already live.
    /// </summary>
    private void OpenPopup(Popup _popup)
    {
        if (popupEvent == null)
        {
            popupEvent = new PopupEvent();
        }

        if(_popup != null && _popup.GetCreationMode() == Popup.ECreationMode.InScene)
        {
            _popup.gameObject.SetActive(true);
        }

        popupEvent.type = EventManager.EventName.PopupOpen;
        popupEvent.popup = _popup;
        // The popup is listed before the event goes out, so PopupOpen listeners already see it as
        // the last popup.
        openedPopups.Add(_popup);

        EventManager.Instance.DispatchEvent(popupEvent);

        popupCount++;

    }

    /// <summary>
    /// Stacks popups by opening order. Each live popup gets z = -50 - 100*layer, so the first sits
    /// at -50 and the second at -150. Its NGUI panels, sorted with UIPanel.CompareFunc, get
    /// consecutive depths starting at max(running depth, GetMinDepth()). Example: popup A has min
    /// depth 10 and three panels, which get 10, 11 and 12. Popup B has min depth 5, so its panels
    /// start at 13 and stay above A.
    /// </summary>
    public void SortPopupsByDepth()
    {
        int layer = 0;
        Vector3 newPosition;
        List<Popup> delList = new List<Popup>();
        int lastD = 0;
        foreach(Popup pop in openedPopups)
        {
            // Unity's == reports destroyed popups as null too; they are only collected here
            // because removing from the list inside the foreach would throw.
            if(pop == null)
            {
                delList.Add(pop);
                continue;
            }
            else
            {
                newPosition = pop.transform.localPosition;
                newPosition.z = -50 + -100 * layer;
                lastPopupDepth = newPosition.z;
                pop.transform.localPosition = newPosition;
                layer++;
                
                List<UIPanel> panelList = new List<UIPanel>(pop.GetComponentsInChildren<UIPanel>(true));

                panelList.Sort(UIPanel.CompareFunc);
                
                lastD = Mathf.Max(lastD, pop.GetMinDepth());

                for(int j = 0; j < panelList.Count; ++j)
                {
                    panelList[j].depth = lastD;
                    lastD++;
                }
            }
        }

        foreach(Popup d in delList)
            openedPopups.Remove(d);

        UISceneController.Instance.RefreshPopupsCurtainTop();
    }

    public void EnqueuePopup(Popup _popup)
    {
        OpenPopup(_popup);
    }

    /// <summary>
    /// PopupClosed is the only event registered, so only that case is handled.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {  
        PopupEvent popupEvent = _ev as PopupEvent;
        Popup popup = popupEvent.popup;

        switch(_type)
        {
            case EventManager.EventName.PopupClosed:
                    {
                        switch(popup.GetCreationMode())
                        {
                            case Popup.ECreationMode.InScene:
                                popup.gameObject.SetActive(false);
                                break;

                            case Popup.ECreationMode.Instantiated:
                                UnityEngine.Object.Destroy (popup.gameObject);
                                break;
                        }

                        // Clamped at zero so a close that was never opened through this manager
                        // cannot drive the count negative.
                        popupCount--;
                        if(popupCount < 0)
                        {
                            Debug.LogWarning("More popups closed than opened. Popup.Open() has probably been called directly.");
                            popupCount = 0;
                        }
                        
                        if(openedPopups.Contains(popup)) 
                            openedPopups.Remove(popup);
                        
                        break;
                    }
        }
    }

	public void OnBackPressed()
	{
		Popup popup = GetLastPopup ();
        if(popup != null)
        {
            popup.OnBackPressed();
        }
	}

    /// <summary>
    /// Returns the newest popup, or null when none is open; OnBackPressed sends the back button
    /// only to this one.
    /// </summary>
    public Popup GetLastPopup()
    {
        if(openedPopups.Count > 0)
        {
		    return openedPopups[openedPopups.Count - 1];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Highest depth among the top popup's active UIPanels, with a floor of 5; returns 5 when no
    /// popup is open or its panels are shallower.
    /// </summary>
    public int GetLastPopupDepth()
    {
        int d = 5;
        Popup pop = GetLastPopup();
        if(pop != null)
        {
            UIPanel[] p = pop.GetComponentsInChildren<UIPanel>();

            for(int i = 0; i < p.Length; i++)
            {
                d = Mathf.Max(d, p[i].depth);
            }
        }

        return d;
    }

    public Popup GetPopupInfoRoomIsOpened()
    {
        foreach (Popup open in openedPopups)
        {
            if (open is PopInfoRoom)
            {
                return open;
            }
        }

        return null;
    }

    public Popup GetPopupPauseIsOpened()
    {
        foreach (Popup open in openedPopups)
        {
            if (open is SettingsUI)
            {
                return open;
            }
        }

        return null;
    }

	/// <summary>
	/// Only one room-info popup at a time: when one is already listed this returns null and opens
	/// nothing.
	/// </summary>
	public PopInfoRoom OpenPopupInfoRoom(RoomData rd, HangarSellRoom.EOrigin origin, GameObject boxOrigin = null, EditShipUI editShipUI = null, bool goToUpgrade = false)
	{
        var open = GetPopupInfoRoomIsOpened() as PopInfoRoom;
        if (open == null)
        {
            PopInfoRoom _popupRoom = InstanceManager.PopupFactory.GetPopupInfoRoom();

            _popupRoom.SetRoom(rd);
            _popupRoom.SetOrigin(origin);
            _popupRoom.SetBoxOrigin(boxOrigin);
            _popupRoom.SetEditShipUI(editShipUI);

            // The upgrade view is switched on before the popup is enqueued, so it opens already
            // showing it.
            if (goToUpgrade == true)
            {
                _popupRoom.OnUpgradeButton();
            }


            EnqueuePopup(_popupRoom);

            return _popupRoom;
        }

        return null;
	}


    public PopupInfoShip OpenPopupInfoShip(ShipData sd)
    {
        PopupInfoShip _popupshopShipInfo = InstanceManager.PopupFactory.GetPopupInfoShip();
        
        _popupshopShipInfo.SetShipInfo(sd);
        
        EnqueuePopup(_popupshopShipInfo);

        return _popupshopShipInfo;
    }

    public int GetPopupsCount()
    {
        return openedPopups.Count;
    }

    public ShopUI GetShopOpened()
    {
        foreach (Popup open in openedPopups)
        {
            if (open is ShopUI)
            {
                return open as ShopUI;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the shop that is already open if there is one. In that case category, type and
    /// tutorial arguments are ignored.
    /// </summary>
    public ShopUI OpenShop(string category = "shop_category_1", ShopUI.ShopType shopType = ShopUI.ShopType.Whole, bool playTutorial = false)
    {
        ShopUI shop = GetShopOpened();

        if (shop == null)
        {
            shop = InstanceManager.PopupFactory.GetShop();
            // Instantiated mode makes the PopupClosed handler destroy this shop instead of just
            // deactivating it.
            shop.SetCreationMode(Popup.ECreationMode.Instantiated);
            shop.Init(playTutorial);
            
            shop.shopType = shopType;
            shop.OpenShopCategory(category);


            EnqueuePopup(shop);
        }

        return shop;

    }

    public void OpenInviteFriendsPopup()
    {
        PopupFriends popup = InstanceManager.PopupFactory.GetPopupInviteFriends();
        EnqueuePopup(popup);
    }

    public void OpenPopupCredits()
    {
        PopupCredits popup = InstanceManager.PopupFactory.GetPopupCredits();
        EnqueuePopup(popup);
    }

    public void OpenPopupProfile()
    {
        PopupProfile popup = InstanceManager.PopupFactory.GetPopupProfile();
        EnqueuePopup(popup);
    }

    public void OpenPopupInfoLeagues()
    {
        PopupInfoLeagues popup = InstanceManager.PopupFactory.GetPopupInfoLeagues();
        EnqueuePopup(popup);
    }

    public void OpenStarterPackPopup()
    {
        Popup popup = InstanceManager.PopupFactory.GetPopup("PopupStarterPack");
        EnqueuePopup(popup);
    }

}
