/*
 * Shows one daily mission row: the title and icon come from the mission's definition, and the
 * state decides which parts appear, such as progress, reward, a collect button, a tick or a state
 * text. Setup turns the mission's state and an expiry flag into a local EState. If that state
 * changed, it hides every tracked part, then shows the parts for the new state. It enables the
 * button only for Completed and darkens all widgets only for Rewarded. OnClick just sets a flag;
 * the next Update passes the mission sku to the callback given to Setup and plays the reward
 * currency animation.
 */
using System.Collections.Generic;

using UnityEngine;

public class DailyMissionWidget : MonoBehaviour
{
    public UILabel title;
    public UISprite icon;

    public GameObject rewardRoot;
    public UISprite rewardIcon;
    public UILabel rewardAmount;

    public GameObject collectBtn;
    public GameObject tick;

    public UILabel progressAmount;
    public UILabel stateText;

    #region VariousSetups
    /// <summary>
    /// Filled on the first call to GetVallaraButton.
    /// </summary>
    private VALLARAButton vallaraButton;
    #endregion

    #region Constants
    /// <summary>
    /// Keys into GameObjects for the parts that ClearView and SetGameObjectIsVisible toggle.
    /// </summary>
    private const string REWARD_ROOT_ID = "rewardRoot"; 
    private const string COLLECT_BTN_ID = "collectBtn";
    private const string TICK_ID = "tick";
    private const string PROGRESS_AMOUNT_ID = "progressAmount"; 
    private const string STATE_TEXT_ID = "stateText";
    #endregion

    #region Variables
    private Dictionary<string, GameObject> gameObjects;
    #endregion

    #region Ctor
    private void Awake()
    {
        // panel stays null if this object has no UIPanel, and Setup then skips the depth change.
        panel = GetComponent<UIPanel>();
    }
    #endregion

    #region Props
    /// <summary>
    /// Built once, on first access, from the inspector references, skipping any that are null. The
    /// title, icon, rewardIcon and rewardAmount are not tracked, so ClearView never hides them.
    /// Fields changed later are not picked up.
    /// </summary>
    private Dictionary<string, GameObject> GameObjects
    {
        get
        {
            if (gameObjects == null)
            {
                gameObjects = new Dictionary<string, GameObject>();

                if (rewardRoot != null)
                {
                    gameObjects.Add(REWARD_ROOT_ID, rewardRoot);
                }
                if (collectBtn != null)
                {
                    gameObjects.Add(COLLECT_BTN_ID, collectBtn);
                }
                if (tick != null)
                {
                    gameObjects.Add(TICK_ID, tick);
                }
                if (progressAmount != null)
                {
                    gameObjects.Add(PROGRESS_AMOUNT_ID, progressAmount.gameObject);
                }
                if (stateText != null)
                {
                    gameObjects.Add(STATE_TEXT_ID, stateText.gameObject);
                }
            }
            return gameObjects;
        }
    }
    #endregion

    #region Clear
    private void OnDestroy()
    {
        title = null;
        icon = null;

        rewardRoot = null;
        rewardIcon = null;
        rewardAmount = null;

        collectBtn = null;
        tick = null;

        progressAmount = null;
        stateText = null;

        gameObjects = null;
        vallaraButton = null;
        mission = null;
        onClicked = null;

        panel = null;
        widgets = null;
        colorWidgets = null;
    }

    /// <summary>
    /// Clears the mission, callback and state but leaves the view untouched; Setup assigns the new
    /// state right after calling it.
    /// </summary>
    private void Reset()
    {
        mission = null;
        onClicked = null;
        state = EState.None;
    }

    /// <summary>
    /// Hides every tracked part; any part the new state does not show again stays hidden.
    /// </summary>
    private void ClearView()
    {
        Dictionary<string, GameObject> d = GameObjects;
        if (d != null)
        {
            foreach (KeyValuePair<string, GameObject> kvp in d)
            {
                SetGameObjectIsVisible(kvp.Key, false);
            }
        }
    }
    #endregion

    private VALLARAButton GetVallaraButton()
    {
        if (vallaraButton == null)
        {
            vallaraButton = GetComponent<VALLARAButton>();
        }
        return vallaraButton;
    }

    #region Utilities.

    /// <summary>
    /// Returns null for an unknown id or for a part that was null when the dictionary was built, so
    /// callers then do nothing.
    /// </summary>
    private GameObject GetGameObjectById(string _id)
    {
        GameObject result = null;

        Dictionary<string, GameObject> d = GameObjects;
        if (d != null && d.ContainsKey(_id))
        {
            result = d[_id];
        }

        return result;
    }

    private void SetGameObjectIsVisible(string _id, bool _value)
    {
        GameObject go = GetGameObjectById(_id);
        if (go != null)
        {
            NGUITools.SetActiveSelf(go, _value);
        }
    }
    #endregion

    #region Setup/Show view
    public delegate void OnClicked(string _sku);

    /// <summary>
    /// Starts as None, so the first Setup with any other state clears the view.
    /// </summary>
    private EState state;

    private DailyMission mission;

    /// <summary>
    /// Set by OnClick and consumed, then reset, in the next Update.
    /// </summary>
    private bool clicked;
    private OnClicked onClicked;

    private UIPanel panel;
    private UIWidget[] widgets;
    /// <summary>
    /// Holds each widget's original colour at the same index as widgets. It is captured once, so
    /// darkening always starts from the original and never compounds.
    /// </summary>
    private List<Color> colorWidgets;

    private enum EState
    {
        None,
        Running,
        Completed,
        Rewarded,
        Expired
    }
    /// <summary>
    /// The panel is placed 3 above the caller's depth; for example, 10 becomes 13.
    /// </summary>
    public void Setup(int _panelDepth, DailyMission _mission, bool _hasExpired, OnClicked _onClicked)
    {
        if (panel != null)
        {
            panel.depth = _panelDepth + 3;
        }

        EState s = EState.None;

        // A running mission becomes Expired when _hasExpired is true; a mission state not listed
        // here leaves None, which shows no state-specific part.
        switch (_mission.state)
        {
            case DailyMission.EState.running:
                s = _hasExpired ? EState.Expired : EState.Running;
                break;
            case DailyMission.EState.completed:
                s = EState.Completed;
                break;
            case DailyMission.EState.rewarded:
                s = EState.Rewarded;
                break;
        }

        // Compares with the previous state before Reset overwrites it. When the state is
        // unchanged, ClearView is skipped and the parts already shown are updated in place.
        if (s != state)
        {
            ClearView();
        }

        Reset();
        mission = _mission;
        state = s;
        onClicked = _onClicked;

        // If no definition is found, the title and icon keep whatever the previous Setup set.
        DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(_mission.sku);
        if (dailyMissionDef != null)
        {
            if (title != null)
            {
                title.Tid = dailyMissionDef.tidName;
                // The goal amount fills parameter 0 of the title text.
                title.SetUParamText(0, "" + dailyMissionDef.goalAmount);
            }
            if (icon != null)
            {
                icon.spriteName = dailyMissionDef.iconName;
                icon.MakePixelPerfect();
            }
        }

        bool forceAlwaysHighlight = false;
        bool forceNeverHighlight = false;

        switch (state)
        {
            case EState.Running:
                ShowMissionProgressAmount(_mission);
                ShowMissionReward(_mission);
                break;
            case EState.Completed:
                SetGameObjectIsVisible(COLLECT_BTN_ID, true);
                ShowMissionReward(_mission);
                forceAlwaysHighlight = true;
                break;
            case EState.Rewarded:
                SetGameObjectIsVisible(TICK_ID, true);
                ShowStateText("TID_GENERAL_COLLECTED");
                forceNeverHighlight = true;
                break;
            case EState.Expired:
                ShowMissionProgressAmount(_mission);
                ShowStateText("TID_GENERAL_EXPIRED");
                break;
        }

        // The button is enabled only for Completed and disabled for every other state.
        VALLARAButton b = GetVallaraButton();
        if (b != null)
        {
            b.isEnabled = forceAlwaysHighlight;
        }

        // Rewarded darkens the row; every other state restores the original colours.
        DarkenColor(forceNeverHighlight);
    }
    #endregion

    public void OnClick()
    {
        clicked = true;
    }

    #region ShowUtils

    private void ShowMissionProgressAmount(DailyMission _mission)
    {
        ShowProgressAmount(_mission.progressStep, _mission.progressTotalSteps);
    }

    private void ShowMissionReward(DailyMission _mission)
    {
        DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(_mission.sku);
        if (dailyMissionDef != null)
        {
            ShowReward(dailyMissionDef.rawReward);
        }
    }

    private void ShowProgressAmount(int _step, int _totalSteps)
    {
        if (progressAmount != null)
        {
            progressAmount.SetText(_step + "/" + _totalSteps);
            SetGameObjectIsVisible(PROGRESS_AMOUNT_ID, true);
        }
    }

    /// <summary>
    /// The reward root is shown first, then SetReward fills rewardIcon and rewardAmount from the
    /// raw reward string.
    /// </summary>
    private void ShowReward(string _rawReward)
    {
        SetGameObjectIsVisible(REWARD_ROOT_ID, true);
        InstanceManager.ResourcesCatalog.SetReward(rewardIcon, rewardAmount, _rawReward);
    }

    private void ShowStateText(string _tid)
    {
        if (stateText != null)
        {
            stateText.Tid = _tid;
            SetGameObjectIsVisible(STATE_TEXT_ID, true);
        }
    }
    #endregion

    #region Update
    /// <summary>
    /// The callback gets a null sku when no mission is set. The currency animation starts from
    /// rewardAmount's position, so rewardAmount must be assigned whenever a definition is found.
    /// </summary>
    void Update()
    {
        if (clicked)
        {
            clicked = false;

            string sku = null;
            if (mission != null)
            {
                sku = mission.sku;
            }

            if (onClicked != null)
            {
                onClicked(sku);
            }

            // play the fly currencies
            DailyMissionDef missionDef = mission != null ? Rules.GetDailyMissionDef(mission.sku) : null;

            if (missionDef != null)
            {
                UISceneController.Instance.PlayCurrencies(missionDef.rewardCurrency, missionDef.rewardAmount, rewardAmount.transform.position, true, null, 6);
            }
        }
    }
    #endregion


    /// <summary>
    /// The first call collects all child widgets, including inactive ones, and saves their colours.
    /// Widgets added later are not covered, because the index pairing depends on that array not
    /// changing. When _value is true, each colour is darkened by 0.6 from the saved original.
    /// </summary>
    private void DarkenColor(bool _value)
    {
        if (widgets == null)
        {
            widgets = GetComponentsInChildren<UIWidget>(true);

            colorWidgets = new List<Color>();
            int i = 0;
            int length = widgets.Length;
            for (; i < length; i++)
            {
                colorWidgets.Add(widgets[i].color);
            }
        }

        if (widgets != null)
        {
            int i = 0;
            int length = widgets.Length;
            for (; i < length; i++)
            {
                Color c = colorWidgets[i];
                if (_value)
                {
                    c = MyUtils.Darken(c, 0.6f);
                }
                widgets[i].color = c;
            }
        }
    }
}
