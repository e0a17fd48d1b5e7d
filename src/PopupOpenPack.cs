/*
 * Plays the pack-opening animation after a shop purchase. When the popup's open animation ends,
 * LoadAnim loads the box prefab named by the bought item's "assetName" and adds it under root. It
 * also adds a hidden finger hint. The player opens the box with the back button or by dragging;
 * OpenPack starts the Animator and stops the hint. Update closes the popup once
 * ShopOpenBoxController reports the animation finished. Until then, it loops the finger hint
 * through a small state machine.
 */
using UnityEngine;

public class PopupOpenPack : Popup
{
	Animator animator;
    GameObject openAnimation;
    ShopOpenBoxController boxController;

    /// <summary>
    /// Seconds the hint waits before replaying; fingerWaitEnd is the pause right after a swipe.
    /// </summary>
    public float fingerWaitStart = 1.5f;
    public float fingerWaitEnd = 1.0f;
    
    private float fingerTimer;
    /// <summary>
    /// Hint state: 0 to 5 step through the loop, and -1 means stopped.
    /// </summary>
    private int fingerState;
    private bool fingerAnimFinished;
    private GameObject fingerGO;

    private string itemBought = "marichochi";
    /// <summary>
    /// True until the box has been opened; the back button uses it to choose between opening and
    /// finishing.
    /// </summary>
    bool hasToOpen = true;

    Vector3 mousePosition = Vector3.zero;

    public void SetAnimation(string _itemBought)
    {
        itemBought = _itemBought;
    }

    void LoadAnim()
    {
        // Without an item id nothing is loaded, so animator and boxController stay null.
        if (string.IsNullOrEmpty(itemBought) == false)
        {
            DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
            if (item != null)
            {
                // Used when the item definition has no assetName entry.
                string assetName = "pack_destroyer_box_002";
                if (item.Has("assetName"))
                {
                    assetName = item.Get("assetName");
                }
                GameObject boxPrefab = Resources.Load("Prefabs/Shop_pack_destroyer_2d/" + assetName) as GameObject;
                openAnimation = NGUITools.AddChild(root, boxPrefab);
                openAnimation.transform.localScale = Vector3.one * 105;
                openAnimation.transform.localPosition = Vector3.zero;
                animator = openAnimation.GetComponent<Animator>();
                boxController = openAnimation.GetComponent<ShopOpenBoxController>();

                //correcting depths
                SpriteRenderer[] sprites = openAnimation.GetComponentsInChildren<SpriteRenderer>();
                foreach (var s in sprites)
                {
                    s.sortingOrder += 10;
                }
                SortingLayer2D[] sorting = openAnimation.GetComponentsInChildren<SortingLayer2D>();
                foreach(var scom in sorting)
                {
                    scom.orderInLayer += 10;
                }

                GameObject fingerObject = Resources.Load("Prefabs/Shop_pack_destroyer_2d/pack_destroyer_box_finger") as GameObject;
                if (fingerObject != null)
                {
                    // Parented to the box so it moves with it; it stays inactive until state 2 of
                    // the hint loop.
                    fingerGO = NGUITools.AddChild(openAnimation, fingerObject);
                    fingerGO.SetActive(false);
                }
            }
        }
    }

    public override void OnDestroy()
    {
        animator = null;
        openAnimation = null;

        base.OnDestroy();
    }

    /// <summary>
    /// The box is created only after the popup's own open animation, so the two never play
    /// together.
    /// </summary>
    protected override void OnOpenAnimationDone()
    {
        base.OnOpenAnimationDone();
        LoadAnim();
    }

	public override void OnBackPressed ()
	{
        // The first back press opens the box. A later one plays the explosion, opens the box at
        // once and then runs the normal back handling.
        if (hasToOpen == true)
        {
            OpenPack();
        }
        else
        {
		    ShopOpenBoxController sc = animator.GetComponent<ShopOpenBoxController>();
		    if(sc != null)
		    {
			    sc.ShowExplosion();
			    sc.OpenBox();
		    }
        
            base.OnBackPressed();
        }
	}

    void OpenPack()
    {
        animator.SetBool("BoxTouched", true);
        if (fingerGO != null)
        {
            // Setting state -1 and clearing fingerGO stops the hint loop in Update for good.
            fingerState = -1;
            fingerGO.SetActive(false);
            fingerGO = null;
        }
        hasToOpen = false;
    }

    public void OnDragEnter()
    {
        mousePosition = MyUtils.GetMousePosition();
    }

    /// <summary>
    /// Opens the box when the pointer leaves with a lower y than at drag start; the animator check
    /// means nothing happens before the box is loaded.
    /// </summary>
    public void OnDragOut()
    {
        if (MyUtils.GetMousePosition().y < mousePosition.y && animator != null)
        {
            OpenPack();
        }
    }

    protected override void Update()
    {
        base.Update();
        if(boxController != null && boxController.animationFinished)
        {
            // New-item markers are cleared before closing.
            InstanceManager.ShopManager.exclamationMark.ResetNewItemsList();
            Close(true);
        }

        if (fingerGO != null)
        {
            fingerTimer += Time.deltaTime;

            TweenPosition tween = fingerGO.GetComponent<TweenPosition>();
            if (tween != null)
            {
                // Loop: 0 resets the timer. 1 waits 2 s. 2 shows the finger at tween.from with a
                // fixed tilt and plays the swipe. 3 waits for OnFingerAnimFinised. 4 waits
                // fingerWaitEnd and rewinds the tween. 5 waits fingerWaitStart and goes back to 2.
                // With the defaults, a swipe repeats about 2.5 s after the last one ends, plus the
                // swipe's own length.
                switch (fingerState)
                {
                    case -1:
                        break;
                    case 0:
                        fingerTimer = 0;
                        ++fingerState;
                        break;
                    case 1:
                        if (fingerTimer > 2f)
                        {
                            fingerTimer = 0;
                            ++fingerState;
                        }
                        break;
                    case 2:
                        fingerGO.transform.localPosition = tween.from;
                        fingerGO.transform.localRotation = new Quaternion(0f, 0f, 0.4f, 0.9f);
                        fingerGO.SetActive(true);
                        fingerAnimFinished = false;
                        tween.SetOnFinished(OnFingerAnimFinised);
                        tween.PlayForward();
                        ++fingerState;
                        break;
                    case 3:
                        if (fingerAnimFinished)
                        {
                            fingerTimer = 0;
                            ++fingerState;
                        }
                        break;
                    case 4:
                        if (fingerTimer > fingerWaitEnd)
                        {
                            tween.ResetToBeginning();
                            fingerTimer = 0;
                            ++fingerState;
                        }
                        break;
                    case 5:
                        if (fingerTimer > fingerWaitStart)
                        {
                            fingerTimer = 0;
                            fingerState = 2;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    private void OnFingerAnimFinised()
    {
        fingerAnimFinished = true;
    }
}
