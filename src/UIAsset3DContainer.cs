using UnityEngine;

/// <summary>
/// Shows a room's 3D model inside the UI: the model is loaded asynchronously into the child
/// "Asset3DParent", optionally turning, and can flash an upgrade particle.
/// </summary>
public class UIAsset3DContainer : MonoBehaviour
{
	public delegate void OnLoaded(GameObject _asset);

	private const string HOLDER_NAME = "Asset3DParent";

	/// <summary>
	/// Called with the model once it is in place.
	/// </summary>
	public OnLoaded OnRoomObjectLoaded;
	public GameObject upgradedParticlePrefab;
	/// <summary>
	/// Degrees per second while turning.
	/// </summary>
	public float rotationSpeed = 20f;

	private Transform holder;
	private GameObject current;
	private RoomData loadingRoom;
	private int loadingId = -1;
	private bool rotate;

	void Awake()
	{
		GetHolder();
	}

	/// <summary>
	/// Replaces the shown model by the room's; with _rotate it keeps turning.
	/// </summary>
	public void Create3DRoomObject(string _roomSku, bool _rotate = true)
	{
		Remove3DObject();
		rotate = _rotate;
		loadingRoom = RoomData.CreateRoomData(_roomSku);
		loadingId = loadingRoom.CreatePrefabAsync(OnRoomLoaded);
	}

	public void Remove3DObject()
	{
		if(loadingRoom != null)
		{
			loadingRoom.StopCreatePrefab(loadingId);
			loadingRoom = null;
			loadingId = -1;
		}
		if(current != null)
		{
			Destroy(current);
			current = null;
		}
	}

	public void ShowUpgradedParticle()
	{
		if(upgradedParticlePrefab != null)
		{
			GameObject particle = NGUITools.AddChild(GetHolder().gameObject, upgradedParticlePrefab);
			particle.SetActive(true);
		}
	}

	void Update()
	{
		if(rotate && current != null)
		{
			GetHolder().Rotate(0f, rotationSpeed * Time.deltaTime, 0f);
		}
	}

	void OnDestroy()
	{
		Remove3DObject();
		OnRoomObjectLoaded = null;
	}

	private void OnRoomLoaded(GameObject _go, int _id)
	{
		if(_id != loadingId || loadingRoom == null)
		{
			Destroy(_go);
			return;
		}
		loadingRoom = null;
		loadingId = -1;

		current = _go;
		Transform t = _go.transform;
		t.parent = GetHolder();
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		NGUITools.SetLayer(_go, gameObject.layer);

		if(OnRoomObjectLoaded != null)
		{
			OnRoomObjectLoaded(_go);
		}
	}

	private Transform GetHolder()
	{
		if(holder == null)
		{
			holder = transform.FindChild(HOLDER_NAME);
			if(holder == null)
			{
				GameObject go = new GameObject(HOLDER_NAME);
				holder = go.transform;
				holder.parent = transform;
				holder.localPosition = Vector3.zero;
				holder.localRotation = Quaternion.identity;
				holder.localScale = Vector3.one;
				go.layer = gameObject.layer;
			}
		}
		return holder;
	}
}
