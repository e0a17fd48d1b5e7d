/*
 * Shows a list of reward rooms one at a time and then lets the player browse them. SetItemsRewards
 * must run first, to build one hidden button per room. When the open animation ends the first room
 * is shown, and each time a room's 3D model finishes loading, OnFinishLoad3D either schedules the
 * next room after a rarity-based delay or, after the last room, shows the close button and makes
 * the buttons clickable. Back or tap during the sequence jumps straight to the last room. The
 * shared state is roomIndex, currentIndex and the lastProcess and hasToShowParticles flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupRewardsPack : Popup
{
	private	const float COMMON_DURATION = 1.5f;
	private const float RARE_DURATION = 3f;

	public GameObject infoPrefab;
	public UILabel roomName;
	public UILabel roomType;
	public UITexture roomIcon;
	public UIAsset3DContainer container3d;
	public GameObject closeButton;
	private string[] roomsList;
	private int roomsCount;
	/// <summary>
	/// During the sequence this is the index of the next room to reveal, one past the room on
	/// screen. Once the sequence ends it is the selected room, and GetBackgroundColor and
	/// GetRarityText read it.
	/// </summary>
	private int roomIndex;
	/// <summary>
	/// Index of the room on screen; OnFinishLoad3D uses its name to place the 3D model.
	/// </summary>
	private int currentIndex;
	private GameObject realRoomIcon;

	public RoomPropertiesHeader header;
	public DistributeArea roomsContainer;
	private RoomButton[] roomButtons;

	public UIWidget background1;
	public UIWidget background2;

	private Dictionary<string, Vector3> position3D = new Dictionary<string, Vector3>();

	public UILabel rarityTitle;
	public UISprite rarityBack;

	public Color normalColor = Color.grey;
	public Color rareColor = Color.grey;
	public Color epicColor = Color.grey;
	public Color specificColor = Color.gray;

	private ParticleSystem particleCommon;
	private ParticleSystem particleRare;
	private ParticleSystem particleEpic;

	private Vector3 currentScale;
	/// <summary>
	/// Stays true until a model finishes loading after lastProcess is set. While it is true, models
	/// scale in and back or tap skips the sequence.
	/// </summary>
	private bool hasToShowParticles = true;
	/// <summary>
	/// Set once the last room is reached or the sequence is skipped. Afterwards SetInfo plays the
	/// purchase sound, plays no particles, and model loads no longer advance the sequence.
	/// </summary>
	private bool lastProcess = false;

	/// <summary>
	/// These coroutine handles are kept so that StopPresentation and OnDestroy can stop a pending
	/// scale or page swap.
	/// </summary>
	private IEnumerator courutineDoScale;
	private IEnumerator courutineSwapPage;
	private float swapPageDuration;

	protected override void Start()
	{
		base.Start();
		// Local positions of the 3D model holder, keyed by room name. Every room shown must have
		// an entry, because OnFinishLoad3D reads the table with the indexer.
		position3D.Add("plasma", new Vector3(36f, -91f, -72f));
		position3D.Add("cannon", new Vector3(51f, -20f, -213f));
		position3D.Add("blaster", new Vector3(27f, -165f, 126f));
		position3D.Add("rockets", new Vector3(-38.8f, -274.3f, 446f));
		position3D.Add("flare", new Vector3(-9f, 56f, 346f));
		position3D.Add("shield", new Vector3(2.3f, 44.6f, 331.9f));
		position3D.Add("laser", new Vector3(24f, -160f, 155f));
		position3D.Add("machinegun", new Vector3(24f, -64f, 95f));
		position3D.Add("stun", new Vector3(30f, 127f, -85f));
		position3D.Add("tesla", new Vector3(6f, -282f, 360f));
		position3D.Add("sonic", new Vector3(-20f, -283f, 350f));
		position3D.Add("attack drone", new Vector3(11f, -45f, 92f));
		position3D.Add("repair", new Vector3(50f, 41f, -68f));
		position3D.Add("napalm", new Vector3(-6f, -168f, 272f));
		position3D.Add("shotgun", new Vector3(0f, -216f, 272f));
		position3D.Add("sniper", new Vector3(-6f, -168f, 272f));
		position3D.Add("luckyCat", new Vector3(-28.3f, -319.22f, 565.3f));

		container3d.OnRoomObjectLoaded = this.OnFinishLoad3D;
		closeButton.SetActive(false);

		particleCommon = LoadParticle("Prefabs/Particles/particle_explosion_plunder");
		particleRare = LoadParticle("Prefabs/Particles/particle_explosion_plunder_rare");
		particleEpic = LoadParticle("Prefabs/Particles/particle_explosion_plunder_epic");
	}

	private ParticleSystem LoadParticle(string particleName)
	{
		GameObject pfbSkeletonAnimation = Resources.Load<GameObject>(particleName);
		GameObject particleObject = NGUITools.AddChild(gameObject, pfbSkeletonAnimation);
		ParticleSystem particle = particleObject.GetComponent<ParticleSystem>();
		// The layer and position are applied half a second after creation rather than at once.
		StartCoroutine(ChangeLayer(particle.gameObject)); 
		return particle;
	}

	IEnumerator ChangeLayer(GameObject go)
	{
		yield return new WaitForSeconds(.5f);
		// The third argument applies the layer to every child of the particle object as well.
		NGUITools.SetLayer(go, LayerMask.NameToLayer("Over2D"), true); 
		go.transform.localPosition = new Vector3(70f, 70f, -300f);
	}
	
	public void SetItemsRewards(string[] _roomsList)
	{
		roomsList = _roomsList;
		roomsCount = roomsList.Length;
		roomIndex = 0;

		GameObject buttonPrefab = Resources.Load("Prefabs/UI/Battle/RoomButton") as GameObject;
		if (buttonPrefab != null)
		{
			// If the button prefab fails to load, roomButtons stays unset and no buttons are made.
			roomButtons = new RoomButton[roomsCount];
			for (int i = 0; i < roomsCount; i++)
			{
				GameObject newRoomButtonGameObj = NGUITools.AddChild(roomsContainer.gameObject, buttonPrefab);
				MyUtils.AddDepth(newRoomButtonGameObj, 4);
				RoomButton newRoomButton = newRoomButtonGameObj.GetComponent<RoomButton>();
				newRoomButton.SetRoomData(RoomData.CreateRoomData(roomsList[i]));
				newRoomButton.SetMode(RoomButton.EButtonMode.EDIT);
				newRoomButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
				newRoomButton.infoButton.gameObject.SetActive(false);
				roomButtons[i] = newRoomButton;
			}
			// Button 0 is marked selected before Distribute, and then every button is hidden;
			// OnOpenAnimationDone and SwapPage reveal them one at a time.
			roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
			roomsContainer.Distribute();

			for (int i = 0; i < roomsCount; i++)
			{
				roomButtons[i].gameObject.SetActive(false);
			}
		}
	}

	private void OnFinishLoad3D(GameObject asset3D)
	{
		// After the sequence has ended, the next load turns off the scale-in and the skip. The
		// last room's own load still scales in, because the flag is cleared only on the load after
		// that.
		if (lastProcess)
		{
			hasToShowParticles = false;
		}
		else
		{
			CheckSwapToNextPage();
		}

		Transform asset3DHolder = container3d.transform.FindChild("Asset3DParent");
		if (asset3DHolder != null)
		{
			// currentIndex, not roomIndex, is used here, because during the sequence roomIndex
			// already points one past the room on screen.
			asset3DHolder.transform.localPosition = position3D[roomButtons[currentIndex].data.name];
			if (hasToShowParticles)
			{
				currentScale = asset3DHolder.transform.localScale;
				// The holder starts at zero scale, and DoScale tweens it back to the size saved
				// here after half a second.
				asset3DHolder.transform.localScale = Vector3.zero;
				this.courutineDoScale = DoScale();
				StartCoroutine(this.courutineDoScale);
			}
		}
	}

	IEnumerator DoScale()
	{
		yield return new WaitForSeconds(.5f);
		Transform child = container3d.transform.FindChild("Asset3DParent");
		if (child != null)
		{
			TweenScale ts = child.GetComponent<TweenScale>();
			if (ts == null)
				ts = child.gameObject.AddComponent<TweenScale>();
			ts.duration = DEFAULT_ANIM_DURATION;
			ts.from = Vector3.zero;
			ts.to = currentScale;
			ts.PlayForward();
		}
	}

	private void ChangeButton(GameObject go)
	{
		RoomButton rBtn = go.GetComponent<RoomButton>();
		if (rBtn != null)
		{
			int index = System.Array.IndexOf(roomButtons, rBtn);
			if (index > -1)
			{
				// Tapping the room already selected does nothing. roomIndex is updated before
				// SetInfo because SetInfo reads it to pick the colours and rarity text.
				if (index != roomIndex)
				{
					this.container3d.Remove3DObject();
					DisableBox(roomIndex);
					roomIndex = index;
					roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
					SetInfo(roomButtons[roomIndex].data.definition);
					currentIndex = roomIndex;
				}
			}
		}
	}

	protected override void OnOpenAnimationDone()
	{
		base.OnOpenAnimationDone();
		// With an empty list nothing is shown, no model loads, and so the sequence never starts.
		if (roomsCount > 0)
		{
			DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomsList[roomIndex]);
			SetInfo(def);

			SetDuration(def);

			roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
			roomButtons[roomIndex].gameObject.SetActive(true);
			currentIndex = roomIndex;

			// With 3 rooms, room 0 is shown and roomIndex becomes 1. Each model load then leads to
			// SwapPage showing rooms 1 and 2. When room 2's model loads, roomIndex is 3, so
			// CheckSwapToNextPage ends the sequence.
			roomIndex++;
		}
	}

	private void DisableBox(int index)
	{
		if (index > -1 && index < roomButtons.Length)
		{
			roomButtons[index].SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
			roomButtons[index].infoButton.gameObject.SetActive(false);
		}
	}

	private void SetDuration(DefinitionNode def)
	{
		string rarity = def.Get("rarity");
		// Only the exact string "common" gets the short delay; any other rarity value gets the
		// long one.
		if (rarity == "common")
		{
			swapPageDuration = COMMON_DURATION;
		}
		else
		{
			swapPageDuration = RARE_DURATION;
		}
	}

	private IEnumerator SwapPage()
	{
		yield return new WaitForSeconds(swapPageDuration);
		this.container3d.Remove3DObject();

		// roomIndex - 1 is the room that was on screen, because roomIndex was advanced when it was
		// shown.
		DisableBox(roomIndex - 1);
		roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomsList[roomIndex]);
		SetInfo(def);

		SetDuration(def);

		currentIndex = roomIndex;
		roomButtons[roomIndex].gameObject.SetActive(true);
		roomIndex++;
	}

	private void CheckSwapToNextPage()
	{
		if (roomIndex < roomsCount)
		{
			this.courutineSwapPage = SwapPage();
			StartCoroutine(this.courutineSwapPage);
		}
		else
		{
			// Steps back from roomsCount to the last valid index, so that GetBackgroundColor and
			// later selections index an existing button.
			roomIndex--;
			lastProcess = true;
			closeButton.SetActive(true);
			for (int i = 0; i < roomsCount; i++)
			{
				UIEventListener.Get(roomButtons[i].gameObject).onClick += ChangeButton;
			}

			UIWidget[] closeButtonWidgets = closeButton.GetComponentsInChildren<UIWidget>();
			if (closeButtonWidgets != null)
			{
				for (int i = 0; i < closeButtonWidgets.Length; i++)
				{
					if (closeButtonWidgets[i].gameObject.name == "Ex")
					{
						closeButtonWidgets[i].color = MyUtils.Darken(GetBackgroundColor(), .6f);
					}
					else
					{
						closeButtonWidgets[i].color = GetBackgroundColor();
					}
				}
			}
		}
	}

	public void OnClosePopup()
	{
		Close(false);
		// Closing during the TeachShop tutorial also sends a Finish event for that tutorial.
		if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachShop)
		{
			TutorialEvent tutorialEvent = UISceneController.GetTutorialEvent();
			tutorialEvent.Setup(TutorialEvent.EAction.Finish, InstanceManager.FlowManager.CurrentTutorialType);
			EventManager.Instance.DispatchEvent(tutorialEvent);
		}
	}

	private void SetInfo(DefinitionNode def)
	{
		if (lastProcess)
		{
			InstanceManager.AudioManager.PlayClip("sfx/Buy Weapon_A");
		}
		else
		{
			InstanceManager.AudioManager.PlayClip("sfx/Plunder_Battle");
		}

		string asset3DName = def.Get("sku");
		this.container3d.Create3DRoomObject(asset3DName, false);

		RoomData data = RoomData.CreateRoomData(asset3DName);

		roomName.Tid = def.Get("tidName");
		// Any category other than ATTACK gets the support label.
		roomType.Tid = (data.category == RoomData.ERoomCategory.ATTACK) ? "TID_UI_POPUP_ROOM_ATTACK" : "TID_UI_POPUP_ROOM_SUPPORT";

		if (realRoomIcon != null) 
		{
			DestroyImmediate(realRoomIcon);
		}

		string iconNameFull = def.Get("iconName");
		GameObject asset = InstanceManager.AssetLoader.Load(iconNameFull) as GameObject; 
		// If the icon asset fails to load, the header, colours, rarity label and particles are
		// left as they were.
		if (asset != null)
		{
			GameObject gameObject = GameObject.Instantiate(asset) as GameObject;

			// Scales the icon so that its dimension that overflows roomIcon the most fits
			// roomIcon. For example, a 200x100 icon in a 100x100 slot has 100 extra width and 0
			// extra height, so it scales by 100/200 = 0.5 to 100x50. A zero width or height is
			// treated as 1 to avoid dividing by zero.
			Rect containerBounds = gameObject.GetContainerRect();
			float leftDif = containerBounds.width - roomIcon.width;
			float bottomDif = containerBounds.height - roomIcon.height;
			float newSize = 1;

			float cWidth = containerBounds.width;
			float cHeight = containerBounds.height;

			if (cWidth == 0)
			{
				cWidth = 1;
			}
			if (cHeight == 0)
			{
				cHeight = 1;
			}

			if (leftDif > bottomDif)
			{
				newSize = roomIcon.width / cWidth;
			}
			else
			{
				newSize = roomIcon.height / cHeight;
			}

			gameObject.transform.localScale = Vector3.one * newSize; 
			MyUtils.AddDepth(gameObject, roomIcon.depth);
			asset = null;

			realRoomIcon = gameObject;
			
			Vector3 position = roomIcon.transform.localPosition;
			NGUITools.SetParentToChild(roomIcon.transform.parent.gameObject, gameObject);
			gameObject.transform.localPosition = position;
			
			roomIcon.enabled = false;
			
			header.PopulateRoomProperties(infoPrefab, data);
			
			Color color = GetBackgroundColor();
			background1.color = color;
			background2.color = MyUtils.UnDarken(color, .6f);

			UIWidget[] closeButtonWidgets = closeButton.GetComponentsInChildren<UIWidget>();
			if (closeButtonWidgets != null)
			{
				for (int i = 0; i < closeButtonWidgets.Length; i++)
				{
					if (closeButtonWidgets[i].gameObject.name == "Ex")
					{
						closeButtonWidgets[i].color = MyUtils.Darken(color, .6f);
					}
					else
					{
						closeButtonWidgets[i].color = color;
					}
				}
			}
			
			string rarity = GetRarityText();
			
			// A null rarity text, which is given for plain common rooms and unknown rarities,
			// hides the rarity title and backing.
			if (rarity != null)
			{
				rarityTitle.gameObject.SetActive(true);
				rarityBack.gameObject.SetActive(true);
				rarityTitle.Tid = rarity;
				rarityBack.color = color;
				rarityBack.height = rarityTitle.width + 25;
			}
			else
			{
				rarityTitle.gameObject.SetActive(false);
				rarityBack.gameObject.SetActive(false);
			}

			// Ship-specific common rooms fall through to the common particles.
			if (!lastProcess)
			{
				// Particles
				if (rarity == "TID_UI_ROOM_RARE")
				{
					particleRare.Play();
				}
				else if (rarity == "TID_UI_ROOM_EPIC")
				{
					particleEpic.Play();
				}
				else
				{
					particleCommon.Play();
				}
			}
		}
	}

	private void StopPresentation()
	{
		if (this.courutineDoScale != null)	
		{
			StopCoroutine(this.courutineDoScale);
		}

		if (this.courutineSwapPage != null)
		{
			StopCoroutine(this.courutineSwapPage);
		}

		this.container3d.Remove3DObject();
		hasToShowParticles = false;
		lastProcess = true;
		// Jumps to the last room; with roomIndex at the last index, SetInfo picks that room's
		// colours and rarity text.
		roomIndex = roomsCount - 1;
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomsList[roomIndex]);

		closeButton.SetActive(true);
		SetInfo(def);
		currentIndex = roomIndex;
		// After half a second every button is unselected, shown and made clickable, and then the
		// last one is marked selected.
		StartCoroutine(EnableBoxEvents());
	}

	private IEnumerator EnableBoxEvents()
	{
		yield return new WaitForSeconds(.5f);
		for (int i = 0; i < roomsCount; i++)
		{
			DisableBox(i);
			roomButtons[i].gameObject.SetActive(true);
			UIEventListener.Get(roomButtons[i].gameObject).onClick += ChangeButton;
		}

		roomIndex = roomsCount - 1;
		roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
	}

	public override void OnBackPressed()
	{
		// During the sequence, back skips to the end instead of running the base back handling.
		if (hasToShowParticles)
		{
			StopPresentation();
		}
		else
		{
			base.OnBackPressed();
		}
	}

	public void OnTapToContinue()
	{
		if (hasToShowParticles)
		{
			StopPresentation();
		}
	}

	private Color GetBackgroundColor()
	{
		RoomButton roomButton = roomButtons[roomIndex];
		switch (RoomData.GetRarityFromString(roomButton.data.definition.Get("rarity")))
		{
			case RoomData.ERarity.RARE:
				return rareColor;
			case RoomData.ERarity.EPIC:
				return epicColor;
			case RoomData.ERarity.COMMON:
				if (string.IsNullOrEmpty(roomButton.data.shipTypeRequirement))
				{
					return normalColor;
				}
				else
				{
					return specificColor;
				}
		}			
		// Rarities not listed here fall back to white; a common room that has a ship type
		// requirement gets specificColor.
		return Color.white;
	}

	private string GetRarityText()
	{
		RoomButton roomButton = roomButtons[roomIndex];
		switch (RoomData.GetRarityFromString(roomButton.data.definition.Get("rarity")))
		{
		case RoomData.ERarity.RARE:
			return "TID_UI_ROOM_RARE";
		case RoomData.ERarity.EPIC:
			return "TID_UI_ROOM_EPIC";
		case RoomData.ERarity.COMMON:
			if (string.IsNullOrEmpty(roomButton.data.shipTypeRequirement))
			{
				return null;
			}
			else
			{
				return "TID_UI_ROOM_SHIP_SPECIFIC";
			}
		}			
		return null;
	}

	public override void OnDestroy ()
	{
		this.roomName = null;
		this.roomType = null;
		this.roomIcon = null;
		this.roomsList = null;
		for (int i = 0; i < roomsCount; i++)
		{
			UIEventListener.Get(roomButtons[i].gameObject).onClick -= ChangeButton;
		}
		this.container3d.Remove3DObject();
		this.infoPrefab = null;
		if (InstanceManager.ShopManager != null && InstanceManager.ShopManager.OnFinishBuyProcess != null)
		{
			// The shop's buy callback is invoked with null when the popup is destroyed, if one is
			// set.
			InstanceManager.ShopManager.OnFinishBuyProcess(null);
		}
		this.particleEpic = null;
		this.particleRare = null;
		this.particleCommon = null;

		if (this.courutineDoScale != null)	
		{
			StopCoroutine(this.courutineDoScale);
		}
		
		if (this.courutineSwapPage != null)
		{
			StopCoroutine(this.courutineSwapPage);
		}

		base.OnDestroy ();
	}
}
