// Stand-in for the game's HTTP transport plug-in NetworkManager (native HTTP uploader called by
// InstanceManager.RequestWWW): real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;

/// <summary>
/// Sends requests asynchronously and calls each callback on the main thread from Update, in a later
/// frame; while the component is disabled, answers wait.
/// </summary>
public class NetworkManager : MonoBehaviour
{
	private static NetworkManager sharedInstance;
	private static readonly HttpClient client = new HttpClient();

	private readonly object answersLock = new object();
	private List<Action> answers = new List<Action>();

	/// <summary>The one instance, on its own kept game object, made on first use.</summary>
	public static NetworkManager SharedInstance
	{
		get
		{
			if (sharedInstance == null)
			{
				GameObject go = new GameObject("NetworkManager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				sharedInstance = go.AddComponent<NetworkManager>();
			}
			return sharedInstance;
		}
	}

	/// <summary>
	/// POSTs the body (GET when it is null or empty) with the headers. The callback gets the status
	/// code, success (2xx), body and error message, and objectX back. The two flags (the callers
	/// always pass false) change nothing here; headers are left as they are.
	/// </summary>
	public void UploadPacket(string url, byte[] body, ref Dictionary<string, string> headers, bool optionA, bool optionB, InstanceManager.OnResquestWWWResponse onResponse, object objectX)
	{
		Dictionary<string, string> requestHeaders = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
		bool post = body != null && body.Length > 0;
		Debug.Log("[NetworkManager] " + (post ? "POST " : "GET ") + url);
		_ = Send(url, post ? body : null, requestHeaders, onResponse, objectX);
	}

	private async System.Threading.Tasks.Task Send(string url, byte[] body, Dictionary<string, string> headers, InstanceManager.OnResquestWWWResponse onResponse, object objectX)
	{
		InstanceManager.WWWResponse response = new InstanceManager.WWWResponse();
		response.objectX = objectX;
		try
		{
			using (HttpRequestMessage request = new HttpRequestMessage(body != null ? HttpMethod.Post : HttpMethod.Get, url))
			{
				if (body != null)
				{
					request.Content = new ByteArrayContent(body);
				}
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
					{
						request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				using (HttpResponseMessage answer = await client.SendAsync(request).ConfigureAwait(false))
				{
					response.responseCode = (int)answer.StatusCode;
					response.body = await answer.Content.ReadAsStringAsync().ConfigureAwait(false);
					response.success = answer.IsSuccessStatusCode;
					if (!response.success)
					{
						response.errorMessage = response.responseCode + " " + answer.ReasonPhrase;
					}
				}
			}
		}
		catch (Exception e)
		{
			response.success = false;
			response.responseCode = 0;
			response.errorMessage = e.Message;
		}
		if (onResponse != null)
		{
			lock (answersLock)
			{
				answers.Add(delegate() { onResponse(response); });
			}
		}
	}

	void Update()
	{
		List<Action> now;
		lock (answersLock)
		{
			if (answers.Count == 0)
			{
				return;
			}
			now = answers;
			answers = new List<Action>();
		}
		foreach (Action answer in now)
		{
			try
			{
				answer();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
