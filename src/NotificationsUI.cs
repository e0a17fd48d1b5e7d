/*
 * Builds and shows a popup that lists the notifications players can switch on or off. Start walks
 * the manager's notification dictionary and adds one row per configurable entry. Each row gets its
 * label Tid, a switch set from IsNotificationEnabled, and the entry's key. The grid is laid out
 * once all rows exist, and then the title and description texts are set. Opening turns on the
 * input blocker and root, and the close animation's end turns them off again.
 */
using UnityEngine;
using System.Collections.Generic;

public class NotificationsUI : Popup
{
	public Collider inputBloquer;
	public GameObject notificationItemPrefab;
	public GameObject notificationsGrid;	

	/// <summary>
	/// Turns on the input blocker collider together with the popup root. OnCloseAnimationDone turns
	/// both off again before the base close handling runs.
	/// </summary>
	protected override void ExtendedOpen()
	{
		inputBloquer.gameObject.SetActive(true);
		root.SetActive(true);
	}

	protected override void OnCloseAnimationDone()
	{
		inputBloquer.gameObject.SetActive(false);
		root.SetActive(false);
		base.OnCloseAnimationDone();
	}
		
	public void OnClosePopup()
	{
		Close();
	}

	protected override void Start()
	{
		base.Start();
		NotificationsManager notificationManager = NotificationsManager.Instance;
		Dictionary<string, NotificationsManager.NotificationData> notificationsList = NotificationsManager.Instance.GetNotificationsList();
		foreach(KeyValuePair<string, NotificationsManager.NotificationData> notification in notificationsList)
		{			
			// Only entries marked configurable get a row; all other entries are left out of the
			// list.
			if(notification.Value.IsConfigurable)
			{				
				GameObject newButton = NGUITools.AddChild(notificationsGrid, notificationItemPrefab);
				Transform notificationButtonTransform = newButton.GetComponent<Transform>();				
				// Each row is set to z = -10 in the grid's local space, and the later Reposition
				// call decides x and y.
				notificationButtonTransform.localPosition = new Vector3(0, 0, -10.0f);
				
				UILabel buttonLabel = notificationButtonTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
				buttonLabel.Tid = notification.Value.Tid;
					
				UISwitch uiSwitch = notificationButtonTransform.FindChild("Switch").gameObject.GetComponent<UISwitch>();
				// An active switch takes the stored state through startsActive, and an inactive
				// one is set directly; either way it shows IsNotificationEnabled for this key.
				if(uiSwitch.IsActive())
					uiSwitch.startsActive = notificationManager.IsNotificationEnabled(notification.Key);
				else
					uiSwitch.Set(notificationManager.IsNotificationEnabled(notification.Key));
				
				NotificationItem item = newButton.GetComponent<NotificationItem>();
				// The key tells the row's NotificationItem which notification it controls.
				item.notificationKey = notification.Key;
			}
		}	
		// Reposition runs once, after every row is added, so the grid lays them all out together.
		notificationsGrid.GetComponent<UIGrid>().Reposition();		
		UILabel titleLabel = root.transform.FindChild("TitleLabel").gameObject.GetComponent<UILabel>();		
		titleLabel.SetText(Localization.Get("TID_UI_NOTIFICATIONS"), true);	
		
		titleLabel = root.transform.FindChild("Description").gameObject.GetComponent<UILabel>();
		titleLabel.SetText(Localization.Get("TID_UI_NOTIFICATIONS_DESC"), true);
	}
}
