/*
 * Holds one server snapshot of daily missions with its status and expiry time, and advances
 * mission progress for match events. The status-only constructor makes an empty placeholder
 * engine. The JSON constructor loads missions only for the running or expired status and then
 * makes one pass that marks finished missions completed. CheckForEvent increments matching running
 * missions and calls the completion callback given at construction. ToJSON writes the missions,
 * status and starting time for syncing.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class DailyMissionsEngine
{
	#region constants
	const string ATT_MISSIONS = "missions";
	const string ATT_STATUS = "status";
	const string ATT_STARTING_TIME = "startingTime";
	#endregion

	#region attributes
	public List<DailyMission> dailyMissions = new List<DailyMission>();
	public long timeOver = 0;
	public EStatus status;
	public string startingTime;
	#endregion

	public enum EStatus {
		none,
		disabled,
		empty,
		running,
		expired
	}

	public enum EEvent {
		none,
		pvp_finnish,
		pvp_win
	}

	public delegate void OnDailyMissionCompleted(string sku);
	OnDailyMissionCompleted onDailyMissionCompleted = null;

	// stuff
	static List<string> statusSkus = new List<string> { "NONE", "DISABLED", "EMPTY", "RUNNING", "EXPIRED" };
	public static EStatus SkuToEStatus(string sku)
	{
		int index = statusSkus.IndexOf(sku);
		// Unknown or missing status strings become none, which IsReady treats as not ready.
		return (EStatus)((index == -1) ? (int)EStatus.none : index);
	}
	public static string EStatusToSku(EStatus _value)
	{
		int intState = (int)_value;
		if(intState < 0 || intState >= statusSkus.Count)
			return string.Empty;
		return statusSkus[intState];
	}

	public DailyMissionsEngine(EStatus status)
	{
		this.status = status;
	}

	public DailyMissionsEngine(JSONNode json, OnDailyMissionCompleted onDailyMissionCompleted)
	{
		this.onDailyMissionCompleted = onDailyMissionCompleted;
		this.startingTime = (string)json[ATT_STARTING_TIME];
		// Expiry is the starting time plus 86,400,000 ms, which is 24 hours; for example a start
		// of 1,000 gives a timeOver of 86,401,000.
		this.timeOver = json[ATT_STARTING_TIME].AsLong + (long)86400000;
		this.status = SkuToEStatus((string)json[ATT_STATUS]);

		// Missions are read only when the status is running or expired. Any other status leaves
		// the list empty, and the step pass below then does nothing.
		if(IsReady())
		{
			JSONNode jDailyMissions = json[ATT_MISSIONS];
			if(jDailyMissions != null)
			{
				int count = jDailyMissions.Count;
				for(int i = 0; i < count; i++)
				{
					JSONNode jMission = jDailyMissions[i];

					DailyMission mission = new DailyMission();
					mission.LoadData(jMission);
					this.dailyMissions.Add(mission);
				}
			}
		}

		// steps
		this.CheckForEvent(EEvent.none);
	}

	public bool IsReady()
	{
		return this.status == EStatus.running || this.status == EStatus.expired;
	}

	// serialization
	public JSONNode ToJSON()
	{
		JSONNode jDailyMissionEngine = new JSONClass();

		// missions
		JSONArray jMissions = new JSONArray();
		for(int i = 0; i < dailyMissions.Count; i++)
			jMissions.Add(dailyMissions[i].ToJSON());
		jDailyMissionEngine.Add(ATT_MISSIONS, jMissions);
		jDailyMissionEngine.Add(ATT_STATUS, EStatusToSku(status));
		jDailyMissionEngine.Add(ATT_STARTING_TIME, startingTime);

		return jDailyMissionEngine;
	}

	public void SetDailyMissionRewarded(string sku)
	{
		DailyMission mission = this.FindDailyMission(sku);
		if(mission != null) {
			mission.state = DailyMission.EState.rewarded;
		}
	}

	//--------------------------------------------------------------------------------------
	public DailyMission FindDailyMission(string sku)
	{
		for(int i = 0; i < this.dailyMissions.Count; i++) {
			if(this.dailyMissions[i].sku == sku) {
				return this.dailyMissions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Called with none right after loading, no mission advances and the callback is not called.
	/// Running missions whose step already equals the total are simply marked completed.
	/// </summary>
	public bool CheckForEvent(EEvent eventType)
	{
		bool changed = false;
		for(int i = 0; i < this.dailyMissions.Count; i++) {
			DailyMission mission = dailyMissions[i];
			if(mission.state == DailyMission.EState.running) {
				bool eventOk = false;
				// Goal strings map to events by hand: "pvp_finish" matches the pvp_finnish value.
				// Any other goal never advances.
				switch(mission.goal) {
				case "pvp_finish":
					eventOk = (eventType == EEvent.pvp_finnish);
					break;
				case "pvp_win":
					eventOk = (eventType == EEvent.pvp_win);
					break;
				}

				// Progress stops at the total, so extra events do not push a step past it and do
				// not set changed.
				if(eventOk && mission.progressStep < mission.progressTotalSteps) {
					mission.progressStep++;
					changed = true;
				}

				if(mission.progressStep == mission.progressTotalSteps) {
					mission.state = DailyMission.EState.completed;

					// The callback is called only when this event finished the mission. That is
					// why the delegate can stay null in status-only engines, which have no
					// missions anyway.
					if(eventOk) {
						this.onDailyMissionCompleted(mission.sku);
					}
				}
			}

			Debug.Log("----------------------------------");
			Debug.Log("########## " + mission.sku + " / " + mission.goal + " / " + mission.state + " / " + mission.progressStep + " / " + mission.progressTotalSteps);
		}
		Debug.Log("----------------------------------");
		return changed;
	}
}
