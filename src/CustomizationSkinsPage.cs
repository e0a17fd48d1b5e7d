/*
 * Loads the ship's skins into the shared scroll view and selects the ship's current skin. The list
 * must be set before the selection, since the selection searches it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomizationSkinsPage : MonoBehaviour
{
	public CustomizationUI customizationUI;

	ShipData shipData;

	/// <summary>
	/// Camera framing used while the skins page is open.
	/// </summary>
	CustomizationUI.CameraPosition cameraPosition = new CustomizationUI.CameraPosition(-152, -5, 16.5f, new Vector3(0, 1, 0));
	
	void Start()
	{
		Transform content = transform.GetChild(0);
		content.localPosition = Vector3.up * 98;
	}

	public void LoadItems()
	{
		customizationUI.SetCameraPosition(cameraPosition);

		// Only skin definitions whose shipName matches the current ship are listed.
		List<DefinitionNode> skins = DefinitionsManager.Instance.GetDefinitionsListByVariable("ship_skins", "shipName", customizationUI.GetShipName());
		customizationUI.scrollView.SetItemsDefinitionsList(skins);
		customizationUI.scrollView.SetBoxSelected(customizationUI.GetSkin());
	}
}
