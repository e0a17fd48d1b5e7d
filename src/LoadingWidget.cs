/*
 * Shows a loading panel with a map. It loads a background, zone tiles and terrain sprites from
 * Resources, finds the ship's current sector in the sector definitions, and marks that sector by
 * filling it and moving the player avatar onto it. The panel fades in through Activate and fades
 * out through EndLoading, which deactivates it at the end. A circle indicator is rotated every
 * fixed step and placed near a corner of the UI root.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingWidget: MonoBehaviour
{
	private const float TRANSITION_DURATION = 0.5f;
	private const string BACKGROUND = "background";
	private const string PATH = "Textures/Loadings/Loading map/";
	private const string PATH_TILES = "Textures/Loadings/Loading map/Tiles/";
	
	public UIWidget parentWidget;
	public UITexture background;
	public List<UITexture> mapZones;
	public List<UI2DSprite> terrains;
	public List<UI2DSprite> filleds;
	public GameObject playerAvatar;
	public float rotationSpeed = 0.25f;
	public Color lockedTerrainColor = MyUtils.RGBAColor(72, 72, 72, 255);
	public GameObject circle;
	
	Sprite[] terrainsSprite;
	Sprite[] filledsSprite;
	
	readonly string[] tileNames = { "suburbs", "low dunes", "high dunes", "warland", "tyrant" };
	
	bool inited = false;
	string[] sectorsSku;
	Vector3 rotation = Vector3.zero;

	private void Awake()
	{
		// The panel starts hidden. SetStillAtPercentage and StartLoading also set inited, so an
		// Awake that runs after them does not hide the panel they showed.
		if (!inited) {
			inited = true;
			parentWidget.gameObject.SetActive(false);
		}
	}
	
	void FixedUpdate()
	{
		if (circle != null)
		{
			// Each call turns the circle by rotationSpeed times the unscaled frame time, in
			// degrees around z.
			rotation.z = rotationSpeed*Time.unscaledDeltaTime;
			circle.transform.Rotate(rotation);
		}
	}

	void LoadSprites()
	{
		if (background != null) {
			MyUtils.LoadTexture(PATH+BACKGROUND, background);
		}

		for (int i = 0; i < mapZones.Count; ++i) {
			// Indexes tileNames by zone, so mapZones can hold at most five entries.
			MyUtils.LoadTexture(PATH_TILES+tileNames[i], mapZones[i]);
		}

		terrainsSprite = Resources.LoadAll<Sprite>(PATH + "maps2");
		for (int i = 0; i < terrains.Count; ++i) {
			// Assumes the "maps2" sheet yields at least as many sprites as there are terrain
			// slots.
			terrains[i].sprite2D = terrainsSprite[i];
		}
		
		filledsSprite = Resources.LoadAll<Sprite>(PATH + "mapFilled");
		
		if(circle != null)
		{
			int widthPx = Screen.width;
			int heightPx = Screen.height;
			GameObject rootObj = GameObject.Find("UI Root");
			if (rootObj != null) {
				UIRoot root = rootObj.GetComponent<UIRoot>();
				if (root != null) {
					// Converts to UI root units. With activeHeight 720 on a 1920x1080 screen,
					// width becomes 1280, so the circle lands at x 570 and y -290, 70 units in
					// from the right and bottom edges of a centred root.
					widthPx = (int)(root.activeHeight*((float)Screen.width/(float)Screen.height));
					heightPx = root.activeHeight;
				}
			}
			
			Vector3 circlePos = circle.transform.localPosition;
			circlePos.x = widthPx/2 - 70;
			circlePos.y = -heightPx/2 + 70;
			circle.transform.localPosition = circlePos;
		}
	}

    /// <summary>
    /// Drops this component's references to its widget lists and loaded sprites.
    /// </summary>
    private void OnDestroy() {
        background = null;
        for (int i = 0; i < terrains.Count; ++i) {
            terrains[i] = null;
        }
        terrains.Clear();
        terrains = null;
        for (int i = 0; i < mapZones.Count; ++i) {
            mapZones[i] = null;
        }
        mapZones.Clear();
        mapZones = null;
        for (int i = 0; i < filleds.Count; ++i) {
            filleds[i] = null;
        }
        filleds.Clear();
        filleds = null;
        if (terrainsSprite != null) {
            for (int i = 0; i < terrainsSprite.Length; ++i) {
                terrainsSprite[i] = null;
            }
            terrainsSprite = null;
        }

        if (filledsSprite != null) {
            for (int i = 0; i < filledsSprite.Length; ++i) {
                filledsSprite[i] = null;
            }
            filledsSprite = null;
        }
    }

	/// <summary>
	/// Alpha is set to 1 before the tween, so the panel is fully visible at once.
	/// </summary>
	public void SetStillAtPercentage(int percent) {
		parentWidget.alpha = 1;
		Activate(parentWidget.gameObject);
		inited = true;
	}
	public void StartLoading()
	{
		// TweenAlpha starts from the current alpha, so zeroing it here makes Activate fade the
		// panel in from transparent.
		parentWidget.alpha = 0;
		Activate(parentWidget.gameObject);
		inited = true;
		LoadSprites();

		if (mapZones != null) {

            // Sector skus are cached after the first call. Their position in the dictionary's
            // enumeration is used as the index into filleds and filledsSprite.
            if (sectorsSku == null) {
                Dictionary<string, DefinitionNode> sectorsList = DefinitionsManager.Instance.GetDefinitions("sectors");
                if (sectorsList != null) {
                    sectorsSku = new string[sectorsList.Count];

                    int i = 0;
                    foreach (DefinitionNode sectorDef in sectorsList.Values) {
                        sectorsSku[i] = sectorDef.Get("sku");
                        i++;
                    }
                }
            }

			int currentIndex = -1;
			string shipCurrentZone = InstanceManager.WorldMapManager.GetShipCurrentSectorSku();
			
			// A null sku is only logged; it then matches no sector, and the method returns at the
			// -1 check.
			if (shipCurrentZone == null) {
                Debug.LogError("Zone sku is null");
            }

			for (int i = 0; i < sectorsSku.Length; i++) {
				if (sectorsSku[i] == shipCurrentZone) {
					currentIndex = i;
					break;
				}
			}

			if (currentIndex == -1){
				Debug.LogError("Current zone "+shipCurrentZone+"can't be found");
				return;
			}

            if (mapZones != null && mapZones.Count > 0) {

                // Returns when the sector's index has no matching map zone.
                if (currentIndex >= mapZones.Count) {
                    Debug.LogError("The zone " + shipCurrentZone + " haven't been added to the map.");
                    return;
                }
				
				// Only the entry at currentIndex gets its filled sprite, so filleds and
				// filledsSprite must reach that index.
				for (int i = 0; i < terrains.Count; i++) {
	                if (i == currentIndex) {
	                    filleds[i].sprite2D = filledsSprite[i];
	                    playerAvatar.transform.localPosition = filleds[i].transform.localPosition;
	                }
	            }
            }
		}
	}

	/// <summary>
	/// Set loading panel and childs active and fade it from 0 to 1 alpha
	/// </summary>
	public void Activate(GameObject obj)
	{
        obj.SetActive(true);
        TweenAlpha.Begin(obj, TRANSITION_DURATION, 1);
    }
	
	/// <summary>
	/// Fade loading panel with all childs from 1 to 0, set it unactive, call Action that was set before
	/// </summary>
	public void EndLoading(EventDelegate.Callback callback = null)
	{
        TweenAlpha twAlpha = TweenAlpha.Begin(parentWidget.gameObject, TRANSITION_DURATION, 0);
        // Both handlers are one-shot and run when the fade ends, with the panel deactivated before
        // the caller's callback.
        EventDelegate.Add(twAlpha.onFinished, OnLoadingEnd, true);
        if (callback != null) EventDelegate.Add(twAlpha.onFinished, callback, true);
	}
	
	public void OnLoadingEnd()
	{
        parentWidget.gameObject.SetActive(false);
	}
}
