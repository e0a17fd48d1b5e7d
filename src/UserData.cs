/*
 * Holds the local player's profile. LoadData rebuilds it from a server JSON node: currencies,
 * ships, world map, inventory, feats, missions and, when the config enables them, factions. ToJSON
 * writes currencies, ships, inventory, counters and flow site back, merging the world map and
 * mission output into one pveData object. The remaining methods act on this shared state: ship sid
 * assignment and current-ship choice, PvP HP saving and restoring, faction reputation, and unlock
 * checks against main-mission requirements. PrepareForPvP must run before RestoreHpAfterPvP or
 * FinishPvP, because it records the HP that they restore.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using P31RestKit;
using UnityEngine;

[Serializable]
public class UserData {

	/*
	 * Variables
	 */
	public enum EGameMode {
		LOGIN,
		HANGAR,
		FIGHT,
	};

	public enum EFlowSite {
		NONE = 0,
		SETTLEMENT,
		MAP,
		PVP
	}

	/// <summary>
	/// pveData is parsed by both WorldMapData and MissionData. ToJSON writes both of them back
	/// under this one key.
	/// </summary>
	public const string DATA_ATT_PVE_DATA = "pveData";
	public const string DATA_ATT_INVENTORY = "inventory";
	public const string DATA_ATT_FEATS_LOG = "featStats";
	public const string DATA_ATT_FACTIONS = "factions";
	public const string DATA_ATT_STARTER_PACK_TIME = "starterPackTime";
	public const string DATA_ATT_STARTER_PACK_BOUGHT = "starterPackBought";


	private const string DEFAULT_CATEGORY = "default";
	public const string TUTORIAL_CATEGORY = "tutorial";
	private const string TUTORIAL_FLAG_TYPES = "types";

	/// <summary>
	/// Short keys inside each faction entry. The sku key is also used to read a reward definition's
	/// sku.
	/// </summary>
	private const string DATA_FACTION_ATT_SKU = "sku";
	private const string DATA_FACTION_ATT_REP_POINTS = "rp";
	private const string DATA_FACTION_ATT_REP_RANKING_SKU = "rr";

	
	/* public values */
	public string userName = "You";
	public int currentShipSid;
	public ShipData currentShip;
	public int hangarSlots;
	public long softCurrency;
	public long premiumCurrency;
	public long reputation;
	public List<ShipData> availableShips = new List<ShipData>();
	public InventoryData inventoryData = new InventoryData();
	public WorldMapData worldMapData;
	public MissionData missionData;
	public long elo;
	public long totalWins;
	public long totalLosses;
	public string country;
	public float inAppPurchaseSpent;
	public long R1;
	public long R2;
	public long R3;
	
	public EGameMode mode = EGameMode.FIGHT;

	public bool playOffline = true;
	
	/* private values */
	private string userId;

	/// <summary>
	/// en segundos
	/// </summary>
	public long timeSinceStartPack;
	public bool starterPackBought = false;

	/*
	 * Constructor
	 */
	public UserData() {
		mode = EGameMode.FIGHT;
		hangarSlots = 4;
		currentShip = new ShipData();
		country = string.Empty;
		inAppPurchaseSpent = 0;
	}

	/*
	 * Public methods
	 */	
	private static List<string> flowSiteSkus = new List<string>() { "NONE", "SETTLEMENT", "MAP", "PVP" }; 

	/// <summary>
	/// Indexes flowSiteSkus by the enum's ordinal, so the list order must match EFlowSite. An
	/// out-of-range value such as (EFlowSite)7 falls back to NONE's sku.
	/// </summary>
	public static string EFlowSiteToSku( EFlowSite _value ) {
		int index = (int)_value;
		return ( index < 0 || index >= flowSiteSkus.Count ) ? EFlowSiteToSku( EFlowSite.NONE ) : flowSiteSkus[ index ];
	}

	/// <summary>
	/// Reverse lookup: "MAP" is at index 2 and gives EFlowSite.MAP. A null or unknown string gives
	/// NONE.
	/// </summary>
	public static EFlowSite SkuToEFlowSite( string _value ) {
		int rawEnumValue = flowSiteSkus.IndexOf( _value );
		return ( rawEnumValue == -1 ) ? EFlowSite.NONE : (EFlowSite)rawEnumValue;
	}
	
	public void Destroy() {
	}

	/// <summary>
	/// Drops flags, the current reward and factions. Ships, currencies and mission data are left as
	/// they are.
	/// </summary>
	public void Clear() {
		ClearFlags();
		ClearRewards();
		ClearFactions();
	}

	/// <summary>
	/// Optional keys such as starter pack, moneySpent and win counts are reset before they are
	/// read, so an absent key gives a default rather than the old value. R1 to R3 keep their
	/// previous values when absent.
	/// </summary>
	public void LoadData(JSONNode data) {
		Debug.Log( data.ToString() );
		LoadFlags(data[ "flags" ]);
		softCurrency = data["sc"].AsInt;
		premiumCurrency = data["pc"].AsInt;
		
		// -1 means the starter pack window has not started. ShouldSeeStarterPack treats any value
		// at or below zero as unset.
		timeSinceStartPack = -1;
        starterPackBought =	false;
		if (data[DATA_ATT_STARTER_PACK_TIME] != null) {
			timeSinceStartPack = data[DATA_ATT_STARTER_PACK_TIME].AsLong;
		}
		if (data[DATA_ATT_STARTER_PACK_BOUGHT] != null) {
			starterPackBought = data[DATA_ATT_STARTER_PACK_BOUGHT].AsBool;
		}

		if ( data[ "r1" ] != null )
			R1 = data[ "r1" ].AsLong;
		
		if ( data[ "r2" ] != null )
			R2 = data[ "r2" ].AsLong;
		
		if ( data[ "r3" ] != null )
			R3 = data[ "r3" ].AsLong;
		
		currentShipSid = data["selectedShip"].AsInt;
		hangarSlots = data["hangarSlots"].AsInt;
		userName = data["name"];

		if (data["userId"] != null) {
			userId = data["userId"];
		} else {
			// With no userId in the data, the network uid is taken only in play mode; otherwise
			// userId keeps its previous value.
			if (UnityEngine.Application.isPlaying) {
				userId = InstanceManager.RequestNetwork.uid;
			}
		}


		if (data["moneySpent"] != null) {
			inAppPurchaseSpent = data["moneySpent"].AsFloat;
		} else {
			inAppPurchaseSpent = 0;
		}
		
		string flowSiteValueAtString = data[ "flowSite" ];
		EFlowSite flowSiteValueAtEnum = EFlowSite.NONE;

		if(  string.IsNullOrEmpty( flowSiteValueAtString ) )
		{
			// compatibility method due to SPARTA-1923: we've removed the following action points 
			//       (pvp_complete, pvp_defeat, pve_start_aggressor and pve_start_victim )
			//		 but the users in this version (which they have not received these actions 
			//		 in coming from 1.1.7) have the flow site to null, so in order to correct
			//		 it, we set the user into the settlement
			flowSiteValueAtEnum = EFlowSite.SETTLEMENT;
		}
		else
		{
			//From 1.1.8 and above server actions give us a valid sku so we pass it
			flowSiteValueAtEnum = SkuToEFlowSite( flowSiteValueAtString );
		}
		
		// this should never happen, but this means that our mapping at the constant list
		// flowSiteSkus is missing one definition from server  
		if( flowSiteValueAtEnum == EFlowSite.NONE )
		{
			// An explicit "NONE" sku also reaches this branch, because it maps to NONE as well.
			// The value is stored anyway.
			Debug.LogError( "Flow site " + flowSiteValueAtString + " come from server is not supported by the client." );
		}
		
		
		SetFlowSite( flowSiteValueAtEnum );
		
		// The ship list is rebuilt from scratch, and the current ship is whichever loaded ship has
		// the selected sid.
		JSONArray shipsData = data["ships"].AsArray;
		int num_ships = shipsData.Count;
		availableShips.Clear();
		currentShip = null;
		
		for(int i = 0; i < num_ships; i++) {
			ShipData aux = new ShipData();
			aux.LoadData(shipsData[i]);
			
			availableShips.Add(aux);
			if(aux.sid == currentShipSid) {
				currentShip = aux;
			}
		}
		
		//set the first ship as current ship if we dont have any
		if(currentShip == null && availableShips.Count > 0) {
			// If selectedShip is 9 and the ships have sids 1 and 2, ship 1 becomes current while
			// currentShipSid stays 9.
			currentShip = availableShips[0];
		}

		// World map and mission objects are created once and reused across loads; each reloads
		// from pveData.
		if(worldMapData == null){
			worldMapData = new WorldMapData();
		}

		worldMapData.LoadData(data[DATA_ATT_PVE_DATA]);
		
		inventoryData.LoadData(data[DATA_ATT_INVENTORY]);
		
		InstanceManager.FeatManager.LoadData(data[DATA_ATT_FEATS_LOG]);

		elo = data["elo"].AsLong;
		totalWins = 0;
		totalLosses = 0;
		if (data["totalWins"] != null) {
			totalWins = data["totalWins"].AsLong;
		}
		if (data["totalLosses"] != null) {
			totalLosses = data["totalLosses"].AsLong;
		}
		
		if(missionData == null) {
			missionData = new MissionData(this);
		}
		missionData.LoadData(data[DATA_ATT_PVE_DATA]);

		// When factions are disabled, SetupFactions is not called and factionDatas keeps whatever
		// it held before.
		if (InstanceManager.Config.IsFactionsEnabled()) {
			JSONNode _factionData = null;

			if (data != null) {
				_factionData = data[DATA_ATT_FACTIONS];
			} else {
				_factionData = null;
			}

			SetupFactions( _factionData );
		}

		//Reputation is out for now
		reputation = 30;
	}
	
	/// <summary>
	/// Numbers are written as strings, and LoadData parses them back with AsInt or AsLong. Flags,
	/// factions and starter pack fields are not written here.
	/// </summary>
	public JSONNode ToJSON() {
		JSONNode _outJSON = new JSONClass();
		_outJSON["sc"] = softCurrency.ToString();
		_outJSON["pc"] = premiumCurrency.ToString();
		_outJSON["selectedShip"] = currentShipSid.ToString();
		_outJSON["hangarSlots"] = hangarSlots.ToString();
		_outJSON["name"] = userName;
		_outJSON["r1"] = R1.ToString();
		_outJSON["r2"] = R2.ToString();
		_outJSON["r3"] = R3.ToString();
		if (!string.IsNullOrEmpty(userId)) {
			_outJSON["userId"] = userId;
		}
		_outJSON["moneySpent"] = inAppPurchaseSpent.ToString();
		_outJSON["flowSite"] = EFlowSiteToSku( flowSite );
		
		JSONArray _shipsData = new JSONArray();
		for(int i = 0; i < availableShips.Count; i++) {
			_shipsData.Add(availableShips[i].ToJSON());
		}
		
		_outJSON[ "ships" ] = _shipsData;
		
		_outJSON[DATA_ATT_INVENTORY] = inventoryData.ToJSON();
		
		_outJSON["elo"] = elo.ToString();
		_outJSON["totalWins"] = totalWins.ToString();
		_outJSON["totalLosses"] = totalLosses.ToString();
		
		JSONNode _misionJSON = missionData.ToJSON();
		JSONNode _worldMapJSON = worldMapData.ToJSON();

		// World map and mission properties are copied side by side into a fresh pveData object, so
		// LoadData can hand the same node to both.
		_outJSON[DATA_ATT_PVE_DATA] = new JSONClass();
		
		if(_worldMapJSON != null) {
			Dictionary<string, JSONNode> _propertiesOfNode = (_worldMapJSON as JSONClass).m_Dict;
			
			if(_propertiesOfNode != null) {
				foreach( KeyValuePair<string, JSONNode> item in _propertiesOfNode) {
					_outJSON[DATA_ATT_PVE_DATA].Add(item.Key, item.Value);
				}
			}
		}
		
		if(_misionJSON != null) {
			Dictionary<string, JSONNode> _propertiesOfNode = (_misionJSON as JSONClass).m_Dict;
			
			if(_propertiesOfNode != null) {
				foreach( KeyValuePair<string, JSONNode> item in _propertiesOfNode) {
					_outJSON[DATA_ATT_PVE_DATA].Add(item.Key, item.Value);
				}
			}
		}
		
		return _outJSON;
	}

	public void Update() {
		if(missionData != null) {
			missionData.Update();
		}
	}
	
	/// <summary>
	/// Any recorded purchase amount above zero marks the user as a payer.
	/// </summary>
	public bool IsPayer() {
		return inAppPurchaseSpent > 0;
	}
	
	/** GESTION DE LOS SHIPS **/
	
	/*
	 * adds a ship from the currently loaded Ship definitions and adds it to the user
	 */
	public ShipData AddShip(string ship_sku, int sid)
	{
		// Only skus defined in the "ships" category can be added. For any other sku nothing
		// changes and null is returned.
		DefinitionNode shipNode = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", ship_sku);
		ShipData aux = null;

		if(shipNode!=null)
		{
			// Create and load it
			aux = new ShipData();
			aux.LoadDataFromDefinition(shipNode, true);

			// The overload below assigns the next free sid, and the caller's sid then replaces it.
			AddShip(aux);

			//just override the sid for now
			aux.sid = sid;
		}

		return aux;
	}
	
	/*
	 * adds a ship to the user, assigning it a new sid id
	 */
	public void AddShip(ShipData ship) {
		// Every ship gets max existing sid + 1 (AddShip(string, int) then sets its given sid). With
		// sids 1, 2 and 5 the new ship gets 6; with no ships it gets 1.
		ship.sid = GetNextShipSid();
		availableShips.Add(ship); 
	}
	
	/// <summary>
	/// When the current ship is removed, the ship that moved into its index becomes current, or the
	/// last ship if it was at the end. Removing index 2 of three ships selects the new index 1.
	/// With no ships left, the current ship becomes null and its sid -1.
	/// </summary>
	public void RemoveShip(ShipData ship) {
		if(availableShips != null){
			int index = availableShips.IndexOf(ship);
			
			if(index > -1) {
				availableShips.Remove(ship);
			}
			
			//if we are removing the current ship, get another one
			if(currentShip == ship) {
				if(index >= availableShips.Count) {
					index = availableShips.Count - 1;
				}
				
				ship = (index > -1) ? availableShips[index] : null;
				SetCurrentShip(ship);
			}
		}
	}
	
	private int GetNextShipSid() {
		// Starting from 0 makes an empty list yield sid 1.
		int _max = 0;
		for(int i = 0; i < availableShips.Count; i++) {
			_max = Math.Max(_max, availableShips[i].sid);
		}
		
		return _max + 1;
	}
	
	/// <summary>
	/// Keeps currentShipSid in step with currentShip; a null ship stores -1.
	/// </summary>
	public void SetCurrentShip(ShipData s) {
		currentShip = s;
		
		if(currentShip != null) {
			currentShipSid = s.sid;
		} else {
			currentShipSid = -1;
		}
	}
	
	/* FLOW SITE */
	private EFlowSite flowSite;

	public EFlowSite GetFlowSite() {
		return flowSite;
	}

	public void SetFlowSite( EFlowSite _value ) {
		flowSite = _value;
	}

	/// <summary>
	/// Returns the first ship of that type in list order, or null if there is none.
	/// </summary>
	public ShipData GetAvailableShipByType(string type){
		for (int i = 0; i < availableShips.Count; i++) {
			if(availableShips[i].type == type){
				return availableShips[i];
			}
		}
		return null;
	}

	/**
	 * Given a _level, returns the number of ships that have atleast _level
	 */
	public int GetNumOfShipsOfAtleastLevel(int _level)
	{
		int ret = 0;

		if(availableShips!=null)
		{
			// See how many ships user has of at least _level
			for (int i = 0; i < availableShips.Count; i++) {
				if(availableShips[i].level >= _level){
					ret ++;
				}
			}
		}

		return ret;
	}

	public bool HasAlreadyUpgradedAShip(){
		return GetNumOfShipsOfAtleastLevel(2)>0;
	}

	
	// PvP
	public void PrepareForPvP(bool _playOffline){
		// Sets the PvP flow site and heals the current ship to max HP for the match. First it
		// saves the ship's HP and the server time, so RestoreHpAfterPvP can put them back.
		playOffline = _playOffline;
		SetFlowSite(UserData.EFlowSite.PVP);
		if(currentShip != null){
			needsToRestoreHp = true;
			// The ship is updated before its HP is read, so the saved value reflects its state up
			// to now.
			currentShip.Update();
			hpBeforePvP = currentShip.currentHP;
			int maxHP = currentShip.GetMaxHP();
			startRepairingTimeBeforePvP = InstanceManager.RequestNetwork.GetServerTime();
			currentShip.SetHP(maxHP, true);
		}
	}
	
	private bool needsToRestoreHp = false;
	private double startRepairingTimeBeforePvP = 0;
	private int hpBeforePvP = 0;
	
	public void RestoreHpAfterPvP(){
		// Runs at most once per PrepareForPvP, because the flag is cleared first. A ship that was
		// below max HP has its repair start time set to the saved time and then runs UpdateRepair.
		if(needsToRestoreHp && currentShip != null){
			needsToRestoreHp = false;
			int maxHP = currentShip.GetMaxHP();
			currentShip.SetHP(hpBeforePvP, true); //set it to what it was before the pvp
			if(hpBeforePvP < maxHP){ //if it was not at maxHP, it means we restore it
				currentShip.SetStartRepairingTime(startRepairingTimeBeforePvP); //we remember time to know how much it damaged it.
				currentShip.UpdateRepair();
			}
		}
	}
	
	public void FinishPvP(){
		// Returns to the offline default and restores HP only if PrepareForPvP saved it.
		playOffline = true;
		if(needsToRestoreHp){
			RestoreHpAfterPvP();
		}
	}

	public void FinishPvPMatch( RequestNetwork.EPvPMatchFinishReason _reason ) {
		// Acts only while the flow site is PVP, and reports HP and sid to the server only for
		// online matches. The flow site itself stays PVP.
		if( GetFlowSite() == UserData.EFlowSite.PVP ) {
			if(!playOffline) {
				InstanceManager.RequestNetwork.FinishPvPMatch( currentShip.currentHP, currentShip.sid, _reason );
			}
			FinishPvP();
		}
	}


	/**
	 * FLAGS
	 */
	public FlagsData FlagsData {
		get {
			// Created lazily, so LoadFlags still works after ClearFlags has set it to null.
			if( flagsData == null ) {
				flagsData = new FlagsData();
			}

			return flagsData;
		}
	}

	private FlagsData flagsData;

	private void ClearFlags() {
		if( flagsData != null ) {
			flagsData.Clear();
			flagsData = null;
		}
	}

	private void LoadFlags( JSONNode _value ) {
		FlagsData.LoadData( _value );
	}

		/**
	 * FIN FLAGS
	 */

	/**
	 * REWARDS
	 */

	private DefinitionNode currentReward;

	private void ClearRewards() {
		currentReward = null;
	}

	public void UpdateCurrentReward( string _latestMainMissionCompletedSku ) {
		// A null sku becomes empty before the rules lookup. The reward found may be null, and
		// CurrentReward and CurrentRewardSku pass that on.
		if( _latestMainMissionCompletedSku == null ) {
			_latestMainMissionCompletedSku = string.Empty;
		}

		currentReward = RulesManager.Instance.GetRewardSkuByMainMission( _latestMainMissionCompletedSku );

		string currentRewardSku = string.Empty;

		if( currentReward != null ) {
			currentRewardSku = currentReward.Get( DATA_FACTION_ATT_SKU );
		}

		Debug.Log( "currentRewardSku = " + currentRewardSku );
	}

	public DefinitionNode CurrentReward {
		get {
			return currentReward;
		}
	}

	public string CurrentRewardSku {
		get {
			return ( currentReward == null ) ? null : currentReward.Get( DATA_FACTION_ATT_SKU );
		}
	}

	/*
	 * FACTIONS
	 */
	public class FactionData {
		private int repPoints;
		private string repRankingSku;
		
		public FactionData() {
		}

		public void Reset() {
			RepPoints = 0;
			RepRankingSku = null;
		}

		public void LoadData( JSONNode _data ) {
			// Resetting first means a null entry leaves the reset values instead of old ones.
			Reset();

			if( _data != null ) {
				RepPoints = _data[ DATA_FACTION_ATT_REP_POINTS ].AsInt;
				RepRankingSku = _data[ DATA_FACTION_ATT_REP_RANKING_SKU ];
			}
		}

		public int RepPoints {
			get {
				return repPoints;
			}
			set {
				// With a maximum of 1000 and a minimum of 0, setting 1200 stores 1000 and setting
				// -50 stores 0. Reset's 0 is clamped the same way.
				int maxRepPointsBecauseOfTopRepRanking = RulesManager.Instance.GetAllRepRankingMaxRP();
				int minRepPointsBecauseOfLowestRepRanking = RulesManager.Instance.GetAllRepRankingMinRP();

				if( value > maxRepPointsBecauseOfTopRepRanking ) {
					value = maxRepPointsBecauseOfTopRepRanking;
				}
				else if( value < minRepPointsBecauseOfLowestRepRanking ) {
					value = minRepPointsBecauseOfLowestRepRanking;
				}

				repPoints = value;
			}
		}

		public string RepRankingSku {
			get {
				return repRankingSku;
			}
			set {
				repRankingSku = value;
			}
		}

		public override string ToString ()
		{
			return string.Format( "[FactionData: RepPoints={0}, RepRankingSku={1}]", RepPoints, RepRankingSku );
		}
		
	}

	private Dictionary< string, FactionData > factionDatas; 
	public Dictionary< string, FactionData > FactionDatas {
		get {
			return factionDatas;
		}
	}

	private void ClearFactions() {
		if( factionDatas != null ) {
			factionDatas.Clear();
		}

		factionDatas = null;// a lo mejor un clear() es suficiente
	}

	private void SetupFactions( JSONNode _data ) {
		// Expects a JSON array of faction objects. Empty entries are skipped, and so are entries
		// whose sku has no faction definition, after logging. factionDatas stays null until the
		// first valid entry. A repeated sku makes Dictionary.Add throw.
		ClearFactions();

		if( _data != null ) {
			// esto es un array
			JSONArray dataAsArray = _data.AsArray;
			
			int i;
			int iMax = dataAsArray.Count;
			
			DefinitionsManager definitionsManager = DefinitionsManager.Instance;
			
			string sku;
			
			JSONNode factionData;
			
			for( i = 0; i < iMax; ++i ) {
				// iteramos cada faccion
				factionData = dataAsArray[ i ];
				
				if( factionData != null &&
				    factionData.Count > 0 ) {

					sku = factionData[ DATA_FACTION_ATT_SKU ];

					if( String.IsNullOrEmpty( sku ) ||
					   definitionsManager.GetDefinitionFromCategory( DATA_ATT_FACTIONS, sku ) == null ) {
						Debug.LogError( "No definition found for faction with sku " + sku );

						continue;
					}

					FactionData newFactionData = new FactionData();
					newFactionData.LoadData( factionData );
				
					if( factionDatas == null ) {
						factionDatas = new Dictionary< string, FactionData >();
					}

					factionDatas.Add( sku, newFactionData );
				}
			
			}
		}
	}

	public FactionData GetFactionDataBySku( string _factionSku ) {
		// Returns null when factions were never set up or the sku is absent.
		FactionData factionData = null;

		if( factionDatas != null &&
		   factionDatas.ContainsKey( _factionSku ) ) {
			factionData = factionDatas[ _factionSku ];
		} 

		return factionData;
	}

	public string GetFactionRepRankingSku( string _factionSku ) {
		string _out = null;

		FactionData factionData = GetFactionDataBySku( _factionSku );

		if( factionData == null ) {
			Debug.LogWarning( "No faction defined for sku " + _factionSku );
		} else {
			_out = factionData.RepRankingSku;
		}

		return _out;
	}

	public void AddRepPoints( string _factionSku, int _points ) {
		// Negative points subtract. The setter clamps the sum, so 980 plus 50 with a maximum of
		// 1000 stores 1000. The ranking is then recomputed from the clamped total, and the rules
		// are told whether points rose.
		FactionData factionData = GetFactionDataBySku( _factionSku );

		if( factionData == null ) {
			Debug.LogWarning( "No faction defined for sku " + _factionSku );
		} else {
			int newRepPoints = factionData.RepPoints + _points;

			factionData.RepPoints = newRepPoints;

			factionData.RepRankingSku = RulesManager.Instance.GetRepRankingSkuForRepPoints( factionData.RepPoints, ( _points > 0 ) );
		}
	}

	public void PrintFactionDatas() {
		if(factionDatas != null) {
			foreach( KeyValuePair< string, FactionData > kvp in factionDatas ) {

				Debug.Log("sku = " + kvp.Key + " " + kvp.Value.ToString());

			}
		}
	}
	
	/*
	 * Checks if there has been a new mission completed (after the user has played
	 * and killed bosses (this method is called after being_report), for 
	 * ships and rooms in the shop (not for skins):
	 * *) It checks if the user previously had the ship/room available
	 * *) Once it is sure that the user has just unlocked it, the corresponding
	 * 		notification is shown.
	 */
	public void GetLastMissionCompleted()
	{
		// Acts only when this profile's userId equals the network uid. The mission sku is read
		// from the global MyUserData, not from this instance.
		if (userId == InstanceManager.RequestNetwork.uid)
		{
			string lastMission = InstanceManager.MyUserData.missionData.LastMainMissionCompletedSku;
			if (lastMission!=null)
			{
				List<DefinitionNode> shipMissionList = DefinitionsManager.Instance.GetDefinitionsWithType("items", "ship");
				CheckDefinitons(shipMissionList, lastMission, "ship");

				List<DefinitionNode> roomsMissionList = DefinitionsManager.Instance.GetDefinitionsWithType("items", "room");
				CheckDefinitons(roomsMissionList, lastMission, "room");
			}
		}
	}
	
	private void CheckDefinitons(List<DefinitionNode> defs, string lastMission, string type)
	{
		// Nothing happens until the TeachShop tutorial has been played. A definition matches when
		// the part after the colon in its requirement equals the last completed mission; for
		// example, "mission:m3" matches "m3". Each match launches an unlock notification.
		if (InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachShop)) {
			bool _newItemFound = false;
			foreach (DefinitionNode iterDef in defs) {
				if (iterDef.Has ("requirement")) {
					string requirement = iterDef.Get ("requirement");
					if (requirement.Contains ("mission")) {
						requirement = requirement.Split (':') [1];
						if (requirement == lastMission) {
							// Launch notification:
							if (type == "ship") {
								InstanceManager.FastNotificationsManager.Launch_ShipUnlocked (iterDef);
							} 
							else if (type == "room")
							{
								InstanceManager.FastNotificationsManager.Launch_RoomsUnlocked(iterDef);
							}

							string skuUseAction = iterDef.Get("useAction");
							// Items whose useAction appears in the shop get an exclamation mark,
							// but only under the Rooms shop tutorial type. A room takes its
							// category from the rooms definitions, while a ship uses "ship".
							if (!string.IsNullOrEmpty(skuUseAction) && ShopDef.IsPresentInAnyUseAction(skuUseAction)) {
								string itemCategory = string.Empty;
								if (type == "ship") {
									itemCategory = "ship";
								}
								else if (type == "room") {
									Dictionary<string, DefinitionNode> roomDefs = DefinitionsManager.Instance.GetDefinitions("rooms");
									if (roomDefs.ContainsKey(skuUseAction)) {
										itemCategory = roomDefs[skuUseAction].Get("category");
									}
								}

								if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.Rooms) {
									InstanceManager.ShopManager.exclamationMark.AddedNewItem(skuUseAction, itemCategory);
								}
							}
							
							_newItemFound = true;
						}
					}
				}
				
			}
			// The hangar refresh fires once per call, after the loop, and only for ships.
			if (_newItemFound && type == "ship")
				EventManager.Instance.DispatchEvent (EventManager.EventName.HangarRefreshShips);
		}
	}
	
	/*
	 * Report scores and progress for mission completion to P31 platforms
	 */
	public void ReportScoresAndAchievements(){
		// Reports elo to the general leaderboard. It then dispatches a 100 percent progress event
		// for each completed chapter, in sorted order, and finally a ship achievement check.
		Debug.Log ("reporting score "+ elo);
		
		// score reporting
		InstanceManager.ScoreManager.ReportScore(PlatformScoreManager.GENERAL_LEADERBOARD, elo);
		
		// chapter unlocking
		List<string> chatpers = RulesManager.Instance.GetChapterSkusSorted();
		for (int i = 0; i < chatpers.Count; i ++){
			Debug.Log ("reporting chapter "+ chatpers[i]);
			if (missionData.IsChapterCompleted(chatpers[i])){
				Debug.Log ("reporting chapter "+ chatpers[i]+" completed!");
				ChapterProgress progress = new ChapterProgress();
				progress.Setup(chatpers[i], 100);
				EventManager.Instance.DispatchEvent(progress);
			}
		}
		
		// Ship Achievements
		EventManager.Instance.DispatchEvent(EventManager.EventName.CheckShipAchievements);

	}

	public bool IsItemUnlocked(string _sku) {
		return MeetsRequirement( "items", _sku );
	}

	public bool IsItemUnlockedWithTheNextMission( string _sku ){
		// The default is true, so an item with no requirement counts as unlocked by the next
		// mission. With the requirement "mission:m2" and next mission "m2" the result is true. A
		// second part of "coming_soon" forces false, as does having no next mission.
		bool ret = true;
		
		string nextMainMissionAsSKU = InstanceManager.MyUserData.missionData.GetNextCurrentMainMissionSku();
		
		
		if(!string.IsNullOrEmpty(nextMainMissionAsSKU)) {
			DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory(
				"items", 
				_sku
			);
			
			if(itemDef.Has("requirement")) {
				string requirement = itemDef.Get("requirement");
				if(!string.IsNullOrEmpty(requirement)) {
					//mission:m1 or mission:m1_5 , mission:is_coming soon, etc
					string[] array = requirement.Split(':');
					
					if( array[ 0 ] == "mission" ){
						ret = (array[ 1 ] == nextMainMissionAsSKU);
					}
					
					if( array[ 1 ] == "coming_soon" ){
						ret = false;
					}
				}
			}
		} else {
			ret = false;
		}
		
		return ret;
	}

	
	/* Checks if the user meets the requirement to unlock something */
	public bool MeetsRequirement(string _category, string _sku) {
		// An unknown item counts as locked. A known item defers to the requirement string that the
		// rules return for it.
		bool _ret = true;
		
		DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory(
			_category, 
			_sku
		);
		
		if(itemDef != null) {
			string requirement = RulesManager.Instance.GetRequirement(itemDef);
			
			_ret = MeetsRequirement(requirement);
		} else {
			_ret = false;
		}
		
		return _ret;
	}
	
	// mission:area00_mission00
	public bool MeetsRequirement (string _requirement)
	{
		// An empty requirement or an unrecognized prefix counts as met. "mission:m1" is met once
		// m1 has been completed. "mission" with nothing after a colon is also met.
		bool _ret = true;
		if(!string.IsNullOrEmpty(_requirement)) {
			//mission:m1 or mission:m1_5 , mission:is_coming soon, etc
			string[] array =  _requirement.Split(':');
			
			switch(array[ 0 ]) {
			case "mission":
				if(array.Length > 1) {
					_ret = missionData.HasMainMissionBeenCompleted(array[1]);
				}
				break;
			}
		}
		return _ret;
	}
	
	/** Starter pack **/
    public bool ShouldSeeStarterPack() {
		// The first call after unlocking starts the window at the current server time and sends
		// that time to the server. With a start of 1000 and a duration of 86400, the pack shows
		// while server time is below 87400.
		if(InstanceManager.FlowManager.IsStarterPackUnlocked() && !starterPackBought) {
			if(timeSinceStartPack <= 0) {
                timeSinceStartPack = (long) InstanceManager.RequestNetwork.GetServerTime();
				InstanceManager.RequestNetwork.SetStarterPackTime(timeSinceStartPack);
			}
			if(InstanceManager.RequestNetwork.GetServerTime() - timeSinceStartPack < RulesManager.Instance.GetStarterPackDuration()) {
				return true;
			}
		}
		return false;
	}

}
