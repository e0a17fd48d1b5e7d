using UnityEngine;
using System;
using System.Collections.Generic;
using Metrics;
using SimpleJSON;

/// <summary>
/// The player's accounts: the anonymous account of this device, which RequestNetwork logs in with,
/// and the external platform account (Google Play), signed in only when the player asks for it.
/// When that account already holds another game, the player picks the game that stays.
/// </summary>
public class LoginManager
{
	public const string PLATFORM_KEY_GAMECENTER		= "gamecenter";
	public const string PLATFORM_KEY_GOOGLEPLAY		= "googleplay";
	public const string PLATFORM_KEY_FACEBOOK		= "facebook";

	private const string PLATFORM_ANONYMOUS			= "anonymous";
	private const string PREFS_DEVICE_ID			= "LoginManager.DeviceId";

	private static LoginManager instance;

	private string deviceId = string.Empty;
	private bool authenticated = false;
	private bool newDevice = false;

	private bool externalInitialized = false;
	private bool externalAuthenticated = false;
	private bool mergedWithExternal = false;

	private string gcPublicKeyURL = string.Empty;
	private string gcSignature = string.Empty;
	private string gcSalt = string.Empty;
	private string gcTimestamp = string.Empty;

	public static LoginManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new LoginManager();
			}
			return instance;
		}
	}

	// Game Center sign-in data, handed over by the native side through InstanceManager.
	public string GCPublicKeyURL	{ get { return gcPublicKeyURL; }	set { gcPublicKeyURL = value; } }
	public string GCSignature		{ get { return gcSignature; }		set { gcSignature = value; } }
	public string GCSalt			{ get { return gcSalt; }			set { gcSalt = value; } }
	public string GCTimestamp		{ get { return gcTimestamp; }		set { gcTimestamp = value; } }

	/// <summary>
	/// The platform name of an account merged with the external platform.
	/// </summary>
	public string SocialPlatform
	{
		get
		{
			return PLATFORM_KEY_GOOGLEPLAY;
		}
	}

	/// <summary>
	/// The platform name of the device's own anonymous account.
	/// </summary>
	public string AnonymousPlatform
	{
		get
		{
			return PLATFORM_ANONYMOUS;
		}
	}

	public string DeviceId
	{
		get
		{
			return deviceId;
		}
	}

	/// <summary>
	/// Readies the anonymous account: the device id kept in PlayerPrefs, made on the first run.
	/// </summary>
	public void Authenticate()
	{
		if(authenticated)
		{
			return;
		}

		deviceId = PlayerPrefs.GetString(PREFS_DEVICE_ID, string.Empty);
		newDevice = string.IsNullOrEmpty(deviceId);
		if(newDevice)
		{
			deviceId = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(PREFS_DEVICE_ID, deviceId);
			PlayerPrefs.Save();
		}

		authenticated = true;
		InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.AUTH);
	}

	public bool isAuthenticated()
	{
		return authenticated;
	}

	/// <summary>
	/// True when this run made the device id, so no earlier game account exists on this device.
	/// </summary>
	public bool IsNewDevice()
	{
		return newDevice;
	}

	/// <summary>
	/// Readies the external platform; the game server's refusals to link it come here from now on.
	/// </summary>
	public void InitializeExternalPlatform()
	{
		externalInitialized = true;

		RequestNetwork rn = InstanceManager.RequestNetwork;
		if(rn != null)
		{
			rn.onMergeResponseError -= OnMergeResponseError;
			rn.onMergeResponseError += OnMergeResponseError;
		}
	}

	public void DeinitializeExternalPlatform()
	{
		externalInitialized = false;
		externalAuthenticated = false;
		mergedWithExternal = false;

		RequestNetwork rn = InstanceManager.RequestNetwork;
		if(rn != null)
		{
			rn.onMergeResponseError -= OnMergeResponseError;
		}

		NotifySocialStatus();
	}

	/// <summary>
	/// Signs the local player in on the external platform (it must be initialized first); once
	/// signed in, asks the game server to merge that account with this one, and RequestNetwork
	/// reports the answer through OnExternalMerged.
	/// </summary>
	public void AuthenticateExternal()
	{
		if(!externalInitialized || externalAuthenticated)
		{
			return;
		}

		Social.localUser.Authenticate(OnExternalAuthenticated);
	}

	private void OnExternalAuthenticated(bool _success)
	{
		externalAuthenticated = _success;

		RequestNetwork rn = InstanceManager.RequestNetwork;
		if(_success && rn != null)
		{
			rn.AddSocialApi(SocialPlatform, Social.localUser.id, gcSignature);
		}

		NotifySocialStatus();
	}

	public bool isExternalAuthenticated()
	{
		return externalAuthenticated;
	}

	public bool hasMergedWithExternal()
	{
		return mergedWithExternal;
	}

	/// <summary>
	/// The game server's answer to the merge that AuthenticateExternal asked for.
	/// </summary>
	public void OnExternalMerged(bool _merged)
	{
		mergedWithExternal = _merged && externalAuthenticated;

		NotifySocialStatus();
	}

	/// <summary>
	/// The server refused the link because the external account already holds another game, the
	/// "cloud" one: {deviceId, playtime (seconds), ship (sku of its best ship)}. The player keeps
	/// one of the two games.
	/// </summary>
	private void OnMergeResponseError(JSONNode _response)
	{
		JSONNode cloud = _response != null ? _response["cloud"] : null;
		if(cloud == null || string.IsNullOrEmpty((string)cloud["deviceId"]))
		{
			return;
		}

		PopupMergingAccounts popup = InstanceManager.PopupFactory.GetPopupMergingAccounts();

		Dictionary<Parameters.Param, string> playtime = new Dictionary<Parameters.Param, string>();
		playtime.Add(Parameters.Param.Global_Playtime, null);
		string localPlaytime = InstanceManager.MetricsManager.parameters.populateEmptyParameters(playtime)[Parameters.Param.Global_Playtime.ToString()];
		popup.localGameplayTime.text = MyUtils.formatTime(int.Parse(localPlaytime), 2, false);
		popup.cloudGameplayTime.text = MyUtils.formatTime(cloud["playtime"].AsFloat, 2, false);

		ShipData localShip = null;
		foreach(ShipData ship in InstanceManager.MyUserData.availableShips)
		{
			if(localShip == null || ship.level > localShip.level)
			{
				localShip = ship;
			}
		}
		if(localShip != null)
		{
			SetShipLabels(localShip.sku, popup.localHighestTierShipName, popup.localHighestTierShipValue);
		}
		SetShipLabels((string)cloud["ship"], popup.cloudHighestTierShipName, popup.cloudHighestTierShipValue);

		string cloudDeviceId = (string)cloud["deviceId"];
		popup.onKeepLocalButton = KeepLocalGame;
		popup.onKeepCloudButton = delegate() { KeepCloudGame(cloudDeviceId); };
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}

	private static void SetShipLabels(string _shipSku, UILabel _name, UILabel _value)
	{
		DefinitionNode def = string.IsNullOrEmpty(_shipSku) ? null : DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _shipSku);
		if(def != null)
		{
			_name.Tid = def.Get("tidName");
			_value.text = def.Get("levelId");
		}
	}

	/// <summary>
	/// This device's game stays, and the external account is linked to it in place of the other.
	/// </summary>
	private void KeepLocalGame()
	{
		RequestNetwork rn = InstanceManager.RequestNetwork;
		if(rn != null)
		{
			rn.AddSocialApi(SocialPlatform, Social.localUser.id, gcSignature, true);
		}
	}

	/// <summary>
	/// The external account's game takes this device's place: its account becomes the device's and
	/// the game loads again, logged in as it.
	/// </summary>
	private void KeepCloudGame(string _cloudDeviceId)
	{
		deviceId = _cloudDeviceId;
		PlayerPrefs.SetString(PREFS_DEVICE_ID, deviceId);
		PlayerPrefs.Save();
		mergedWithExternal = externalAuthenticated;

		InstanceManager.RequestNetwork.Relogin();
		InstanceManager.FlowManager.GoToLoading();
		NotifySocialStatus();
	}

	/// <summary>
	/// The native side reports whether the Game Center signature data (GC* above) is valid; an
	/// invalid signature is not sent with the merge.
	/// </summary>
	public void OnGCTokens(bool _signOK)
	{
		if(!_signOK)
		{
			gcSignature = string.Empty;
		}
	}

	/// <summary>
	/// The key that the social mapping replies use for a login platform: "ios" gives "gamecenter",
	/// "android" gives "googleplay"; any other platform is its own key.
	/// </summary>
	public static string GetSocialPlatformKeyFromPlatform(string _platform)
	{
		string platform = string.IsNullOrEmpty(_platform) ? string.Empty : _platform.ToLowerInvariant();

		switch(platform)
		{
			case "ios":
				return PLATFORM_KEY_GAMECENTER;
			case "android":
				return PLATFORM_KEY_GOOGLEPLAY;
			default:
				return platform;
		}
	}

	private void NotifySocialStatus()
	{
		EventManager.Instance.DispatchEvent(EventManager.EventName.SocialStatusUpdated);
	}
}
