using UnityEngine;

/// <summary>
/// Opens the world map over a settlement's scene (city or tavern) and closes it: the map prefab is
/// made under the scene's root, set to sail only once the ship is ready, and the scene is told when
/// the map closes. The map open at the time is reachable through _instance (the back button).
/// </summary>
public class WorldMapLightController
{
	/// <summary>
	/// Checks the ship can leave (repairs it first if the player wants) and then calls _onReady.
	/// </summary>
	public delegate void CheckIfShipIsReadyToSail(EventDelegate.Callback _onReady);

	public static WorldMapLightController _instance;

	private Transform parent;
	private GameObject mapPrefab;
	private CheckIfShipIsReadyToSail checkIfShipIsReadyToSail;
	private WorldMapAndNavigationController.EMissionLogMode missionLogMode;

	private GameObject mapObject;
	private WorldMapAndNavigationController mapController;
	private EventDelegate.Callback onMapClosed;

	/// <summary>
	/// _check may be null: the ship then sails without a check (a town without a hangar).
	/// </summary>
	public void Setup(Transform _parent, GameObject _mapPrefab, CheckIfShipIsReadyToSail _check, WorldMapAndNavigationController.EMissionLogMode _missionLogMode)
	{
		parent = _parent;
		mapPrefab = _mapPrefab;
		checkIfShipIsReadyToSail = _check;
		missionLogMode = _missionLogMode;
		_instance = this;
	}

	public bool IsMapOpen()
	{
		return mapObject != null;
	}

	/// <summary>
	/// Shows the map; _onClose is called once it closes.
	/// </summary>
	public void OpenMap(EventDelegate.Callback _onClose)
	{
		if(IsMapOpen())
		{
			return;
		}

		_instance = this;
		onMapClosed = _onClose;
		GameObject parentObject = (parent != null) ? parent.gameObject : null;
		if(mapPrefab != null)
		{
			mapObject = NGUITools.AddChild(parentObject, mapPrefab);
		}
		else
		{
			mapObject = new GameObject("WorldMap");
			NGUITools.SetParentToChild(parentObject, mapObject);
		}

		mapController = mapObject.GetComponentInChildren<WorldMapAndNavigationController>();
		if(mapController == null)
		{
			mapController = mapObject.AddComponent<WorldMapAndNavigationController>();
		}
		mapController.SetupAsMap(missionLogMode, checkIfShipIsReadyToSail, OnMapClosed);

		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.EnterMap);
	}

	public void CloseMap()
	{
		if(mapController != null)
		{
			mapController.CloseMap();
		}
		else if(mapObject != null)
		{
			Object.Destroy(mapObject);
			OnMapClosed();
		}
	}

	private void OnMapClosed()
	{
		mapObject = null;
		mapController = null;
		EventDelegate.Callback callback = onMapClosed;
		onMapClosed = null;
		if(callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Notices a map destroyed by someone else (a scene change) as closed.
	/// </summary>
	public void Update()
	{
		if(mapController == null && !ReferenceEquals(mapController, null))
		{
			OnMapClosed();
		}
	}

	/// <summary>
	/// The scene goes: the map goes with it without calling back.
	/// </summary>
	public void OnDestroy()
	{
		onMapClosed = null;
		if(mapObject != null)
		{
			Object.Destroy(mapObject);
		}
		mapObject = null;
		mapController = null;
		checkIfShipIsReadyToSail = null;
		if(_instance == this)
		{
			_instance = null;
		}
	}
}
