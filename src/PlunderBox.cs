/*
 * Drives one plunder box in the UI. SetInfo fills it with the pack's name, price and drone
 * picture, choosing the soft currency, premium currency or free look from which price fields the
 * definition holds. SetCompleted later reveals the prize stored in PlunderManager at a given
 * index, restyles the box by prize type and rarity, loads an explosion effect and starts a small
 * state machine. Update runs that machine each frame: the drone picture fades out over one second
 * and the reward fades in over two. ChangeState's Completed step then hands given currency to the
 * scene controller, or plays the cross for a missed prize. The flags isAnimating, fading and
 * isCompleted, with currentState and currentFadeTime, carry the state between these steps.
 */
using UnityEngine;
using System;

public class PlunderBox : MonoBehaviour
{

    public UIWidget background;
    public UIWidget backBar;
    public UILabel title;
    public UIGrid grid;
    public UILabel hire;
    public GameObject prizeContainer;
    public UILabel description;
    public UISprite icon;
    public GameObject rewardContainer;
    public UISprite rewardIcon;
    public UILabel rewardText;
    public UITexture rewardTexture;
    public GameObject droneTexture;
    public UILabel powerLabel;
    public UILabel plunderText;

    public Transform particleParent;

    [HideInInspector]
    public ParticleSystem explosionParticle;

    [HideInInspector]
    public bool isCompleted = false;
    
    /// <summary>
    /// Prize index kept by PlayAnimation so Update can pass it back to SetCompleted.
    /// </summary>
    int indexToOpen;

    float currentAlpha;

    /// <summary>
    /// True while OutFade or InFade runs; ChangeState(OutFade) sets it and the Completed step
    /// clears it.
    /// </summary>
    bool fading = false;

    /// <summary>
    /// Prize copied from PlunderManager in SetCompleted. LoadExplosionParticle, PlayAnimation and
    /// ChangeState all read it, so SetCompleted must store it before any of them run.
    /// </summary>
    PlunderManager.RewardData rewardData;
    
    /// <summary>
    /// Gates all of Update; PlayAnimation sets it and the Completed step clears it.
    /// </summary>
    bool isAnimating = false;
    
    public CrossAnim cross;

    private EState currentState;

    /// <summary>
    /// Seconds spent in the current fade state; ChangeState resets it to zero.
    /// </summary>
    private float currentFadeTime;

	public Color backColorFreePlunder = Color.gray;
	public Color backColorSCPlunder = Color.gray;
	public Color backColorPCPlunder = Color.gray;
    /// <summary>
    /// SetCompleted treats Color.gray as "no color picked", so a rarity color left at gray keeps
    /// the default background.
    /// </summary>
    public Color rareColor = Color.gray;
    public Color epicColor = Color.gray;
    public Color specificColor = Color.gray;

    /// <summary>
    /// Starts from the soft currency look and falls back twice. An empty priceSC switches to
    /// pricePC and the currency icon, and an empty pricePC as well makes the pack free and hides
    /// the icon. Each branch overwrites the texture path, the background and button colors and the
    /// button text.
    /// </summary>
    public void SetInfo(DefinitionNode def)
    {
        rewardContainer.SetActive(false);
        string path = "Textures/UI/Plunder/pluner_drones_concepts_2";
        string price = def.Get("priceSC");
		if (background != null)
        	this.background.color = this.backColorSCPlunder;
        this.plunderText.Tid = "TID_PLUNDER_PACK_SC_01_BUTTON";
		this.plunderText.color = this.backColorSCPlunder;

		if (string.IsNullOrEmpty(price))
        {
            price = def.Get("pricePC");
            path = "Textures/UI/Plunder/pluner_drones_concepts_3";
            this.icon.spriteName = "icon_currency";
			if (background != null)
            	this.background.color = this.backColorPCPlunder;
            this.plunderText.Tid = "TID_PLUNDER_PACK_PC_01_BUTTON";
			this.plunderText.color = this.backColorPCPlunder;
        }

        // Price is still empty here only when both priceSC and pricePC are missing or empty.
        if (string.IsNullOrEmpty(price))
        {
            this.description.Tid = "TID_GENERAL_FREE";
            this.icon.gameObject.SetActive(false);
            path = "Textures/UI/Plunder/pluner_drones_concepts_1";
			if (background != null)
            	this.background.color = this.backColorFreePlunder;
            this.plunderText.Tid = "TID_PLUNDER_PACK_FREE_01_BUTTON";
			this.plunderText.color = this.backColorFreePlunder;
        }
        else
            this.description.SetText(price);

        this.title.Tid = def.Get("tidName");
        // The labels were just changed, so the price label and icon are re-centered before the
        // grid lays out again.
        this.RepositionFields(this.prizeContainer);
        this.grid.Reposition();

        this.isCompleted = false;

        UITexture tex = this.droneTexture.GetComponent<UITexture>();
        if (tex != null)
        {
            // Size is read before the load so the new texture can be scaled back toward the
            // widget's earlier size after MakePixelPerfect.
            Vector2 vec = new Vector2(tex.width, tex.height);
            MyUtils.LoadTexture(path, tex);
            tex.MakePixelPerfect();
            MyUtils.OptimizeImageScale(tex, vec);
        }
    }

    /// <summary>
    /// Only a given room prize whose rarity is rare or epic gets a suffixed prefab; a missed prize,
    /// currency or other room uses the plain one. The prefab is added under particleParent and
    /// explosionParticle takes its first ParticleSystem; if the prefab doesn't load,
    /// explosionParticle keeps its previous value.
    /// </summary>
    private void LoadExplosionParticle()
    {
        string path = "Prefabs/Particles/particle_explosion_plunder";

        // Depending on the prize (if it's a room), change the color of the shine
        if (rewardData.type == "room" || rewardData.type == "room_sku")
        {
            if (rewardData.given)
            {
                DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", rewardData.sku);
                if (roomDef != null)
                {
                    string rarity = roomDef.Get("rarity");
                    if (rarity == "epic")
                        path += "_epic";
                    else if (rarity == "rare")
                        path += "_rare";
                }
            }
        }
        
        GameObject particlePrefab = Resources.Load(path) as GameObject;
        if (particlePrefab != null)
        {
            GameObject go = NGUITools.AddChild(particleParent.gameObject, particlePrefab);
            explosionParticle = go.GetComponentInChildren<ParticleSystem>();
        }
        particlePrefab = null;
    }
    
    /// <summary>
    /// Clears the widget references and removes the UITexture component from droneTexture at once
    /// with DestroyImmediate.
    /// </summary>
    void OnDestroy()
    {
        background = null;
        backBar = null;
        title = null;
        grid = null;
        hire = null;
        prizeContainer = null;
        description = null;
        icon = null;
        rewardContainer = null;
        rewardIcon = null;
        rewardText = null;
        rewardTexture = null;
        if (droneTexture != null)
        {
            UITexture tex = droneTexture.GetComponent<UITexture>();
            DestroyImmediate(tex);
            droneTexture = null;
        }
        powerLabel = null;
        particleParent = null;
        explosionParticle = null;
    }
    
    /// <summary>
    /// Only a given prize plays the explosion, with looping turned off on every nested system so it
    /// plays once. A missed prize only starts the fade loop in Update.
    /// </summary>
    public void PlayAnimation(int index)
    {
        indexToOpen = index;
        if (rewardData.given)
        {
            ParticleSystem[] particles = explosionParticle.GetComponentsInChildren<ParticleSystem>();
            foreach (var particle in particles)
            {
                particle.loop = false;
            }
            explosionParticle.Play();
        }
        isAnimating = true;
    }
    
    void Update()
    {
        if (isAnimating)
        {
            // Fires the reveal after 0.5 s of particle time while no fade is running; the OutFade
            // switch inside SetCompleted sets fading, so this branch does not fire again.
            if (!isCompleted && !fading && explosionParticle.time >= 0.5f)
            {
                SetCompleted(indexToOpen);
            }
            else if (fading)
            {
                currentFadeTime += Time.deltaTime;
                switch (currentState)
                {
                    case EState.OutFade:
                        // Clamped so the exact comparison below can reach 1 and move on to InFade;
                        // without it the time would overshoot and the state would never switch.
                        if (currentFadeTime > 1f)
                            currentFadeTime = 1f;

                        // At 0.25 s alpha is 0.75; at 1 s the drone widgets are fully transparent.
                        currentAlpha = Mathf.Lerp(1f, 0f, currentFadeTime);
                        SetAlpha(droneTexture, currentAlpha);

                        if (currentFadeTime == 1f)
                            ChangeState(EState.InFade);

                        break;

                    case EState.InFade:
                        if (currentFadeTime > 2f)
                            currentFadeTime = 2f;

                        // Runs over two seconds: at 1 s the reward widgets have alpha 0.5.
                        currentAlpha = Mathf.Lerp(0f, 1f, currentFadeTime / 2f);
                        SetAlpha(rewardContainer, currentAlpha);

                        if (currentFadeTime == 2f)
                            ChangeState(EState.Completed);

                        break;
                }
            }
        }
    }

    /// <summary>
    /// Order matters here. rewardData is stored before LoadExplosionParticle reads it, and
    /// ChangeState(OutFade) sets fading before PlayAnimation sets isAnimating, so Update goes
    /// straight into the fade.
    /// </summary>
    public void SetCompleted(int index)
    {
        this.rewardContainer.SetActive(true);

        PlunderManager.RewardData data = InstanceManager.PlunderManager.rewardData[index];

        rewardData = data;

        LoadExplosionParticle();

        if (data.given)
        {
            this.description.Tid = "TID_GENERAL_USED";
            this.description.color = MyUtils.RGBAColor(255, 146, 0);
        }
        else
        {
            this.description.Tid = "TID_GENERAL_MISSED";
            this.description.color = MyUtils.RGBAColor(219, 101, 98);
        }
        this.description.width = (int)grid.cellWidth; // grids get messed, we set it manually so we set the correct size always
        this.description.alignment = NGUIText.Alignment.Center;
        GameObject goAnchor = null;
        this.description.SetAnchor(goAnchor);
        if (icon != null)
        {
            this.icon.gameObject.SetActive(false);
        }
        this.hire.gameObject.SetActive(false);

        this.RepositionFields(this.prizeContainer);
        this.grid.Reposition();

        SSString prizeTitle = SSString.GetSSStringTemp();
        this.powerLabel.gameObject.SetActive(false);
        // Gray marks "no rarity color"; only the room branch below can replace it.
        Color color = Color.gray;
        rewardText.SetText(string.Empty);
        switch (data.type)
        {
            case "room":
            case "room_sku":
                DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", data.sku);
                prizeTitle.Tid = roomDef.Get("tidName");
                rewardIcon.gameObject.SetActive(false);
                powerLabel.gameObject.SetActive(true);
                string power = roomDef.Get("roomRating");
                powerLabel.text = power;
                // Width is the printed text plus 2 pixels, the same rule RepositionFields uses for
                // labels.
                powerLabel.width = Mathf.RoundToInt(powerLabel.printedSize.x + 2);

                // Built only to read shipTypeRequirement, which counts only when the room is
                // neither epic nor rare.
                RoomData rData = RoomData.CreateRoomData(data.sku);

                // we set the background of the panel based on the prize
                string rarity = roomDef.Get("rarity");
                if (rarity == "epic")
                {
                    rewardText.Tid = "TID_UI_ROOM_EPIC";
                    color = this.epicColor;
                }
                else if (rarity == "rare")
                {
                    rewardText.Tid = "TID_UI_ROOM_RARE";
                    color = rareColor;
                }
                else if(!string.IsNullOrEmpty(rData.shipTypeRequirement))
                {
                    color = this.specificColor;
                    rewardText.Tid = "TID_UI_ROOM_SHIP_SPECIFIC";
                }

                // If it's a room, we want to show its texture :)
                if (this.rewardTexture != null)   
                {
                    Vector2 vec = new Vector2(this.rewardTexture.width, this.rewardTexture.height);

                    // The render comes from the items entry whose useAction equals the room sku,
                    // not from the room definition itself.
                    roomDef = DefinitionsManager.Instance.GetDefinitionByVariable("items", "useAction", data.sku);
                    MyUtils.LoadTexture("Textures/RoomRenders/" + roomDef.Get("assetName"), this.rewardTexture);
                    this.rewardTexture.MakePixelPerfect();
                    MyUtils.OptimizeImageScale(this.rewardTexture, vec);
                }
                break;

            // Soft currency keeps rewardIcon's current sprite; only premium currency swaps it.
            case "sc":
                prizeTitle.Tid = "TID_REWARD_AMOUNT_AND_ITEM";
                // Parameter 0 is the amount and 1 the currency name; an amount of 250 fills slot 0
                // with "250".
                prizeTitle.SetUParamText(0, "" + data.amount);
                prizeTitle.SetUParamTid(1, "TID_GENERAL_SOFT_CURRENCY");
                this.rewardTexture.gameObject.SetActive(false);
                break;

            case "pc":
                prizeTitle.Tid = "TID_REWARD_AMOUNT_AND_ITEM";
                prizeTitle.SetUParamText(0, "" + data.amount);
                prizeTitle.SetUParamTid(1, "TID_GENERAL_PREMIUM_CURRENCY");
                this.rewardIcon.spriteName = "icon_pc_02";
                this.rewardTexture.gameObject.SetActive(false);
                break;
        }

        this.title.ssString = prizeTitle;

        // Current size is saved before MakePixelPerfect so the icon can be scaled back toward it.
        Vector2 iconSize = new Vector2(this.rewardIcon.width, this.rewardIcon.height);
        this.rewardIcon.MakePixelPerfect();
        MyUtils.OptimizeImageScale(this.rewardIcon, iconSize);
        // Everything in this block needs background to be assigned; a box without one keeps its
        // button and collider enabled.
        if (background != null)
        {
            VALLARAButton button = GetComponent<VALLARAButton>();
            if (button != null)
                button.isEnabled = false;

            // The default background is replaced only when the room branch picked a color; the
            // back bar then gets that color darkened with factor 0.8.
            Color defaultBackgroundColor = MyUtils.RGBAColor(29, 84, 80);
            background.color = defaultBackgroundColor;
            if (color != Color.gray)
            {
                background.color = color;
                backBar.color = MyUtils.Darken(color, 0.8f);
            }

            // Disabling the collider stops further taps on an opened box.
            Collider col = GetComponent<Collider>();
            if (col != null)
                col.enabled = false;
        }
        ChangeState(EState.OutFade);
        // Missed prizes are dimmed before the fade starts, and SetAlpha later changes only alpha,
        // so the dimmed colors remain.
        if (!data.given)
            Darken();

        PlayAnimation(index);
    }

    /// <summary>
    /// Resets the fade clock and runs the entry actions for the new state. OutFade hides the reward
    /// and starts fading, InFade hides the drone, and Completed shows the reward fully and clears
    /// the animation flags.
    /// </summary>
    private void ChangeState(EState newState)
    {
        currentFadeTime = 0;

        switch (newState)
        {
            case EState.OutFade:
                currentAlpha = 1f;
                SetAlpha(this.rewardContainer, 0f);
                fading = true;
                break;
            case EState.InFade:
                currentAlpha = 0f;
                droneTexture.SetActive(false);
                break;
            case EState.Completed:
                SetAlpha(this.rewardContainer, 1f);
                droneTexture.SetActive(false);
                isCompleted = true;
                fading = false;
                isAnimating = false;
                // Given currency flies from the reward texture's position through the scene
                // controller; a missed prize of any type plays the cross instead; a given room
                // does neither.
                if (rewardData.given && (rewardData.type == "pc" || rewardData.type == "sc"))
                {
                    UISceneController.Instance.PlayCurrencies(rewardData.type, rewardData.amount, this.rewardTexture.transform.position, true, "Over2D", 6);
                }
                else if (!rewardData.given)
                    this.cross.Play();
                break;
        }
        currentState = newState;
    }

    /// <summary>
    /// Darkens every child widget with factor 0.4, skipping any whose name contains "Stick".
    /// </summary>
    private void Darken()
    {
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
        foreach (UIWidget child in widgets)
        {
            if (!child.name.Contains("Stick"))
                child.color = MyUtils.Darken(child.color, 0.4f);
        }
    }

    /// <summary>
    /// Changes only the alpha channel of each UIWidget on parent and its children, so RGB values,
    /// including earlier darkening, stay as they were.
    /// </summary>
    public void SetAlpha(GameObject parent, float alpha)
    {
        UIWidget[] widgets = parent.GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgets)
        {
            Color c = widget.color;
            c.a = alpha;
            widget.color = c;
        }
    }

    /// <summary>
    /// Centers the first label and first sprite under child around x = 0 as one row, sprite first.
    /// Example: a printed width of 98 gives a label width of 100; with a 40 wide sprite total is
    /// 70, the sprite goes to -70 + 20 = -50 and the label to -30. Without a sprite the label goes
    /// to -width/2, which is -50 here. Only x changes.
    /// </summary>
    private void RepositionFields(GameObject child)
    {
        UILabel label = child.GetComponentInChildren<UILabel>();
        if (label != null)
        {
            UISprite sprite = child.GetComponentInChildren<UISprite>();

            // We calculate label size
            label.width = Mathf.RoundToInt(label.printedSize.x + 2);

            if (sprite != null)
            {
                // We calculate the total width
                float total = (label.width + sprite.width) / 2f;

                // We set the positions
                Vector3 pos = sprite.transform.localPosition;
                pos.x = -total;
                pos.x += sprite.width / 2f;

                sprite.transform.localPosition = pos;

                pos.x += sprite.width / 2f;
                label.transform.localPosition = pos;
            }
            else
            {
                Vector3 pos = label.transform.localPosition;
                pos.x = -label.width / 2f;

                label.transform.localPosition = pos;
            }
        }

    }

    public void SetActive(bool value)
    {
        NGUITools.SetActiveSelf(gameObject, value);
    }

    public void SetIsEnabled(bool value)
    {
        VALLARAButton button = GetComponent<VALLARAButton>();
        if (button != null)
            button.isEnabled = value;
    }

    /// <summary>
    /// None is the value before SetCompleted runs; Update's switch acts only on OutFade and InFade.
    /// </summary>
    private enum EState
    {
        None,
        OutFade,
        InFade,
        Completed,
    }
}
