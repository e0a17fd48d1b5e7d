/*
 * Tracks new-item marks by sku through an ExclamationMark. Ship parts are filed under their slot
 * name and skins under a skin category. Mark GameObjects can be registered against skus. After
 * Destroy the ExclamationMark is gone, so the other methods cannot be used.
 */
using UnityEngine;

public class TuningManager {
	public const string PART_FRONT = "front";
	public const string PART_ENGINE = "engine";
	public const string PART_LATERAL = "lateral";
	public const string PART_CABIN = "cabin";
	public const string PART_BACK = "back";

	private const string EXCLAMATION_CATEGORY_SKIN = "skin";

	/// <summary>
	/// Ordered by slot: front, engine, lateral, cabin, back.
	/// </summary>
	private readonly string[] CustomizationPartsNames = new string[] { PART_FRONT,
																		PART_ENGINE,
																		PART_LATERAL,
																		PART_CABIN,
																		PART_BACK};

	public ExclamationMark exclamationMark;

	public TuningManager()
	{
		exclamationMark = new ExclamationMark();
	}

	public void AddPartExclamation(string sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", sku);
		AddPartExclamation(def);
	}

	public void AddPartExclamation(DefinitionNode def)
	{
		// An sku with no part definition adds nothing.
		if(def != null)
		{
			// partType is 1-based, so partType 1 maps to "front" at index 0.
			int index = def.GetAsInt("partType", 0) - 1;
			string sku = def.Get("sku");
			exclamationMark.AddedNewItem(sku, CustomizationPartsNames[index]);
		}

	}

	public void AddSkinExclamation(string sku)
	{
		exclamationMark.AddedNewItem(sku, EXCLAMATION_CATEGORY_SKIN);
	}

	public void RemoveItem(string sku)
	{
		exclamationMark.RemoveItem (sku);
	}

	public void RegisterSku(GameObject mark, string sku)
	{
		exclamationMark.RegisterSkuWithExclamationMarkGO(mark, sku);
	}

	public void UnregisterSku(GameObject mark)
	{
		exclamationMark.UnRegisterSkuWithExclamationMarkGO(mark);
	}

	public void Destroy()
	{
		exclamationMark = null;
	}
}
