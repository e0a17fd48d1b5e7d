/*
 * Shows one player's profile: name, remote profile picture, ship name, level, power and icon, a
 * row of room buttons, and either a rank value or a promotion or demotion notice. Callers fill it
 * through SetPlayerInfo, SetShipInfo, LoadRooms and the rank setters, then reveal it with
 * StartShowing or SetPlayerComponentsVisible. The rank flags set by SetRankPosition, SetPromoted
 * and SetDemoted decide which rank labels SetRankComponentsVisible turns on, so they must be set
 * before the reveal. The rooms list holds every spawned room button, so both reloading and the
 * staged reveal can reach them. StartRandom and StopRandom cycle random ship icons and names until
 * the shared flag is cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerInfoView : MonoBehaviour {
	public UILabel nameLabel;
	public GameObject profileRoot;
	public UITexture facebookImage;
	public GameObject shipRoot;
	public UILabel ship;
	public UILabel level;

	public UITexture shipIcon;
	public TweenPosition shipIconTween;

	public UIGrid roomButtonsGridAttack;
	public UIGrid roomButtonsGridDefense;
	public UISprite roomsBack;
	/// <summary>
	/// Every room button this view has spawned, in creation order; AddRoom appends to it and
	/// LoadRooms destroys and empties it.
	/// </summary>
	[HideInInspector]public List<GameObject> rooms;
	public GameObject roomButtonPrefab;
	public UILabel rankTitle;
	public UILabel rankChange;
	public UILabel rankValue;
	/// <summary>
	/// True only after SetRankPosition received a rank above zero.
	/// </summary>
	protected bool rankIsAvailable;
	/// <summary>
	/// Set by SetPromoted or SetDemoted; once set it takes priority over the rank value, and no
	/// method here resets it.
	/// </summary>
	protected bool rankHasChanged;
	/// <summary>
	/// Uniform scale applied to each spawned room button.
	/// </summary>
	public float roomsScale = 0.7f;
	/// <summary>
	/// Loop condition for both random coroutines; StopRandom clears it, and each loop ends after
	/// its current wait.
	/// </summary>
	bool randomValues;

	public UILabel shipPower;
	public UISprite iconShipPower;

	void Awake()
	{
		// The tween lifts the icon 40 units above where it was placed, e.g. from (0,10,0) to
		// (0,50,0).
		if (shipIconTween != null && shipIcon != null) {
			Vector3 pos = shipIcon.transform.localPosition;
			shipIconTween.from = new Vector3(pos.x, pos.y, pos.z);
			shipIconTween.to = new Vector3(pos.x, pos.y + 40, pos.z);
		}

		// Both rank flags are still false here, so all three rank labels are disabled.
		SetRankComponentsVisible (false);
	}

	/// <summary>
	/// Drops the references to scene objects when the component is destroyed; the subclass calls it
	/// through base.
	/// </summary>
	public virtual void OnDestroy() 
	{
		nameLabel = null;
		profileRoot = null;
		facebookImage = null;
		shipRoot = null;
		ship = null;
		level = null;
		shipIcon = null;
		shipIconTween = null;
		roomButtonsGridAttack = null;
		roomButtonsGridDefense = null;
		roomsBack = null;
		rooms = null;
		roomButtonPrefab = null;
		rankTitle = null;
		rankValue = null;
	}

	public void SetPlayerInfo (string playerName, string fbId) {
		nameLabel.text = playerName;
		
		FacebookManager instanceManager = InstanceManager.FacebookManager;
		// The picture is requested only when an id is given; otherwise the previous picture stays.
		// The callback applies it once the load completes.
		if (!string.IsNullOrEmpty ( fbId)) {
			instanceManager.LoadPictureAPI(FacebookManager.GetPictureURL(fbId, 90, 90), MyPictureCallback);
		}
	}

	public void SetShipInfo (ShipData _ship) {
		// A ship without a definition gets no name here but still continues to the level, icon and
		// power below.
		if (_ship != null && _ship.shipDefinition != null) {
			ship.Tid = _ship.shipDefinition.Get("tidName");
		}
		if (_ship == null) {
			return;
		}
		level.Tid = "TID_HANGAR_SHIP_LEVEL";
		// Only reached with a ship, so _ship.level can be read here.
		level.SetUParamText(0, _ship.level.ToString (), true);

		// The icon path is looked up from the rules for this ship's definition.
		string path = RulesManager.Instance.GetShipIconTexturePath(_ship.shipDefinition);
		MyUtils.LoadTexture(path, shipIcon);
		if (shipIcon != null) {
			shipIcon.gameObject.SetActive(true);
			shipIcon.MakePixelPerfect();
		}

		if (shipPower != null) {
			shipPower.text = _ship.GetShipPower ().ToString ();
		}
	}

	/// <summary>
	/// A null ship is passed on as a null list, which leaves both grids with no buttons.
	/// </summary>
	public void LoadRooms (ShipData _ship, bool _diferenciateGrid = false) {
		LoadRooms(_ship != null ? _ship.rooms : null, _diferenciateGrid);
	}

	/// <summary>
	/// Destroys earlier buttons and clears the tracked list before adding the new ones.
	/// </summary>
	public void LoadRooms (List<RoomData> _rooms, bool _differenciateGrid) {
		// Clearing first keeps repeated loads from stacking buttons.
		foreach (GameObject _old in rooms) {
			NGUITools.Destroy(_old);
		}
		rooms.Clear();
		if (_rooms != null) {
			foreach (var _room in _rooms) {
				// Special and empty rooms get no button.
				if (!_room.IsSpecial() && !_room.IsEmpty()) {
					GameObject roomsParent = roomButtonsGridAttack.gameObject;
					// Defense rooms go to the second grid only when asked and when that grid
					// exists; every other room goes to the attack grid.
					if (_differenciateGrid && _room.category == RoomData.ERoomCategory.DEFENSE && roomButtonsGridDefense != null) {
						roomsParent = roomButtonsGridDefense.gameObject;
					}
					AddRoom(_room, RoomButton.EButtonViewMode.EDIT_NORMAL, roomsParent);
				}
			}
		}
		// The attack grid is used without a null check, so it must be assigned.
		roomButtonsGridAttack.Reposition();
		if (roomButtonsGridDefense != null) {
			roomButtonsGridDefense.Reposition();
		}
	}

	/// <summary>
	/// Spawns one button under the given grid, tracks it in rooms and scales it. A null room leaves
	/// the button's data unset, which the subclass uses for empty slots. The prefab must carry a
	/// RoomButton.
	/// </summary>
	protected virtual RoomButton AddRoom (RoomData _room, RoomButton.EButtonViewMode _mode, GameObject grid) {
		GameObject roomObj = NGUITools.AddChild(grid, roomButtonPrefab);
		rooms.Add(roomObj);
		roomObj.transform.localScale = Vector3.one * roomsScale;
		
		RoomButton room = roomObj.GetComponent<RoomButton>();
		if (_room != null) room.SetRoomData(_room);

		room.SetFlip (false);
		room.SetViewMode(_mode, true);
		room.SetMode(RoomButton.EButtonMode.PLUNDER_REWARD);
		return room;
	}

	public void SetRankPosition (long _rank) {
		// A rank of zero or below counts as no rank; e.g. 0 leaves the value label untouched,
		// while 12 writes "12".
		rankIsAvailable = _rank > 0;
		if (rankIsAvailable && (rankValue != null)) {
			rankValue.SetText(_rank + "", true);
		}
	}
	/// <summary>
	/// Promotion and demotion share one label, so a later call overwrites the earlier text. Without
	/// the label the flag stays false.
	/// </summary>
	public void SetPromoted () {
		if (rankChange != null) {
			rankChange.Tid = "TID_PVP_LEAGUE_CHANGE_PROMOTED";
			rankHasChanged = true;
		}
	}
	public void SetDemoted() {
		if (rankChange != null) {
			rankChange.Tid = "TID_PVP_LEAGUE_CHANGE_DEMOTED";
			rankHasChanged = true;
		}
	}


	/// <summary>
	/// Toggles every part of the view together. Name, profile, ship, level, icon, attack grid and
	/// room background must all be assigned.
	/// </summary>
	public virtual void SetPlayerComponentsVisible (bool value) {
		nameLabel.enabled = value;
		profileRoot.SetActive (value);
		ship.enabled = value;

		if (shipPower != null) {
			shipPower.gameObject.SetActive(value);
		}
		if (iconShipPower != null) {
			iconShipPower.enabled = value;
		}

		level.enabled = value;
		shipIcon.enabled = value;
		roomButtonsGridAttack.gameObject.SetActive(value);
		if (roomButtonsGridDefense != null) {
			roomButtonsGridDefense.gameObject.SetActive(value);
		}
		roomsBack.enabled = value;
		SetRankComponentsVisible (value);
	}

	public void HidePlayerComponents () {
		SetPlayerComponentsVisible (false);
	}
	public void ShowPlayerComponents () {
		SetPlayerComponentsVisible (true);
	}

	/// <summary>
	/// A changed league shows only the change label. Otherwise an available rank shows the title
	/// and value. With neither flag set, all three labels stay off whatever the value.
	/// </summary>
	public void SetRankComponentsVisible (bool value) {
		if (rankHasChanged) {
			// This uses Unity's object truth test, which is also false for a destroyed object.
			if (rankChange) {
				rankChange.enabled = value;
			}
			if (rankTitle != null) {
				rankTitle.enabled = false;
			}
			if (rankValue != null) {
				rankValue.enabled = false;
			}
		} else if (rankIsAvailable) {
			if (rankChange) {
				rankChange.enabled = false;
			}
			if (rankTitle != null) {
				rankTitle.enabled = value;
			}
			if (rankValue != null) {
				rankValue.enabled = value;
			}
		} else {
			if (rankChange) {
				rankChange.enabled = false;
			}
			if (rankTitle != null) {
				rankTitle.enabled = false;
			}
			if (rankValue != null) {
				rankValue.enabled = false;
			}
		}
	}

	/// <summary>
	/// Applies the loaded picture and resizes the widget to the texture's pixel size.
	/// </summary>
	private void MyPictureCallback(Texture texture)
	{
		facebookImage.mainTexture = texture;
		facebookImage.MakePixelPerfect();
	}

	public virtual void StartShowing (bool completeIntro) {
		StartCoroutine(ShowingRoutine(completeIntro));
	}

	/// <summary>
	/// With the full intro, the profile, name, icon and ship details appear one after another, 0.1
	/// seconds apart. Otherwise they appear at once, followed by a single 0.1 second pause. Both
	/// paths then show the grids and fade the room background from 0 to 0.5 alpha.
	/// </summary>
	public virtual IEnumerator ShowingRoutine (bool completeIntro) {
		if (completeIntro) {
			float time = 0.1f;
			profileRoot.SetActive(true);
			yield return new WaitForSeconds(time);

			nameLabel.enabled = true;
			yield return new WaitForSeconds(time);

			shipIcon.enabled = true;
			yield return new WaitForSeconds(time);

			ship.enabled = true;

			if (shipPower != null) {
				shipPower.gameObject.SetActive(true);
			}
			if (iconShipPower != null) {
				iconShipPower.enabled = true;
			}

			level.enabled = true;
			yield return new WaitForSeconds(time);
		} else {
			profileRoot.SetActive(true);
			nameLabel.enabled = true;
			shipIcon.enabled = true;
			ship.enabled = true;

			if (shipPower != null) {
				shipPower.gameObject.SetActive(true);
			}
			if (iconShipPower != null) {
				iconShipPower.enabled = true;
			}

			level.enabled = true;
			yield return new WaitForSeconds(0.1f);
		}
		roomButtonsGridAttack.gameObject.SetActive(true);
		roomButtonsGridAttack.enabled = true;
		roomButtonsGridAttack.Reposition();
		if (roomButtonsGridDefense != null) {
			roomButtonsGridDefense.gameObject.SetActive(true);
			roomButtonsGridDefense.enabled = true;
			roomButtonsGridDefense.Reposition();
		}
		roomsBack.enabled = true;

		TweenAlpha ta = TweenAlpha.Begin(roomsBack.gameObject, 0.1f, 0.5f);
		ta.from = 0;
		
		// Rooms are hidden after the grids are laid out and then turned back on one at a time;
		// e.g. three rooms take 0.3 seconds after the first pause.
		foreach (GameObject _obj in rooms) {
			_obj.SetActive(false);
		}

		yield return new WaitForSeconds(0.1f);
		foreach (GameObject _obj in rooms) {
			_obj.SetActive(true);
			yield return new WaitForSeconds(0.1f);
		}
		yield return null;
	}

	/// <summary>
	/// Each call starts a new pair of coroutines that share the one flag.
	/// </summary>
	public void StartRandom()
	{
		randomValues = true;
		StartCoroutine(RandomShipUpdate());
		StartCoroutine(RandomNameUpdate());
	}

	public void StopRandom()
	{
		randomValues = false;
	}

	private IEnumerator RandomShipUpdate()
	{
		string innerPath = "Textures/ShipIcons/";

		// Load icon list
		string[] iconNames = null;
		// Icon names come one per line from a text asset. If the asset is missing, the loop below
		// never runs.
		TextAsset iconList = Resources.Load("Textures/ShipIcons/icon_list") as TextAsset;
		
		if (iconList != null)
		{
			iconNames = iconList.text.Split('\n');
		}
		if (iconNames != null)
			{
			for (int i=0; i<(iconNames.Length-1); i++)
				{
					string iconName = iconNames[i];

					iconNames[i] = iconName.Trim();
				}
		}

		Texture2D tex = null;
		string textureStr = string.Empty;
		while(randomValues && iconNames != null && iconNames.Length > 0)
		{
			// The int overload of Range excludes its upper bound, so every index is valid.
			int randomIndex = Random.Range(0, iconNames.Length);
			textureStr = iconNames[randomIndex];
			// With the config flag set, the texture loads asynchronously and the coroutine waits
			// for it; otherwise it loads synchronously.
			if (InstanceManager.Config.IsUnityProEnabled())
			{
				ResourceRequest request = Resources.LoadAsync(innerPath + textureStr);
		        // Wait for completion
		        yield return request;
		        tex = request.asset as Texture2D;
			}
			else
			{
				tex = Resources.Load(innerPath + textureStr) as Texture2D;
			}
				
			// A name that loads nothing leaves the previous icon shown.
			if(tex != null)
			{
				shipIcon.mainTexture = tex;
				shipIcon.MakePixelPerfect();
				shipIcon.enabled = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Shows a random name every 0.05 seconds, twice as often as the icon changes.
	/// </summary>
	private IEnumerator RandomNameUpdate()
	{
		string[] names = null;
		TextAsset randomNames = Resources.Load("txt/random_names") as TextAsset;
		if (randomNames != null)
		{
			names = randomNames.text.Split('\n');
		}
		randomNames = null;
		while(randomValues && names != null && names.Length > 0)
		{
			profileRoot.SetActive(true);
			nameLabel.text = names[Random.Range(0, names.Length)];
			nameLabel.enabled = true;
			yield return new WaitForSeconds(0.05f);
		}
	}
}
