/*
 * Animates one feedback message in two phases: a scale tween lasting a quarter of the duration,
 * then an alpha tween lasting the remaining three quarters. After the fade the object deactivates
 * itself and calls the callback given to Enter. Enter can also parent an item under itemRoot and
 * shift the label and the item so they sit side by side. On clear the item is destroyed or only
 * detached, depending on whether the caller handed over ownership. HasFinishedAnimation is true
 * before the first Enter and after each fade, which lets a pool reuse the instance.
 */
using UnityEngine;

public class MainFeedbackText : MonoBehaviour 
{
	public UILabel		messageLabel;
	public GameObject	itemRoot;

	public bool			HasFinishedAnimation
	{
		get
		{
			return hasFinishedAnimation;
		}
	}

	private float 			duration							= 1.0f;
	/// <summary>
	/// Starts true so that a newly created instance is already seen as free.
	/// </summary>
	private bool 			hasFinishedAnimation				= true;

	private GameObject		item								= null;
	private bool			ownsItem;
	private TweenScale		tweenScale							= null;
	private TweenAlpha		tweenAlpha							= null;
	private UIWidget		widget								= null;
	private Color			originalColor;
	private EventDelegate.Callback onEffectDone					= null; 
	private Transform		thisTransform						= null;
	private Vector3			originalLocalPosition;
	private Camera			thisCamera							= null;

	#region Logic Lifecycle
	private void Awake()
	{
		if(messageLabel != null)
		{
			originalColor = messageLabel.color;
		}
		
		widget = GetComponent<UIWidget>();

		thisTransform = transform;

		// Captured once so that every Enter restarts from the same place, undoing any shift
		// applied for an earlier item.
		originalLocalPosition = thisTransform.localPosition;
	}
	
	private void OnDestroy()
	{
		messageLabel			= null;
		itemRoot				= null;		
		tweenScale				= null;
		tweenAlpha				= null;
		thisTransform			= null;
		thisCamera				= null;
		
		ClearItem();
	}
	#endregion

	public void SetSString(SSString _value)
	{
		if(messageLabel != null)
		{
			messageLabel.ssString = _value;
		}
	}

	public void Enter(SSString _value, GameObject _item, bool _ownsItem, EventDelegate.Callback _onEffectDone, float _duration)
	{


		hasFinishedAnimation 	= false;
		
		duration 				= _duration;
		
		onEffectDone			= _onEffectDone;
		
		if(messageLabel != null)
		{
			messageLabel.ssString = _value;
			
			messageLabel.color = originalColor;
		}
		
		thisTransform.localPosition	= originalLocalPosition;
		
		if(itemRoot != null)
		{
			// Releases any item left from a previous run before taking the new one.
			ClearItem();
			
			item 		= _item;
			ownsItem 	= _ownsItem;
			
			if(item != null)
			{
				NGUITools.SetActiveSelf(item, true);				
				
				Transform itemTransform = _item.transform;
				
				itemTransform.parent = itemRoot.transform;
				
				itemTransform.localScale = Vector3.one;
	
				Vector3 itemPosition = originalLocalPosition;
	
				if(thisCamera == null)
				{
					thisCamera = gameObject.GetComponentInParent<Camera>();
				}

				if(thisCamera != null)
				{
					Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(itemTransform);
				
					// The width comes from projecting the bounds centre and the centre plus the
					// full bounds size through the camera found among this object's parents.
					Vector3 worldMin = bounds.center;
					
					Vector3 screenMin = thisCamera.WorldToScreenPoint(worldMin);
					
					Vector3 worldMax = worldMin + bounds.size;
					
					Vector3 screenMax = thisCamera.WorldToScreenPoint(worldMax);

					float screenWidth = screenMax.x - screenMin.x;

					// The item goes left of the label by half the label width plus half the item
					// width. The whole text moves right by half the item width, offset by
					// itemRoot's own x.
					itemPosition = new Vector3(-messageLabel.width / 2f - screenWidth / 2, 0, 0);
	
					thisTransform.localPosition += new Vector3(-itemRoot.transform.localPosition.x + (screenWidth / 2), 0, 0);
				}

				itemTransform.localPosition = itemPosition;
	
				UIWidget[] widgets = item.GetComponentsInChildren<UIWidget>(true);
				
				if(widgets != null)
				{
					// Each widget of the reparented item is told its parent changed so it
					// refreshes against its new hierarchy.
					foreach(UIWidget widget in widgets)
					{
						widget.ParentHasChanged();
					}
				}
			}
		}

		if(tweenScale == null)
		{			
			tweenScale = GetComponent<TweenScale>();
			
			// The finished handler is hooked only when the tween is first looked up, so reusing
			// the instance does not add it again.
			tweenScale.AddOnFinished(OnEnterDone);
		}
		
		if(tweenScale != null)
		{			
			// With the default 3 s duration the scale phase lasts 0.75 s and the fade that follows
			// lasts 2.25 s.
			tweenScale.duration = (_duration / 4.0f);
			
			tweenScale.tweenFactor = 0;

			tweenScale.PlayForward();
		}
	}
	
	private void OnEnterDone()
	{
		if(tweenScale != null)
		{
			tweenScale.enabled = false;
		}		
		
		Exit();
	}
	
	private void Exit()
	{
		
		if(tweenAlpha == null)
		{			
			tweenAlpha = GetComponent<TweenAlpha>();
			
			tweenAlpha.AddOnFinished(OnExitDone);
		}
		
		if(tweenAlpha != null)
		{		
			tweenAlpha.duration = ((3.0f * duration) / 4.0f);
			
			tweenAlpha.tweenFactor = 0;

			tweenAlpha.PlayForward();
		}
	}
	
	private void OnExitDone()
	{
		// Set before the callback so the controller's RelocateTexts already sees this text as
		// finished and drops it from the stack.
		hasFinishedAnimation = true;
		if(tweenAlpha != null)
		{
			tweenAlpha.enabled = false;
		}		
		
		ClearItem();

		if(widget != null)
		{
			// Restores full opacity after the fade so the next Enter starts visible.
			widget.alpha = 1;
		}				
		
		if(onEffectDone != null)
		{
			onEffectDone();
		
			onEffectDone = null; // Ensure is only called 1 time
		}	

		NGUITools.SetActiveSelf(gameObject, false);
	}
	
	private void ClearItem()
	{
		if(item != null)
		{
			if(ownsItem)
			{
				Destroy(item);
			}
			else
			{
				NGUITools.SetActiveSelf(item, false);
				
				item.transform.parent = null;			
			}
			
			item = null;
		}
	}
}
