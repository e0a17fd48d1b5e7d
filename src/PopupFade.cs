using UnityEngine;

/// <summary>
/// Full-screen fade popup; onOpened fires once the fade-in finishes.
/// </summary>
public class PopupFade : Popup {

    // Vars
    public UITexture fade;
    public delegate void OnOpened(Popup _popup);
    public OnOpened onOpened;

    /// <summary>
    /// Called when create an instance of this object
    /// </summary>
    protected override void Awake ()
    {
        // Call base to init popup
        base.Awake();

        // Modal = No backgorund available
        usesBackCurtain = false;
    }

    /// <summary>
    /// Called when user open popup
    /// </summary>
    protected override void Start ()
    {   
        // Get Scene Touch Controller status
        touchControllerEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();

        // Enable scene controller
        UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
    }

    /// <summary>
    /// Open animation
    /// </summary>
    protected override void ExtendedOpen ()
    {
        // Fades from fully transparent to opaque over 0.3 seconds; from is set after Begin so the
        // tween starts at 0.
        TweenAlpha _fade = TweenAlpha.Begin(fade.gameObject, 0.3f, 1f);
        _fade.from = 0;
        _fade.SetOnFinished(OnFadeDone);
    }

    /// <summary>
    /// Call to fade done
    /// </summary>
    void OnFadeDone()
    {
        if (onOpened != null)
            onOpened(this);
    }

    // Public methods
    public void SetColor (Color _color) {
        fade.color = _color;
    }

}
