/*
 * Invites friends through FacebookManager, logging in first when needed. A tap while logged out
 * subscribes OnFacebookLogin to the manager's OnLogin and starts a login; that handler
 * unsubscribes before sending the invite and closing the popup. The waitingForLogin flag keeps at
 * most one subscription, and OnDestroy removes it if the login never came.
 */
using UnityEngine;

/// <summary>
/// Asks the player to invite Facebook friends; inviting logs in to Facebook first when needed.
/// </summary>
public class PopupFriends : Popup
{
	public GameObject inviteButton;
	public GameObject closeButton;

	private bool waitingForLogin;

	protected override void Start()
	{
		base.Start();
		UIEventListener.Get(inviteButton).onClick += OnInviteButton;
		UIEventListener.Get(closeButton).onClick += OnCloseButton;
	}

	public override void OnDestroy()
	{
		StopWaitingForLogin();
		base.OnDestroy();
	}

	private void OnInviteButton(GameObject _go)
	{
		FacebookManager facebook = InstanceManager.FacebookManager;
		if(facebook.IsLoggedIn())
		{
			Invite();
		}
		else if(!waitingForLogin)
		{
			waitingForLogin = true;
			facebook.OnLogin += OnFacebookLogin;
			facebook.Login();
		}
	}

	private void OnFacebookLogin()
	{
		StopWaitingForLogin();
		Invite();
	}

	private void Invite()
	{
		InstanceManager.FacebookManager.InviteFriends(Localization.Get("TID_FB_INVITE_REQUEST_SEND_DESC"), Localization.Get("TID_FB_INVITE_REQUEST_RECEIVED_DESC"));
		Close();
	}

	private void StopWaitingForLogin()
	{
		if(waitingForLogin)
		{
			waitingForLogin = false;
			// When the manager is null at destruction the handler is not removed, but the flag is
			// still cleared.
			if(InstanceManager.FacebookManager != null)
			{
				InstanceManager.FacebookManager.OnLogin -= OnFacebookLogin;
			}
		}
	}

	private void OnCloseButton(GameObject _go)
	{
		Close();
	}
}
