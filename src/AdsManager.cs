/*
 * Decides whether an interstitial ad is due and which network shows it, Chartboost or AdColony as
 * configured, and tells a waiting ShowAdsTask when the ad flow is over. Init reads the config
 * flags and wires the SDK callbacks once. RegisterEvent records that an ad is due, and GetAdsTask
 * turns that into a single ShowAdsTask. That task calls ShowIntroCityTask, which stores it in
 * taskToWarn and starts an ad. Every finishing path (dismiss, load failure, video end, cp2
 * callbacks or no ad at all) ends in WarnTaskIntroCityHasFinished, which notifies the task once
 * and clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using ChartboostSDK;

public class AdsManager  {


	/// <summary>
	/// Gates every debug log line in this class.
	/// </summary>
	private static bool log = true;
	
	/// <summary>
	/// Only None versus any other value is read here: a non-None reason means an ad is due.
	/// </summary>
	public enum AdEventReasons
	{
		None = 0,
		EnterGame = 1,
		PvEWin = 2,
		PvEDefeat = 3,
		PvPWin = 4,
		PvPLose = 5,
	}

	private const string DEBUG_TAG = "[ADSMANAGER] ";
	private bool enabled = false;

	GameObject chartboostGameObject;

	bool chartboostEnabled;

	bool adColonyEnabled;

	
	// AdColony video callback.
	private void OnVideoFinished (bool ad_was_shown){
		if(log) Debug.Log(DEBUG_TAG + "On Video Finished");
		
		WarnTaskIntroCityHasFinished();
	}

	// AdColony V4VC reward callback.
	private void OnV4VCResult (bool success, string name, int amount) {
		if(success)
		{
			if(log) Debug.Log(DEBUG_TAG + "V4VC SUCCESS: name = " + name + ", amount = " + amount );
			// A granted reward is settled on the server side; the client only asks the network
			// layer to process pending transactions.
			InstanceManager.RequestNetwork.PendingTransactions(false);
		}
		else
		{
			if(log) Debug.LogWarning(DEBUG_TAG + "V4VC FAILED!");
		}
	}


	/// <summary>
	/// Guards SDK setup so that repeated Init calls don't add a second Chartboost object or
	/// subscribe the callbacks twice.
	/// </summary>
	bool initDone = false;

	public AdsManager ()
	{
	}
	
	public void Init()
	{

		// The three flags are re-read from config on every call, but the SDK setup below runs only
		// on the first call with ads enabled.
		enabled			= InstanceManager.Config.IsAdsEnabled();
		chartboostEnabled = InstanceManager.Config.Ads_UseChartBoost();
		adColonyEnabled	= InstanceManager.Config.UseAdColony();

		if(enabled && !initDone)
		{
			if(chartboostEnabled)
			{
				if(log) Debug.Log(DEBUG_TAG + "Chartboost initialized");
				chartboostGameObject = new GameObject("Singleton - AdsManager");
				chartboostGameObject.AddComponent<Chartboost>();

				// Keeps the Chartboost object alive across scene loads; only Destroy removes it.
				GameObject.DontDestroyOnLoad(chartboostGameObject);
				// Both dismiss and load failure end the waiting task, so a failed interstitial
				// doesn't hold up the intro.
				Chartboost.didDismissInterstitial += chartboostDismissInterstitial;
				Chartboost.didFailToLoadInterstitial += chartboostDidFailToLoadInterstitial;
			}

			if(adColonyEnabled)
			{
				
				if(log) Debug.Log(DEBUG_TAG + "Ad Colony initialization");
				

				AdColony.OnVideoFinished += OnVideoFinished;
				AdColony.OnV4VCResult += OnV4VCResult;
				AdColony.SetCustomID(InstanceManager.RequestNetwork.uid);

				string zonesID = InstanceManager.Config.GetAdcolonyApiZones();
				string names = InstanceManager.Config.GetAdcolonyApiZoneNames();

				char delimiter = '#';
				// Zone IDs and names are parallel '#'-separated lists paired by index; e.g. zones
				// "z1#z2#z3" with names "EnterCity#Shop" gives {EnterCity: z1, Shop: z2}, while
				// all three IDs still go to Configure.
				string[] zonesSplit = zonesID.Split(delimiter);
				string[] names_split = names.Split(delimiter);
			
				
				if(zonesSplit.Length != names_split.Length)
				{
					if(log) Debug.Log(DEBUG_TAG + "AdColony Ids and names don't match");
				}

				adColonyZones.Clear();

				for(int i = 0; i < Math.Min(zonesSplit.Length,names_split.Length); i++)
				{
					// On a duplicate name the first zone ID is kept and later ones are only
					// logged.
					if(!adColonyZones.ContainsKey(names_split[i]))
					{
						adColonyZones.Add(names_split[i],zonesSplit[i]);
					}
					else
					{
						if(log) Debug.Log(DEBUG_TAG + "Ad Colony Name already Exists!!!! ->" + names_split[i]);
					}
				}



				// The reported version has the form "build:version".
				string appVersion = InstanceManager.RequestNetwork.ClientBuild + ":" + InstanceManager.RequestNetwork.ClientVersion;

				AdColony.Configure(appVersion, InstanceManager.Config.GetAdColonyApiKey(), zonesSplit);				
			}
			
			initDone = true;
		}
	}
	
	private Dictionary<string,string> adColonyZones = new Dictionary<string, string>();
	
	
	private AdEventReasons lastEventReason = AdEventReasons.None;
	
	/// <summary>
	/// Unsubscribes from both SDKs whichever of them were enabled.
	/// </summary>
	public void Destroy()
	{
		Chartboost.didDismissInterstitial -= chartboostDismissInterstitial;		
		Chartboost.didFailToLoadInterstitial -= chartboostDidFailToLoadInterstitial;
		GameObject.Destroy(chartboostGameObject);
		chartboostGameObject = null;



		AdColony.OnVideoFinished 	-= OnVideoFinished;
		AdColony.OnV4VCResult		-= OnV4VCResult;
	}
	
	
	public void RegisterEvent(AdEventReasons reason)
	{
		// Only the latest reason is kept; a second event before GetAdsTask replaces the first.
		lastEventReason = reason;
	}
	
	public bool NeedsToShowAd()
	{
		if(lastEventReason != AdEventReasons.None)
		{
			return true;
		}
		
		return false;
		
	}
	public Task GetAdsTask()
	{

				
		if(lastEventReason != AdEventReasons.None)
		{
						
			ShowAdsTask task = new ShowAdsTask();
			// Resetting after creating the task means one registered event yields exactly one
			// task, and later calls return null until another event arrives.
			lastEventReason = AdEventReasons.None;
			return task;
			
		}
		
		return null;

	}
	ShowAdsTask taskToWarn;
	
	// Con esto saldremos de la pantalla de carga
	public void ShowIntroCityTask(ShowAdsTask _taskToWarn)
	{		
		if(log) Debug.Log(DEBUG_TAG + "ShowIntroCityTask");
		taskToWarn = _taskToWarn;

		// Stays true when ads are off or AdColony has no "EnterCity" zone, so the task is finished
		// at once; Chartboost takes priority when both networks are enabled.
		bool taskToWarn_called = true;

		if(enabled && InstanceManager.Config.IsShowAdsEnabled() )
		{
			if(chartboostEnabled)
			{
				taskToWarn_called = false;
				showAds();
				
			}
			
			else if(adColonyEnabled)
			{
				if(adColonyZones.ContainsKey("EnterCity"))
				{
					
					taskToWarn_called = false;
	
					PlayAVideo(adColonyZones["EnterCity"]);
				} 
			}
			else
			{
				// The check below then notifies a second time, which finds taskToWarn already null
				// and does nothing.
				WarnTaskIntroCityHasFinished();	
			}	
			
		}
		
		if(taskToWarn_called)
		{
			WarnTaskIntroCityHasFinished();
		}
	}
	
	

	void WarnTaskIntroCityHasFinished()
	{
		if(log) Debug.Log(DEBUG_TAG + "WarnTaskIntroCityHasFinished");
		
		// Clearing taskToWarn limits notification to once per ShowIntroCityTask, even when several
		// callbacks fire.
		if(taskToWarn != null)
		{
			taskToWarn.OnShowIntroCityDone();
			taskToWarn = null;
		}
		
	}
	
	public void showAds()
	{
		if(enabled && chartboostEnabled)
		{
			// The result arrives later, through chartboostDismissInterstitial or
			// chartboostDidFailToLoadInterstitial.
			Chartboost.showInterstitial(CBLocation.Default);
		}
	}
	
		
		void chartboostDismissInterstitial(CBLocation location)
		{
			WarnTaskIntroCityHasFinished();
		}

			
		void chartboostDidFailToLoadInterstitial(CBLocation location, CBImpressionError error) 
		{
			if(log) Debug.Log(DEBUG_TAG + "Chartboost intertitial failed to be loaded. Error " + error);
			WarnTaskIntroCityHasFinished();
		}

	
	public void PlayAVideo(string zoneID)
	{
		if(enabled && adColonyEnabled)
		{
			
			if (AdColony.IsVideoAvailable(zoneID))
			{
				if(log) Debug.Log(DEBUG_TAG + "Play AdColony Video");
				AdColony.ShowVideoAd(zoneID);
			}
			else
			{
				
				
				if(log) Debug.Log(DEBUG_TAG + "Video Not Available");
				
				// Calls the finish callback directly so a waiting task isn't left hanging when no
				// video is ready.
				OnVideoFinished(false);
			}
			
		}
	}
	
	public void PlayV4VCAd(string zoneID, bool prePopup, bool postPopup)
	{
		if(enabled && adColonyEnabled)
		{
			
			if (AdColony.IsV4VCAvailable (zoneID))
			{
				if(log) Debug.Log(DEBUG_TAG + "Play AdColony V4VC Ad");
				
				
				// prePopup picks OfferV4VC, which presents an offer first, over ShowV4VC;
				// postPopup is passed to either.
				if (prePopup)
				{
					AdColony.OfferV4VC (postPopup, zoneID);
				} else {
					AdColony.ShowV4VC(postPopup, zoneID);
				}
			}
			else
			{
				if(log) Debug.Log(DEBUG_TAG + "V4VC Ad Not Available");
				
				// Treats an unavailable ad as a failed reward, which only logs a warning.
				OnV4VCResult(false, string.Empty, 0);
			}
			
		}
	}
	
	/// <summary>
	/// The string argument is only logged; both cp2 callbacks just end the waiting intro task.
	/// </summary>
	void cp2InterstitialContinued(string args)
	{
		if(log) Debug.Log(DEBUG_TAG + "cp2InterstitialContinued " + args);
		WarnTaskIntroCityHasFinished();
	}
	
	
	void cp2InterstitialClosed(string args)
	{
		if(log) Debug.Log(DEBUG_TAG + "cp2InterstitialClosed " + args);
		WarnTaskIntroCityHasFinished();
	}
	
}
