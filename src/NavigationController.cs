using UnityEngine;
using System.Collections;

/// <summary>
/// Drives the player's ship between world-map nodes and into encounters. Each step (sailing,
/// preparing an encounter or a wreck) takes the given seconds and then calls onStepDone.
/// PrepareToEncounter loads both ships and configures the offline battle in the scene's
/// PvPFightManager; StartBattle starts it.
/// </summary>
public class NavigationController : MonoBehaviour
{
	public delegate void StepDone();
	public StepDone onStepDone;

	/// <summary>
	/// The scene's fight manager; found in the scene when unset.
	/// </summary>
	[HideInInspector]
	public PvPFightManager fightManager;
	/// <summary>
	/// Where the ships stand: the player's, and the enemy's when it comes from the front or
	/// from behind.
	/// </summary>
	public Transform playerAnchor;
	public Transform enemyFrontAnchor;
	public Transform enemyBackAnchor;

	private GameObject playerShip = null;
	private GameObject enemyShip = null;

	/// <summary>
	/// Sails for the given seconds (announcing the first trip of a map with FirstNavigate), then
	/// reports the step done.
	/// </summary>
	public void Navigate(float time, bool firstNavigate)
	{
		if (firstNavigate)
		{
			EventManager.Instance.DispatchEvent(EventManager.EventName.FirstNavigate);
		}
		StartCoroutine(StepAfter(time));
	}

	/// <summary>
	/// Sets up a fight against the enemy ship (an "enemyShips" or "ships" sku) played by the AI
	/// profile (the enemy's own aiSku when empty): both ships are loaded (the player's current ship,
	/// and the enemy owned by the player's id + 1), the battle is configured with the hazard and
	/// the AI, and the step is done after time seconds.
	/// </summary>
	public void PrepareToEncounter(bool front, string enemySku, string aiSku, float time, bool useCountdown = true, string hazardSku = "")
	{
		PvPFightManager manager = GetFightManager();
		ClearShips();

		long playerId = InstanceManager.RequestNetwork.i_uid;
		long enemyId = playerId + 1;

		playerShip = InstanceManager.MyUserData.currentShip.CreatePrefab(playerId);
		Place(playerShip, playerAnchor);

		ShipData enemyData = GetEnemyShipData(enemySku);
		if (string.IsNullOrEmpty(aiSku))
		{
			aiSku = RulesManager.Instance.GetEnemyShipAISku(enemySku);
		}
		enemyShip = enemyData.CreatePrefab(enemyId);
		Place(enemyShip, front ? enemyFrontAnchor : enemyBackAnchor);

		playerShip.GetComponentInChildren<ShipView>().StartEvent();
		enemyShip.GetComponentInChildren<ShipView>().StartEvent();

		PrepareEncounterEvent ev = new PrepareEncounterEvent();
		ev.front = front;
		EventManager.Instance.DispatchEvent(ev);

		manager.ConfigOfflineBattle(playerShip, enemyShip, useCountdown, hazardSku);
		manager.SetupEnemyAI(aiSku, enemyId);
		StartCoroutine(StepAfter(time));
	}

	/// <summary>
	/// Starts the prepared fight; startFlowTutorial lets it start the battle tutorial the flow has
	/// pending for this battle, the one of the main mission's step it is at included.
	/// </summary>
	public void StartBattle(bool specialRoomUnlocked, bool showExtraPlunder, bool showExtraPlunderTutorial, bool showRetreatBtn, bool startFlowTutorial = false, Mission.EStep missionStep = Mission.EStep.None)
	{
		GetFightManager().StartOfflineFight(specialRoomUnlocked, showExtraPlunder, showExtraPlunderTutorial, showRetreatBtn, PvPFightManager.ETutorialType.None, startFlowTutorial, missionStep);
	}

	public void PrepareToWreck(float time)
	{
		EventManager.Instance.DispatchEvent(EventManager.EventName.PrepareWreck);
		StartCoroutine(StepAfter(time));
	}

	public void DismissWreck()
	{
		EventManager.Instance.DispatchEvent(EventManager.EventName.DismissWreck);
	}

	void OnDestroy()
	{
		onStepDone = null;
	}

	private IEnumerator StepAfter(float time)
	{
		if (time > 0)
		{
			yield return new WaitForSeconds(time);
		}
		else
		{
			yield return null;
		}
		if (onStepDone != null)
		{
			onStepDone();
		}
	}

	/// <summary>
	/// The enemy's ship: an "enemyShips" sku flies its shipSku, with its own rooms when the
	/// definition lists them (rooms, comma separated); any other sku is a "ships" sku.
	/// </summary>
	private ShipData GetEnemyShipData(string enemySku)
	{
		DefinitionNode enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", enemySku);
		if (enemyDef == null)
		{
			return ShipData.GetShipDataBySku(enemySku);
		}
		ShipData data = ShipData.GetShipDataBySku(RulesManager.Instance.GetEnemyShipShipSku(enemyDef));
		if (data != null && enemyDef.Has("rooms") && !data.LoadDistribution(enemyDef.Get("rooms")))
		{
			Debug.LogError("NavigationController: wrong rooms in enemy " + enemySku);
		}
		return data;
	}

	private PvPFightManager GetFightManager()
	{
		if (fightManager == null)
		{
			fightManager = InstanceManager.CurrentSceneManager as PvPFightManager;
		}
		if (fightManager == null)
		{
			fightManager = FindObjectOfType(typeof(PvPFightManager)) as PvPFightManager;
		}
		return fightManager;
	}

	private void Place(GameObject ship, Transform anchor)
	{
		if (anchor != null)
		{
			ship.transform.parent = anchor;
			ship.transform.localPosition = Vector3.zero;
			ship.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Removes the ships of the last encounter.
	/// </summary>
	private void ClearShips()
	{
		if (playerShip != null)
		{
			DestroyShip(playerShip);
			playerShip = null;
		}
		if (enemyShip != null)
		{
			DestroyShip(enemyShip);
			enemyShip = null;
		}
	}

	private void DestroyShip(GameObject ship)
	{
		ShipView view = ship.GetComponentInChildren<ShipView>();
		GameObjectDestroyed ev = new GameObjectDestroyed();
		ev.go = view != null ? view.gameObject : ship;
		EventManager.Instance.DispatchEvent(ev);
		Destroy(ship);
	}
}
