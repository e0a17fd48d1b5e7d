using UnityEngine;

/// <summary>
/// Base popup: hidden at scale zero until Open, plays a scale and alpha open tween, blocks the
/// scene touch controller while shown and dispatches a PopupClosed event on close.
/// </summary>
public class Popup : MonoBehaviour
{
    public enum ECreationMode
    {
        Instantiated,
        InScene,
    }

    public delegate void OnClosed(Popup _popup);
    public const float DEFAULT_ANIM_DURATION = 0.2f;
    private static PopupEvent onClosedEvent = null;    

    public readonly Vector3 TOP_SCALE = new Vector3(5, 5, 5);

    // We need this three properties to avoid repeating the same logic in child popups currently using left in-game popups and new instantiated popups
    protected bool m_bCanBeClosedWIthBackButton = true;
    private ECreationMode creationMode = ECreationMode.InScene;
    protected GameObject root;
    protected int minDepth = 7;
    protected bool touchControllerEnabled;
    protected bool closed;
    protected bool executeOpenAnimation;
    private bool showOnTheTopOfEverything = false;
    protected bool usesBackCurtain = true;

    public OnClosed onClosed;

    protected virtual void Awake()
    {
        // Looks for a child named "root", then "Root", else uses the popup itself.
        Transform t = transform.FindChild("root");
        if (t != null)
            this.root = t.gameObject;
        else
        {
            t = transform.FindChild("Root");
            if (t != null)
                this.root = t.gameObject;
            else
                this.root = this.gameObject;
        }
        //Popup is hidden at start
        transform.localScale = Vector3.zero;
        // Disabled so Update does not run the open animation until Open is called.
        enabled = false;
    }

    public int GetMinDepth()
    {
        return minDepth;
    }

    protected virtual void Start()
    {
        BlockTouchController();
    }

    protected void BlockTouchController()
    {
        touchControllerEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
        UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
    }

    public bool ShowOnTheTopOfEverything
    {
        set
        {
            showOnTheTopOfEverything = value;
        }
        get
        {
            return showOnTheTopOfEverything;
        }
    }

    public void SetParent(GameObject _parent)
    {
        NGUITools.SetParentToChild(_parent, gameObject);
    }

    /// <summary>
    /// A popup destroyed without closing still runs the close callbacks and event.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (!closed)
        {
            if (enabled && UISceneController.Instance != null)
                UISceneController.Instance.SetSceneTouchControllerIsEnabled(touchControllerEnabled);
            OnCloseAnimationDone();
        }
    }

    public void SetCreationMode(ECreationMode _value)
    {
        creationMode = _value;
    }

    public ECreationMode GetCreationMode()
    {
        return creationMode;
    }

    /// <summary>
    /// The scale is reset to zero so the popup stays hidden until Update starts the tween on the
    /// next frame.
    /// </summary>
    public virtual void Open()
    {
        executeOpenAnimation = true;

        // Start only runs once, so a popup opened again after closing blocks the touch controller here.
        if (closed)
        {
            BlockTouchController();
            closed = false;
        }

        // This shit is here fo one reason, all popups start with localScale of Vector3.one, and are constructed in Builder, this is shit r got to change, because popups are ''heavy'' to construct.
        // THis doesn't affect hidden popups because as they are open they set to true.
        transform.localScale = Vector3.zero;
        enabled = true;       
    }

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    protected virtual void Update()
    {
        if (this.executeOpenAnimation)
        {
            this.PlayOpenAnimation();
            this.ExtendedOpen();
            this.executeOpenAnimation = false;
        }
    }

    protected virtual void ExtendedOpen()
    {
    }

    protected virtual UITweener PlayOpenAnimation()
    {
        // Starts at five times size and shrinks to normal while fading in.
        transform.localScale = TOP_SCALE;
        TweenScale.Begin(gameObject, DEFAULT_ANIM_DURATION, new Vector3(1, 1, 1));
        TweenAlpha tween = TweenAlpha.Begin(gameObject, DEFAULT_ANIM_DURATION, 1.0f);
        tween.from = 0.0f;
        tween.SetOnFinished(OnOpenAnimationDone);
        return tween;
    }

    public bool IsClosed()
    {
        return closed;
    }

    public void Close(bool _immediately=false)
    {
        // Restores the touch controller state saved when the popup started.
        if (UISceneController.Instance != null)
            UISceneController.Instance.SetSceneTouchControllerIsEnabled(touchControllerEnabled);

        executeOpenAnimation = false;
        if (_immediately)
        {
            OnCloseAnimationDone();
        }
        else
        {
            PlayCloseAnimation();
        }
        ExtendedClose();
    }

    public virtual void OnBackPressed()
    {
        if(m_bCanBeClosedWIthBackButton)
            Close();
    }

    protected virtual void ExtendedClose()
    {
    }

    protected virtual void PlayCloseAnimation()
    {
        TweenScale tweenScale = GetComponent<TweenScale>();
        if (tweenScale != null)
            tweenScale.PlayReverse();

        TweenAlpha tween = GetComponent<TweenAlpha>();
        if (tween != null)
        {
            tween.SetOnFinished(OnCloseAnimationDone);
            tween.PlayReverse();
        } else
            Close(true);
    }

    protected virtual void OnOpenAnimationDone()
    {
        UIAnchor[] anchors = gameObject.GetComponentsInChildren<UIAnchor>();
        foreach(UIAnchor anchor in anchors)
        {
            anchor.Repostion();
        }
    }

    protected virtual void OnCloseAnimationDone()
    {
        // Callback
        if (onClosed != null)
            onClosed(this);

        // We dispatch a global event of Popup Closed
        if (onClosedEvent == null)
            onClosedEvent = new PopupEvent();

        onClosedEvent.type = EventManager.EventName.PopupClosed;
        onClosedEvent.popup = this;

        if (EventManager.Instance != null)
            EventManager.Instance.DispatchEvent(onClosedEvent);

        // We set the popup as closed so we know that the OnDestroy is not unexpected
        closed = true;
    }

    public bool UsesBackCurtain()
    {
        return usesBackCurtain;
    }

    public void SetUsesBackCurtain(bool _useBackCurtain)
    {
        usesBackCurtain = _useBackCurtain;
    }
}
