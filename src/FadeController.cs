using UnityEngine;

/// <summary>
/// Manages the black Fade Sprite displayed in every scene during scene transitions.
/// </summary>
public class FadeController : MonoBehaviour
{
    /// <summary>
    /// StartFadeIn and StartFadeOut tween this object directly, so it has to be assigned before any
    /// fade.
    /// </summary>
    public GameObject fadeSprite; 
    public LoadingWidget loadingWidget;

    private EFadeType currentFadeType;
    private bool needsToStartWithFadeIn = true;
    /// <summary>
    /// int.MinValue means the depth has not been read yet. Without a UIPanel it stays at that
    /// value, and the lookup repeats on each call.
    /// </summary>
    private int panelDepth = int.MinValue;
    private EventDelegate.Callback onTransitionFinished;
    private TweenAlpha tweenAlpha;

    private enum EFadeType
    {
        None,
        In,
        Out
    }

    private void Start()
    {
        // Set NeedsToStartWithFadeIn to false before Start runs to open the scene without the
        // black cover.
        if (NeedsToStartWithFadeIn) {
            StartFadeIn(null);
        }
    }

    public void ResetFade() {
        // Clears state only while a tween is tracked. Otherwise the pending callback is kept.
        if (tweenAlpha != null) {
            tweenAlpha = null;
            onTransitionFinished = null;
            CurrentFadeType = EFadeType.None;
        }
    }

    /// <summary>
    /// Covers the screen without starting the loading sequence or a tween.
    /// </summary>
    public void ShowStillAtPercentage(int _percentage) {
        ShowFadeSprite(false);

        if (loadingWidget != null) {
            loadingWidget.gameObject.SetActive(true);
            loadingWidget.SetStillAtPercentage(_percentage);
        }
    }

    private void ShowFadeSprite(bool _showLoading) {
        if (fadeSprite != null) {
            NGUITools.SetActiveSelf(fadeSprite, true);
        }

        if (_showLoading) {
            ShowLoading();
        }
    }

    private void HideFadeSprite() {
        if (fadeSprite != null) {
            NGUITools.SetActiveSelf(fadeSprite, false);
        }
    }

    public bool NeedsToStartWithFadeIn
    {
        get {
            return needsToStartWithFadeIn;
        }
        set {
            needsToStartWithFadeIn = value;
        }
    }

    /// <summary>
    /// Plays a smooth transition from a cover black color to scene content color.
    /// </summary>
    /// <param name="_onTransitionFinished">Callback to execute when transition finished; it can be 'null'.</param>
    /// <param name="_duration">Duration in seconds of transition.</param>
    public void StartFadeIn(EventDelegate.Callback _onTransitionFinished, float _duration = 1f) {
        onTransitionFinished = _onTransitionFinished;

        CurrentFadeType = EFadeType.In;
        ShowFadeSprite(false);
        tweenAlpha = TweenAlpha.Begin(fadeSprite, _duration, 0f);
        tweenAlpha.onFinished.Clear();
        // One-shot, so the handler is removed after it fires. This matters because the tween
        // component on the sprite is reused by later fades.
        EventDelegate.Add(tweenAlpha.onFinished, delegate {
            OnFadeInDone();
        }, true);
    }

    private void OnFadeInDone()
    {
        // The cover is hidden before the callback runs, so the callback sees the scene uncovered.
        HideFadeSprite();

        EventDelegate.Callback callback = onTransitionFinished;
        onTransitionFinished = null;
        ResetFade();

        if (callback != null) {
            callback();
        }
    }

    /// <summary>
    /// Plays a smooth transition from a normal color to a black cover.
    /// </summary>
    /// <param name="_onTransitionFinished">Callback to execute when transition finished; it can be 'null'.</param>
    /// <param name="_showLoading"><c>true</c> to instanciate loading widget at transition finish, otherwise <c>false</c>.</param>
    /// <param name="_duration">Duration in seconds of transition.</param>
	public void StartFadeOut(EventDelegate.Callback _onTransitionFinished, bool _showLoading = false, float _duration = 1f, float _maxAlpha=1f) {
        onTransitionFinished = _onTransitionFinished;

        CurrentFadeType = EFadeType.Out;
        ShowFadeSprite(_showLoading);
        tweenAlpha = TweenAlpha.Begin(fadeSprite, _duration,_maxAlpha);
        // Forces the fade-out to start from transparent instead of the sprite's current alpha.
        tweenAlpha.from = 0f;
        tweenAlpha.onFinished.Clear();
        EventDelegate.Add(tweenAlpha.onFinished, delegate {
            OnFadeOutDone();
        }, true);
    }

    /// <summary>
    /// The sprite is left showing so the screen stays covered after a fade-out. Hide() removes it.
    /// </summary>
    private void OnFadeOutDone()
    {
        EventDelegate.Callback callback = onTransitionFinished;
        onTransitionFinished = null;
        ResetFade();

        if (callback != null) {
            callback();
        }
    }

    /// <summary>
    /// True only while a fade-out is running, because ResetFade sets the type back to None when it
    /// ends.
    /// </summary>
    public bool IsPlayingFadeOut()
    {
       return CurrentFadeType == EFadeType.Out;
    }

    public void Hide() {
        HideFadeSprite();

        if (loadingWidget != null) {
            loadingWidget.gameObject.SetActive(false);
        }
    }

    private void ShowLoading() {
        if (loadingWidget != null) {
            loadingWidget.gameObject.SetActive(true);
            loadingWidget.StartLoading();
        }
    }

    private EFadeType CurrentFadeType {
        get {
            return currentFadeType;
        }
        set {
            currentFadeType = value;
        }
    }

    public int GetPanelDepth() {  
        if (panelDepth == int.MinValue) {
            UIPanel panel = gameObject.GetComponent<UIPanel>();
            if (panel != null){
                panelDepth = panel.depth;
            }
        }
        return panelDepth;
    }
}
