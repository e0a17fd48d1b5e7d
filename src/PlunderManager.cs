/*
 * Chooses and grants junkyard rewards from cyclic per-context sequences held in the definitions.
 * Init must run first: it maps each context to a sequence sku and cursor, taken from server JSON
 * or, when that is null, from defaults at cursor 0. BuyJunkyard does nothing until then. It
 * charges soft or premium currency, directly or through the lack-of-resources flow. On success it
 * rolls one reward for each of the free, SC and PC options, performs the ones the player chose,
 * and sends the purchase, rewards and JSON details to the network. Each roll advances its
 * context's cursor, and a sequence that wraps is replaced by a random one of the same context.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PlunderManager
{
	/// <summary>
	/// Number of reward options, matching the free, SC and PC entries of plunderTypes and the slots
	/// of rewardData.
	/// </summary>
	public const 	int			PLUNDER_OPTIONS_COUNT 				= 3;
	public delegate void OnSuccesDelegate();

	const string KEY_SELLING_PRICE_SC 								= "priceSC";
	const string KEY_PRICE_PC 										= "pricePC";
	
	// Private Variables
	string[] plunderTypes											= new string[] {"free", "sc", "pc"};
	
	bool initialised												= false;

	string junkyardSku;

	/// <summary>
	/// -1 means not computed yet; see GetMaxSCReward.
	/// </summary>
	int maxSCReward													= -1;
	
	//Debug Stuff
	int debugCurrentIndex;
	string debugCurrentSequence;
	string debugCurrentSequenceSku;
	string debugCurrentSequenceElementSku;
	
	// Public Variables
	public int plunderChoosen;
	/// <summary>
	/// Maps a context to its current sequence position; filled by Init and written back by
	/// GetRandonReward after every successful roll.
	/// </summary>
	private Dictionary<string, SequenceData> sequenceCounter;
	private struct SequenceData
	{
		public string sku;
		/// <summary>
		/// Cursor into the comma-separated element list of the sequence named by sku; maxIndex is
		/// that list's length and is used to wrap the cursor.
		/// </summary>
		public int index;
		public int maxIndex;
	};
	
	public RewardData[] rewardData;
	/// <summary>
	/// One rolled reward. type is the element type (room, room_sku, sc or pc). sku is the room sku
	/// taken from the item's useAction for room rewards, and amount is the currency amount for sc
	/// and pc. given marks whether the reward was actually granted.
	/// </summary>
	public struct RewardData 
	{
		public string itemRoomSku;
		public string type;
		public int amount;
		public string sku;
		public bool error;
		public string errorMsg;
		public string nextSequenceSku;
		public bool given;
		
		public RewardData(bool theError = false, string theErrorMsg = null) 
		{
			itemRoomSku = null;
			type = null;
			amount = 0;
			sku = null;
			error = theError;
			errorMsg = theErrorMsg;
			nextSequenceSku = null;
			given = false;
		}
		
		public void SetErrorMsg(string theErrorMsg)
		{
			error = true;
			errorMsg = theErrorMsg;
		}
	}
	
	#region Transactions data
	Transaction currentTransaction;
	#endregion
	
	public OnSuccesDelegate OnSuccess;
	
	public bool plunderInUse;
	static Dictionary<string, int> sj;
	static Dictionary<string, int> sk;
	static Dictionary<string, int> sl;
	
	#region Constructor
	public PlunderManager()
	{
		ResetPlundersUsed();
	}
	#endregion
	
	#region Debug methods
	/// <summary>
	/// Returns the largest maxSC among sequence elements of type sc and caches it. If there are
	/// none, the value stays -1 and the definitions are scanned again on the next call.
	/// </summary>
	public int GetMaxSCReward()
	{
		if(maxSCReward == -1)
		{
			Dictionary<string, DefinitionNode> defsSequences = DefinitionsManager.Instance.GetDefinitions("sequenceElement");
			
			if(defsSequences != null)
			{
				foreach(DefinitionNode node in defsSequences.Values)
				{
					if(node.Get("elementType")=="sc")
					{
						maxSCReward = Mathf.Max(maxSCReward, node.GetAsInt("maxSC", 0));
					}
				}
			}
		}
		
		return maxSCReward;
	}
	
	/// <summary>
	/// Allocates the three slots only once and then resets each to an empty reward with no error,
	/// so the same array object is kept across resets.
	/// </summary>
	public void ResetPlundersUsed()
	{
		if (rewardData == null)
		{
			rewardData = new RewardData[PLUNDER_OPTIONS_COUNT];
		}
		
		for (int i = 0; i < PLUNDER_OPTIONS_COUNT; ++i)
		{
			rewardData[i] = new RewardData();
		}
		
		plunderInUse = false;
	}
	
	/// <summary>
	/// Builds one cursor entry in the shape Init reads (context, seqSku, cursor), pointing at the
	/// start of the given sequence.
	/// </summary>
	private string GetJunkyardCursorStr(DefinitionNode _def)
	{
		string ret = null;
		
		if (_def != null)
		{
			string context = _def.Get("context");
			string sku = RulesManager.Instance.GetSku(_def);
			
			ret = "{context: " + context + ", seqSku: " + sku + ", cursor: 0}";
		}
		
		return ret;
	}
	#endregion
	
	#region PlunderManager methods
	/// <summary>
	/// Expects a JSON array of objects with context, seqSku and cursor. The cursor is wrapped by
	/// the sequence length: for "a,b,c" and cursor "4" the index becomes 4 % 3 = 1. Entries without
	/// seqSku are skipped, and a later entry for the same context replaces an earlier one.
	/// </summary>
	public void Init(JSONNode json)
	{
		if (json == null)
		{
			string jsonStr = "[";
			List<string> defaultContextList = new List<string>();
			
			Dictionary<string, DefinitionNode> defSequences = DefinitionsManager.Instance.GetDefinitions("sequences");
			
			string seqContext;
			
			int c_count = 0;
			
			// Fallback: the first sequence met for each distinct context becomes that context's
			// default, in the definitions dictionary's enumeration order.
			foreach (KeyValuePair<string, DefinitionNode> pair in defSequences)
			{
				seqContext = pair.Value.Get("context");
				
				if (!defaultContextList.Contains(seqContext))
				{
					if (c_count > 0)
					{
						jsonStr += ',';
					}
					
					jsonStr += GetJunkyardCursorStr(pair.Value);							
					c_count++;

					defaultContextList.Add(seqContext);
				}
			}
			
			jsonStr += ']';
			
			json = JSON.Parse(jsonStr);
			
			Debug.LogWarning("Junkyard sequences couldn't be load correctly. Taking default values");
		}
		
		sequenceCounter = new Dictionary<string, SequenceData>();
		
		for (int i = 0; i < json.Count; i++)
		{
			JSONNode cursor = json[i];
			SequenceData sq;
			sq = new SequenceData();
			
			sq.sku = (string)cursor["seqSku"];
			
			if (sq.sku != null)
			{
				DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("sequences", sq.sku);
				string seq = def.Get("sequence");
				
				string[] items = seq.Split(',');
				sq.maxIndex = items.Length;
				
				sq.index = int.Parse((string)cursor["cursor"]) % items.Length;
				
				sequenceCounter[(string)cursor["context"]] = sq;
			}
		}
		
		initialised = true;
	}
	
	/// <summary>
	/// Returns the sku of the first junkyard definition whose requirements the user meets and whose
	/// prices pass the filter. With _checkSC the SC price must be positive; otherwise with _checkPC
	/// the PC price must be positive; otherwise both prices must be zero. _checkSC wins if both
	/// flags are set, and the result is null when nothing matches.
	/// </summary>
	private string GetItemPlunderSku(bool _checkSC, bool _checkPC)
	{
		string selectedSku = null;
		RulesManager rulesManager = RulesManager.Instance;
		List<DefinitionNode> defsJunkyard = rulesManager.GetJunkyardDefinitions();
		
		if (defsJunkyard != null)
		{
			int i;
			int count;
			
			for (i = 0, count = defsJunkyard.Count; i < count && selectedSku == null; ++i)
			{
				DefinitionNode node = defsJunkyard[i];
				string sku = rulesManager.GetSku(node);
				
				if (InstanceManager.MyUserData.MeetsRequirement("items", sku))
				{
					bool foundZero = false;
					
					int priceSC = rulesManager.GetPriceSC(node);
					int pricePC = rulesManager.GetPricePC(node);
					
					if (_checkSC)
					{
						foundZero = priceSC > 0;
					}
					else if (_checkPC)
					{
						foundZero = pricePC > 0;
					}
					else
					{
						foundZero = priceSC == 0 && pricePC == 0;
					}
					
					if (foundZero)
					{
						selectedSku = sku;
					}
				}
			}
		}
		
		return selectedSku;
	}
	
	public string GetItemPlunderFreeSku()
	{
		return GetItemPlunderSku(false, false);
	}
	
	public string GetItemPlunderSCSku()
	{
		return GetItemPlunderSku(true, false);
	}
	
	public string GetItemPlunderPCSku()
	{
		return GetItemPlunderSku(false, true);
	}
	
	private bool CanItemDefBeUsedInJunkyard(DefinitionNode node, bool checkRequirements)
	{
		// A usable junkyard room is an item of type room with the junkyard flag set; the user's
		// requirements are checked only on request.
		bool ret = (node != null) && (node.Get("type") == "room") && node.GetAsBool("junkyard", false);
		
		if (ret && checkRequirements)
		{
			ret = InstanceManager.MyUserData.MeetsRequirement("items", RulesManager.Instance.GetSku(node));
		}
		
		return ret;
	}
	
	/// <summary>
	/// Two passes: first collect items usable in the junkyard whose group lies in min..max
	/// inclusive, then keep only those whose room, found through the item's useAction, has the
	/// given rarity.
	/// </summary>
	private DefinitionNode[] GetAvailableRooms(string rarity, int min, int max, bool checkRequirement)
	{
		Dictionary<string, DefinitionNode> defItems = DefinitionsManager.Instance.GetDefinitions("items");
		
		List<DefinitionNode> validItems = new List<DefinitionNode>();
		
		foreach (DefinitionNode node in defItems.Values)
		{
			if (CanItemDefBeUsedInJunkyard(node, checkRequirement))
			{
				int theGroup = node.GetAsInt("group", 0);
				
				if (theGroup >= min && theGroup <= max)
				{
					validItems.Add(node);
				}
			}
		}
		
		List<DefinitionNode> theFinalList = new List<DefinitionNode>();
		
		foreach (DefinitionNode obj in validItems)
		{
			DefinitionNode nodeRoom = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", obj.Get("useAction"));
			
			if (nodeRoom.Get("rarity") == rarity)
			{
				theFinalList.Add(obj);
			}
		}
		
		return theFinalList.ToArray();
	}
	
	/// <summary>
	/// Rolls the element at the context's cursor. A room element picks a random matching room,
	/// room_sku uses a fixed item, and sc and pc pick an amount between the element's min and max.
	/// A failure sets error and leaves the cursor unchanged, so the same element is rolled next
	/// time. An unknown element type yields an empty reward that still advances the cursor.
	/// </summary>
	private RewardData GetRandonReward(string context)
	{
		SequenceData sequenceData = sequenceCounter[context];
		
		DefinitionNode seqDefNode = DefinitionsManager.Instance.GetDefinitionFromCategory("sequences", sequenceData.sku);
		string seqStr = seqDefNode.Get("sequence");
		
		string[] items = seqStr.Split(',');
		
		int idx = sequenceData.index;
		string itemSeqSku = items[idx];
		
		// Remembered for the debug JSON that GetRewards attaches right after this call.
		debugCurrentIndex = idx;
		debugCurrentSequence = seqStr;
		debugCurrentSequenceSku = sequenceData.sku;
		debugCurrentSequenceElementSku = itemSeqSku;
		
		seqDefNode = DefinitionsManager.Instance.GetDefinitionFromCategory("sequenceElement", itemSeqSku);
		string elementType = seqDefNode.Get("elementType");
		
		int min = 0;
		int max = 0;
		
		RewardData rewardData;
		rewardData = new RewardData();
		
		switch (elementType)
		{
		case "room":
			min = seqDefNode.GetAsInt("minRoomGroup", 0);
			max = seqDefNode.GetAsInt("maxRoomGroup", 0);
			string rarity = seqDefNode.Get("rarity");
			bool checkRequirement = seqDefNode.GetAsBool("checkRequirement", false);
			
			DefinitionNode[] rooms = GetAvailableRooms(rarity, min, max, checkRequirement);
			int roomCount = rooms.Length;
			
			if (roomCount > 0)
			{
				// Random.Range with ints excludes the upper bound, so every index from 0 to
				// roomCount - 1 can be picked.
				int theRoomIdx = UnityEngine.Random.Range(0, roomCount);
				rewardData.itemRoomSku = rooms[theRoomIdx].Get("sku");
				rewardData.type = elementType;
				rewardData.sku = rooms[theRoomIdx].Get("useAction");
				rewardData.amount = 0;
			}
			else
			{
				rewardData.SetErrorMsg("CONTENT ERROR: No room found in groups " + min + " - " + max + " and rarity = " + rarity + " for sequence element " + sequenceData.sku);
				Debug.LogError(rewardData.errorMsg);
			}
			break;
		case "room_sku":
			string itemSku = seqDefNode.Get("itemSku");
			DefinitionNode itemRoomNode = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
			
			if (CanItemDefBeUsedInJunkyard(itemRoomNode, false))
			{
				rewardData.itemRoomSku = itemSku;
				rewardData.type = elementType;
				rewardData.sku = itemRoomNode.Get("useAction");
				rewardData.amount = 0;
			}
			else
			{
				rewardData.SetErrorMsg("No item defined with sku " + itemSku);
				Debug.LogError(rewardData.errorMsg);
			}
			break;
		case "sc":
			min = seqDefNode.GetAsInt("minSC", 0);
			max = seqDefNode.GetAsInt("maxSC", 0);
			rewardData.type = elementType;
			int res = UnityEngine.Random.Range(min, max);
			// The SC amount is then rounded by MyUtils.RoundToFiveOrTen within the same min and
			// max.
			res = MyUtils.RoundToFiveOrTen(res, min, max);
			rewardData.amount = res;
			rewardData.sku = null;
			break;
		case "pc":
			min = seqDefNode.GetAsInt("minPC", 0);
			max = seqDefNode.GetAsInt("maxPC", 0);
			rewardData.type = elementType;
			rewardData.amount = UnityEngine.Random.Range(min, max);
			rewardData.sku = null;
			break;
		}
		
		// The cursor advances only after a successful roll; with maxIndex 3, index 2 becomes 3 % 3
		// = 0, which triggers the sequence change below.
		if (!rewardData.error)
		{
			idx++;
			sequenceData.index = idx % sequenceData.maxIndex;// para volver a entrar por el principio de la secuencia actual
			
			// CHECK IF IS LAST BUY, TO CHANGE SEQUENCE
			if (sequenceData.index == 0)
			{
				// Sequences va por context, al azar de este conjunto saco una
				List<string> skus = RulesManager.Instance.GetSequenceSkusOfContext(context, false);
				
				// When no skus come back, the current sequence simply restarts from index 0.
				if (skus != null && skus.Count > 0)
				{
					int val = UnityEngine.Random.Range(0, skus.Count);
					
					sequenceData.sku = skus[val];
					
					seqDefNode = DefinitionsManager.Instance.GetDefinitionFromCategory("sequences", sequenceData.sku);
					seqStr = seqDefNode.Get("sequence");
					items = seqStr.Split(',');
					sequenceData.maxIndex = items.Length;
					
					// Reported in the purchase JSON so the newly picked sequence is recorded along
					// with this reward.
					rewardData.nextSequenceSku = sequenceData.sku;
				}
			}
			
			// SequenceData is a struct, so the updated copy must be written back or the cursor
			// change would be lost.
			sequenceCounter[context] = sequenceData;
		}
		
		return rewardData;
	}
	#endregion
	
	#region Buy Logic
	/// <summary>
	/// Stores the sku for the callback and picks the price by priority: priceSC, then pricePC, then
	/// none, which becomes a zero soft-currency transaction. The spend is reported to metrics
	/// before the affordability check. If the player can pay, the callback runs at once; otherwise
	/// the transaction and the callback go to the lack-of-resources controller.
	/// </summary>
	public void BuyJunkyard(string junkyard_sku)
	{
		if (!initialised)
		{
			return;
		}

		junkyardSku = junkyard_sku;
		
		string errMsg = string.Empty;
		
		DefinitionNode defJunkyard = DefinitionsManager.Instance.GetDefinitionFromCategory("items", junkyard_sku);
		
		if (defJunkyard != null)
		{
			long price = 0;
			bool canAfford = true;
			MetricsManager.ESpentCurrency spentCurrencyName = MetricsManager.ESpentCurrency.other;
			
			if (defJunkyard.Has(KEY_SELLING_PRICE_SC))
			{
				price = defJunkyard.GetAsInt(KEY_SELLING_PRICE_SC, 0);
				// The transaction carries the negative price, so performing it subtracts the cost.
				currentTransaction = Transaction.GetSoftCurrencyTransaction(-price);
				spentCurrencyName = MetricsManager.ESpentCurrency.sc_plunder;
				currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.sc_plunder, junkyard_sku);
				canAfford = price <= InstanceManager.MyUserData.softCurrency;
			}
			else if (defJunkyard.Has(KEY_PRICE_PC))
			{
				price = defJunkyard.GetAsInt(KEY_PRICE_PC, 0);
				currentTransaction = Transaction.GetPremiumCurrencyTransaction(-price);
				spentCurrencyName = MetricsManager.ESpentCurrency.pc_plunder;
				currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.pc_plunder, junkyard_sku);
				canAfford = price <= InstanceManager.MyUserData.premiumCurrency;
			}
			else
			{
				currentTransaction = Transaction.GetSoftCurrencyTransaction(0);
			}
			
			if (currentTransaction != null)
			{
				if (canAfford)
				{
					ProcessTransactionSuccessfull(currentTransaction, true);
				}
				else
				{
					InstanceManager.LackOfResourcesController.ProcessTransaction(currentTransaction, ProcessTransactionSuccessfull, spentCurrencyName, junkyard_sku);
				}
			}
		}
		else
		{
			errMsg = "SKU " + junkyard_sku + " not found";
		}
		
		if (!string.IsNullOrEmpty(errMsg))
		{
			Debug.LogError("Plunder - " + errMsg);
		}
	}
	
	/// <summary>
	/// Performs the stored currentTransaction, not the tr parameter. plunderChoosen decides which
	/// rolls are granted: 0 grants only the free one, 1 free and SC, 2 all three. Every option is
	/// rolled either way, so each advances its context's sequence. On failure only plunderInUse is
	/// cleared.
	/// </summary>
	private void ProcessTransactionSuccessfull(Transaction tr, bool success)
	{
		if (success)
		{
			currentTransaction.Perform(true);
		
			List<Transaction> trxRewards = new List<Transaction>();
		
			JSONClass jsonPurchaseInfo = new JSONClass();
			
			string itemPlunderFreeSku;
			bool given;
			int idx;
			
			// Free
			itemPlunderFreeSku = GetItemPlunderFreeSku();
			given = true;
			idx = 0;
			rewardData[idx] = GetRewards(itemPlunderFreeSku, given, jsonPurchaseInfo, plunderTypes[idx]);
			
			if (given)
			{
				trxRewards.Add(GetRewardTransaction(rewardData[idx]));
			}
			
			// SC
			itemPlunderFreeSku = GetItemPlunderSCSku();
			given = plunderChoosen > 0;
			idx = 1;
			rewardData[idx] = GetRewards(itemPlunderFreeSku, given, jsonPurchaseInfo, plunderTypes[idx]);
			
			if (given)
			{
				trxRewards.Add(GetRewardTransaction(rewardData[idx]));
			}
			
			// PC
			itemPlunderFreeSku = GetItemPlunderPCSku();
			given = plunderChoosen > 1;
			idx = 2;
			rewardData[idx] = GetRewards(itemPlunderFreeSku, given, jsonPurchaseInfo, plunderTypes[idx]);
			
			if (given)
			{
				trxRewards.Add(GetRewardTransaction(rewardData[idx]));
			}
			
			// plunderChoosen indexes plunderTypes here, so it has to be 0, 1 or 2.
			jsonPurchaseInfo["purchased"] = plunderTypes[plunderChoosen];					

			InstanceManager.RequestNetwork.BuyJunkyard(junkyardSku, currentTransaction, trxRewards, jsonPurchaseInfo);
			
			if (OnSuccess != null)
			{
				OnSuccess();
			}
		}
		else
		{
			plunderInUse = false;
		}
	}
	
	/// <summary>
	/// Turns a reward into a transaction granting one room by its sku or the rolled currency
	/// amount; errored rewards and unknown types give null.
	/// </summary>
	private Transaction GetRewardTransaction(RewardData rd)
	{
		string rawTransaction = null;
		
		if (!rd.error)
		{
			switch (rd.type)
			{
			case "room":
			case "room_sku":
				rawTransaction = Transaction.GetRoomRawTransaction(rd.sku, 1);
				break;
			case "sc":
				rawTransaction = Transaction.GetSoftCurrencyRawTransaction(rd.amount);
				break;
			case "pc":
				rawTransaction = Transaction.GetPremiumCurrencyRawTransaction(rd.amount);
				break;
			}
		}
		
		Transaction retRewardTransaction = null;
		
		if (!string.IsNullOrEmpty(rawTransaction))
		{
			retRewardTransaction = Transaction.GetTransaction();
			retRewardTransaction.JoinRaw(rawTransaction, false);
		}
		
		return retRewardTransaction;
	}
	
	/// <summary>
	/// Resolves the junkyard item's sequence context, rolls a reward and records it in json under
	/// the option type. On error a notification popup is shown and the reward returns with given
	/// still false and no json entry. Granted rewards are performed locally right away. Room
	/// rewards also log a metrics item action chosen by option type and dispatch a hangar refresh
	/// event.
	/// </summary>
	private RewardData GetRewards(string _junkyardSku, bool given, JSONNode json, string type)
	{
		DefinitionNode itemJunkyardNodeDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _junkyardSku);
		
		string context = RulesManager.Instance.GetSequenceContext(itemJunkyardNodeDef);
		
		RewardData rewardData;
		rewardData = GetRandonReward(context);
		
		if (rewardData.error)
		{
			InstanceManager.PopupFactory.ShowNotificationPopup("Plunder error", rewardData.errorMsg, null, null);
			
			return rewardData;
		}
		
		rewardData.given = given;
		
		JSONClass debugInfo = new JSONClass();
		debugInfo["debug_currenContenxt"] = context;
		debugInfo["debug_currentIndex"] = debugCurrentIndex.ToString();
		debugInfo["debug_currentSequence"] = debugCurrentSequence;
		debugInfo["debug_currentSequenceSku"] = debugCurrentSequenceSku;
		debugInfo["debug_currentSequenceElementSku"] = debugCurrentSequenceElementSku;
		
		json[type] = GetJSONInfo(_junkyardSku, debugCurrentSequenceElementSku, rewardData, debugInfo);
		
		
		if (given)
		{
			Transaction theTransaction = GetRewardTransaction(rewardData);
			
			if (theTransaction != null)
			{
				theTransaction.Perform(false);
			}
			
			switch (rewardData.type)
			{
			case "room":
			case "room_sku":
				MetricsManager.EItemAction itemAction = MetricsManager.EItemAction.free_plunder;
				
				if (type == plunderTypes[1])
				{
					itemAction = MetricsManager.EItemAction.sc_plunder;
				}
				else if (type == plunderTypes[2])
				{
					itemAction = MetricsManager.EItemAction.pc_plunder;
				}
				
				InstanceManager.MetricsManager.PlayerGainOrLostItem(rewardData.sku, itemAction);
				
				EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshShips);
				break;
			}
		}
		
		return rewardData;
	}
	
	/// <summary>
	/// Builds the per-option purchase record. Room sku and item room sku appear only for room
	/// rewards, while amount is always present as a string. The next sequence appears only when one
	/// was picked, and debug info only when the verbose junkyard config is on.
	/// </summary>
	private JSONNode GetJSONInfo(string itemJunkyardSku, string sequenceElementSku, RewardData rd, JSONNode debugInfo)
	{
		JSONClass js = new JSONClass();
		
		js["itemJunkyardSku"] = itemJunkyardSku;
		
		if (!string.IsNullOrEmpty(rd.sku))
		{
			js["roomSku"] = rd.sku;
		}
		
		if (rd.type == "room" || rd.type == "room_sku")
		{
			js["itemRoomSku"] = rd.itemRoomSku;
		}
		
		js["type"] = rd.type;
		js["amount"] = rd.amount.ToString();
		
		if (rd.nextSequenceSku != null)
		{
			js["nextSequenceSku"] = rd.nextSequenceSku;
		}

		// A missing element sku is stored as an empty string.
		if (sequenceElementSku == null)
		{
			sequenceElementSku = string.Empty + sequenceElementSku;
		}
		
		js["sequenceElementSku"] = sequenceElementSku;
		
		if (InstanceManager.Config.UseDebugJunkyardVerbose())
		{
			js["debugInfo"] = debugInfo;
		}
		
		return js;
	}
	#endregion
}
