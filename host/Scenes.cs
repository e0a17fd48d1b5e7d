using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The engine's part of the scenes: what the root objects of each scene of BuildSettings.scenes
/// carry (scene files are not written). Each root is either prefab text (the form of
/// Resources/*.prefab) or the Resources path of a prefab to instantiate (a name with a '/'), with
/// null or the field lines the scene changes on the copy (e.g. the handlers it wires to another root).
/// </summary>
public static class Scenes
{
	// The UI root every UI scene has: its camera and the scene's UISceneController, whose mission
	// speeches move on with a tap on their tap collider.
	const string UIRoot =
		": UIRoot\n" +
		"Camera: Camera, UICamera\n" +
		"Camera/UISceneController: UISceneController\n" +
		"Camera/UISceneController/PopupsCurtainTop: UISprite\n" +
		"Camera/UISceneController/speechPlayerMission: SpeechPlayerMission\n" +
		"Camera/UISceneController/speechPlayerMission/tapCollider: UIButton, BoxCollider\n" +
		"UISceneController.topUI = null\n" +
		"UISceneController.popupsCurtainTop = Camera/UISceneController/PopupsCurtainTop\n" +
		"UISceneController.speechPlayerMission = Camera/UISceneController/speechPlayerMission\n" +
		"SpeechPlayerMission.tapCollider = Camera/UISceneController/speechPlayerMission/tapCollider\n" +
		"Camera/UISceneController/speechPlayerMission/tapCollider: UIButton.onClick = SpeechPlayerMission.OnTap\n";

	const string CityCamera =
		": Camera, CityCamera\n" +
		"GameObject.tag = MainCamera\n";

	const string City =
		": CityUI\n" +
		"mapButton: SSButtonScene, BoxCollider\n" +
		"tavernButton: SSButtonScene, BoxCollider\n" +
		"hangarButton: SSButtonScene, BoxCollider\n" +
		"arenaButton: SSButtonScene, BoxCollider\n" +
		"noButtonCollider: BoxCollider, UIButton\n" +
		"CityUI.mapButton = mapButton\n" +
		"CityUI.tavernButton = tavernButton\n" +
		"CityUI.hangarButton = hangarButton\n" +
		"CityUI.arenaButton = arenaButton\n" +
		"CityUI.mainButtons = mapButton, tavernButton, hangarButton, arenaButton\n" +
		"CityUI.noButtonCollider = noButtonCollider\n" +
		"noButtonCollider: UIButton.onClick = CityUI.OnNoBtn\n" +
		"CityUI.mapAndNavigationPrefab = Prefabs/UI/WorldMap/WorldMapAndNavigation\n";

	const string MainCamera =
		": Camera\n" +
		"GameObject.tag = MainCamera\n";

	// The tavern's camera: its position tween zooms in on the table picked (TavernUI.OnTableBtn).
	const string TavernCamera =
		": Camera, TweenPosition\n" +
		"GameObject.tag = MainCamera\n" +
		"TweenPosition.enabled = false\n";

	// The tavern's UI root: TavernUI adds the UISceneController and TopUI prefabs under its camera.
	const string Tavern =
		": UIRoot\n" +
		"Camera: Camera, UICamera\n" +
		"Camera/TavernUI: TavernUI\n" +
		"Camera/TavernUI/Tables\n" +
		"Camera/TavernUI/Tables/Table0/TimerPanelAnchor\n" +
		"Camera/TavernUI/Tables/Table1/TimerPanelAnchor\n" +
		"Camera/TavernUI/Tables/Table2/TimerPanelAnchor\n" +
		"TavernUI.uiRoot = .\n" +
		"TavernUI.uiCamera = Camera\n" +
		"TavernUI.uiSceneControllerPrefab = Prefabs/UI/UISceneController\n" +
		"TavernUI.hudTopPrefab = Prefabs/UI/TopUI\n" +
		"TavernUI.mapAndNavigationPrefab = Prefabs/UI/WorldMap/WorldMapAndNavigation\n" +
		"TavernUI.tableButtonPrefab = Prefabs/UI/Tavern/TableButton\n" +
		"TavernUI.tableButtonsRoot = Camera/TavernUI/Tables\n" +
		"TavernUI.tablePositions = Camera/TavernUI/Tables/Table0, Camera/TavernUI/Tables/Table1, Camera/TavernUI/Tables/Table2\n";

	// The navigation scene of a sector: the world map, the sailing between nodes and the battles
	// (against the computer, and the arena fight). In the fight player 1 is the local player's ship
	// (ShipControl; its room buttons go to Pos_i, one per room that is not the special one), player
	// 2 the opponent (PVPAI when it is the computer). The HUD's buttons call ExternalViewUI's
	// OnRetreatBtnClicked (arena) and OnPauseBtnClicked (other fights).
	const string Navigation =
		": NavigationController\n" +
		"Fight: PvPFightManager\n" +
		"Fight/Player1: ShipControl, PVPAI\n" +
		"Fight/Player2: PVPAI\n" +
		"Fight/Temp\n" +
		"HUD: UIRoot, Camera, UICamera\n" +
		"HUD/ExternalViewUI: ExternalViewUI\n" +
		"HUD/ExternalViewUI/Controls/ButtonsRoot/Pos_0\n" +
		"HUD/ExternalViewUI/Controls/ButtonsRoot/Pos_1\n" +
		"HUD/ExternalViewUI/Controls/ButtonsRoot/Pos_2\n" +
		"HUD/ExternalViewUI/Controls/ButtonsRoot/Pos_3\n" +
		"HUD/ExternalViewUI/Controls/ButtonsRoot/Pos_4\n" +
		"HUD/ExternalViewUI/Controls/ButtonsRoot/Pos_5\n" +
		"HUD/ExternalViewUI/Controls/SpecialButtonRoot\n" +
		"HUD/ExternalViewUI/Aiming\n" +
		"HUD/ExternalViewUI/PlayerBars: ShipBarsUpdater\n" +
		"HUD/ExternalViewUI/EnemyBars: ShipBarsUpdater\n" +
		"HUD/ExternalViewUI/Retreat: UIButton, BoxCollider\n" +
		"HUD/ExternalViewUI/PauseRoot/Pause: UIButton, BoxCollider\n" +
		"NavigationController.fightManager = Fight\n" +
		"PvPFightManager.player1 = Fight/Player1\n" +
		"PvPFightManager.player2 = Fight/Player2\n" +
		"PvPFightManager.tempObjectsRoot = Fight/Temp\n" +
		"PvPFightManager.hud = HUD/ExternalViewUI\n" +
		"ShipControl.roomButtonPrefab = Prefabs/UI/Battle/RoomButton\n" +
		"ShipControl.savedRoom = null\n" +
		"ShipControl.aimingLine = null\n" +
		"ExternalViewUI.shipControl = Fight/Player1\n" +
		"ExternalViewUI.contextHUDPrefab = Prefabs/UI/Battle/ContextHUD\n" +
		"ExternalViewUI.raisingTextPrefab = Prefabs/UI/Battle/RaisingText\n" +
		"ExternalViewUI.controlRoot = HUD/ExternalViewUI/Controls\n" +
		"ExternalViewUI.aimingObject = HUD/ExternalViewUI/Aiming\n" +
		"ExternalViewUI.playerBarsUpdater = HUD/ExternalViewUI/PlayerBars\n" +
		"ExternalViewUI.enemyBarsUpdated = HUD/ExternalViewUI/EnemyBars\n" +
		"ExternalViewUI.retreatBtn = HUD/ExternalViewUI/Retreat\n" +
		"ExternalViewUI.pauseButtonRoot = HUD/ExternalViewUI/PauseRoot\n" +
		"ExternalViewUI.pauseBtn = HUD/ExternalViewUI/PauseRoot/Pause\n" +
		"HUD/ExternalViewUI/Retreat: UIButton.onClick = ExternalViewUI.OnRetreatBtnClicked\n" +
		"HUD/ExternalViewUI/PauseRoot/Pause: UIButton.onClick = ExternalViewUI.OnPauseBtnClicked\n";

	// The arena's loading scene: the VS popup in loading mode, then the fight's scene.
	const string PvPLoading =
		": PvPLoadingScene\n" +
		"ArenaVSPopup: ArenaVSPopup\n" +
		"ArenaVSPopup/Player1: PlayerInfoView\n" +
		"ArenaVSPopup/Player2: PlayerInfoView\n" +
		"PvPLoadingScene.arenaPopup = ArenaVSPopup\n" +
		"ArenaVSPopup.player1 = ArenaVSPopup/Player1\n" +
		"ArenaVSPopup.player2 = ArenaVSPopup/Player2\n" +
		"ArenaVSPopup/Player1: PlayerInfoView.roomButtonPrefab = Prefabs/UI/Battle/RoomButton\n" +
		"ArenaVSPopup/Player2: PlayerInfoView.roomButtonPrefab = Prefabs/UI/Battle/RoomButton\n" +
		"ArenaVSPopup/Player1: PlayerInfoView.rooms = 0\n" +
		"ArenaVSPopup/Player2: PlayerInfoView.rooms = 0\n";

	// The profiler's scene: from it SSProfiler tours the build's scenes and comes back.
	const string Profiler =
		": ProfilerScene\n";

	// Debug scenes of the project (not in BuildSettings.scenes): each runs one script with the
	// services of a game already started.
	const string RoomsTest =
		": RoomsTest\n" +
		"room: RoomView\n" +
		"target\n" +
		"RoomsTest.room = room\n" +
		"RoomsTest.target = target\n" +
		"RoomsTest.sku = laser_001\n";

	const string PopupSceneTest =
		": PopupSceneTest\n" +
		"Popup: PopupMessage\n" +
		"Popup/Title: UILabel\n" +
		"Popup/Text: UILabel\n" +
		"Popup/Yes: UIButton\n" +
		"Popup/No: UIButton\n" +
		"Popup/Close: UIButton\n" +
		"PopupSceneTest.popup = Popup\n" +
		"PopupMessage.title = Popup/Title\n" +
		"PopupMessage.text = Popup/Text\n" +
		"PopupMessage.yesButton = Popup/Yes\n" +
		"PopupMessage.noButton = Popup/No\n" +
		"PopupMessage.closeButton = Popup/Close\n" +
		"Popup/Yes: UIButton.onClick = PopupMessage.OnYes\n" +
		"Popup/No: UIButton.onClick = PopupMessage.OnNo\n" +
		"Popup/Close: UIButton.onClick = PopupMessage.OnClose\n";

	const string SpeechMissionSceneTest =
		": SpeechMissionSceneTest\n";

	const string SpeechBattleFeedbackSceneTest =
		": SpeechBattleFeedbackSceneTest\n" +
		"SpeechPlayer: SpeechViewAnchors, SpeechPlayerBattleFeedback\n" +
		"SpeechPlayer/TopLeft\n" +
		"SpeechPlayer/BottomLeft\n" +
		"SpeechViewAnchors.anchorTopLeft = SpeechPlayer/TopLeft\n" +
		"SpeechViewAnchors.anchorBottomLeft = SpeechPlayer/BottomLeft\n" +
		"SpeechBattleFeedbackSceneTest.speechPlayer = SpeechPlayer\n";

	// The navigation scene with the test script on it: it sails, meets an enemy (the battle
	// script) and starts the fight.
	const string NavigationControllerTest =
		Navigation +
		": NavigationControllerTest\n" +
		"NavigationControllerTest.controller = .\n" +
		"NavigationControllerTest.enemySku = enm_carrier_001\n";

	const string MapCamera =
		": Camera\n" +
		"GameObject.tag = MainCamera\n" +
		"Transform.position = 0, 20, 0\n" +
		"Transform.eulerAngles = 90, 0, 0\n";

	const string MapControl =
		": MapControl, SceneTouchController\n" +
		"Ship\n" +
		"MapControl.touchController = .\n" +
		"MapControl.ship = Ship\n";

	// One panel in the screen's corner: a tap on its tab (a collider on the HUD layer) slides it in
	// or out.
	const string HUD =
		": HUD\n" +
		"HudCamera: Camera\n" +
		"Panel\n" +
		"Panel/Tab: BoxCollider\n" +
		"Panel/Tab: GameObject.layer = HUD\n" +
		"HUD.hudCamera = HudCamera\n" +
		"HUD.shipControl = null\n" +
		"HUD.panels = 1\n" +
		"HUD.panels[0].panel = Panel\n" +
		"HUD.panels[0].outMove = 0, -2, 0\n";

	// The city's changes to the hangar it instantiates: its back button also leads the city out of
	// the hangar view (CityUI's handler first, as the city's scene lists it).
	const string CityHangar =
		"Back: UIButton.onClick = CityUI.OnBackFronHangarBtn, NewHangarUI.OnBackFronHangarBtn\n";

	static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>();

	static Scenes()
	{
		string[] city = { "Main Camera", CityCamera, "UI Root", UIRoot, "Prefabs/UI/TopUI", null, "CityUI", City, "Prefabs/UI/Hangar/HangarUI", CityHangar };
		table["LoadingScene"] = new string[] { "UI Root", UIRoot };
		table["Butchers_01"] = city;
		table["Scavengers_01"] = city;
		// The cities' variants (CustomSettings gives them their own shadows).
		foreach(string variant in new string[] { "Butchers_City_Var_02", "Butchers_City_Var_03", "Butchers_City_Var_04", "Scavengers_City_Var_02", "Scavengers_City_Var_03", "Scavengers_City_Var_04" })
		{
			table[variant] = city;
		}
		string[] tavern = { "Main Camera", TavernCamera, "UI Root", Tavern };
		table["Tavern_butcher"] = tavern;
		table["Tavern_scavenger"] = tavern;
		string[] navigation = { "Main Camera", MainCamera, "UI Root", UIRoot, "Prefabs/UI/TopUI", null, "Prefabs/UI/WorldMap/WorldMapAndNavigation", null, "Navigation", Navigation };
		table["Suburbs_01"] = navigation;
		table["Dunes_01"] = navigation;
		table["Tyrants_01"] = navigation;
		table["PvPLoading"] = new string[] { "Main Camera", MainCamera, "UI Root", UIRoot, "PvPLoading", PvPLoading };
		table["Empty"] = new string[0];
		table["Profiler"] = new string[] { "Profiler", Profiler };
		// Scenes of the build that hold no script of the game's.
		table["LoginScene"] = new string[0];
		table["MoviePlayer"] = new string[0];

		table["RoomsTest"] = new string[] { "RoomsTest", RoomsTest };
		table["PopupSceneTest"] = new string[] { "UI Root", UIRoot, "PopupSceneTest", PopupSceneTest };
		table["SpeechMissionSceneTest"] = new string[] { "UI Root", UIRoot, "SpeechMissionSceneTest", SpeechMissionSceneTest };
		table["SpeechBattleFeedbackSceneTest"] = new string[] { "UI Root", UIRoot, "SpeechBattleFeedbackSceneTest", SpeechBattleFeedbackSceneTest };
		table["NavigationControllerTest"] = new string[] { "Main Camera", MainCamera, "UI Root", UIRoot, "Navigation", NavigationControllerTest };
		table["MapControl"] = new string[] { "Main Camera", MapCamera, "MapControl", MapControl };
		table["HUD"] = new string[] { "HUD", HUD };
	}

	/// <summary>Makes Application.LoadLevel build the scenes of this table.</summary>
	public static void Install()
	{
		Engine.SceneBuilder = Build;
	}

	public static void Build(string sceneName)
	{
		string[] roots;
		if(!table.TryGetValue(sceneName, out roots))
		{
			Debug.LogWarning("Host: the scene table has no scene " + sceneName);
			return;
		}
		for(int i = 0; i < roots.Length; i += 2)
		{
			if(roots[i].IndexOf('/') >= 0)
			{
				GameObject prefab = Resources.Load(roots[i]) as GameObject;
				if(prefab != null && roots[i + 1] != null)
				{
					Engine.ApplyPrefabLines(Object.Instantiate(prefab), roots[i + 1]);
				}
				else if(prefab != null)
				{
					Object.Instantiate(prefab);
				}
			}
			else
			{
				Engine.CreateFromPrefabText(roots[i], roots[i + 1]);
			}
		}
	}
}
