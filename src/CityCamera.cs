/*
 * Moves the camera between a main view, a hangar view and an edit view, and eases its field of
 * view. GotoMainView and GotoHangarView tween the transform to a fixed target while in a Going
 * state. During that transit, SetState disables UI input and the accelerometer effect is turned
 * off. OnTweenFinished then settles the state, runs the pending callback and re-pivots the
 * accelerometer. GoToEditView cancels any tween; once the hangar UI reports the ship loaded,
 * Update steers toward the centre of the selected slot category.
 */
using System.Collections;
using UnityEngine;

public class CityCamera : MonoBehaviour, EventListener {

    /// <summary>
    /// state starts at None, so the first GotoMainView or GotoHangarView always starts a tween.
    /// </summary>
    private enum EState { None, GoingToMainView, MainView, GoingToHangarView, HangarView, EditView }

    public const float TRANSITION_DURATION = 1f;

    public Transform mainPosition;
    public Transform hangarPosition;
    public Transform editPosition;
    Vector3 startAcceleration;
    Vector3 lastAcceleration;
    TweenTransform tweenTransform;
    CameraAccelerometer accelerometerEffect;

    /// <summary>
    /// Callback for the transition in progress; OnTweenFinished calls it and then clears it.
    /// </summary>
    EventDelegate.Callback onTransitionDone;

     NewHangarUI hangarUI;

    bool isReadyToBeStarted, useCalculated;
    Vector3 editCalculatedPosition, editCalculatedLookAt;

    SlotView.ESlotType selectedCategory;

    EState state;


    float defaultFov, futureFov, lastShipFov;
    /// <summary>
    /// Records whether inputs were enabled when a transition began. SetState re-enables them only
    /// in that case.
    /// </summary>
    bool allInputsEnabledBack = true;

    public float editLerpPoint = 0.25f;

    private void Awake()
    {
        // Registered in Awake, so a ShipSlotLoaded raised before Start still sets lastShipFov.
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotLoaded, this);
    }

	private void Start () 
    {
        accelerometerEffect = GetComponent<CameraAccelerometer>();
        isReadyToBeStarted = true;

        hangarUI = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;

        EventManager.Instance.AddEventListener(EventManager.EventName.RoomsInventoryCategory, this);

        defaultFov = GetComponent<Camera>().fieldOfView;
        futureFov = defaultFov;
        // A ShipSlotLoaded received between Awake and Start may already have set this value, so
        // only a zero value falls back to the default.
        if (lastShipFov == 0)
        {
            lastShipFov = defaultFov;
        }
	}

    void OnDestroy()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomsInventoryCategory, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotLoaded, this);
        }
    }

    public bool IsReadyToBeStarted
    {
        get { return isReadyToBeStarted; }
    }

    public void GotoMainView(float _transitionTime = TRANSITION_DURATION, EventDelegate.Callback _onTransitionDone = null)
    {
        futureFov = defaultFov;

        // While already heading to this view, the new callback replaces the pending one, which is
        // never called.
        if (state == EState.GoingToMainView)
        {
            onTransitionDone = _onTransitionDone;
        }
        else if (state == EState.MainView)
        {
            // Already at this view: the callback runs at once and no tween starts.
            if (_onTransitionDone != null)
            {
                _onTransitionDone();
            }
        }
        else
        {
            
            // Set before the tween starts, so inputs are disabled for the whole transition.
            SetState(EState.GoingToMainView);
            onTransitionDone = _onTransitionDone;
            
            if (accelerometerEffect != null)
            {
                accelerometerEffect.enabled = false;
            }
            
            tweenTransform = TweenTransform.Begin(gameObject, _transitionTime, mainPosition);
            tweenTransform.method = UITweener.Method.EaseIn;
            
            // With zero or negative duration, the finish is handled immediately instead of through
            // onFinished.
            if (_transitionTime <= 0)
            {
                OnTweenFinished();
            }
            else
            {
                EventDelegate.Add(tweenTransform.onFinished, OnTweenFinished);
            }
        }
    }

    public void GotoHangarView(float _transitionTime = TRANSITION_DURATION, EventDelegate.Callback _onTransitionDone = null)
    {
        // The hangar view uses the field of view reported by the last loaded ship.
        futureFov = lastShipFov;

        if (state == EState.GoingToHangarView)
        {
            onTransitionDone = _onTransitionDone;
        }
        else if (state == EState.HangarView)
        {
            if (_onTransitionDone != null)
            {
                _onTransitionDone();
            }
        }
        else
        {
            SetState(EState.GoingToHangarView);
            onTransitionDone = _onTransitionDone;
            
            if (accelerometerEffect != null)
            {
                accelerometerEffect.enabled = false;
            }
            
            tweenTransform = TweenTransform.Begin(gameObject, _transitionTime, hangarPosition);
            tweenTransform.method = UITweener.Method.EaseIn;
            
            if (_transitionTime <= 0)
            {
                OnTweenFinished();
            }
            else
            {
                EventDelegate.Add(tweenTransform.onFinished, OnTweenFinished);
            }
        }
    }

    public void GoToEditView(EventDelegate.Callback _onTransitionDone = null)
    {
        futureFov = defaultFov;
        // Disabling the running tween and clearing its onFinished list keeps OnTweenFinished from
        // firing later and overwriting EditView.
        TweenTransform t = GetComponent<TweenTransform>();
        if (t != null)
        {
            t.enabled = false;
            if(t.onFinished != null)
            {
                t.onFinished.Clear();
            }
        }
        
        // Leaving a Going state here re-enables inputs that the interrupted transition had
        // disabled.
        SetState(EState.EditView);
        
        if (accelerometerEffect != null)
        {
            accelerometerEffect.enabled = false;
        }

        // Edit view always opens on the attack slots; a RoomsInventoryCategory event can switch
        // the category afterwards.
        selectedCategory = SlotView.ESlotType.ATTACK;

        StartCoroutine(MoveInCheck());
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.RoomsInventoryCategory:
                RoomsInventoryCategory e = ev as RoomsInventoryCategory;

                // Any category other than ATTACK selects the defense slots.
                if (e.selectedCategory == RoomData.ERoomCategory.ATTACK)
                {
                    selectedCategory = SlotView.ESlotType.ATTACK;
                }
                else
                {
                    selectedCategory = SlotView.ESlotType.DEFENSE;
                }

                break;
            case EventManager.EventName.ShipSlotLoaded:
                ShipSlotLoaded e2 = ev as ShipSlotLoaded;
                    if (e2.sv != null)
                    {
                        lastShipFov = e2.sv.hangarFov;
                        // Elsewhere, the value is only stored until the next GotoHangarView.
                        if (state == EState.GoingToHangarView || state == EState.HangarView)
                        {
                            futureFov = lastShipFov;
                        }
                    }
                break;
        }
    }

    IEnumerator MoveInCheck()
    {
        // Update leaves the camera untouched in edit view until the ship has loaded.
        useCalculated = false;
        
        bool loaded = false;
        while(!loaded)
        {
            loaded = hangarUI.IsLastSelectedShipLoaded();
            // Polls once per frame.
            yield return null;
        }

        useCalculated = true;
    }

    void Update()
    {
        if (state == EState.EditView && useCalculated)
        {
            ShipView sv = hangarUI.shipTemplate.GetComponentInChildren<ShipView>();

            // Averages the positions of the matching slots; for example, slots at (0,0,0) and
            // (2,4,0) give a centre of (1,2,0).
            Vector3 center = Vector3.zero;
            float count = 0;
            foreach (SlotView slot in sv.slots)
            {
                if (slot.slotType == selectedCategory)
                {
                    center += slot.transform.position;
                    count++;
                }
            }
            center = center / count;

            // With editLerpPoint 0.25, the target is a quarter of the way from editPosition toward
            // the centre, then raised or lowered to the centre's height.
            editCalculatedPosition = Vector3.Lerp(editPosition.position, center, editLerpPoint);
            editCalculatedPosition.y = center.y;
            editCalculatedLookAt = center;

            if (selectedCategory == SlotView.ESlotType.ATTACK)
            {
                editCalculatedLookAt -= Vector3.up;
            }
            else
            {
                // The defense view looks three units below the centre and sits one unit lower; the
                // attack view looks one unit below.
                editCalculatedLookAt -= Vector3.up * 3;
                editCalculatedPosition.y -= 1;
            }

            // Lerping by deltaTime closes a fraction of the remaining gap each frame, so movement
            // slows as the camera nears the target.
            transform.position = Vector3.Lerp(transform.position, editCalculatedPosition, Time.deltaTime);

            Quaternion oldRot = transform.rotation;
            // LookAt is used only to compute the target rotation; the next line blends back from
            // the old rotation.
            transform.LookAt(editCalculatedLookAt);
            Quaternion newRot = transform.rotation;

            transform.rotation = Quaternion.Lerp(oldRot, newRot, Time.deltaTime);
        }


        // A factor of 2 times deltaTime covers about 3% of the remaining gap per frame at 60 fps.
        GetComponent<Camera>().fieldOfView = Mathf.Lerp(GetComponent<Camera>().fieldOfView, futureFov, 2 * Time.deltaTime);
    }

    void OnTweenFinished()
    {
        // Only Going states advance; in other states the callback and accelerometer reset still
        // run.
        switch (state)
        {
            case EState.GoingToHangarView:
                SetState(EState.HangarView);
                break;
            case EState.GoingToMainView:
                SetState(EState.MainView);
                break;
        }

        if (onTransitionDone != null)
        {
            onTransitionDone();
            onTransitionDone = null;
        }

        Debug.Log("ON_DONE");

        if (accelerometerEffect != null)
        {
            // The accelerometer sway is re-centred on the pose just reached.
            accelerometerEffect.pivotRotation = transform.rotation;
            accelerometerEffect.pivotPosition = transform.position;
            accelerometerEffect.ResetAccelerometer();
            accelerometerEffect.enabled = true;
        }
    }

    void SetState(EState _value)
    {
        // Leaving a Going state re-enables inputs, but only if entering it had disabled them.
        switch (state)
        {
            case EState.GoingToMainView:
            case EState.GoingToHangarView:
                if(allInputsEnabledBack)
                {
                    UISceneController.Instance.EnableAllInputs();
                }
                break;
        }

        state = _value;

        switch (state)
        {
            case EState.GoingToMainView:
            case EState.GoingToHangarView:
                // Captured before disabling, so a transition that began with inputs already off
                // leaves them off afterwards.
                allInputsEnabledBack = UISceneController.Instance.AreAllInputsEnabled;
                if(allInputsEnabledBack)
                {
                    UISceneController.Instance.DisableAllInputs();
                }
                break;
        }
    }

    public bool IsInTransition()
    {
        return state == EState.GoingToHangarView || state == EState.GoingToMainView;
    }


}
