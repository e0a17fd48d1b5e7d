/*
 * Passes the switch's current value to the notifications manager as the enabled state for
 * notificationKey.
 */
using UnityEngine;


public class NotificationItem : MonoBehaviour
{
	public string notificationKey;
	public UISwitch notificationSwitch; 

	public void OnChange ()
	{
		NotificationsManager.Instance.SetNotificationEnabled (notificationKey, notificationSwitch.value);
	}
}
