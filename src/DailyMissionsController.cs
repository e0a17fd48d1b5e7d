/*
 * Keeps the current daily-missions engine, rebuilds it from each server answer, and turns game
 * events into update flags and local push notifications. OnLogin, OnRenovateDailyMissions and the
 * cheat methods put a placeholder engine in place and send a request. OnDailyMissionsReceived then
 * builds the real engine, schedules notifications and compares it with any snapshot saved by
 * SyncWithServer. Match start and end notifications advance mission progress, and Update watches
 * for expiry every frame. The minor, major and expired flags build up until the UI calls
 * NotifyUserIsUpToDate, OnLogin or OnRenovateDailyMissions.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class DailyMissionsController
{
	// state
	bool informationReady = true;
	/// <summary>
	/// A status-only engine has no missions, so the getters return an empty list until a server
	/// answer arrives.
	/// </summary>
	DailyMissionsEngine engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.none);

	// acumulative state
	bool notifyNewInformation = false;
	/// <summary>
	/// Set by a renew request so that the next received answer clears and reschedules the push
	/// notifications instead of only updating them.
	/// </summary>
	bool waitingForRenovate = false;
	/// <summary>
	/// True only between a match start that found a ready, unexpired engine and the end of that
	/// match or a sync; while it is set, Update does not expire the missions.
	/// </summary>
	bool acceptNotifyPvPBattleDone = false;

	/// <summary>
	/// Once set, the expiry check in Update is skipped until a renew clears this flag, so the
	/// server is told about expiry only once.
	/// </summary>
	bool isThereMissionsExpiredUpdatePending = false;
	bool isThereMinorUpdatePending = false;
	bool isThereMajorUpdatePending = false;

	//--------------------------------------------------------------------
	// Common stuff
	//--------------------------------------------------------------------
	public DailyMissionsController()
	{
	}

	public void Destroy()
	{
		engine = null;
	}

	public bool IsInformationReady()
	{
		return this.informationReady;
	}

	public DailyMissionsEngine.EStatus GetStatus()
	{
		return this.engine.status;
	}

	public List<DailyMission> GetDailyMissions()
	{
		return this.engine.dailyMissions;
	}

	public long GetTimeOver()
	{
		return this.engine.timeOver;
	}

	public double GetTimeLeft()
	{
		long timeOver = GetTimeOver();
		// timeOver is in milliseconds; integer division drops the remainder before the server time
		// is subtracted, so 86,400,999 becomes 86,400.
		return (timeOver / 1000) - InstanceManager.RequestNetwork.GetServerTime();
	}

	public bool HasExpired()
	{
		return GetTimeLeft() <= 0;
	}

	/// <summary>
	/// Copy of the engine taken just before a server reload. OnDailyMissionsReceived compares the
	/// reloaded missions with it, then clears it.
	/// </summary>
	DailyMissionsEngine syncEngine = null;
	DailyMissionsEngine SyncEngine {
		get {
			return this.syncEngine;
		}
		set {
			this.syncEngine = value;
		}
	}

	public void Update()
	{
		if(engine.status == DailyMissionsEngine.EStatus.empty)
		{
			// With no missions yet, the major flag is raised once the arena tutorial has been
			// played and is no longer the current tutorial.
			this.IsThereMajorUpdatePending = (InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachArena) &&
											  InstanceManager.FlowManager.CurrentTutorialType != FlowManager.ETutorialType.TeachArena);
		}

		// check if expired
		if( !this.IsThereMissionsExpiredUpdatePending && !acceptNotifyPvPBattleDone && engine.IsReady() && HasExpired() )
		{
			// notify an important change
			if(engine.status == DailyMissionsEngine.EStatus.running) {
				// Only a running engine reports expiry to the server. An engine already expired
				// just gets the user flags raised.
				InstanceManager.RequestNetwork.DailyMissions_NotifyHasExpired();
				engine.status = DailyMissionsEngine.EStatus.expired;
			}


			// now we have to notify the user
			this.IsThereMissionsExpiredUpdatePending = true;
			this.IsThereMajorUpdatePending = true;
		}
	}

	public void SyncWithServer()
	{
		// In sync-after-battle mode, nothing is sent: the current engine is kept as a snapshot and
		// everything is reloaded from the server.
		if(InstanceManager.Config.UseDailyMissionsSyncAfterBattle())
		{
			this.SyncEngine = this.engine;
			this.OnLogin();
			return;
		}

		// Local progress is sent only after an accepted match on a running engine, and the flag is
		// cleared first so a second call sends nothing.
		if(!acceptNotifyPvPBattleDone || this.GetStatus() != DailyMissionsEngine.EStatus.running)
			return;
		acceptNotifyPvPBattleDone = false;

		JSONNode json = this.engine.ToJSON();
		if(json == null) {
			Debug.LogError("The engine doesn't return a json to sync");
		} else {
			Debug.Log(json.ToString());
			InstanceManager.RequestNetwork.DailyMissions_Sync(json);
		}
	}

	//--------------------------------------------------------------------
	// Util cheat so we can force a reset (instead of waiting 24 hours)
	//--------------------------------------------------------------------
	public void CheatReset()
	{
		// A status-only engine is not ready, so the cheat does nothing until missions are loaded.
		if(!InstanceManager.Config.UseDailyMissions() || !this.engine.IsReady())
			return;

		// Makes the answer to the following reload raise the minor update flag.
		this.notifyNewInformation = true;
		InstanceManager.RequestNetwork.SendCheat("reset_daily_missions");
		this.OnLogin();
		EventManager.Instance.DispatchEvent(EventManager.EventName.DailyMissionsReseted);
	}

	//--------------------------------------------------------------------
	// Util if someone is interested in the popup opened state
	//--------------------------------------------------------------------
	public void OnPopupOpened()
	{
		Debug.Log("[DailyMission] Daily-Missions POPUP OPENED");
		// Only an engine whose server status was empty triggers a renew here.
		if(this.engine.status != DailyMissionsEngine.EStatus.empty)
			return;

		// request a missions to be renewed, just in case it has expired
		InstanceManager.RequestNetwork.DebugAction("debug/daily/create-onPopupOpened", null);
		this.OnRenovateDailyMissions();
	}

	//--------------------------------------------------------------------
	// Handlers
	//--------------------------------------------------------------------
	public void OnDailyMissionsReceived(JSONNode json)
	{
		Debug.Log("[DailyMission] Daily-Missions RECEIVED " + json.ToString());
		
		this.informationReady = true;

		// notifyNewInformation is set by CheatReset and turns into a minor pending update for this
		// one answer.
		if(notifyNewInformation)
		{
			notifyNewInformation = false;
			this.IsThereMinorUpdatePending = true;
		}

		// The completion callback is wired here. The constructor's own step pass does not call it,
		// so missions that arrive already complete produce no completion handling.
		this.engine = new DailyMissionsEngine(json, this.OnDailyMissionCompleted);

		if(waitingForRenovate)
		{
			waitingForRenovate = false;

			ClearAllPushNotifications();
			if(this.engine.status == DailyMissionsEngine.EStatus.running)
			{
				double timeLeftInSeconds = GetTimeLeft();
				if(timeLeftInSeconds > 0)
				{
					NotificationsManager.Instance.SetDailyMissionsAvailableNotification(timeLeftInSeconds);
				}

				// Example: 36,000 s left with a setting of 7,200 s schedules the almost-expired
				// notice in 28,800 s with hoursLeft 2; if fewer than 7,200 s remain, no notice is
				// set.
				int whenInSeconds = RulesManager.Instance.GetSettingsDailyMissionsAlmostExpireNotifWhen();
				timeLeftInSeconds -= whenInSeconds;
				if(timeLeftInSeconds > 0)
				{
					int hoursLeft = whenInSeconds/3600;
					NotificationsManager.Instance.SetDailyMissionsAlmostExpiredNotification(timeLeftInSeconds, hoursLeft);
				}
			}
		} else
		{
			// Outside a renew, the existing notifications are only adjusted for the new mission
			// states.
			UpdatePushNotifications(this.GetDailyMissions());
		}

		// Lets see if we have to send a notification of SomethingChanged
		if(this.SyncEngine != null && this.engine != null)
		{
			// An empty snapshot means there is nothing to compare, and the snapshot is still
			// dropped below.
			List<DailyMission> syncDailyMissions = this.SyncEngine.dailyMissions;

			if(syncDailyMissions != null && syncDailyMissions.Count > 0)
			{
				List<DailyMission> newDailyMissions = this.engine.dailyMissions;
				if(newDailyMissions != null)
				{
					int count = newDailyMissions.Count;
					for(int i = 0; i < count; i++)
					{
						DailyMission newMission = newDailyMissions[i];
						if(newMission == null)
							continue;

						DailyMission syncMission = this.SyncEngine.FindDailyMission(newMission.sku);
						// Only missions present in both lists whose server progress went up count
						// as changes.
						if(syncMission == null || syncMission.progressStep >= newMission.progressStep)
							continue;

						this.IsThereMinorUpdatePending = true;
						// A mission that became completed on the server is marked completed in the
						// snapshot and reported once, counted against the snapshot list.
						if(newMission.state != DailyMission.EState.completed || syncMission.state == newMission.state)
							continue;

						syncMission.state = DailyMission.EState.completed;
						this.OnDailyMissionCompletedStuff(newMission.sku, syncDailyMissions);
					}
				}
			}

			// Cleared so that a later answer not caused by a sync is not compared with stale data.
			this.SyncEngine = null;
		}
	}

	public void OnDailyMissionCompleted(string sku)
	{
		this.OnDailyMissionCompletedStuff(sku, this.GetDailyMissions());
	}

	private void OnDailyMissionCompletedStuff(string sku, List<DailyMission> dailyMissions)
	{
		Debug.Log("[DailyMission] COMPLETED: " + sku);

		// Goes through the property setter, so the exclamation mark views are refreshed.
		this.IsThereMajorUpdatePending = true;

		// Notification missions completed
		int missionsCompleted = 0;
		// The count is of missions still in the running state. It is passed to metrics together
		// with the completed sku.
		if(dailyMissions != null)
		{
			foreach(DailyMission dm in dailyMissions) {
				if(dm.state == DailyMission.EState.running) {
					missionsCompleted++;
				}
			}
		}

		InstanceManager.MetricsManager.DailyMissionCompleted(sku, missionsCompleted);
		UpdatePushNotifications(dailyMissions);
	}

	public void OnDailyMissionRewarded(string sku)
	{
		Debug.Log("[DailyMission] REWARDED: " + sku);

		// empty engine? return
		if(!this.engine.IsReady())
			return;

		// get the mission by its sku
		DailyMission mission = this.engine.FindDailyMission(sku);
		if(mission == null)
			return;

		// create and perform a transaction
		DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(sku);
		if(dailyMissionDef == null)
			return;
		string rawRewards = dailyMissionDef.rawReward;

		// The reward is applied locally before the server is told, and the engine's mission
		// becomes rewarded last. If the engine is not ready or the mission or its definition is
		// missing, nothing is granted.
		Transaction transaction = Transaction.GetTransactionTemp();
		transaction.JoinRaw(rawRewards, false);
		transaction.Metrics_NotifyReward(MetricsManager.ERewardType.dailyMission);
		transaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.dailyMission);
		transaction.Perform(false);

		InstanceManager.RequestNetwork.DailyMissions_SetDailyMissionRewarded(sku, rawRewards);

		// inside the engine
		this.engine.SetDailyMissionRewarded(sku);
	}

	public void OnRenovateDailyMissions()
	{
		// A disabled engine is never renewed, so a renew cannot switch missions back on.
		if(this.engine.status == DailyMissionsEngine.EStatus.disabled)
			return;

		Debug.Log("[DailyMission] RENOVATE");
		this.IsThereMissionsExpiredUpdatePending = false;

		this.informationReady = false;
		// informationReady stays false and the engine holds no missions until
		// OnDailyMissionsReceived replaces it.
		this.engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.none);

		waitingForRenovate = true;
		InstanceManager.RequestNetwork.DailyMissions_Renew();
	}

	public void OnLogin()
	{
		if(InstanceManager.Config.UseDailyMissions())
		{
			this.IsThereMinorUpdatePending = false;
			this.IsThereMajorUpdatePending = false;
			this.IsThereMissionsExpiredUpdatePending = false;

			this.informationReady = false;
			// A new placeholder is created only if the engine is not already in the none status.
			if(this.engine.status != DailyMissionsEngine.EStatus.none)
				this.engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.none);
			InstanceManager.RequestNetwork.DailyMissions_Get();
		} else {
			// With the feature off, the disabled status also makes later renew calls return early.
			this.engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.disabled);
		}
	}

	public void Notify_PvPMatchStarted()
	{
		if(this.engine.IsReady()) {
			// A match counts only if the missions are loaded and had not expired when it started.
			this.acceptNotifyPvPBattleDone = !HasExpired();
		} else {
			this.acceptNotifyPvPBattleDone = false;
		}
	}

	public void Notify_PvPBattleDone(bool won)
	{
		// In sync-after-battle mode, progress comes from the server through SyncWithServer, not
		// from local events.
		if(InstanceManager.Config.UseDailyMissionsSyncAfterBattle())
			return;

		if(!this.engine.IsReady() || !this.acceptNotifyPvPBattleDone)
			return;

		bool changed = this.engine.CheckForEvent(DailyMissionsEngine.EEvent.pvp_finnish);
		if(won) {
			// CheckForEvent stays on the left so it runs even when changed is already true,
			// letting a win advance both finish and win goals.
			changed = this.engine.CheckForEvent(DailyMissionsEngine.EEvent.pvp_win) || changed;
		}

		if(changed) {
			this.IsThereMinorUpdatePending = true;
		}
	}

	public void CheatEvent(string eventName) 
	{
		// dm.step / match dm.sync
		switch(eventName) {
		// Simulates a full won match: the start call is needed to accept the battle result.
		case "dm.step":
			this.Notify_PvPMatchStarted();
			this.Notify_PvPBattleDone(true);
			break;
		case "dm.sync":
			if(this.engine != null) {
				this.SyncWithServer();
			}
			break;
		}
	}

	// update
	bool IsThereMissionsExpiredUpdatePending {
		get {
			return this.isThereMissionsExpiredUpdatePending;
		}
		set {
			this.isThereMissionsExpiredUpdatePending = value;
		}
	}

	public bool IsThereMinorUpdatePending {
		get {
			return this.isThereMinorUpdatePending;
		}
		set {
			this.isThereMinorUpdatePending = value;
		}
	}

	public bool IsThereMajorUpdatePending {
		get {
			return this.isThereMajorUpdatePending;
		}
		set {
			this.isThereMajorUpdatePending = value;
			// Every assignment refreshes all exclamation mark views, even when the value does not
			// change.
			ExclamationMarkController.UpdateAllExclamationsMarkViews();
		}
	}

	public bool IsThereAnyUpdatePending {
		get {
			return this.IsThereMinorUpdatePending || this.IsThereMajorUpdatePending;
		}
	}

	public void NotifyUserIsUpToDate()
	{
		this.IsThereMinorUpdatePending = false;
		this.IsThereMajorUpdatePending = false;
	}

	// local alerts
	private void UpdatePushNotifications(List<DailyMission> dailyMissions)
	{
		// Nothing is changed unless the engine is running.
		if(this.engine == null || this.engine.status != DailyMissionsEngine.EStatus.running)
			return;

		int missionsCompleted = 0;
		if(dailyMissions != null)
		{
			foreach(DailyMission dm in dailyMissions) {
				if(dm.state == DailyMission.EState.running) {
					missionsCompleted++;
				}
			}
		}

		// When no mission is still running, the almost-expired notice is removed.
		if(missionsCompleted == 0) {
			NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED", null);
		}
	}

	private void ClearAllPushNotifications()
	{
		NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE", null);
		NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED", null);
	}
}
