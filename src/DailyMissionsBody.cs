/*
 * Runs a daily-missions tab. It waits for the missions controller to report ready information,
 * works out a display mode from the missions' states and the time left, and rebuilds a grid of
 * pooled mission widgets plus a footer from that mode. Show registers for the reset event, sets
 * waitingForInfo and asks the controller for data. Update then polls until the information is
 * ready, after which RefreshController picks the mode and SetMode redraws the view. In the live
 * modes Update recomputes the mode when time runs out or the controller flags a pending update,
 * and otherwise only ticks the countdown label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyMissionsBody 
    : RankingsPopupTabBody
    , EventListener
{
    /// <summary>
    /// Display state. None and Reseting hide the grid and footer; every other value shows them and
    /// chooses the footer texts.
    /// </summary>
    enum EMode
    {
        None,
        /// <summary>
        /// Time remains and at least one mission is in the running state.
        /// </summary>
        Running,
        ExpiredPendingToCollect,        //The mission board has expired, but there are some missions waiting to be collected.
        Expired,                        //The mission board has expired and all the missions has been collected
        Reseting,                       //The missions have been reset and we are waiting for the controller to be ready again
        /// <summary>
        /// Time remains, no mission is running, and at least one mission is not yet rewarded.
        /// </summary>
        WaitingToCollect,
        /// <summary>
        /// Time remains and every mission has been rewarded.
        /// </summary>
        WaitingNextDay 
    }

    /// <summary>
    /// While true, Update polls the controller for readiness instead of ticking the timer. Show,
    /// OnRenewButton and the reset event set it; Update clears it once the mode is computed.
    /// </summary>
    bool waitingForInfo = false;

    //Grid:
    GameObject missionsGridParent = null;
    public UIGrid missionsGrid;
    public GameObject missionWidgetPrefab;
    /// <summary>
    /// Deactivated widgets kept for reuse by GetMissionWidget. AddMissionWidgetToCache never queues
    /// the same widget twice.
    /// </summary>
    Queue<DailyMissionWidget> missionWidgetsCache = null;
    /// <summary>
    /// Widgets currently parented under the grid. RefreshMissionWidgets reuses them by index before
    /// creating new ones.
    /// </summary>
    List<DailyMissionWidget> missionWidgetsInGrid = null;
    /// <summary>
    /// Kept across refreshes. GetDailyMissionsSorted clears and refills it rather than allocating a
    /// new list.
    /// </summary>
    List<DailyMission> dailyMissionsSorted = null;

    //Footer:
    public GameObject footer;
    public UILabel descriptionLabel;
    public UILabel timeDescriptionLabel;
    public UILabel timeLeftLabel;
    public GameObject renewButton;

    EMode mode = EMode.None;

    public override void OnDestroy()
    {
        base.OnDestroy();
        missionsGrid = null;
        missionsGridParent = null;
        missionWidgetsCache = null;
        missionWidgetPrefab = null;

        footer = null;
        descriptionLabel = null;
        timeDescriptionLabel = null;
        timeLeftLabel = null;
        renewButton = null;
        missionWidgetsInGrid = null;
        dailyMissionsSorted = null;

       
        // The null check stops destruction from throwing when the event manager no longer exists.
        if (EventManager.Instance != null) 
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.DailyMissionsReseted, this);
        }
    }



    /// <summary>
    /// Two phases. While waitingForInfo is set, it shows the loading overlay until the controller
    /// is ready and then computes the mode. Otherwise it hands over to UpdateController each frame.
    /// </summary>
    void Update()
    {
        if (waitingForInfo)
        {
            if (InstanceManager.DailyMissionsController.IsInformationReady())
            {
                if (mode == EMode.Reseting)
                {
                    // After a reset, an empty status means the new missions are not there yet, so
                    // the controller is asked again and polling continues. Because the mode
                    // becomes None here, the next ready frame takes the general branch below and
                    // refreshes whatever the status is then.
                    if (InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.empty)
                    {
                        SetMode(EMode.None);
                        InstanceManager.DailyMissionsController.OnPopupOpened();
                    }
                    else
                    {
                        waitingForInfo = false;
                        RefreshController();
                        if (IsLoadingOn())
                        {
                            HideLoading();
                        }
                    }
                }
                else
                {
                    waitingForInfo = false;
                    RefreshController();
                    if (IsLoadingOn())
                    {
                        HideLoading();
                    }
                }
            }
            else
            {
                // The IsLoadingOn guard shows the overlay once rather than on every frame spent
                // waiting.
                if (!IsLoadingOn())
                {
                    ShowLoading();
                }
            }
        }
        else
        {
            UpdateController();
        }
    }

    /// <summary>
    /// Order matters. Setting the mode to None clears any stale grid and footer, waitingForInfo
    /// makes Update start polling, and only then is the controller asked for fresh data.
    /// </summary>
    public override void Show(int _panelDepth)
    {
        base.Show(_panelDepth);
        EventManager.Instance.AddEventListener(EventManager.EventName.DailyMissionsReseted, this, false);
        SetMode(EMode.None);
        waitingForInfo = true;
        InstanceManager.DailyMissionsController.OnPopupOpened();
    }


    public override void Hide()
    {
        // Removes the listener that Show added; waitingForInfo and the mode are left as they are.
        base.Hide();
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.DailyMissionsReseted, this);
        }

    }




    /// <summary>
    /// Both parts read the current mode, so they are redrawn together.
    /// </summary>
    void RefreshView()
    {
        RefreshMissionWidgets();
        RefreshFooter();
    }

    void ClearView()
    {
        ClearFooter();
        ClearMissionWidgets();
    }




    //MISSIONS GRID
    GameObject MissionGridParent
    {
        // Lazily caches the grid's GameObject and stays null while missionsGrid is unassigned.
        get
        {
            if (missionsGridParent == null && missionsGrid != null)
            {
                missionsGridParent = missionsGrid.gameObject;
            }
            return missionsGridParent;
        }
    }

    void ClearMissionWidgets()
    {
        if(missionWidgetsInGrid != null)
        {
            // Always removes index 0 until the list is empty, which returns every widget to the
            // cache.
            while (missionWidgetsInGrid.Count > 0)
            {
                ClearMissionWidgetByIndex(0);
            }
        }
    }

    void ClearMissionWidgetByIndex(int _index)
    {
        // An index past the end is ignored. The widget is unparented from the grid before it is
        // deactivated and queued.
        if (missionWidgetsInGrid != null && _index < missionWidgetsInGrid.Count)
        {
            DailyMissionWidget dailyMissionWidget = missionWidgetsInGrid[_index];
            missionWidgetsInGrid.RemoveAt(_index);
            dailyMissionWidget.transform.parent = null;
            AddMissionWidgetToCache(dailyMissionWidget);
        }
    }

    /// <summary>
    /// Copies the controller's missions into the reused list before sorting, so the controller's
    /// own list keeps its order. It returns an empty list when the controller gives null.
    /// </summary>
    List<DailyMission> GetDailyMissionsSorted()
    {
        if(dailyMissionsSorted == null)
        {
            dailyMissionsSorted = new List<DailyMission>();
        }
        else
        {
            dailyMissionsSorted.Clear();
        }

        List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
        if(dailyMissions != null)
        {
            int count = dailyMissions.Count;
            for(int i=0 ; i < count ; i++)
            {
                dailyMissionsSorted.Add(dailyMissions[i]);
            }

            //Sacending order(from 0 to 4 missions).
            dailyMissionsSorted.Sort(
                    delegate (DailyMission d1, DailyMission d2)
                    {
                        // Returns -1, 0 or 1 by DifficultyAsInt. For difficulties 2 and 0 it gives
                        // 1, so the easier mission sorts first. List.Sort is not stable, so
                        // missions of equal difficulty may come in any order.
                        int result = 0;
                        if (d1.DifficultyAsInt > d2.DifficultyAsInt) result = 1;
                        else if (d1.DifficultyAsInt < d2.DifficultyAsInt) result = -1;
                        return result;
                    }
                );
        }

        return dailyMissionsSorted;
    }

    /// <summary>
    /// In None or Reseting it empties the grid. Otherwise it matches the widgets to the sorted
    /// missions: surplus widgets are trimmed, existing ones are reused by index, and missing ones
    /// come from the pool or the prefab.
    /// </summary>
    void RefreshMissionWidgets()
    {
        if(mode == EMode.None || mode == EMode.Reseting)
        {
            ClearMissionWidgets();
        }
        else
        {
            List<DailyMission> dailyMissions = GetDailyMissionsSorted();
            if(dailyMissions != null)
            {
                //Number of dm which should be in the grid...
                int count = dailyMissions.Count;

                //Number of dm which are in the grid
                int grid = missionWidgetsInGrid == null ? 0 : missionWidgetsInGrid.Count;
                if(grid > count)
                {
                    //Some daily missions need to be removed
                    for (int i = count; i < grid; i++)
                    {
                        // Always removes at index count, because the list shrinks with each
                        // removal. With 3 missions and 5 widgets, index 3 is removed twice, taking
                        // out the old widgets 3 and 4.
                        ClearMissionWidgetByIndex(count);
                    }
                }

                //For each dm...
                DailyMission dm;
                DailyMissionWidget widget;
                GameObject widgetGameObject;
                // Worked out once, so every widget in this pass gets the same expiry flag.
                bool expired = HasExpired();
                for (int i = 0; i < count; i++)
                {
                    dm = dailyMissions[i];
                    if (dm != null)
                    {
                        //Do we have it in the grid?
                        if (i < grid)
                        {
                            //Ok. then let's udpate it...
                            widget = missionWidgetsInGrid[i];
                        }
                        else
                        {
                            //We need to create a new one...
                            widget = GetMissionWidget();
                            // New widgets are named by their position and parented under the grid
                            // before they are stored.
                            widgetGameObject = widget.gameObject;
                            widgetGameObject.name = "DailyMissionWidget_" + i;
                            NGUITools.SetParentToChild(MissionGridParent, widgetGameObject, true);
                            //Store it
                            if (missionWidgetsInGrid == null)
                            {
                                missionWidgetsInGrid = new List<DailyMissionWidget>();
                            }
                            missionWidgetsInGrid.Add(widget);
                        }

                        // Every widget, reused or new, is set up again with the current panel
                        // depth, mission, expiry flag and click callback.
                        widget.Setup(panelDepth, dm, expired, OnDailyMissionClicked);                        
                    }
                }

                if(missionsGrid != null)
                {
                    // Asks the NGUI grid to lay its children out again, since widgets may have
                    // been added or removed.
                    missionsGrid.repositionNow = true;
                }
            }
        }
    }

    /// <summary>
    /// Rewards the clicked mission, then recomputes the mode. For example, collecting the last
    /// completed mission moves WaitingToCollect to WaitingNextDay, or ExpiredPendingToCollect to
    /// Expired.
    /// </summary>
    void OnDailyMissionClicked(string _sku)
    {
        InstanceManager.DailyMissionsController.OnDailyMissionRewarded(_sku);
        RefreshController();
    }





    /// <summary>
    /// Takes a widget from the pool and reactivates it, or instantiates the prefab when the pool is
    /// empty or was never created.
    /// </summary>
    DailyMissionWidget GetMissionWidget()
    {
        DailyMissionWidget widget = null;
        if (missionWidgetsCache != null && missionWidgetsCache.Count > 0)
        {
            widget = missionWidgetsCache.Dequeue();
            if(widget != null)
            {
                NGUITools.SetActiveSelf(widget.gameObject, true);
            }
        }
        else
        {
            GameObject gameObject = GameObject.Instantiate<GameObject>(missionWidgetPrefab);
            if (gameObject != null)
            {
                widget = gameObject.GetComponent<DailyMissionWidget>();
            }
        }
        return widget;
    }

    /// <summary>
    /// Deactivates the widget and creates the queue lazily. The Contains check stops a widget that
    /// is returned twice from being handed out twice.
    /// </summary>
    void AddMissionWidgetToCache(DailyMissionWidget _value)
    {
        if (_value != null)
        {
            NGUITools.SetActiveSelf(_value.gameObject, false);
        }

        if (missionWidgetsCache == null)
        {
            missionWidgetsCache = new Queue<DailyMissionWidget>();
        }

        if (!missionWidgetsCache.Contains(_value))
        {
            missionWidgetsCache.Enqueue(_value);
        }
    }






    //FOOTER
    void ClearFooter()
    {
        if (footer != null)
        {
            NGUITools.SetActiveSelf(footer, false);
        }
    }

    void RefreshFooter()
    {
        // None and Reseting hide the footer; every other mode activates it and refreshes the
        // description, timer text, countdown and renew button.
        if(mode == EMode.None || mode == EMode.Reseting)
        {
            ClearFooter();
        }
        else
        {
            //Active
            if (footer != null)
            {
                NGUITools.SetActiveSelf(footer, true);
            }

            RefreshDescriptionInFooter();
            RefreshTimeDescriptionInFooter();
            RefreshTimeLeftInFooter();
            RefreshRenewButton();
        }
    }

    /// <summary>
    /// Modes share texts. Expired and WaitingNextDay use the same description, and so do
    /// ExpiredPendingToCollect and WaitingToCollect. None and Reseting set nothing, since
    /// RefreshFooter never calls this in those modes.
    /// </summary>
    void RefreshDescriptionInFooter()
    {
        switch (mode)
        {
            case EMode.Running: descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC"; break;
            case EMode.ExpiredPendingToCollect: descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC2"; break;
            case EMode.Expired: descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC3"; break;
            case EMode.WaitingNextDay: descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC3"; break;
            case EMode.WaitingToCollect: descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC2"; break;
        }
    }

    /// <summary>
    /// Running and WaitingToCollect share the timer text, and both expired modes share the
    /// timer-out text.
    /// </summary>
    void RefreshTimeDescriptionInFooter()
    {
        switch (mode)
        {
            case EMode.Running: timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER"; break;
            case EMode.WaitingToCollect: timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER"; break;
            case EMode.ExpiredPendingToCollect: timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER_OUT"; break;
            case EMode.Expired: timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER_OUT"; break;
            case EMode.WaitingNextDay: timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER2"; break;
        }
    }

    void RefreshTimeLeftInFooter()
    {
        // GetTimeLeft clamps at zero, so an expired board shows zero time rather than a negative
        // value.
        timeLeftLabel.SetText(MyUtils.formatTime((float)GetTimeLeft(), 3, false), true);
    }

    void RefreshRenewButton()
    {
        if(renewButton != null)
        {
            // The button is shown only in Expired, when the board is over and nothing is left to
            // collect.
            NGUITools.SetActiveSelf(renewButton, mode == EMode.Expired);
        }
    }

    /// <summary>
    /// Clears the view and starts polling before the renewal is requested, so Update shows loading
    /// until the controller reports ready.
    /// </summary>
    public void OnRenewButton()
    {
        SetMode(EMode.None);
        waitingForInfo = true;
        //Makes the request to create new daily missions
        InstanceManager.RequestNetwork.DebugAction("debug/daily/create-onRenewButton", null);
        InstanceManager.DailyMissionsController.OnRenovateDailyMissions();
    }


    double GetTimeLeft()
    {
        // Negative values are clamped. For example, -12.5 becomes 0, which makes HasExpired true.
        double result = InstanceManager.DailyMissionsController.GetTimeLeft();
        if (result < 0) result = 0;
        return result;
    }

    bool HasExpired()
    {
        return GetTimeLeft() <= 0;
    }

    /**
     * There are any of the missions in state completed that the user has not rewarded
     */
    bool IsThereAnyDailyMissionPendingToBeCollected()
    {
        bool result = false;
        List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
        if(dailyMissions != null)
        {
            int count = dailyMissions.Count;
            // The loop stops at the first completed mission.
            for(int i = 0 ; i < count && !result ; i++)
            {
                result = (dailyMissions[i].state == DailyMission.EState.completed);
            }
        }
        return result;
    }

    /**
     * There are at leased one dm which is running
     */
    bool IsThereAMissionRunning()
    {
        bool result = false;
        List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
        if (dailyMissions != null)
        {
            int count = dailyMissions.Count;
            for (int i = 0; i < count && !result; i++)
            {
                result = (dailyMissions[i].state == DailyMission.EState.running);
            }
        }
        return result;
    }

    /**
     * All missions have been rewarded => missions make no sense until next day
     */
    bool AreAllMissionsCollected()
    {
        // Starts true, so a null or empty list counts as all collected. RefreshController only
        // calls it with a non-empty list.
        bool result = true;
        List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
        if (dailyMissions != null)
        {
            int count = dailyMissions.Count;
            for (int i = 0; i < count && result; i++)
            {
                if(dailyMissions[i].state != DailyMission.EState.rewarded)
                {
                    result = false;
                }
            }
        }
        return result;        
    }

    /// <summary>
    /// Decision table. A null or empty list gives None. With time left, any running mission gives
    /// Running, all rewarded gives WaitingNextDay, and otherwise WaitingToCollect. With no time
    /// left, any completed mission gives ExpiredPendingToCollect, and otherwise Expired. For
    /// example, 3600 seconds left with missions rewarded and completed gives WaitingToCollect.
    /// </summary>
    void RefreshController()
    {
        EMode _mode = EMode.None;
        List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
        if (dailyMissions != null && dailyMissions.Count > 0)
        {
            //Get time left
            double timeLeft = GetTimeLeft();
            //Is running?
            if (timeLeft > 0)
            {
                if (IsThereAMissionRunning())
                {
                    _mode = EMode.Running;
                }
                else if (AreAllMissionsCollected())
                {
                    _mode = EMode.WaitingNextDay;
                }
                else
                {
                    _mode = EMode.WaitingToCollect;
                }
            }
            else
            {
                if (IsThereAnyDailyMissionPendingToBeCollected())
                {
                    _mode = EMode.ExpiredPendingToCollect;
                }
                else
                {
                    _mode = EMode.Expired;
                }
            }
        }
        SetMode(_mode);
        // Called after every mode calculation, including one that ends in None.
        InstanceManager.DailyMissionsController.NotifyUserIsUpToDate();
    }

    void UpdateController()
    {
        // Only the three live modes are checked each frame. None and the expired modes change only
        // through a click, the renew button or the reset event.
        if(mode == EMode.Running || mode == EMode.WaitingNextDay || mode == EMode.WaitingToCollect)
        {
            //Check if the missions has expired
            double timeLeft = GetTimeLeft();
            if(timeLeft <= 0)
            {
                RefreshController();
            }
            else if(InstanceManager.DailyMissionsController.IsThereAnyUpdatePending)
            {
                RefreshController();
            }
            else
            {
                RefreshTimeLeftInFooter();
            }
        }
    }

    void SetMode(EMode _value)
    {
        // Always redraws, even when the mode is unchanged.
        mode = _value;
        RefreshView();
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.DailyMissionsReseted:
                {
                    //The missions have been reset...
                    SetMode(EMode.Reseting);
                    waitingForInfo = true;
                }
                break;
        }
    }
}
