using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Represents a list of currencies.
/// </summary>
public class Transaction {
	/*
	 * CONSTANTS
	 */
	public const string CURRENCY_SOFT_CURRENCY = "sc";		// Soft currency.
	/// <summary>
	/// Every currency code in this block is matched by exact, case-sensitive text in AccumCurrency,
	/// VerifyCurrencyFromParams and the amount lookups. Renaming a code changes how stored raw
	/// strings are read back.
	/// </summary>
	public const string CURRENCY_PREMIUM_CURRENCY = "pc";	// Premium currency.
	public const string CURRENCY_REP_POINTS = "rp";			// Reputation points.
	public const string CURRENCY_ROOM = "room";				// Room to be unlocked.
	public const string CURRENCY_FEAT_CURRENCY = "fc";		// Feat coins
	public const string CURRENCY_R1 = "R1";					// Ressource R1.
	public const string CURRENCY_R2 = "R2";					// Ressource R2.
	public const string CURRENCY_R3 = "R3";					// Ressource R3.

	/// <summary>
	/// A baton entry has four fields: baton, amount, sku and mission id. The amount sits at index
	/// 1, so the default amount lookup reads it correctly.
	/// </summary>
	private const string CURRENCY_BATON = "baton";
	
	/// <summary>
	/// Commas separate entries, so a sku must never contain a comma or a colon. Otherwise the split
	/// yields the wrong field count and the entry is rejected.
	/// </summary>
	private const char SEPARATOR_CURRENCIES = ',';			// Currency will be separated by commas in rawCurrency strings.
	private const char SEPARATOR_PARAMS = ':';				// Currency params (type/quantity) by colons.

	// TRANSACTION TEMP

	private static Transaction transactionTemp;



	// PLAIN ATTRIBUTES

	public long originalSoftCurrency = 0;
	public long originalPremiumCurrency = 0;
	public long originalR1Currency = 0;
	public long originalR2Currency = 0;
	public long originalR3Currency = 0;

	public long conversionPremiumCurrency = 0;
	public long conversionSoftCurrency = 0;
	public long conversionR1Currency = 0;
	public long conversionR2Currency = 0;
	public long conversionR3Currency = 0;

	public long finalSoftCurrency = 0;
	public long finalPremiumCurrency = 0;
	public long finalR1Currency = 0;
	public long finalR2Currency = 0;
	public long finalR3Currency = 0;

	private bool needsToBreakDownCurrencies;


	private Dictionary<string, int> repPoints;

	public InventoryData inventoryData;

	private string batonSku;

	private int batonAmount;

	private MetricsManager.ERewardType metricsRewardType = MetricsManager.ERewardType.other;
	private MetricsManager.EGainCurrency metricsGainCurrency = MetricsManager.EGainCurrency.other;
	private MetricsManager.ESpentCurrency metricsSpentCurrency = MetricsManager.ESpentCurrency.other;
	public string metricsSpentItemSkuBought = string.Empty;

	private long missionId;

	private bool hasBeenPerformed;

	private string rawPriceFC;

	// CONSTRUCTOR
	public Transaction() {
		Clear();
	}

	/*
	 * STATIC METHODS
	 */
	public static Transaction GetTransactionTemp() {
		// This is one shared instance that is cleared on every call. A caller must finish with it
		// before anything else asks for the temp transaction, or its amounts are wiped.
		if(transactionTemp == null) {
			transactionTemp = GetTransaction();
		} else {
			transactionTemp.Clear();
		}
		return transactionTemp;
	}




	/// <summary>
	/// Gets blank transaction ready to be used.
	/// </summary>
	/// <returns>The transaction.</returns>
	public static Transaction GetTransaction() {
		return new Transaction();
	}

	public static void ReturnTransaction(Transaction t) {
	}




	/// <summary>
	/// Gets a soft currency transaction.
	/// </summary>
	/// <returns>The transaction.</returns>
	/// <param name="_amount">Soft currency amount.</param>
	public static Transaction GetSoftCurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		// The amount goes through the raw text format and JoinRaw, so it follows the same parsing
		// and validation as server-supplied strings.
		t.JoinRaw(GetSoftCurrencyRawTransaction(_amount));
		return t;
	}




	/// <summary>
	/// Gets a premium currency transaction.
	/// </summary>
	/// <returns>The premium currency transaction.</returns>
	/// <param name="_amount">The amount.</param>
	public static Transaction GetPremiumCurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetPremiumCurrencyRawTransaction(_amount));
		return t;
	}




	/// <summary>
	/// Gets a R1 currency transaction.
	/// </summary>
	/// <returns>The R1 currency transaction.</returns>
	/// <param name="_amount">The R1 amount.</param>
	public static Transaction GetR1CurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetR1CurrencyRawTransaction(_amount));
		return t;
	}




	/// <summary>
	/// Gets a R2 currency transaction.
	/// </summary>
	/// <returns>The R2 currency transaction.</returns>
	/// <param name="_amount">The R2 amount.</param>
	public static Transaction GetR2CurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetR2CurrencyRawTransaction(_amount));
		return t;
	}




	/// <summary>
	/// Gets a R3 currency transaction.
	/// </summary>
	/// <returns>The R3 currency transaction.</returns>
	/// <param name="_amount">The R3 amount.</param>
	public static Transaction GetR3CurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetR3CurrencyRawTransaction(_amount));
		return t;
	}


	/// <summary>
	/// Gets a Reputation Points transaction.
	/// </summary>
	/// <returns>The points transaction.</returns>
	/// <param name="_factionSku">Faction sku.</param>
	/// <param name="_amount">The amount of reputation points.</param>
	public static Transaction GetRepPointsTransaction(string _factionSku, int _amount)
	{
		Transaction t = GetTransaction();
		t.JoinRaw(GetRepPointsRawTransaction(_factionSku, _amount));
		return t;
	}




	/// <summary>
	/// Gets an item transaction.
	/// </summary>
	/// <returns>The item transaction.</returns>
	/// <param name="_sku">Item sku.</param>
	/// <param name="_amount">Item amount.</param>
	public static Transaction GetItemTransaction(string _sku, long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetItemRawTransaction(_sku, _amount));
		return t;
	}

	public static Transaction GetPriceFCTransaction(string _rawPriceFC)
	{
		Transaction t = GetTransaction();
		// The argument must already hold sku:amount. Together with the fc prefix this makes the
		// three fields the validator requires for feat currency.
		t.JoinRaw(GetPriceFCRawTransaction(_rawPriceFC));
		return t;
	}



	/// <summary>
	/// Gets a raw transaction for a soft currency.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_amount">Amount.</param>
	public static string GetSoftCurrencyRawTransaction(long _amount) {
		// Produces text like "sc:100". A negative amount gives "sc:-100", which is the form used
		// for a cost.
		return CURRENCY_SOFT_CURRENCY + SEPARATOR_PARAMS + _amount;
	}




	/// <summary>
	/// Gets a raw transaction for a premium currency.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_amount">Amount.</param>
	public static string GetPremiumCurrencyRawTransaction(long _amount) {
		return CURRENCY_PREMIUM_CURRENCY + SEPARATOR_PARAMS + _amount;
	}

	public static string GetPriceFCRawTransaction(string _rawFeatCurrency)
	{
		// The argument is expected to be "sku:amount", which gives "fc:sku:amount". The amount
		// therefore sits at index 2.
		return CURRENCY_FEAT_CURRENCY + SEPARATOR_PARAMS + _rawFeatCurrency;
	}

	/// <summary>
	/// Gets a raw transaction for an item.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_sku">The item sku.</param>
	/// <param name="_amount">Item amount.</param>
	public static string GetItemRawTransaction(string _sku, long _amount) {
		// The sku itself is the type field. Any sku that is not a known currency code is treated
		// as an inventory item when parsed.
		return _sku + SEPARATOR_PARAMS + _amount;
	}
	/// <summary>
	/// Gets a raw transaction for a room inventory item.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_sku">The item sku.</param>
	/// <param name="_amount">Item amount.</param>
	public static string GetRoomRawTransaction(string _sku, long _amount)
	{
		// Produces "room:sku:amount", with the amount at index 2.
		return CURRENCY_ROOM + SEPARATOR_PARAMS + _sku + SEPARATOR_PARAMS + _amount;
	}


	/// <summary>
	/// Gets a raw transaction for reputation points.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_factionSku">The faction Sku.</param>
	/// <param name="_amount">The amount of Reputation Points.</param>
	public static string GetRepPointsRawTransaction(string _factionSku, int _amount)
	{
		// Produces "rp:faction:amount", with the amount at index 2.
		return CURRENCY_REP_POINTS + SEPARATOR_PARAMS + _factionSku + SEPARATOR_PARAMS + _amount;
	}


	/// <summary>
	/// Gets a raw transaction for a R1 currency.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_amount">The R1 amount.</param>
	public static string GetR1CurrencyRawTransaction(long _amount)
	{
		return CURRENCY_R1 + SEPARATOR_PARAMS + _amount;
	}




	/// <summary>
	/// Gets a raw transaction for a R2 currency.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_amount">The R2 amount.</param>
	public static string GetR2CurrencyRawTransaction(long _amount)
	{
		return CURRENCY_R2 + SEPARATOR_PARAMS + _amount;
	}




	/// <summary>
	/// Gets a raw transaction for a R3 currency.
	/// </summary>
	/// <returns>The existing raw transaction.</returns>
	/// <param name="_amount">The R3 amount.</param>
	public static string GetR3CurrencyRawTransaction(long _amount)
	{
		return CURRENCY_R3 + SEPARATOR_PARAMS + _amount;
	}


	/// <summary>
	/// Gets the raw data for a baton transaction.
	/// </summary>
	/// <returns>The baton raw transaction.</returns>
	/// <param name="_sku">Baton sku.</param>
	/// <param name="_amount">Baton amount.</param>
	/// <param name="_missionId">Mission identifier.</param>
	public static string GetBatonRawTransaction(string _sku, int _amount, long _missionId) {
		// The order is amount before sku, unlike rooms and reputation. AccumCurrency reads the sku
		// at index 2 and the mission id at index 3.
		return CURRENCY_BATON + SEPARATOR_PARAMS + _amount + SEPARATOR_PARAMS + _sku + SEPARATOR_PARAMS + _missionId;
	}




	/// <summary>
	/// Determines whether this instance is a valid raw transaction.
	/// </summary>
	/// <returns><c>true</c> if this instance is a valid raw transaction; otherwise, <c>false</c>.</returns>
	/// <param name="_raw">Raw transaction.</param>
	public static bool IsAValidRawTransaction(string _raw) {
		// Only null and the empty string are rejected. Whitespace or malformed text passes here
		// and is checked per entry later.
		return _raw != null && _raw != string.Empty;
	}




	/// <summary>
	/// Joins the raw transaction 1 with the raw transaction 2.
	/// </summary>
	/// <returns>The raw transaction.</returns>
	/// <param name="_t1">First raw transaction.</param>
	/// <param name="_t2">Second raw transaction.</param>
	public static string JoinRawTransactions(string _t1, string _t2) {
		// Empty or null parts are dropped so no stray comma appears. For example, ("", "sc:5")
		// gives "sc:5", and ("sc:5", "pc:2") gives "sc:5,pc:2".
		string final = string.Empty;
		if(IsAValidRawTransaction(_t1)) {
			final = _t1;
		}
		if(IsAValidRawTransaction(_t2)) {
			if(IsAValidRawTransaction(final)) {
				final = final + SEPARATOR_CURRENCIES + _t2;
			} else {
				final = _t2;
			}
		}
		return final;
	}

	public static string GetCurrencyInRawTransaction(string _rawTransaction)
	{
		string final = null;
		if(!string.IsNullOrEmpty(_rawTransaction)) {
			string[] parameters = _rawTransaction.Split(SEPARATOR_PARAMS);
			// This returns the text before the first colon. For an item it is the sku itself, not
			// a currency code.
			final = parameters[0];
		}
		return final;
	}

	public static string GetAmountInRawTransaction(string _rawTransaction)
	{
		string final = null;
		if(!string.IsNullOrEmpty(_rawTransaction))
		{
			string[] parameters = _rawTransaction.Split(SEPARATOR_PARAMS);
			// The input must be a single entry with enough fields for its type. A shorter one
			// throws IndexOutOfRangeException.
			final = GetCurrencyAmountFromParams(parameters);
		}
		return final;
	}


	/// <summary>
	/// Gets the amount in raw transaction as ling.
	/// </summary>
	/// <returns>The amount in raw transaction as ling.</returns>
	/// <param name="_rawTransaction">Raw transaction.</param>
	public static long GetAmountInRawTransactionAsLong(string _rawTransaction)
	{
		long final = 0;
		if(!string.IsNullOrEmpty(_rawTransaction))
		{
			string[] parameters = _rawTransaction.Split(SEPARATOR_PARAMS);
			// This throws FormatException if the amount field is not an integer. It returns 0 only
			// for null or empty input.
			final = GetCurrencyAmountFromParamsAsLong(parameters);
		}
		return final;
	}

	private static string GetCurrencyAmountFromParams(string[] _params)
	{
		// Room, reputation and feat entries carry a sku before the amount, so the amount sits at
		// index 2. All others, including baton, keep it at index 1.
		int index = 1;
		switch(_params[0])
		{
		case CURRENCY_ROOM:
		case CURRENCY_REP_POINTS:
		case CURRENCY_FEAT_CURRENCY:
			index = 2;
			break;
		}
		return index > -1 ? _params[index] : null;
	}

	private static long GetCurrencyAmountFromParamsAsLong(string[] _params)
	{
		int index = 1;
		switch(_params[0])
		{
		case CURRENCY_ROOM:
		case CURRENCY_REP_POINTS:
		case CURRENCY_FEAT_CURRENCY:
			index = 2;
			break;
		}		
		// Convert.ToInt64 throws on non-numeric text. Callers parsing untrusted entries must
		// validate the field count first, as AccumCurrency does.
		return index > -1 ? Convert.ToInt64(_params[index]) : 0;
	}


	/*
	 * PUBLIC METHODS
	 */
	/// <summary>
	/// Clear this instance.
	/// </summary>
	public void Clear() {
		originalSoftCurrency = 0;
		originalPremiumCurrency = 0;
		originalR1Currency = 0;
		originalR2Currency = 0;
		originalR3Currency = 0;

		finalSoftCurrency = 0;
		finalPremiumCurrency = 0;
		finalR1Currency = 0;
		finalR2Currency = 0;
		finalR3Currency = 0;

		inventoryData = null;

		// Marking the instance dirty makes the next final or conversion getter recompute
		// everything. The conversion fields are then reset there, not here.
		needsToBreakDownCurrencies = true;

		batonSku = null;
		batonAmount = 0;
		missionId = -1;

		repPoints = null;

		hasBeenPerformed = false;

		rawPriceFC = null;
	}

	// SOFT CURRENCY
	/// <summary>
	/// Gets the original soft currency.
	/// </summary>
	/// <returns>The original soft currency.</returns>
	public long GetOriginalSoftCurrency() {
		return originalSoftCurrency;
	}
	/// <summary>
	/// Sets the original soft currency.
	/// </summary>
	/// <param name="_value">The new value.</param>
	private void SetOriginalSoftCurrency(long _value) {
		originalSoftCurrency = _value;
		// A changed soft amount invalidates the cached breakdown, so the next getter reruns it
		// against current user balances.
		needsToBreakDownCurrencies = true;
	}

	// PREMIUM CURRENCY
	/// <summary>
	/// Gets the original premium currency.
	/// </summary>
	/// <returns>The original premium currency.</returns>
	public long GetOriginalPremiumCurrency() {
		return originalPremiumCurrency;
	}
	/// <summary>
	/// Sets the original premium currency.
	/// </summary>
	/// <param name="_value">The new value.</param>
	private void SetOriginalPremiumCurrency(long _value) {
		originalPremiumCurrency = _value;
	}

	// RESSOURCE R1
	/// <summary>
	/// Gets the original R1 currency.
	/// </summary>
	/// <returns>The original the R1 amount.</returns>
	public long GetOriginalR1Currency() {
		return originalR1Currency;
	}
	/// <summary>
	/// Sets the original R1 currency.
	/// </summary>
	/// <param name="_value">The new R1 currency value.</param>
	public void SetOriginalR1Currency(long _value) {
		originalR1Currency = _value;		
	}

	// RESSOURCE R2
	/// <summary>
	/// Gets the original R2 currency.
	/// </summary>
	/// <returns>The original R2 amount.</returns>
	public long GetOriginalR2Currency() {
		return originalR2Currency;
	}
	/// <summary>
	/// Sets the original R2 currency.
	/// </summary>
	/// <param name="_value">The new R2 currency value.</param>
	public void SetOriginalR2Currency(long _value) {
		originalR2Currency = _value;		
	}

	// RESSOURCE R3
	/// <summary>
	/// Gets the original R3 currency.
	/// </summary>
	/// <returns>The original R3 amount.</returns>
	public long GetOriginalR3Currency() {
		return originalR3Currency;
	}
	/// <summary>
	/// Sets the original R3 currency.
	/// </summary>
	/// <param name="_value">The new R3 currency value.</param>
	public void SetOriginalR3Currency(long _value) {
		originalR3Currency = _value;		
	}

	private void SetRawPriceFC(string _featCurrencySku, long _amount)
	{
		this.rawPriceFC = _featCurrencySku + SEPARATOR_PARAMS + _amount;
	}

	public string GetRawPriceFC()
	{
		return rawPriceFC;
	}



	// CONVERSION, FINAL AMOUNTS FOR CURRENCY; BREAK DOWN OF CURRENCIES

	/// <summary>
	/// Gets the conversion soft currency.
	/// </summary>
	/// <returns>The soft currency needed to be obtained.</returns>
	public long GetConversionSoftCurrency() {
		// The breakdown is computed lazily and cached until an original value changes. It reads
		// the user's balances at the time of the call.
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return conversionSoftCurrency;
	}

	/// <summary>
	/// Gets the conversion premium currency.
	/// </summary>
	/// <returns>The conversion premium currency.</returns>
	public long GetConversionPremiumCurrency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return conversionPremiumCurrency;
	}

	/// <summary>
	/// Gets the conversion R1 currency.
	/// </summary>
	/// <returns>The conversion R1 currency.</returns>
	public long GetConversionR1Currency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return conversionR1Currency;
	}

	/// <summary>
	/// Gets the conversion R2 currency.
	/// </summary>
	/// <returns>The conversion R2 currency.</returns>
	public long GetConversionR2Currency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return conversionR2Currency;
	}

	/// <summary>
	/// Gets the conversion R3 currency.
	/// </summary>
	/// <returns>The conversion R3 currency.</returns>
	public long GetConversionR3Currency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return conversionR3Currency;
	}

	/// <summary>
	/// Gets the final soft currency.
	/// </summary>
	/// <returns>The final soft currency.</returns>
	public long GetFinalSoftCurrency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return finalSoftCurrency;
	}

	/// <summary>
	/// Gets the final premium currency.
	/// </summary>
	/// <returns>The final premium currency.</returns>
	public long GetFinalPremiumCurrency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return finalPremiumCurrency;
	}

	/// <summary>
	/// Gets the final R1 currency.
	/// </summary>
	/// <returns>The final R1 currency.</returns>
	public long GetFinalR1Currency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return finalR1Currency;
	}

	/// <summary>
	/// Gets the final R2 currency.
	/// </summary>
	/// <returns>The final R2 currency.</returns>
	public long GetFinalR2Currency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return finalR2Currency;
	}

	/// <summary>
	/// Gets the final R3 currency.
	/// </summary>
	/// <returns>The final R3 currency.</returns>
	public long GetFinalR3Currency() {
		if(needsToBreakDownCurrencies) { breakDownCurrencies(); }
		return finalR3Currency;
	}

	public string BatonSku {
		get { return batonSku; }
	}

	public int GetRepPoints(string _factionSku)
	{
		int final = 0;
		// A faction that never received points reads as 0 rather than failing.
		if(repPoints != null && repPoints.ContainsKey(_factionSku))
		{
			final = repPoints[_factionSku];
		}
		return final;
	}

	/// <summary>
	/// Joins a raw transaction.
	/// </summary>
	/// <param name="_raw">Raw.</param>
	/// <param name="_reverseSign">If set to <c>true</c> reverse sign.</param>
	public void JoinRaw(string _raw, bool _reverseSign = false) {
		// Each comma-separated entry is accumulated on its own. An invalid entry is logged and
		// skipped, while the rest of the string is still applied.
		if(IsAValidRawTransaction(_raw)) {
			string[] currencyParams = _raw.Split(SEPARATOR_CURRENCIES);

			for(int i = 0; i < currencyParams.Length; i++) {
				// With _reverseSign every amount is negated, so the same raw string can be used
				// both as a reward and as a cost.
				AccumCurrency(currencyParams[i], _reverseSign);
			}
		}
	}


	/// <summary>
	/// Gets the original raw.
	/// </summary>
	/// <returns>The original raw.</returns>
	public string GetOriginalRaw() {
		// The output order is soft, premium, reputation, R1-R3, items, then rooms. Zero amounts
		// are omitted, and baton and feat entries are not written back.
		String raw = string.Empty;
		String rawCurrencyAmount = string.Empty;
		string itemSku;
		long itemAmount;
		// A zero balance is skipped, so a transaction holding only zeros produces an empty string.
		if(originalSoftCurrency != 0) {
			rawCurrencyAmount = GetSoftCurrencyRawTransaction(originalSoftCurrency);
			raw = JoinRawTransactions(raw, rawCurrencyAmount);
		}
		if(originalPremiumCurrency != 0) {
			rawCurrencyAmount = GetPremiumCurrencyRawTransaction(originalPremiumCurrency);
			raw = JoinRawTransactions(raw, rawCurrencyAmount);
		}
		if(repPoints != null) {
			foreach(KeyValuePair<string,int> kvp in repPoints) {
				rawCurrencyAmount = GetRepPointsRawTransaction(kvp.Key, kvp.Value);
				raw = JoinRawTransactions(raw, rawCurrencyAmount);
			}
		}
		if(originalR1Currency != 0) {
			rawCurrencyAmount = GetR1CurrencyRawTransaction(originalR1Currency);
			raw = JoinRawTransactions(raw, rawCurrencyAmount);
		}
		if(originalR2Currency != 0) {
			rawCurrencyAmount = GetR2CurrencyRawTransaction(originalR2Currency);
			raw = JoinRawTransactions(raw, rawCurrencyAmount);
		}
		if(originalR3Currency != 0) {
			rawCurrencyAmount = GetR3CurrencyRawTransaction(originalR3Currency);
			raw = JoinRawTransactions(raw, rawCurrencyAmount);
		}
		if(inventoryData != null)
		{
			// Add items.
			Dictionary<string, long> items = inventoryData.GetItems(InventoryData.EItemType.ITEM);
			foreach(KeyValuePair<string, long> entry in items) {
				itemSku = entry.Key;
				itemAmount = entry.Value;
				rawCurrencyAmount = GetItemRawTransaction(itemSku, itemAmount);
				raw = JoinRawTransactions(raw, rawCurrencyAmount);
			}
			// Add rooms.
			items = inventoryData.GetItems(InventoryData.EItemType.ROOM);
			foreach(KeyValuePair<string, long> entry in items) {
				itemSku = entry.Key;
				itemAmount = entry.Value;
				rawCurrencyAmount = GetRoomRawTransaction(itemSku, itemAmount);
				raw = JoinRawTransactions(raw, rawCurrencyAmount);
			}
		}
		return raw;
	}

	/// <summary>
	/// Adds the Cheat Code to the server. It should be used just in the DebugMenu.
	/// </summary>
	public void CheatServer() {
		RequestNetwork request = InstanceManager.RequestNetwork;
		// Final values are used here, so any premium conversion computed from current balances is
		// included.
		long finalSoftCurrency = GetFinalSoftCurrency();
		if(finalSoftCurrency != 0) {
			request.SendCheatAddCurrency(CURRENCY_SOFT_CURRENCY, finalSoftCurrency, null);
		}
		long finalPremiumCurrency = GetFinalPremiumCurrency();
		if(finalPremiumCurrency != 0) {
			request.SendCheatAddCurrency(CURRENCY_PREMIUM_CURRENCY, finalPremiumCurrency, null);
		}
		if(inventoryData != null) {
			Dictionary<string, long> items = inventoryData.GetItems(InventoryData.EItemType.ITEM);
			if(items != null) {
				foreach(KeyValuePair<string, long> entry in items) {
					request.SendCheatAddCurrency("item", entry.Value, entry.Key);
				}
			}
			items = inventoryData.GetItems(InventoryData.EItemType.ROOM);
			if(items != null) {
				foreach(KeyValuePair<string, long> entry in items) {
					request.SendCheatAddCurrency("room", entry.Value, entry.Key);
				}
			}
		}
	}



	private UserData GetUserData() {
		return InstanceManager.MyUserData;
	}


	public bool NeedsToConvertPCIntoResources()
	{
		// The breakdown is forced on every call because the user's balances may have changed since
		// the cached one.
		breakDownCurrencies();
		return conversionPremiumCurrency != 0;
	}

	/// <summary>
	/// Determines whether this instance has enough resources.
	/// </summary>
	/// <returns><c>true</c> if this instance has enough resources; otherwise, <c>false</c>.</returns>
	public bool HasEnoughResources() {
		// This recomputes against live balances, then checks each negative final amount against
		// the matching user balance.
		breakDownCurrencies();
		UserData userData = GetUserData();
		bool hasEnough = true;
		// A negative final amount is a spend, and its magnitude must not exceed the user's
		// balance.
		if(finalSoftCurrency < 0) {
			// This instance needs negative quantity of currency:
			// check user's one.
			hasEnough = userData.softCurrency >= -finalSoftCurrency;
		}
		if(hasEnough && finalR1Currency < 0) {
			hasEnough = userData.R1 >= -finalR1Currency;
		}
		if(hasEnough && finalR2Currency < 0) {
			hasEnough = userData.R2 >= -finalR2Currency;
		}
		if(hasEnough && finalR3Currency < 0) {
			hasEnough = userData.R3 >= -finalR3Currency;
		}
		// Premium is checked last because its final value already includes any conversion charged
		// for the missing soft or resource currencies.
		if(hasEnough && finalPremiumCurrency < 0) {
			hasEnough = userData.premiumCurrency >= -finalPremiumCurrency;
		}
		if(!string.IsNullOrEmpty(rawPriceFC))
		{
			InstanceManager.FeatManager.CanRawPriceFCBePaid(rawPriceFC);
		}
		return hasEnough;
	}

	/// <summary>
	/// Breaks the down currencies, using the premium currency when it has to.
	/// </summary>
	private void breakDownCurrencies() {
		UserData userData = GetUserData();
		if(userData == null) {
			Debug.LogError("UserData to be used to breakdown the currencies is null.");
			// The flag is cleared even on failure, so the getters return the previous final values
			// until an original value changes.
			needsToBreakDownCurrencies = false;
			return;
		}
		// Start with the original values.
		finalSoftCurrency = originalSoftCurrency;
		finalPremiumCurrency = originalPremiumCurrency;
		finalR1Currency = originalR1Currency;
		finalR2Currency = originalR2Currency;
		finalR3Currency = originalR3Currency;

		// Empty conversion.
		conversionSoftCurrency = 0;
		conversionPremiumCurrency = 0;
		conversionR1Currency = 0;
		conversionR2Currency = 0;
		conversionR3Currency = 0;

		long originalCurrency;

		// SOFT
		originalCurrency = GetOriginalSoftCurrency();
		// Example: an original of -150 against a balance of 100 gives a conversion of 50 and a
		// final soft of -100. The premium final then drops by SoftToPC(50).
		if(originalCurrency < 0) {
			// Has tried to withdraw soft coin.
			originalCurrency = -originalCurrency;
			long userCurrency = userData.softCurrency;
			if(originalCurrency > userCurrency) {
				// Not atough amount of soft coins; exchange some premium currency into soft currency.
				// Conversion is the soft currency that needs to be converted into another currency.
				conversionSoftCurrency = originalCurrency - userCurrency;
				// Final currency will be negative.
				finalSoftCurrency += conversionSoftCurrency;
				// Add to premium conversion, the PC that we will need to use to get the soft currency it needs.
				conversionPremiumCurrency += -RulesManager.Instance.SoftToPC((int)conversionSoftCurrency);
				// Substract from the final premium currency.
				finalPremiumCurrency += conversionPremiumCurrency;
			}
		}
		// R1
		originalCurrency = GetOriginalR1Currency();
		if(originalCurrency < 0) {
			// Has tried to withdraw R1 coin.
			originalCurrency = -originalCurrency;
			long userCurrency = userData.R1;
			// The conversion and final fields are passed by ref so the shared helper can write the
			// per-resource results.
			CheckCurrencyWithdrawn(originalCurrency, userCurrency, ref conversionR1Currency, ref finalR1Currency, RulesManager.Instance.R1ToPC);
		}
		// R2
		originalCurrency = GetOriginalR2Currency();
		if(originalCurrency < 0) {
			// Has tried to withdraw R2 coin.
			originalCurrency = -originalCurrency;
			long userCurrency = userData.R2;
			CheckCurrencyWithdrawn(originalCurrency, userCurrency, ref conversionR2Currency, ref finalR2Currency, RulesManager.Instance.R2ToPC);
		}
		// R3
		originalCurrency = GetOriginalR3Currency();
		if(originalCurrency < 0) {
			// Has tried to withdraw R3 coin.
			originalCurrency = -originalCurrency;
			long userCurrency = userData.R3;
			CheckCurrencyWithdrawn(originalCurrency, userCurrency, ref conversionR3Currency, ref finalR3Currency, RulesManager.Instance.R3ToPC);
		}
		needsToBreakDownCurrencies = false;
	}

	private void CheckCurrencyWithdrawn(long _originalCurrency, long _userCurrency, ref long _intOutConversionCurrency, ref long _inOutFinalCurrency, System.Func<int, int> conversionFunction)
	{
		// A shortfall is covered with premium currency. Example: a cost of 30 against a balance of
		// 10 gives a conversion of 20 and a final of -10, and the premium is charged
		// ConversionFunction(20).
		if(_originalCurrency > _userCurrency) {
			// Not atough amount of R1 coins; exchange some premium currency into R1 currency.
			// Conversion is the R1 currency that needs to be converted into another currency.
			_intOutConversionCurrency = _originalCurrency - _userCurrency;
			// Final currency will be negative.
			_inOutFinalCurrency += _intOutConversionCurrency;
			// Add to premium conversion, the PC that we will need to use to get the R1 currency it needs.
			int conversionPC = -conversionFunction.Invoke((int)_intOutConversionCurrency);
			// Premium conversions from soft, R1, R2 and R3 add together, so one transaction can
			// charge premium for several shortfalls.
			this.conversionPremiumCurrency += conversionPC;
			// Substract from the final premium currency.
			this.finalPremiumCurrency += conversionPC;
		}
	}


	/// <summary>
	/// Perform (with all calculations) the current transaction.
	/// </summary>
	public void Perform(bool updateCurrencies = true) {
		// Finals are added without checking balances, so callers should confirm HasEnoughResources
		// first. Calling Perform twice applies the amounts twice.
		UserData userData = InstanceManager.MyUserData;
		userData.softCurrency += GetFinalSoftCurrency();
		userData.premiumCurrency += GetFinalPremiumCurrency();
		// The premium-spend sound only plays when the final premium amount is negative, including
		// premium spent by conversion.
		if(GetFinalPremiumCurrency() < 0)
		{
			InstanceManager.AudioManager.PlayClip("sfx/Premium Currency");
		}
		userData.R1 += GetFinalR1Currency();
		userData.R2 += GetFinalR2Currency();
		userData.R3 += GetFinalR3Currency();

		// Metrics
		Metrics_Perform();
		
		
		if(inventoryData != null) {
			InventoryData inventory = userData.inventoryData;
			if(inventory != null) {
				// Adding items.
				Dictionary<string, long> itemList = inventoryData.GetItems(InventoryData.EItemType.ITEM);
				if(itemList != null) {
					foreach(KeyValuePair<string, long> entry in itemList) {
						// Adding items to the user inventory.
						inventory.AddAmount(InventoryData.EItemType.ITEM, entry.Key, entry.Value);
					}
				}
				// Adding rooms.
				itemList = inventoryData.GetItems(InventoryData.EItemType.ROOM);
				if(itemList != null && itemList.Count > 0) {
					foreach(KeyValuePair<string, long> kvp in itemList) {
						// Adding items to the user inventory.
						inventory.AddAmount(InventoryData.EItemType.ROOM, kvp.Key, kvp.Value);
						// An amount of exactly 1 after adding means this is the first copy of the
						// room, which is when it gets flagged as new.
						if (inventory.GetAmount(InventoryData.EItemType.ROOM, kvp.Key) == 1)
						{
							InstanceManager.MyUserData.inventoryData.exclamationMark.AddedNewItem(kvp.Key, inventoryData.GetRoomItemCategory(kvp.Key));
						}
					}
					// Cached rooms should be refreshed.
					EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);
				}
			}
		}

		
		if(BatonSku != null) {
			// The baton only sets a flag on a mission the user has already unlocked. An unknown
			// mission id does nothing.
			Mission unlockedMission = userData.missionData.GetUnlockedMissionById(missionId);
			if(unlockedMission != null) {
				unlockedMission.Goal.HasBaton = batonAmount > 0;
			}
		}

		if(repPoints != null) {
			foreach(KeyValuePair<string, int> pair in repPoints) {
				userData.AddRepPoints(pair.Key, pair.Value);
			}
		}

		if (updateCurrencies)
		{
			EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateCurrencies);
		}

		hasBeenPerformed = true;
	}


	public bool HasBeenPerformed()
	{
		return hasBeenPerformed;
	}
	
	private bool VerifyCurrencyFromParams(string[] _params) {
		bool isAValidCurrency = false;
		if(_params != null) {
			int params_length = _params.Length;
			if(params_length > 0) {
				switch (_params[0] /* currency type */ ) {
				case CURRENCY_REP_POINTS:
				case CURRENCY_ROOM:
				case CURRENCY_FEAT_CURRENCY:
					isAValidCurrency = params_length == 3;
					break;
				case CURRENCY_BATON:
					isAValidCurrency = params_length == 4;
					break;
				default:
					isAValidCurrency = params_length == 2;
					break;
				}
			}
		}
		return isAValidCurrency;
	}
	
	/// <summary>
	/// Accumulates the currency giving its raw format.
	/// </summary>
	/// <param name="_currency">Currency in format _transaction.Split(DELIMITER_CURRENCY);</param>
	private void AccumCurrency(string _currency, bool _reverseSign = false) {
		string[] currencyParts = _currency.Split(SEPARATOR_PARAMS);
		bool isValidCurrency = VerifyCurrencyFromParams(currencyParts);
		if(isValidCurrency) {
			long amountOfCurrency = GetCurrencyAmountFromParamsAsLong(currencyParts);
			// The sign is flipped before the type switch, so every kind of entry, including items
			// and rooms, is negated.
			if(_reverseSign) amountOfCurrency = -amountOfCurrency;
			string currencyType = currencyParts[0];
			switch(currencyType) {
			case CURRENCY_SOFT_CURRENCY:
				SetOriginalSoftCurrency(originalSoftCurrency + amountOfCurrency);
				break;
			case CURRENCY_PREMIUM_CURRENCY:
				SetOriginalPremiumCurrency(originalPremiumCurrency + amountOfCurrency);
				break;
			case CURRENCY_REP_POINTS:
				// Repeated entries for one faction are summed, and the sum is cast to int.
				if(repPoints == null) repPoints = new Dictionary<string, int>();
				string factionId = currencyParts[1];
				if(repPoints.ContainsKey(factionId)) {
					repPoints[factionId] += (int)amountOfCurrency;
				} else {
					repPoints.Add(factionId, (int) amountOfCurrency);
				}
				break;
			case CURRENCY_BATON:
				// Baton fields are overwritten rather than summed. The last baton entry in a
				// string wins.
				batonAmount = (int) amountOfCurrency;
				batonSku = currencyParts[2];
				missionId = Convert.ToInt64(currencyParts[3]);
				break;
			case CURRENCY_ROOM:
				AddItemToInventory(InventoryData.EItemType.ROOM, currencyParts[1], amountOfCurrency);
				break;
			case CURRENCY_R1:
				SetOriginalR1Currency(originalR1Currency + amountOfCurrency);
				break;
			case CURRENCY_R2:
				SetOriginalR2Currency(originalR2Currency + amountOfCurrency);
				break;
			case CURRENCY_R3:
				SetOriginalR3Currency(originalR3Currency + amountOfCurrency);
				break;
			case CURRENCY_FEAT_CURRENCY:
				// Only one feat price is kept. A later fc entry replaces the earlier one instead
				// of adding to it.
				SetRawPriceFC(currencyParts[1], amountOfCurrency);
				break;
			default:
				// Any type that is not a known code is treated as an item sku. A mistyped currency
				// code therefore becomes an item.
				AddItemToInventory(InventoryData.EItemType.ITEM, currencyParts[0], amountOfCurrency);
				break;
			}
		} else {
			Debug.LogError("Currency " + _currency + " format is not valid.");
		}
	}




	/// <summary>
	/// Adds the item to the inventory.
	/// </summary>
	/// <param name="_type">Item type.</param>
	/// <param name="_sku">Item sku.</param>
	/// <param name="_amount">Item amount.</param>
	private void AddItemToInventory(InventoryData.EItemType _type, string _sku, long _amount) {
		// The inventory is created on first use, so it stays null for transactions with no items
		// or rooms.
		if(inventoryData == null) inventoryData = new InventoryData();
		inventoryData.AddAmount(_type, _sku, _amount);
	}





	/// <summary>
	/// To the JSON.
	/// </summary>
	/// <returns>The JSON.</returns>
	public JSONNode ToJSON() {
		JSONNode json = new JSONClass();
		if(originalSoftCurrency != 0) {
			// Values are stored as float, so amounts above 16,777,216 can lose precision. Only the
			// five numeric currencies are written.
			json.Add(CURRENCY_SOFT_CURRENCY, new JSONData((float)originalSoftCurrency));
		}
		if(originalPremiumCurrency != 0) {
			json.Add(CURRENCY_PREMIUM_CURRENCY, new JSONData((float)originalPremiumCurrency));
		}
		if(originalR1Currency != 0) {
			json.Add(CURRENCY_R1, new JSONData((float)originalR1Currency));
		}
		if(originalR2Currency != 0) {
			json.Add(CURRENCY_R2, new JSONData((float)originalR2Currency));
		}
		if(originalR3Currency != 0) {
			json.Add(CURRENCY_R3, new JSONData((float)originalR3Currency));
		}
		return json;
	}
	

	public void Metrics_NotifyReward(MetricsManager.ERewardType rewardType)
	{
		this.metricsRewardType = rewardType;
		this.metricsRewardTypeNotified = true;
	}
	public void Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency gainCurrency)
	{
		this.metricsGainCurrency = gainCurrency;
	}
	public void Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency spentCurrency, string itemSkuBought = "notAnItem")
	{
		this.metricsSpentCurrency = spentCurrency;
		this.metricsSpentItemSkuBought = itemSkuBought;
	}

	private bool metricsAlreadyPerformed;
	private bool metricsRewardTypeNotified;
	private void Metrics_Perform()
	{
		// Metrics are sent once per instance, even if Perform runs more than once.
		if(metricsAlreadyPerformed)
			return;
		
		metricsAlreadyPerformed = true;
		
		InstanceManager.MetricsManager.parameters.AddCurrency(GetFinalPremiumCurrency(), GetFinalSoftCurrency());
		
		// REWARD MUST BE NOTIFIED.
		if(metricsRewardTypeNotified)
			InstanceManager.MetricsManager.RewardReceived(metricsRewardType);

		// Zero amounts report neither gain nor spend. A spend is reported as a positive value.
		if(GetFinalSoftCurrency() > 0)
			InstanceManager.MetricsManager.PlayerGainCurrency(false, GetFinalSoftCurrency(), metricsGainCurrency);
		else if (GetFinalSoftCurrency() < 0)
			InstanceManager.MetricsManager.PlayerSpentCurrency(false, -GetFinalSoftCurrency(), metricsSpentItemSkuBought, metricsSpentCurrency);
	

		if(GetFinalPremiumCurrency() > 0)
			InstanceManager.MetricsManager.PlayerGainCurrency(true, GetFinalPremiumCurrency(), metricsGainCurrency);
		else if (GetFinalPremiumCurrency() < 0)
			InstanceManager.MetricsManager.PlayerSpentCurrency(true, -GetFinalPremiumCurrency(), metricsSpentItemSkuBought, metricsSpentCurrency);
	}
}
