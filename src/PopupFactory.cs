/*
 * Builds popup instances from prefabs stored in Resources under "Prefabs/Popups/" and sets up the
 * shared message, notification and confirmation popups. GetPopupPrefab loads a prefab by name,
 * GetPopup instantiates it and marks its Popup component as Instantiated, and the typed getters
 * cast that result. The Get* methods only build a popup and leave enqueuing to the caller, while
 * the Show* and Open* helpers also fill it in and pass it to InstanceManager.PopupManager. The
 * message and notification helpers switch the scene cameras off first and set onClosed to
 * OnCloseBackPopup, which switches them back on when the popup closes. An async path loads the
 * prefab in a coroutine and hands the popup to a Callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Reprsents all types of popups that can be generated
/// </summary>
public class PopupFactory
{
    /// <summary>
    /// Receives the popup built by GetPopupPrefabAsync; it gets null when the prefab could not be
    /// loaded.
    /// </summary>
    public delegate void Callback(Popup popup);
    /// <summary>
    /// Instantiate the prefab and set the correct variables
    /// </summary>
    /// <param name="_prefab"></param>
	Popup GetPopup(GameObject _prefab)
	{
        // Stays null when the prefab is null, so a missing prefab (already logged by
        // GetPopupPrefab) yields null for every getter instead of an exception here.
        Popup l_popup = null;

        if (_prefab != null)
        {
            GameObject l_popupInstance = UnityEngine.Object.Instantiate(_prefab) as GameObject;

            if (l_popupInstance != null)
            {
                l_popup = l_popupInstance.GetComponent<Popup>();
                l_popup.SetCreationMode(Popup.ECreationMode.Instantiated);
            }
        }

        return l_popup;
	}

	/// <summary>
	/// Each typed getter uses "as", so a prefab whose Popup component is not of the requested type
	/// returns null rather than throwing.
	/// </summary>
	public PopupMessage GetPopupMessage()
	{
		GameObject l_prefab = GetPopupPrefab("PopupMessage");

		return GetPopup(l_prefab) as PopupMessage;
	}

    public PopupMessage GetPopupMessageShort()
    {
        GameObject l_prefab = GetPopupPrefab("PopupMessageShort");

        return GetPopup(l_prefab) as PopupMessage;
    }
	
	public PopupMessage GetPopupUnboltDone()
	{
		GameObject l_prefab = GetPopupPrefab("PopupUnboltDone");
		
		return GetPopup(l_prefab) as PopupMessage;
	}
	
	public PopupCredits GetPopupCredits()
	{
		GameObject l_prefab = GetPopupPrefab("PopupCredits");
		
		return GetPopup(l_prefab) as PopupCredits;
	}

	public PopupBuyPC GetPopupBuyPC()
	{
		GameObject l_prefab = GetPopupPrefab("PopupBuyPC");
		
		return GetPopup(l_prefab) as PopupBuyPC;
	}

	public PopupBuySC GetPopupBuySC()
	{
		GameObject l_prefab = GetPopupPrefab("PopupBuySC");
		
		return GetPopup(l_prefab) as PopupBuySC;
	}

    /// <summary>
    /// Loads the PopupBuyResources prefab but returns it as PopupBuySC, so that prefab's component
    /// must be a PopupBuySC or derive from it, or the result is null.
    /// </summary>
    public PopupBuySC GetPopupBuySCAndResources()
    {
        GameObject l_prefab = GetPopupPrefab("PopupBuyResources");

        return GetPopup(l_prefab) as PopupBuySC;
    }

    public ShopUI GetShop()
    {
        GameObject l_prefab = GetPopupPrefab("ShopUI");
        return GetPopup(l_prefab) as ShopUI;
    }

    public SettingsUI GetSettings()
    {
        GameObject l_prefab = GetPopupPrefab("SettingsUI");
        return GetPopup(l_prefab) as SettingsUI;
    }
    /// <summary>
    /// The prefab is named FadePopup and the shipview prefab is typed as PopupInstant; the string
    /// must match the asset name, not the class name.
    /// </summary>
    public PopupFade GetFadePopup()
    {
        GameObject l_prefab = GetPopupPrefab("FadePopup");
        return GetPopup(l_prefab) as PopupFade;
    }
    public PopupInstant GetShipViewPopup()
    {
        GameObject l_prefab = GetPopupPrefab("ShipViewPopup");
        return GetPopup(l_prefab) as PopupInstant;
    }

    public NotificationsUI GetNotifications()
    {
        GameObject l_prefab = GetPopupPrefab("NotificationsUI");
        return GetPopup(l_prefab) as NotificationsUI;
    }

    public LanguagesUI GetLanguages()
    {
        GameObject l_prefab = GetPopupPrefab("LanguagesUI");
        return GetPopup(l_prefab) as LanguagesUI;
    }

    public LinkDevicesUI GetLinkDevices()
    {
        GameObject l_prefab = GetPopupPrefab("LinkDevicesUI");
        return GetPopup(l_prefab) as LinkDevicesUI;
    }

    public PopupWelcomeUI GetWelcome()
    {
        GameObject l_prefab = GetPopupPrefab("PopupWelcome");
        return GetPopup(l_prefab) as PopupWelcomeUI;
    }

    public PopupTeaserUI GetPopupTeaser()
    {
        GameObject l_prefab = GetPopupPrefab("PopupTeaser");
        return GetPopup(l_prefab) as PopupTeaserUI;
    }

	public PopupFriends GetPopupInviteFriends()
	{
		GameObject __prefab = GetPopupPrefab("PopupFriends");
		return GetPopup(__prefab) as PopupFriends;
	}

    /// <summary>
    /// Prefab name PopInfoShip differs from the class name PopupInfoShip; renaming either side
    /// breaks the lookup.
    /// </summary>
    public PopupInfoShip GetPopupInfoShip()
    {
        GameObject __prefab = GetPopupPrefab("PopInfoShip");
        return GetPopup(__prefab) as PopupInfoShip;
    }

    public PopupProfile GetPopupProfile()
    {
        GameObject __prefab = GetPopupPrefab("PopupProfile");
        return GetPopup(__prefab) as PopupProfile;
    }

    public PopupInfoLeagues GetPopupInfoLeagues()
    {
        GameObject __prefab = GetPopupPrefab("PopInfoLeagues");
        return GetPopup(__prefab) as PopupInfoLeagues;
    }

    public PopupRepairShip GetPopupRepairShip()
    {
        GameObject __prefab = GetPopupPrefab("PopupRepairShip");
        return GetPopup(__prefab) as PopupRepairShip;
    }

    /// <summary>
    /// Open a notification in the same way that _back key_ open _alertMessage_
    /// </summary>
    public void ShowActionNeededPopup()
    {
        // Cameras go off here and come back through OnCloseBackPopup, which ShowNotificationPopup
        // binds as the popup's onClosed.
        UISceneController.Instance.SwitchCameras(false);

        InstanceManager.PopupFactory.ShowNotificationPopup
        (
            Localization.Get("TID_UI_POPUP_BACK_BUTTON_MAKE_CHOICE_NAME"),
            Localization.Get("TID_UI_POPUP_BACK_BUTTON_MAKE_CHOICE_DESC"),
            null, OnCloseBackPopup
        );
    }

    /// <summary>
    /// Runs as an onClosed callback, so it checks that UISceneController.Instance still exists
    /// before switching the cameras back on.
    /// </summary>
    public void OnCloseBackPopup(Popup p)
    {
        // Re activate scene cameras
        if (UISceneController.Instance != null)
            UISceneController.Instance.SwitchCameras(true);
    }

    public PopupMessage ShowConfirmationPopupPayShort
    (
        string title,
        string body,
        string yes,
        string no,
        Transaction tr,
        PopupMessage.ResponseYes onResponseYes = null,
        PopupMessage.ResponseNo onResponseNo = null,
        GameObject goToTween = null,
        bool showOnTopOfEverything = false
    )
    {
        // Switches scene cameras off; the onClosed binding below turns them back on when this
        // popup closes.
        UISceneController.Instance.SwitchCameras(false);

        PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessageShort();

        popup = __ShowConfirmationPopup
        (
            popup,
            title,
            body,
            yes,
            no,
            onResponseYes,
            onResponseNo,
            goToTween,
            showOnTopOfEverything
        );
        // Set after __ShowConfirmationPopup, which does not touch onClosed, so closing restores
        // the cameras switched off above.
        popup.onClosed = OnCloseBackPopup;

        // Replaces the yes/no setup made by __ShowConfirmationPopup with a single price button
        // plus close button; the popup is already enqueued at this point, so these changes apply
        // to the queued instance.
        popup.yesButton.SetActive(false);
        popup.noButton.SetActive(false);
        popup.pcButton.SetActive(true);
        popup.closeButton.SetActive(true);

        // Expects pcButton to have a child named "text" holding a UILabel, which itself has a
        // child "icon" with a UISprite; a different hierarchy throws here.
        UILabel lbl = popup.pcButton.transform.FindChild("text").GetComponent<UILabel>();
        UISprite currency = lbl.transform.FindChild("icon").GetComponent<UISprite>();

        long currencyQtt = 0;

        // Soft currency wins when both amounts are nonzero, and only it changes the icon sprite;
        // for premium the prefab's sprite stays. If both are zero the label reads "0".
        if (tr.GetOriginalSoftCurrency() != 0)
        {
            currency.spriteName = "icon_coins";
            // Abs shows the amount unsigned, so a soft amount of -150 gives sprite "icon_coins"
            // and label "150".
            currencyQtt = (long)Mathf.Abs(tr.GetOriginalSoftCurrency());
        }
        else if (tr.GetOriginalPremiumCurrency() != 0)
        {
            currencyQtt = (long)Mathf.Abs(tr.GetOriginalPremiumCurrency());
        }

        lbl.text = currencyQtt.ToString();

        return popup;
    }

	public PopupMessage ShowConfirmationPopupShort
	(
		string title,
		string body,
		string yes,
		string no,
		PopupMessage.ResponseYes onResponseYes = null,
		PopupMessage.ResponseNo onResponseNo = null,
		GameObject goToTween = null,
        bool showOnTopOfEverything = false
	)
	{
        UISceneController.Instance.SwitchCameras(false);

        PopupMessage l_popup = InstanceManager.PopupFactory.GetPopupMessageShort();
		// Same flow as ShowConfirmationPopup but with the PopupMessageShort prefab.
		l_popup = __ShowConfirmationPopup(l_popup, title, body, yes, no, onResponseYes, onResponseNo, goToTween, showOnTopOfEverything);
        l_popup.onClosed = OnCloseBackPopup;
        return l_popup;
	}

	public PopupMessage ShowConfirmationPopup
	(
		string title,
		string body,
		string yes,
		string no,
		PopupMessage.ResponseYes onResponseYes = null,
		PopupMessage.ResponseNo onResponseNo = null,
		GameObject goToTween = null,
		bool showOnTopOfEverything = false
	)
	{
        UISceneController.Instance.SwitchCameras(false);
        PopupMessage l_popup = InstanceManager.PopupFactory.GetPopupMessage();
		l_popup = __ShowConfirmationPopup(l_popup, title, body, yes, no, onResponseYes, onResponseNo, goToTween, showOnTopOfEverything);
        l_popup.onClosed = OnCloseBackPopup;

        return l_popup;
	}

	/// <summary>
	/// Shared by all confirmation variants: fills title and body, chooses one- or two-button
	/// layout, stores the callbacks, enqueues the popup and returns the same instance so callers
	/// can adjust it further.
	/// </summary>
	private PopupMessage __ShowConfirmationPopup
	(
		PopupMessage popup,
		string title,
		string body,
		string yes,
		string no,
		PopupMessage.ResponseYes onResponseYes = null,
		PopupMessage.ResponseNo onResponseNo = null,
		GameObject goToTween = null,
		bool showOnTopOfEverything = false
	)
	{
		// set title
		var titleValue = new SSString();
		titleValue.Text = title;
		popup.SetTitle(titleValue);

        popup.text.SetText(body);

		var desc = new SSString();
		desc.Text = body;
		popup.SetText(desc);

        // No resources
        if (popup.resourcesRoot != null)
        {
            // Confirmations never show the resources area; the null check lets prefabs without it
            // work.
            popup.resourcesRoot.SetActive(false);
        }

		// check buttons to show
		if (popup.closeButton != null)
		{
			// Close button is hidden by default and only shown again in the single-button branch
			// below.
			popup.closeButton.SetActive(false);
		}

		popup.yesButton.SetActive(true);
		UILabel yesValue = popup.yesButton.GetComponentInChildren<UILabel>();

        // A null or empty "no" text switches to single-button mode: the no button is hidden, the
        // close button shown, and the yes button and its label are centred at x = 0.
        if (!string.IsNullOrEmpty(no))
        {
            popup.noButton.SetActive(true);
            UILabel noValue = popup.noButton.GetComponentInChildren<UILabel>();
            var no2 = new SSString();
            no2.Text = no;
            noValue.ssString = no2;
            // Callbacks are only assigned when given, so a null argument leaves whatever the
            // prefab already had.
            if (onResponseNo != null)
            {
                popup.onResponseNo = onResponseNo;
            }
        }
        else
        {
            yesValue.pivot = UIWidget.Pivot.Center;
            Vector3 l_yesButtonPosition = popup.yesButton.transform.localPosition;
            yesValue.transform.localPosition = Vector3.zero;
            l_yesButtonPosition.x = 0;
            popup.yesButton.transform.localPosition = l_yesButtonPosition;

            popup.noButton.SetActive(false);
            popup.closeButton.SetActive(true);
        }

		// add
		var yes2 = new SSString();
		yes2.Text = yes;
		yesValue.ssString = yes2;
        if (onResponseYes != null)
        {
            popup.onResponseYes = onResponseYes;
        }

        // Show it on top of everything
        popup.ShowOnTheTopOfEverything = showOnTopOfEverything;

		// Enqueued before the offset, then moved 200 units toward negative z relative to its
		// current local position.
		InstanceManager.PopupManager.EnqueuePopup(popup);
		popup.transform.localPosition += Vector3.forward * -200;

		// Fades the given object to alpha 0.25 over 0.1 seconds.
		if(goToTween != null)
		{
			TweenAlpha.Begin(goToTween, 0.1f, 0.25f);
		}

		return popup;
	}

    /// <summary>
    /// Unlike the other confirmations this neither switches cameras nor binds OnCloseBackPopup, and
    /// it returns nothing; the popup is enqueued immediately.
    /// </summary>
    public void ShowConfirmationSpeedUp
	(
		string body,
		string no,
		PopupMessage.ResponseYes onResponseYes = null,
		PopupMessage.ResponseNo onResponseNo = null,
		long price = 0,
        bool showCloseButton = true		
	)
	{
        PopupRepairShip l_popup = this.GetPopupRepairShip();
        // Price is passed as its decimal text, e.g. 250 becomes "250".
        l_popup.Setup(body, price.ToString(), no, onResponseYes, onResponseNo, showCloseButton);

        InstanceManager.PopupManager.EnqueuePopup(l_popup);
	}

	/// <summary>
	/// onClosed is assigned OnCloseBackPopup first and __ShowNotificationPopup then adds the
	/// caller's callback with +=, so both run on close, the camera restore first.
	/// </summary>
	public void ShowNotificationPopup(string _title, string _body, GameObject goToTween = null, Popup.OnClosed onCloseFunction = null)
	{
        UISceneController.Instance.SwitchCameras(false);
        PopupMessage notification = InstanceManager.PopupFactory.GetPopupMessageShort();

        // Bind close popup to back button
        notification.onClosed = OnCloseBackPopup;

		__ShowNotificationPopup(notification, _title, _body, goToTween, onCloseFunction);
	}

	private void __ShowNotificationPopup(PopupMessage notification, string _title, string _body, GameObject goToTween = null, Popup.OnClosed onCloseFunction = null)
	{
        // Titol
		var titleValue = new SSString();
		titleValue.Text = _title;

        // Descripcio
		var descriptionValue = new SSString();
		descriptionValue.Text = _body;
		// Title and body go through SetupMessage rather than the separate setters used by
		// confirmations.
		notification.SetupMessage(titleValue, descriptionValue);

        // Show on top of everything
		notification.ShowOnTheTopOfEverything = true;

		InstanceManager.PopupManager.EnqueuePopup(notification);
		notification.transform.localPosition += Vector3.forward * -200;

		if(goToTween != null)
		{
			TweenAlpha.Begin(goToTween, 0.1f, 0.25f);
		}

        if (onCloseFunction != null)
        {
            // Combined with += rather than assigned, so the OnCloseBackPopup binding set by the
            // caller is kept.
            notification.onClosed += onCloseFunction;
        }
	}

    public PopupEveryplay GetEveryplaySharePopup(Texture2D image, string tid, Popup.OnClosed OnEveryPlayHypeDone)
    {
        GameObject l_prefab = GetPopupPrefab("PopupEveryplay");
        PopupEveryplay popup = GetPopup(l_prefab) as PopupEveryplay;
        // The label gets a text id, not literal text; the image only replaces the prefab texture
        // when one is given.
        popup.text.Tid = tid;
        if (image != null)
        {
            popup.image.mainTexture = image;
        }
        // Assigns onClosed and does not enqueue; the caller must pass the popup to PopupManager
        // itself.
        popup.onClosed = OnEveryPlayHypeDone;
        return popup;
    }

    public PopupPlunder GetPopupPlunder()
    {
        GameObject l_prefab = GetPopupPrefab("PopupPlunder");

        return GetPopup(l_prefab) as PopupPlunder;
    }

    /// <summary>
    /// Returns at once; the coroutine runs on InstanceManager.Instance because this factory is a
    /// plain class and cannot start coroutines, and the popup arrives later through the callback.
    /// </summary>
    public void GetPopupPlunderAsync(Callback _callback)
    {
        InstanceManager.Instance.StartCoroutine(GetPopupPrefabAsync("PopupPlunder", _callback));
    }

    public PopupBattleResult GetPopupBattleResult()
    {
        GameObject l_prefab = GetPopupPrefab("PopupBattleResult");

        return GetPopup(l_prefab) as PopupBattleResult;
    }

    public PopupPvPBattleResults GetPopupPvPBattleResults()
    {
        GameObject l_prefab = GetPopupPrefab("PopupPvPBattleResults");

        return GetPopup(l_prefab) as PopupPvPBattleResults;
    }

    public PopInfoRoom GetPopupInfoRoom()
    {
        GameObject l_prefab = GetPopupPrefab("PopInfoRoom");

        return GetPopup(l_prefab) as PopInfoRoom;
    }

    public PopupCommunity GetPopupCommunity()
    {
        GameObject l_prefab = GetPopupPrefab("PopupCommunity");

        return GetPopup(l_prefab) as PopupCommunity;
    }

    /// <summary>
    /// The pause prefab is returned as SettingsUI, so its component must be a SettingsUI or derive
    /// from it.
    /// </summary>
    public SettingsUI GetPopupPause()
    {
        GameObject l_prefab = GetPopupPrefab("PopupPause");

        return GetPopup(l_prefab) as SettingsUI;
    }

    public RankingsPopup GetRankingsPopup()
    {
        GameObject l_prefab = GetPopupPrefab("RankingsPopup");

        return GetPopup(l_prefab) as RankingsPopup;
    }
	
	public PopupPolicy GetPolicyPopup()
    {
        GameObject l_prefab = GetPopupPrefab("PopupPolicy");

        return GetPopup(l_prefab) as PopupPolicy;
    }

    GameObject GetPopupPrefab(string _name)
    {
        // All prefab lookups resolve under this folder, e.g. "PopupTeaser" becomes
        // "Prefabs/Popups/PopupTeaser".
        string l_prefabName = "Prefabs/Popups/" + _name;
        GameObject l_returnValue = Resources.Load(l_prefabName) as GameObject;

        if (l_returnValue == null)
        {
            // Logs and returns null for a missing prefab; GetPopup then also returns null.
            Debug.LogError("No prefab with name " + l_prefabName);
        }

        return l_returnValue;
    }

    /// <summary>
    /// Load async a resource
    /// </summary>
    /// <param name="_name">Resource paste</param>
    IEnumerator GetPopupPrefabAsync(string _name, Callback _callback)
    {
        // Add prefab path
        string _prefabName = "Prefabs/Popups/" + _name;

        // Load resource
        ResourceRequest request = Resources.LoadAsync(_prefabName);

        // Relase thread
        yield return request;

        // The "as" cast gives null when the asset is missing or not a GameObject; GetPopup then
        // returns null and the callback receives null.
        GameObject _go = request.asset as GameObject;
        Popup _p = GetPopup(_go);
        if (_callback != null)
        {
            _callback(_p);
        }

        // Relase thread
        yield return null;
    }

    /// <summary>
    /// Untyped lookup by prefab name for popups without a dedicated getter.
    /// </summary>
    public Popup GetPopup(string popupName)
    {
    	GameObject l_prefab = GetPopupPrefab(popupName);

		return GetPopup(l_prefab);
    }

    public Popup GetWaitingPopup()
    {

        GameObject l_prefab = GetPopupPrefab("WaitingCircle");

        return GetPopup(l_prefab);
    }

    public PopupMergingAccounts GetPopupMergingAccounts()
    {
        GameObject l_prefab = GetPopupPrefab("PopupMergingAccounts");
        return GetPopup(l_prefab) as PopupMergingAccounts;
    }

    public PopupItemPresentation GetPopupRoomPresentation(RoomData rd)
    {
        PopupItemPresentation popup = null;

        // Returns null when the room data or its definition is missing; if the room button cannot
        // be created, the popup is returned without Setup having been called.
        if (rd != null && rd.itemDefinition != null)
        {
            popup = this.GetPopupItemPresentation();

            if (popup != null)
            {
                GameObject l_go = InstanceManager.ResourcesCatalog.CreateRoomButton();

                if (l_go != null)
                {
                    RoomButton rbtn = l_go.GetComponent<RoomButton>();

                    if (rbtn != null)
                    {
                        rbtn.SetRoomData(rd);
                        // Shows the room as an inventory button in normal edit view inside the
                        // popup.
                        rbtn.SetMode(RoomButton.EButtonMode.INVENTORY);
                        rbtn.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
                        
                        // Uses temporary strings at indices 0, 1 and 2, one per text, so title,
                        // description and button each have their own slot.
                        SSString title = SSString.GetSSStringTemp(0);
                        title.Tid = "TID_UI_POPUP_ROOM_INTRO_TITLE";
                        
                        SSString desc = SSString.GetSSStringTemp(1);
                        // Description text id comes from the room definition's "tidDesc" field.
                        desc.Tid = rd.itemDefinition.Get("tidDesc");
                        
                        SSString button = SSString.GetSSStringTemp(2);
                        button.Tid = "TID_UI_POPUP_ROOM_INTRO_BUTTON";

                        popup.Setup(rbtn.gameObject, title, desc, button);
                    }
                }
            }
        }

        return popup;
    }

    public PopupItemPresentation GetPopupHazardPresentation(string _hazardSku)
    {
        PopupItemPresentation __popup = this.GetPopupItemPresentation();

        if (__popup != null)
        {
            // If the hazard sku has no definition in the "hazards" category, the popup is still
            // returned, but unconfigured.
            DefinitionNode __hazardDef = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", _hazardSku);

            if (__hazardDef != null)
            {
                RulesManager __rulesManager = RulesManager.Instance;

                string __tidName = __rulesManager.GetHazardTidName(__hazardDef);

                GameObject __hazardGo = InstanceManager.ResourcesCatalog.CreateWorldMapHazardSignal(_hazardSku, false);

                SSString __title = SSString.GetSSStringTemp(0);
                __title.Tid = "TID_HAZARD_RISK_TITLE";
                // The hazard's name text id fills parameter 0 of the title text.
                __title.SetUParamTid(0, __tidName);
                                
                SSString __desc = SSString.GetSSStringTemp(1);
                __desc.Tid = __rulesManager.GetHazardTidDesc(__hazardDef);

                SSString __button = SSString.GetSSStringTemp(2);
                __button.Tid = "TID_UI_POPUP_ROOM_INTRO_BUTTON";
                
                // Adjust position & scale
                Transform __trans = __hazardGo.transform;

                __trans.localPosition = Vector3.zero;
                // The signal object is centred and doubled in size before being handed to the
                // popup.
                __trans.localScale = new Vector3(2f, 2f, 2f);
                
                __popup.Setup(__hazardGo, __title, __desc, __button, false);
            }
        }

        return __popup;
    }

    public PopupItemPresentation GetPopupItemPresentation()
    {
        GameObject l_prefab = GetPopupPrefab("PopupItemPresentation");
        return GetPopup(l_prefab) as PopupItemPresentation;
    }
	
	public void OpenPopupRewardPack(string[] rewardsList)
	{
		GameObject l_prefab = GetPopupPrefab("PackRoom");
		
		// The PackRoom prefab must carry a PopupRewardsPack component; the popup is filled and
		// enqueued immediately.
		PopupRewardsPack popupRewardsPack = GetPopup(l_prefab) as PopupRewardsPack;
		
		popupRewardsPack.SetItemsRewards(rewardsList);
		
		InstanceManager.PopupManager.EnqueuePopup(popupRewardsPack);	
	}

	public void OpenPopupOpenPack(string itemBought)
	{
		GameObject l_prefab = GetPopupPrefab("PopupOpenPack");
		
		PopupOpenPack popupOpenPack = GetPopup(l_prefab) as PopupOpenPack;
		
		popupOpenPack.SetAnimation(itemBought);
		
		InstanceManager.PopupManager.EnqueuePopup(popupOpenPack);
	}

    /// <summary>
    /// Only builds the fleet popup; OpenPopupFleet below builds the same prefab and also enqueues
    /// it.
    /// </summary>
    public FleetUI GetPopupFleet()
    {
        GameObject l_prefab = GetPopupPrefab("FleetUI");

        return GetPopup(l_prefab) as FleetUI;
    }

    public FleetUI OpenPopupFleet()
    {
        GameObject l_prefab = GetPopupPrefab("FleetUI");
        FleetUI _fleetPopup = GetPopup(l_prefab) as FleetUI;
        InstanceManager.PopupManager.EnqueuePopup(_fleetPopup);
        return _fleetPopup;
    }

    public FleetCancelConfirmationPopup GetPopupFleetCancelConfirmation()
    {
        GameObject l_prefab = GetPopupPrefab("FleetCancelConfirmationPopup");
        return GetPopup(l_prefab) as FleetCancelConfirmationPopup;
    }
}
