/// <summary>
/// Queries over the shop: the "shopCategories" definitions list the "items" on sale (items, a comma
/// list of item skus).
/// </summary>
public static class ShopDef
{
	/// <summary>
	/// Whether an item on sale in any shop category has this useAction (a room or ship sku).
	/// </summary>
	public static bool IsPresentInAnyUseAction(string _useAction)
	{
		DefinitionsManager dm = DefinitionsManager.Instance;
		foreach(DefinitionNode category in dm.GetDefinitions("shopCategories").Values)
		{
			string items = category.Get("items");
			if(string.IsNullOrEmpty(items))
			{
				continue;
			}
			string[] itemSkus = items.Split(',');
			for(int i = 0; i < itemSkus.Length; i++)
			{
				DefinitionNode item = dm.GetDefinitionFromCategory("items", itemSkus[i].Trim());
				if(item != null && item.Get("useAction") == _useAction)
				{
					return true;
				}
			}
		}
		return false;
	}
}
