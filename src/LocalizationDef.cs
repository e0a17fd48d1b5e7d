using System.Collections.Generic;

/// <summary>
/// A language definition (localizationDefinitions): ISO code, name and flag, and txtName, the name of
/// its texts file in localization/.
/// </summary>
public class LocalizationDef
{
	public string sku;
	public string isoCode;
	public string tidName;
	public string iconName;
	public string txtName;

	public LocalizationDef(DefinitionNode _node)
	{
		sku = _node.Get("sku");
		isoCode = _node.Get("isoCode");
		tidName = _node.Get("tidName");
		iconName = _node.Get("iconName");
		txtName = _node.Get("txtName");
	}

	/// <summary>
	/// Every language sku, in definition order.
	/// </summary>
	public static List<string> GetSkuList()
	{
		return new List<string>(DefinitionsManager.Instance.GetDefinitions(Rules.LOCALIZATION_CATEGORY).Keys);
	}
}
