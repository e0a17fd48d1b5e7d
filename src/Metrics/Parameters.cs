/*
 * Keeps a last-known string value for every Param key, so that event payloads can be filled in
 * when the caller leaves a value out. Counters and dates that must outlive a run are kept in
 * PlayerPrefs under "Metrics."-prefixed keys. The constructor seeds every key with an empty
 * string, and Init then loads the saved state and system info. Game code calls the event methods
 * (store open and close, battles, currency, play-time pauses, frame deltas), which update both the
 * map and PlayerPrefs. populateEmptyParameters turns a caller's Param map into a name-keyed map,
 * computing or looking up each entry the caller left null. Every time value comes from
 * getCurrentTimeMillis, as milliseconds since the Unix epoch in UTC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using SimpleJSON;

namespace Metrics {
	public class Parameters
	{
		/// <summary>
		/// Adds an entry for every enum member, so the valuesMap indexer never throws a missing-key
		/// error. The string operations in SetStorePageVisited and the default branch of
		/// populateEmptyParameters start from an empty string rather than null.
		/// </summary>
		public Parameters(){
			foreach (Param param in Enum.GetValues(typeof(Param))) {
				valuesMap.Add(param, String.Empty);
			}
		}
		
		
		/// <summary>
		/// Each member's ToString() name is the key written to the output of
		/// populateEmptyParameters, so renaming a member changes the reported key.
		/// </summary>
		public enum Param
		{
			Avg_FPS, Connection_Reward, Connection_Type, Currency, Friend_Count, Game_Completed,  
			Game_Language, Gender_Age, Global_Playtime, Item_ID, Last_Map, Max_Map, Money_Currency, Money_IAP,
			New_State, Object_ID, Objective_ID, Operating_System, Origin_State,
			Pack_Collection, Packs_displayed, Pad_ID, Player_Coins, Player_First_Connection, Player_Gains,
			Player_Last_Connection, Promotion_ID, Pstore_Scroll, PStore_Visit_Time, PStore_Visits, Push_Impact,
			Reward_Type, Session_nb, SStore_ID, SStore_Visits, Store_Outcome, Store_PrePath, Successful_Invitation_Count,
			Transaction_ID, User_Action, User_Authentication, User_Country, User_LocalTime, XP, High_Ship_Tier, Ship_Tier, Ship_Power,
			Current_MM, Jumps, Battle_Won, Days_Played,
			Amount_Spent, Amount_Earned, Group_Spent, Item, Group_Earn, Ship_Type, Player_Score,
			SM_SKU, Results, Player_Rooms, Enemy_Rooms, Duration, Total_Duration, Atempt, Hp_Percentage,
			Ship_Repaired, Ship_Config, Special_Used, Speed_up, Tuto_Step,DailyBattlesPvP, DailyBattlesPvE, DailyBattlesDay,
			ItemAction, ItemSku, Wating_Time,
			Bot, Usr_Src, Notif_Type, Notif_SubType, Notif_SKU, Type, Time, 
			Elo_player, Special_Room, Mission_Title,
			Time_Since_Last,
			Other_Active,
			League_Name,
			Total_Score,
			Delta_Score,
			Amount_Need,
			CP2_Campaign,
			CP2_Format,
			CP2_AdZone,
			IsPayer,inAppPurchaseSpent,
			Difficulty,
			TutoFunnelNextStep,
			
			TeaserAction,
			TeaserError,
			Ship_part, Ship_Part_Get,
			Action, FleetMngTimer, FleetMngTimerLeft, Result
			
		}
		
		/// <summary>
		/// The numeric values are used directly as indices into ConnectionTypeStr, so 0..4 must
		/// stay in step with that array's order.
		/// </summary>
		public enum ConnectionType
		{
			UNKNOWN = 0, N3G=1, N4G=2, EDGE=3, WIFI=4
		}
		

		/// <summary>
		/// Epoch used by getCurrentTimeMillis; every millisecond timestamp in this class, including
		/// the one saved in PlayerPrefs, is measured from it.
		/// </summary>
		private static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public enum StoreOutcome
		{
			abandon, 
			purchase, 
			fail
		}
		
		public enum StorePrePath
		{
			unknown, 
			necButton, 
			plusButton			
		}
		
		/// <summary>
		/// Current value per Param, used as the fallback for null entries in
		/// populateEmptyParameters.
		/// </summary>
		Dictionary<Param, String> valuesMap = new Dictionary<Param, String>();

		bool initDone = false;
		long initDoneAt = 0;


		float playerGainPC = 0;
		float playerGainSC = 0;

		long playerFirstConnectionMillis = 0;
		int packsBoughtCounter = 0;

		long primaryStoreOpenedMillis = 0;
		int primaryStoreVisits = 0;
		public bool mPrimaryStoreIsNowOpened = false;

		int secondaryStore_Visits = 0;
		public bool mSecondaryStoreIsNowOpened = false;

		/// <summary>
		/// Ring buffer of per-frame FPS samples: fpsBuferIndex is the next slot to write and
		/// fpsBuferSize counts the valid samples, up to 256.
		/// </summary>
		int[] fpsBufer = new int[256];
		int fpsBuferSize = 0;
		int fpsBuferIndex = 0;

		public int gameSessionsCounter = 0;

		int totalbattlesDone = 0;
		int totalbattlesWon  = 0;

		int dailyBattlesPvP = 0;
		int dailyBattlesPvE = 0;
		public int dailyBattlesLastDayReported = 0;

		int mainMissionRetries = 0;

		int globalPlayTimeAccumulated = 0;
		/// <summary>
		/// -1 means play time is not being counted. Otherwise it holds the millisecond timestamp of
		/// the last GlobalPlayTimeStartResume.
		/// </summary>
		long globalPlayTimeSessionStartedAt = -1;

		public long mBattleStartAt = 0;

		JSONNode dailyMissionsCompletedAt = null;
		
		/// <summary>
		/// Indexed by (int)ConnectionType, so WIFI (4) maps to "Wifi".
		/// </summary>
		String[] ConnectionTypeStr = {"unknown","3G", "4G", "Edge", "Wifi"};
		
		
		/// <summary>
		/// Must run before ReInit, which does nothing until initDone is set here. It also sets
		/// initDoneAt, which is the starting point for the first Duration value.
		/// </summary>
		public void Init(){
			
			valuesMap[Param.Operating_System] = SystemInfo.operatingSystem;
			// The switch covers all three NetworkReachability values. Carrier data is always
			// reported as 3G, because the API does not tell the generation apart.
			switch(Application.internetReachability){
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				SetConnectionType(ConnectionType.WIFI);
				break;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				SetConnectionType(ConnectionType.N3G);
				break;
			case NetworkReachability.NotReachable:
				SetConnectionType(ConnectionType.UNKNOWN);
				break;
			}


			// The first run reports session 1; later runs report the stored count plus one. The
			// count is written back at once so that the next launch continues from it.
			gameSessionsCounter = 1;
			if(PlayerPrefs.HasKey("Metrics.Session_nb"))
			{
				gameSessionsCounter = PlayerPrefs.GetInt("Metrics.Session_nb")+ 1;
			}

			PlayerPrefs.SetInt("Metrics.Session_nb", gameSessionsCounter);
			valuesMap[Param.Session_nb] = "" + gameSessionsCounter;
			
			String[] controllers = Input.GetJoystickNames();
			if(controllers != null && controllers.Length > 0)
			{
				valuesMap[Param.Pad_ID] = ""+controllers[0];
			}
			
			//set values once, at init
			if(!PlayerPrefs.HasKey("Metrics.Player_First_Connection_date"))
			{
				valuesMap[Param.Player_First_Connection] = DateTime.Now.ToString();
				playerFirstConnectionMillis = getCurrentTimeMillis();
				PlayerPrefs.SetString("Metrics.Player_First_Connection_date", valuesMap[Param.Player_First_Connection]);
				PlayerPrefs.SetFloat("Metrics.Player_First_Connection_in_millis", (float)playerFirstConnectionMillis );
			}else{
				valuesMap[Param.Player_First_Connection] = PlayerPrefs.GetString("Metrics.Player_First_Connection_date");
				playerFirstConnectionMillis = (long)PlayerPrefs.GetFloat("Metrics.Player_First_Connection_in_millis");
			}
			
			if(PlayerPrefs.HasKey("Metrics.lastConnection")){
				valuesMap[Param.Player_Last_Connection] = PlayerPrefs.GetString("Metrics.lastConnection");
			}else{
				valuesMap[Param.Player_Last_Connection] = DateTime.Now.ToString();
			}		
			
			PlayerPrefs.SetString("Metrics.lastConnection", DateTime.Now.ToString());
			
			packsBoughtCounter = PlayerPrefs.GetInt("Metrics.Pack_Collection");
			playerGainPC = PlayerPrefs.GetFloat("Metrics.playerGainPC");
			playerGainSC = PlayerPrefs.GetFloat("Metrics.playerGainSC");
			
			
			valuesMap[Param.Store_Outcome] = StoreOutcome.abandon.ToString();
			valuesMap[Param.Game_Language] = InstanceManager.SettingsManager.GetCurrentLanguage();
			valuesMap[Param.Push_Impact] = "no";
			valuesMap[Param.Pstore_Scroll] = "no";
			
			valuesMap[Param.Store_PrePath] = StorePrePath.unknown.ToString();
			
			totalbattlesDone =PlayerPrefs.GetInt("Metrics.totalbattlesDone");
			totalbattlesWon  = PlayerPrefs.GetInt("Metrics.totalbattlesWon");
			// The XP parameter carries the lifetime count of finished battles, not an experience
			// value.
			valuesMap[Param.XP] = ""+totalbattlesDone;
			valuesMap[Param.Battle_Won] = ""+totalbattlesWon;
			
			if (PlayerPrefs.HasKey("Metrics.dailyBattlesPvP")) {
				dailyBattlesPvP = PlayerPrefs.GetInt("Metrics.dailyBattlesPvP");
				valuesMap[Param.DailyBattlesPvP] = ""+dailyBattlesPvP;
			}
			if (PlayerPrefs.HasKey("Metrics.dailyBattlesPvE")) {
				dailyBattlesPvE = PlayerPrefs.GetInt("Metrics.dailyBattlesPvE");
				valuesMap[Param.DailyBattlesPvE] = ""+dailyBattlesPvE;
			}
			if (PlayerPrefs.HasKey("Metrics.dailyBattlesLastDayReported")) {
				dailyBattlesLastDayReported = PlayerPrefs.GetInt("Metrics.dailyBattlesLastDayReported");
			}
			
			if (PlayerPrefs.HasKey("Metrics.lastMap")){
				valuesMap[Param.Last_Map] = PlayerPrefs.GetString("Metrics.lastMap");
			}
			else{
				valuesMap[Param.Last_Map] = "first";
			}
			
			if (PlayerPrefs.HasKey("Metrics.maxMap")){
				valuesMap[Param.Max_Map] = PlayerPrefs.GetString("Metrics.maxMap");
			}
			else{
				valuesMap[Param.Max_Map] = "first";
			}
				
			mainMissionRetries = 0;
			if (PlayerPrefs.HasKey("Metrics.MainMissionRetries")){
				mainMissionRetries = PlayerPrefs.GetInt("Metrics.MainMissionRetries");
				// The Jumps parameter carries the main-mission retry count. It stays empty until a
				// count has been saved.
				valuesMap[Param.Jumps] = ""+mainMissionRetries;
			}
			
			globalPlayTimeAccumulated = 0;
			if (PlayerPrefs.HasKey("Metrics.globalPlayTimeAccumulated")){
				globalPlayTimeAccumulated = PlayerPrefs.GetInt("Metrics.globalPlayTimeAccumulated");
			}	
			
			
			PlayerPrefs.Save();
			initDoneAt = getCurrentTimeMillis();
			initDone = true;
			
		}
		
		/// <summary>
		/// Starts a new session count without reloading any other state. It is ignored if Init has
		/// not completed.
		/// </summary>
		public void ReInit(){
			if(!initDone)
				return;
			
			gameSessionsCounter++;			
			valuesMap[Param.Session_nb] = ""+gameSessionsCounter;
			
			PlayerPrefs.SetInt("Metrics.Session_nb", gameSessionsCounter);
			PlayerPrefs.Save();	
		}
		
		public void SetGameSessionReopened()
		{
			valuesMap[Param.Push_Impact] = "maximized";
		}
		
		public void SetUserCountry(String userCountry)
		{
			valuesMap[Param.User_Country] = userCountry;
		}
		
		/// <summary>
		/// Only positive amounts are added; zero or negative gains leave the totals alone. Save is
		/// called only when one of the totals changed.
		/// </summary>
		public void AddCurrency(float gainPC, float gainSC)
		{
			
			if(gainPC > 0){
				playerGainPC+=gainPC;
				PlayerPrefs.SetFloat("Metrics.playerGainPC", playerGainPC);
			}
			
			if(gainSC > 0){
				playerGainSC+=gainSC;
				PlayerPrefs.SetFloat("Metrics.playerGainSC", playerGainSC);
			}
			if(gainPC > 0 || gainSC > 0)
				PlayerPrefs.Save();			
		}
		
		public void SetPlayerCoins(long playerCoins){
			valuesMap[Param.Player_Coins] = ""+playerCoins;
		}
		
		public void PackCollectionBought()
		{
			packsBoughtCounter++;
			valuesMap[Param.Pack_Collection] = ""+packsBoughtCounter;
			
			PlayerPrefs.SetInt("Metrics.Pack_Collection", packsBoughtCounter);
			PlayerPrefs.Save();
		}
		
		public void SetGenderAndAge(String genderAndAge)
		{
			valuesMap[Param.Gender_Age] = genderAndAge;
		}
		
		/// <summary>
		/// The page number is zero-based and is stored one-based. Each page name is added once to a
		/// comma-separated list, for example pages 0, 2, 0 give "page1,page3". PrimaryStoreOpened
		/// clears the list for each new visit.
		/// </summary>
		public void SetStorePageVisited(int pageNumber)
		{
			String pageString = "page"+( pageNumber + 1 );
			if(pageString==null || pageString.Length <=0  ){
				
			}else{
				if(valuesMap[Param.Packs_displayed].IndexOf(pageString)< 0){
					if(valuesMap[Param.Packs_displayed].Length > 0)
					{
						valuesMap[Param.Packs_displayed]+=",";
					}
					valuesMap[Param.Packs_displayed]+=pageString;
				}	
			}
		}
		
		public void PrimaryStore_scrollDone(){
			valuesMap[Param.Pstore_Scroll] = "yes";
		}
		
		/// <summary>
		/// Returns true only on a closed-to-open change. A second call while the store is open
		/// changes nothing and returns false, so visits are not counted twice. Each new visit
		/// resets the page list, scroll flag and outcome, and starts the visit timer.
		/// </summary>
		public bool PrimaryStoreOpened()
		{
			if(mPrimaryStoreIsNowOpened == false)
			{
				mPrimaryStoreIsNowOpened = true;
				primaryStoreVisits++;
				valuesMap[Param.PStore_Visits] = ""+primaryStoreVisits;
				valuesMap[Param.Packs_displayed] = string.Empty;
				valuesMap[Param.Store_Outcome] = StoreOutcome.abandon.ToString();
				valuesMap[Param.Pstore_Scroll] = "no";
				
				primaryStoreOpenedMillis = getCurrentTimeMillis();	
				SetStoreOutCome(StoreOutcome.abandon);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Visit time is in whole seconds from integer division. For example, opened at 1,000 ms
		/// and closed at 13,500 ms gives 12500/1000 = "12". A close without a matching open is
		/// ignored.
		/// </summary>
		public void PrimaryStoreClosed()
		{
			if(mPrimaryStoreIsNowOpened == true)
			{
				mPrimaryStoreIsNowOpened = false;
				valuesMap[Param.PStore_Visit_Time] = "" + (int)Math.Max(0, (getCurrentTimeMillis() - primaryStoreOpenedMillis)/1000);
				SetStorePrePath(StorePrePath.unknown);
			}
		}
		
		public void SetStoreOutCome(StoreOutcome storeOutcome)
		{
			//Store Outcome
			valuesMap[Param.Store_Outcome] = storeOutcome.ToString();
		}
		
		public void SetStorePrePath(StorePrePath prePath)
		{
			valuesMap[Param.Store_PrePath] = prePath.ToString();
		}
		
		/// <summary>
		/// Counts a secondary-store visit only on a closed-to-open change. SecondaryStoreClosed
		/// clears the flag so that the next open counts again.
		/// </summary>
		public void SecondaryStoreOpened()
		{
			if(mSecondaryStoreIsNowOpened == false)
			{
				mSecondaryStoreIsNowOpened = true;
				secondaryStore_Visits++;
				valuesMap[Param.SStore_Visits] = ""+secondaryStore_Visits;
			}
		}
		
		public void SecondaryStoreClosed()
		{
			if(mSecondaryStoreIsNowOpened == true)
			{
				mSecondaryStoreIsNowOpened = false;
			}
		}
		
		/// <summary>
		/// The index wraps before the write, so the 257th sample overwrites slot 0. The size stops
		/// at 256, which GetAvgFPS uses as the number of valid samples.
		/// </summary>
		public void SetCurrentDeltaTime(float deltaTime)
		{
			fpsBuferIndex %= fpsBufer.Length;
			fpsBufer[fpsBuferIndex++] = (int)(1/deltaTime);
			fpsBuferSize = Mathf.Min(fpsBuferSize+1, fpsBufer.Length);
		}
		
		/// <summary>
		/// Only the counters are reset. Old samples stay in the array, but GetAvgFPS reads just the
		/// first fpsBuferSize slots, and those get overwritten first.
		/// </summary>
		public void ResetFPSCalculation()
		{
			fpsBuferSize = 0;
			fpsBuferIndex = 0;
		}
		
		private int GetAvgFPS()
		{
			int totalFPS = 0;
			for(int i = 0; i < fpsBuferSize; i++)
				totalFPS+=fpsBufer[i];
			
			// The average is integer-truncated, and it is 0 when no sample has been recorded since
			// the last reset.
			return fpsBuferSize == 0 ? 0: totalFPS/fpsBuferSize;
		}
		
		public void SetConnectionType(ConnectionType connectionType)
		{
			valuesMap[Param.Connection_Type] = ConnectionTypeStr[(int)connectionType];
		}
		
		public void SetLastSpotPlayerVisit(String lastMap){
			valuesMap[Param.Last_Map] = lastMap;
			PlayerPrefs.SetString( "Metrics.lastMap", lastMap );
		}
		
		public void SetLastSectorPlayerPlayed(String lastSector){
			valuesMap[Param.Max_Map] = lastSector;
			PlayerPrefs.SetString( "Metrics.maxMap", lastSector );
		}
		
		/// <summary>
		/// Counts every finished battle and every win. The values go to PlayerPrefs without a Save
		/// call here.
		/// </summary>
		public void BattleFinished(bool PvP, bool victory)
		{
			totalbattlesDone++;
			valuesMap[Param.XP] = ""+totalbattlesDone;
			PlayerPrefs.SetInt("Metrics.totalbattlesDone", totalbattlesDone);
			if (victory) {
				totalbattlesWon++;
				valuesMap[Param.Battle_Won] = ""+totalbattlesWon;
				PlayerPrefs.SetInt("Metrics.totalbattlesWon", totalbattlesWon);
			}
		}
		
		public void DailyBattles_inc(bool isPvP){
			if (isPvP) {
				dailyBattlesPvP++;
				valuesMap[Param.DailyBattlesPvP] = ""+dailyBattlesPvP;
				PlayerPrefs.SetInt("Metrics.dailyBattlesPvP", dailyBattlesPvP);
			} else {
				dailyBattlesPvE++;
				valuesMap[Param.DailyBattlesPvE] = ""+dailyBattlesPvE;
				PlayerPrefs.SetInt("Metrics.dailyBattlesPvE", dailyBattlesPvE);
			}
		}
		public bool DailyBattles_isReportNeeded() {
			// True when some daily battle was counted and the day index since first connection has
			// moved past the last reported day. For example, last reported day 3 with today at day
			// 4 gives true.
			return (dailyBattlesPvP > 0 || dailyBattlesPvE > 0) && (dailyBattlesLastDayReported < GetDaysPassedFromFirstTime());
		}
		public void DailyBattles_reset(){
			dailyBattlesPvP = 0;
			valuesMap[Param.DailyBattlesPvP] = ""+dailyBattlesPvP;
			PlayerPrefs.SetInt("Metrics.dailyBattlesPvP", dailyBattlesPvP);
			dailyBattlesPvE = 0;
			valuesMap[Param.DailyBattlesPvE] = ""+dailyBattlesPvE;
			PlayerPrefs.SetInt("Metrics.dailyBattlesPvE", dailyBattlesPvE);
			// Records today's day index, so no report is needed again until the day index
			// advances.
			dailyBattlesLastDayReported = GetDaysPassedFromFirstTime();
			PlayerPrefs.SetInt("Metrics.dailyBattlesLastDayReported", dailyBattlesLastDayReported);
		}
		
		private int GetDaysPassedFromFirstTime()
		{
			// For example, 2 days and 3 hours after the first connection is 183,600,000 ms.
			// Divided by 86,400,000 this is 2.125, which truncates to 2.
			int daysPassed = (int)(Mathf.Max(0, getCurrentTimeMillis()-playerFirstConnectionMillis)/86400000.0f);
			return daysPassed;
		}
		
		public void MainMissionRetriesReset()
		{
			mainMissionRetries = 0;
			valuesMap[Param.Jumps] = ""+mainMissionRetries;
			PlayerPrefs.SetInt("Metrics.MainMissionRetries", mainMissionRetries);
		}
		public void MainMissionRetriesInc()
		{
			mainMissionRetries++;
			valuesMap[Param.Jumps] = ""+mainMissionRetries;
			PlayerPrefs.SetInt("Metrics.MainMissionRetries", mainMissionRetries);
		}
		
		public void GlobalPlayTimeStartResume()
		{
			globalPlayTimeSessionStartedAt = getCurrentTimeMillis();
		}
		/// <summary>
		/// Adds the whole seconds since the last resume to the total. For example, resumed at
		/// 10,000 ms and paused at 75,900 ms adds 65.
		/// </summary>
		public void GlobalPlayTimePause()
		{
			int secondsPlayedOnThisSession = (int) (globalPlayTimeSessionStartedAt < 0 ? 0 : Mathf.Max(0, (getCurrentTimeMillis() - globalPlayTimeSessionStartedAt)/1000));
			globalPlayTimeAccumulated += secondsPlayedOnThisSession;
			globalPlayTimeSessionStartedAt = -1;//prevent double add when pausing without resuming..
			PlayerPrefs.SetInt("Metrics.globalPlayTimeAccumulated", globalPlayTimeAccumulated);
		}
		private int GlobalPlayGetSecondsPlayed()
		{
			// Includes the running session's seconds without adding them to the stored total, so
			// reading this value does not change the accumulated play time.
			int secondsPlayedOnThisSession = (int) (globalPlayTimeSessionStartedAt < 0 ? 0 : Mathf.Max(0, (getCurrentTimeMillis() - globalPlayTimeSessionStartedAt)/1000));
			return globalPlayTimeAccumulated + secondsPlayedOnThisSession;
		}
		
		/// <summary>
		/// The JSON object is loaded from PlayerPrefs once, on first use, starting from "{}" if
		/// nothing is saved. Each completion stores seconds since the epoch under the sku and saves
		/// the whole object back.
		/// </summary>
		public void  DailyMissions_SetCompletedAt(string sku)
		{
			if(dailyMissionsCompletedAt == null){
				dailyMissionsCompletedAt = JSONNode.Parse(PlayerPrefs.GetString("Metrics.dailyMissionsCompletedAt", "{}"));
			}
			dailyMissionsCompletedAt[sku] = ""+(getCurrentTimeMillis()/1000);
			PlayerPrefs.SetString("Metrics.dailyMissionsCompletedAt", dailyMissionsCompletedAt.ToString());
		}
		/// <summary>
		/// The stored seconds are converted to milliseconds. A sku with no recorded completion
		/// returns 0.
		/// </summary>
		public long DailyMissions_GetPreviousSkuCompletedAt(string sku)
		{
			if(dailyMissionsCompletedAt == null){
				dailyMissionsCompletedAt = JSONNode.Parse(PlayerPrefs.GetString("Metrics.dailyMissionsCompletedAt", "{}"));
			}
			if(dailyMissionsCompletedAt[sku] == null) {
				return 0;
			}
			return dailyMissionsCompletedAt[sku].AsLong*1000;
		}
	
		/// <summary>
		/// Entries the caller gives a non-null value are copied as they are. A null value asks this
		/// class to fill the entry, either computed live in the cases below or taken from valuesMap
		/// in the default case. The output is keyed by Param.ToString() names.
		/// </summary>
		public Dictionary<String, String> populateEmptyParameters(Dictionary<Param,String> parameters)
		{
			Dictionary<String, String> filledParameters = new Dictionary<string,string>();
			
			foreach(Param p in parameters.Keys)
			{
				if(parameters[p] == null){
					String empty = string.Empty;
					switch(p){
					case Param.Player_Gains:
						// Built as, for example, "PC:12.5,SC:3" from the lifetime totals kept by
						// AddCurrency.
						empty = "PC:"+playerGainPC+",SC:"+playerGainSC;
						break;
					case Param.User_LocalTime:
						 empty = string.Empty + DateTime.Now;
						break;
					case Param.Avg_FPS:
						empty = ""+GetAvgFPS();
						break;
					case Param.Global_Playtime:
						empty = ""+GlobalPlayGetSecondsPlayed();
						break;
					case Param.Days_Played:
						empty = "" + getDaysPlayed();
						break;
					case Param.Current_MM:
						empty = "None";
						if(InstanceManager.MyUserData != null && InstanceManager.MyUserData.missionData != null)
						{
							Mission mission = InstanceManager.MyUserData.missionData.GetMainMission();
							if(mission != null)
								empty = mission.Sku;
						}
						break;
					case Param.Ship_Tier:
						empty = "NA";
						if(InstanceManager.MyUserData != null)
						{
							ShipData ship = InstanceManager.MyUserData.currentShip;
							if(ship != null)
								empty = ""+ship.level;
						}
						break;						
					case Param.High_Ship_Tier:
						empty = "NA";
						// Stays "NA" when there is no user data or ship list, or when no non-null
						// ship has a level above 0. Otherwise it is the highest level, for example
						// levels 2, 5, 3 give "5".
						if(InstanceManager.MyUserData != null)
						{
							List<ShipData> ships = InstanceManager.MyUserData.availableShips;
							int tier = 0;
							if(ships != null)
							{
								foreach(ShipData s in ships)
								{
									if(s != null && tier < s.level)
									{
										tier = s.level;
										empty = ""+s.level;
									}
								}
							}
						}
						break;						
					case Param.Ship_Power:
						if(InstanceManager.MyUserData != null && InstanceManager.MyUserData.currentShip != null)
						{
							// currentShip is checked as for Ship_Tier above; Ship_Power stays an
							// empty string when there is no user data or no current ship.
							int power = InstanceManager.MyUserData.currentShip.GetShipPower();
							empty = power.ToString();
						}
						break;						
					// Reports the milliseconds since the previous Duration fill, or since Init for
					// the first one, and then moves the mark to now. Each fill uses up its
					// interval. For example, Init at 1,000,000 and a call at 1,004,200 gives
					// "4200", and a call 300 ms later gives "0" because values under 500 are
					// dropped.
					case Param.Duration:
						if(tutorialLastStepMillis < 0)
						{
							tutorialLastStepMillis = initDoneAt;
						}
						long durMs = getCurrentTimeMillis() - tutorialLastStepMillis;
						empty = "" + (durMs < 500 ? 0 : durMs);//ignore small values
						tutorialLastStepMillis = getCurrentTimeMillis();
						break;
					case Param.Total_Duration:
						empty = "" + GlobalPlayGetSecondsPlayed();
						break;
					case Param.Game_Completed:
						if(InstanceManager.MyUserData != null && InstanceManager.MyUserData.missionData != null)
						{
							string completed = InstanceManager.MyUserData.missionData.AreAllMainMissionsCompleted() ? "yes": "no";
							// Game_Completed, Push_Impact and Pack_Collection also write the value
							// back into valuesMap, so later default lookups see it.
							valuesMap[Param.Game_Completed] = completed;
							empty = completed;
						}else{
							empty = "n/a";
						}
						break;
					case Param.Push_Impact:
						string push = NotificationsManager.Instance.mGameStartedWithNotifications ? "yes": "no";
						valuesMap[Param.Push_Impact] = push;
						empty = push;
						break;
					case Param.IsPayer:
						empty = "NA";
						if(InstanceManager.MyUserData != null) {
							empty=""+InstanceManager.MyUserData.IsPayer();
						}
						break;
					case Param.inAppPurchaseSpent:
						empty = "NA";
						if(InstanceManager.MyUserData != null)
						{						
							empty = "" + InstanceManager.MyUserData.inAppPurchaseSpent;
						}
						break;
					case Param.Pack_Collection:
						valuesMap[Param.Pack_Collection] = ""+packsBoughtCounter;
						empty = ""+packsBoughtCounter;
						break;
					default:
						// Any Param without a case here returns its stored value. That is an empty
						// string if nothing has set it since construction.
						empty = valuesMap[p];
						break;
					}

					filledParameters.Add(p.ToString(), empty);
				}else{
					filledParameters.Add(p.ToString(), parameters[p]);
				}
			}
			
			return filledParameters;
			
		}
		
		/// <summary>
		/// Milliseconds since 1970-01-01 UTC, truncated to long. Every stored and compared
		/// timestamp in this class uses this clock.
		/// </summary>
		public long getCurrentTimeMillis()
		{
			return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
		}
		
		public long getDaysPlayed()
		{
			// Integer division to whole days before the clamp. For example, 200,000,000 ms / 1000
			// / 86400 gives 2.
			long daysPlayed = (long)(Mathf.Max(0,(getCurrentTimeMillis() - playerFirstConnectionMillis)/1000/86400));//seconds / (hours*minu*secs)/millis
			return daysPlayed;
		}
				
		/** Special stuff for the tutorial */
		private long tutorialFirstStepMillis = -1;
		/// <summary>
		/// -1 means no Duration has been reported yet. populateEmptyParameters then uses initDoneAt
		/// as the starting point.
		/// </summary>
		private long tutorialLastStepMillis = -1;
	}	
	
}
