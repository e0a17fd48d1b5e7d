using UnityEngine;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;

/// <summary>
/// Sends each action to the game server as JSON over HTTP: POST serverUrl/action with the action's
/// parameters plus uid and token, answered by a JSON object. The server URL is the "Server Url"
/// entry of Resources/debug_config. When no server answers the login or the universe request, the
/// game goes on with RequestNetworkOffline.
/// </summary>
public class RequestNetworkOnline : RequestNetwork
{
	private const string SETTINGS_RESOURCE		= "debug_config";
	private const string SETTING_SERVER_URL		= "Server Url";
	private const int OUT_OF_SYNC_STATUS		= 409;

	/// <summary>
	/// Requests sent and not answered yet.
	/// </summary>
	private List<Request> sent = new List<Request>();

	public override bool IsOnline()
	{
		return true;
	}

	/// <summary>
	/// The url is known from the start, because analytics (RTAnalyticsAgent) read it before the
	/// login.
	/// </summary>
	void Awake()
	{
		serverUrl = ReadServerUrl();
	}

	/// <summary>
	/// POST serverUrl/auth with the device's anonymous account.
	/// </summary>
	protected override void Login()
	{
		LoginManager.Instance.Authenticate();

		if(string.IsNullOrEmpty(serverUrl))
		{
			Debug.Log("[RequestNetwork] No server url set, playing offline");
			SwitchToOffline(null);
			return;
		}

		Request request = new Request();
		request.action = ACTION_AUTH;
		request.channel = EChannel.Auth;
		request.data["deviceId"] = LoginManager.Instance.DeviceId;
		request.data["platform"] = platform;
		request.data["clientBuild"] = ClientBuild;
		request.data["clientVersion"] = ClientVersion;
		request.data["country"] = Country;
		request.data["model"] = SystemInfo.deviceModel;
		InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.LOGIN);
		SendToServer(request);
	}

	protected override void SendToServer(Request _request)
	{
		JSONClass body = JSON.Parse(_request.data.ToString()) as JSONClass;
		body["uid"] = uid;
		body["token"] = token;

		string url = serverUrl + (_request.action.StartsWith("/") ? string.Empty : "/") + _request.action;

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";

		sent.Add(_request);
		InstanceManager.Instance.RequestWWW(url, Encoding.UTF8.GetBytes(body.ToString()), headers, OnServerResponse, _request);
	}

	/// <summary>
	/// A 2xx status with a JSON object (or an empty body) is the answer; any other status is an
	/// error, whose body is {errorCode, errorDesc}. No status at all means that no server answered.
	/// </summary>
	private void OnServerResponse(InstanceManager.WWWResponse _response)
	{
		Request request = _response.objectX as Request;
		if(replaced || request == null || !sent.Remove(request))
		{
			return;
		}

		if(_response.responseCode == 0 || _response.body == null)
		{
			OnNoAnswer(request, _response.errorMessage);
			return;
		}

		JSONNode json = string.IsNullOrEmpty(_response.body.Trim()) ? new JSONClass() : JSON.Parse(_response.body);
		if(_response.success && json != null)
		{
			Answer(request, json);
			return;
		}

		int errorCode = _response.responseCode;
		if(json == null || json["errorCode"] == null)
		{
			json = NewError(errorCode, _response.errorMessage);
		}

		if(request.channel == EChannel.Auth)
		{
			Debug.Log("[RequestNetwork] Login refused (" + errorCode + "), playing offline");
			SwitchToOffline(null);
			return;
		}

		// To a game action it means the data is out of sync; to a link it is the merge refusal.
		if(errorCode == OUT_OF_SYNC_STATUS && request.channel == EChannel.Game)
		{
			NotifyNetError(json["errorCode"].AsInt, (string)json["errorDesc"], true);
		}

		AnswerError(request, errorCode, json);
	}

	/// <summary>
	/// Without an answer to the login or to the universe the game carries on offline. Any other
	/// request fails; game actions also show the no-connection popup, whose reload then asks for
	/// the universe again.
	/// </summary>
	private void OnNoAnswer(Request _request, string _errorMessage)
	{
		Debug.Log("[RequestNetwork] No answer to " + _request.action + ": " + _errorMessage);

		if(_request.channel == EChannel.Auth || _request.action == ACTION_UNIVERSE)
		{
			SwitchToOffline(_request);
			return;
		}

		AnswerError(_request, 0, NewError(0, _errorMessage));

		if(_request.channel == EChannel.Game && _request.action != ACTION_PVP_MATCH && _request.action != ACTION_DEBUG)
		{
			NotifyNetError(0, _errorMessage, false);
		}
	}

	/// <summary>
	/// Replaces this object with RequestNetworkOffline (InstanceManager carries the delegates over)
	/// and hands it every request that has no answer yet.
	/// </summary>
	private void SwitchToOffline(Request _failedRequest)
	{
		replaced = true;

		List<Request> requests = new List<Request>();
		if(_failedRequest != null)
		{
			requests.Add(_failedRequest);
		}
		requests.AddRange(sent);
		sent.Clear();
		requests.AddRange(TakeRequestsWaitingForLogin());

		InstanceManager.SetRequestNetwork(false);
		foreach(Request request in requests)
		{
			Send(request);
		}
	}

	/// <summary>
	/// The "Server Url:http://127.0.0.1:port" line of Resources/debug_config (the value is what
	/// follows the first colon); empty when there is none.
	/// </summary>
	private static string ReadServerUrl()
	{
		TextAsset asset = Resources.Load(SETTINGS_RESOURCE, typeof(TextAsset)) as TextAsset;
		if(asset == null)
		{
			return string.Empty;
		}

		foreach(string line in asset.text.Split('\n'))
		{
			int colon = line.IndexOf(':');
			if(colon > 0 && line.Substring(0, colon).Trim() == SETTING_SERVER_URL)
			{
				return line.Substring(colon + 1).Trim().TrimEnd('/');
			}
		}
		return string.Empty;
	}
}
