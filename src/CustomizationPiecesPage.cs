/*
 * Shows ship customization parts one tab at a time. A tab click stores the tab's position in
 * tabButtons as currentTabIndex, plays a click sound, asks CustomizationUI to check which pieces
 * can be assigned and reloads the list. LoadItems fetches every ship_parts definition for the
 * current ship name and keeps those whose partType equals the tab index plus one. It hands them to
 * the scroll panel, selects the ship's current part for that tab and moves the camera to a
 * per-ship preset for the tab.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomizationPiecesPage : MonoBehaviour {

	public CustomizationScroll scrollPanel;
	public CustomizationUI customizationUI;

	[Separator("Tabs Array")]
	public UIToggle[] tabButtons;
	private UIToggle currentTabButton;
	private int currentTabIndex = -1;

	/// <summary>
	/// Each ship has five presets indexed by tab index, so a tab index above 4 throws
	/// IndexOutOfRangeException in GetCameraPosition.
	/// </summary>
	private CustomizationUI.CameraPosition[] ravenCameraPositions = new CustomizationUI.CameraPosition[]{
		new CustomizationUI.CameraPosition(-185f, 13, 13.8f, new Vector3(-6.62f, -1.4f, 0f)),
		new CustomizationUI.CameraPosition(-117.41f, 13f, 2.38f, new Vector3(9.7f, 3.47f, 0f)),
		new CustomizationUI.CameraPosition(-147f, 13f, 10.55f, new Vector3(.25f, .56f, 0)),
		new CustomizationUI.CameraPosition(-183f, 17.16f, 12f, new Vector3(-4.5f, 0.36f, 0f)),
		new CustomizationUI.CameraPosition(-118.63f, 30, 2.89f, new Vector3(12.50f, 6.84f, 0))
	};
	
	private CustomizationUI.CameraPosition[] geckoCameraPositions = new CustomizationUI.CameraPosition[]{
		new CustomizationUI.CameraPosition(-191f, 13, 13.8f, new Vector3(-4.5f, -0.5f, 0f)),
		new CustomizationUI.CameraPosition(-106.23f, 13f, 3.71f, new Vector3(12f, 2.68f, 0f)),
		new CustomizationUI.CameraPosition(-147f, 13f, 11.45f, new Vector3(.25f, .50f, 0)),
		new CustomizationUI.CameraPosition(-183f, 17, 12f, new Vector3(-4.5f, 0.22f, 0f)),
		new CustomizationUI.CameraPosition(-113.2f, 30, 1.96f, new Vector3(13.37f, 6.48f, 0))
	};

	private CustomizationUI.CameraPosition[] alytesCameraPositions = new CustomizationUI.CameraPosition[]{
		new CustomizationUI.CameraPosition(-185f, 13, 13.8f, new Vector3(-4.5f, -0.30f, 0f)),
		new CustomizationUI.CameraPosition(-110f, 13f, 1f, new Vector3(13.70f, 3.47f, 0f)),
		new CustomizationUI.CameraPosition(-147f, 13f, 11.45f, new Vector3(.25f, .50f, 0)),
		new CustomizationUI.CameraPosition(-183f, 17, 12f, new Vector3(-4.5f, 0.04f, 0f)),
		new CustomizationUI.CameraPosition(-109f, 30, -1.17f, new Vector3(14.40f, 7.40f, 0))
	};

	private CustomizationUI.CameraPosition[] sturgeonCameraPositions = new CustomizationUI.CameraPosition[]{
		new CustomizationUI.CameraPosition(-187f, 13, 20.36f, new Vector3(-6f, 0.36f, 0f)), // engine
		new CustomizationUI.CameraPosition(-110f, 13f, 3.00f, new Vector3(16.3f, 2.72f, 0f)), // body
		new CustomizationUI.CameraPosition(-147f, 13f, 16.04f, new Vector3(.25f, .50f, 0)), // skin
		new CustomizationUI.CameraPosition(-183f, 17, 14.66f, new Vector3(-9.39f, 0.22f, 0f)), // lights
		new CustomizationUI.CameraPosition(-113f, 30, -3.3f, new Vector3(19.7f, 9.75f, 0)) // upper part
	};

	public void LoadItems() {
		// The index stays -1 until the first tab click, so calls made before then do nothing.
		if(currentTabIndex < 0)
			return;

		List<DefinitionNode> parts = DefinitionsManager.Instance.GetDefinitionsListByVariable(
			"ship_parts",
			"shipName",
			customizationUI.GetShipName()
		);

		List<DefinitionNode> filteredParts = new List<DefinitionNode>();
		foreach(DefinitionNode part in parts) {
			// Convert EPartType (zero-based) to DefinitionNode's partType (one-based)
			if(part.GetAsInt("partType", 0) == currentTabIndex + 1) {
				filteredParts.Add(part);
			}
		}
		scrollPanel.SetItemsDefinitionsList(filteredParts);
		scrollPanel.SetBoxSelected(customizationUI.GetPart(currentTabIndex));
		customizationUI.SetCameraPosition(GetCameraPosition(currentTabIndex));
	}
	
	public void OnTabButtonClicked() {
		// UIToggle fires both when a toggle is checked and when it is unchecked; only the toggle
		// that became checked is handled.
		if(!UIToggle.current.value)
			return;
		
		for(int i = 0, iMax = tabButtons.Length; i < iMax; i++) {
			// Clicking the tab that is already current does nothing, because currentTabButton
			// already matches it.
			if(tabButtons[i] == UIToggle.current && currentTabButton != UIToggle.current) {
				currentTabButton = UIToggle.current;
				InstanceManager.AudioManager.PlayClip("sfx/Click_B");
				// The index is set before the calls below because LoadItems reads it.
				currentTabIndex = i;
				customizationUI.CheckPiecesCanBeAssigned();
				LoadItems();
                break;
            }
		}
	}

	private CustomizationUI.CameraPosition GetCameraPosition(int index)
	{
		switch(customizationUI.GetShipName())
		{
			case "Raven": return ravenCameraPositions[index];
			case "Gecko": return geckoCameraPositions[index];
			// The DroneShip name uses the alytes table, and any unknown name falls back to Raven's
			// presets.
			case "DroneShip": return alytesCameraPositions[index];
			case "Sturgeon": return sturgeonCameraPositions[index];
			default: return ravenCameraPositions[index];
		}

	}

	public int TabIndex {
		get { return currentTabIndex; }
	}
}
