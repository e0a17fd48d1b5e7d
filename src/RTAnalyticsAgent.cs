/*
 * Reports loading-funnel steps to the game server. The static entry point builds a JSON object and
 * hands it to a lazily created singleton, which encrypts it, adds platform and device headers, and
 * posts it to the server URL plus the event path.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using System.Linq;

public class RTAnalyticsAgent {
	
	private static bool debug = false;
	
	private AESEncryptionVault crypto = new AESEncryptionVault("AES_PASSWORD_PLACEHOLDER");
	static string baseURL;
	

	static string getBaseURL() {
		// The server URL is read from the network settings once and cached, so later changes there
		// are not picked up.
		if(baseURL == null)
			baseURL = InstanceManager.RequestNetwork.serverUrl;
		return baseURL;
	}
	
	private static RTAnalyticsAgent _instance;
	private static RTAnalyticsAgent Instance { get { if(_instance == null) _instance = new RTAnalyticsAgent(); return RTAnalyticsAgent._instance; } }
	
	#region loading funnel
	public static void SendEvent_LoadingFunnel(string step, int deltaTime, bool undo = false) {

		if(debug)
			Debug.Log("[RAZOLYTICS] Loading funnel step: " + step);
		
		// Delta is clamped to at least 1, so 0 or -5 both send "1".
		deltaTime = Mathf.Max(1,deltaTime);
		
		JSONNode parameters = new JSONClass();
		parameters["step"] = step;
		parameters["delta"] = "" + deltaTime;
		
		if(undo)
			parameters["undo"] = "true";
		
		// Errors raised while building or queuing the request are logged, not rethrown, so callers
		// never see them.
		try {
			Instance.SendToServer("api/loading/step", parameters);
		} catch (Exception e) {
			Debug.Log(e.Message);
		}
		
	}
	#endregion
	
	private void SendToServer(string id, JSONNode parameters) {

		string serializedJSON = parameters.ToString();
		
		string cypheredString = crypto.Encrypt(serializedJSON);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("X-Platform", InstanceManager.RequestNetwork.platform);
		headers.Add("X-ClientBuild", InstanceManager.RequestNetwork.ClientBuild);
		headers.Add("X-Version", InstanceManager.RequestNetwork.ClientVersion);
		headers.Add("X-Model", SystemInfo.deviceModel);
		// Brand is the first space-separated word of the model, so "ABC X1" gives "ABC".
		headers.Add("X-Brand", SystemInfo.deviceModel.Split(' ')[0]);
		
		InstanceManager.Instance.RequestWWW(RTAnalyticsAgent.getBaseURL() + "/" + id, Encoding.UTF8.GetBytes(cypheredString ), headers, OnRequestResponse, null);
	}
	
	private void OnRequestResponse(InstanceManager.WWWResponse response) {
		
		if(debug)
			Debug.Log("[RAZOLYTICS] sending metric to server...");
		
		if(response.success) {
			
			if(debug)
				Debug.Log("[RAZOLYTICS] metric Sent successfully!");
			
		} else {
			if(debug)
				Debug.Log("[RAZOLYTICS] metric FAILED: " +response.errorMessage );
		}
		
	}
}
