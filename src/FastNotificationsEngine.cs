/*
 * Queues short on-screen notifications and plays them one at a time through a fixed array of view
 * slots. Launch only adds to a first-in, first-out list. RenderInit must run first to create the
 * slot views, because until then nothing is taken from the queue. RenderUpdate, called every
 * frame, moves each slot through waiting, optional loading, appearing and disappearing. It uses
 * the slide-in tween's enabled flag to tell when each phase has ended, and keeps at least 1.5
 * seconds between launches. Asynchronous icon loads map their request ids back to slots until
 * their callbacks finish the setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class FastNotificationsEngine
{
	private class Notification
	{
		public string titleStr;
		public string bodyStr;
		public string iconId;
		public EIconType iconType;
	}

	#region Attributes
	private List<Notification> notificationsList = new List<Notification>();
	#endregion

	#region Rendering
	/// <summary>
	/// A single slot, so only one notification is visible at a time.
	/// </summary>
	FastNotificationView[] slots = new FastNotificationView[1];
	bool initDone			= false;
	float rightBorder		= 0;
	float width		= 0;
	float height	= 0;
	float renderWidth		= 0;

	/// <summary>
	/// Set when the engine is constructed, so the first notification also waits for the minimum
	/// gap.
	/// </summary>
	float lastNotificationLaunchedTime	= Time.time;
	readonly float MINIMUM_SECONDS_BETWEEN_NOTIFICATIONS = 1.5f;
	/// <summary>
	/// Maps an asset loader request id to the slot waiting for it. Callbacks with unknown ids are
	/// ignored.
	/// </summary>
	Dictionary<int, int> loadingToIndex = new Dictionary<int, int>();
	#endregion

	public enum EState
	{
		WAITTING,
		APPEAR,
		LOADING,
		READABLE,
		DISAPPEAR
	}

	public enum EIconType
	{
		SPRITE,
		RESOURCE_ID_PREFAB,
		RESOURCE_ID_TEXTURE
	}

	public FastNotificationsEngine()
	{
	}

	public void Launch(string titleStr, string bodyStr)
	{
		Notification notification = new Notification();
		notification.titleStr = titleStr;
		notification.bodyStr = bodyStr;

		notificationsList.Add(notification);
	}

	public void Launch(string titleStr, string bodyStr, string iconId, EIconType iconType)
	{
		Notification notification = new Notification();
		notification.titleStr = titleStr;
		notification.bodyStr = bodyStr;
		notification.iconId = iconId;
		notification.iconType = iconType;

		notificationsList.Add(notification);
	}

	private Notification GetAndRemoveNextNotification()
	{
		// Before RenderInit finishes, notifications stay queued.
		if(!initDone)
			return null;

		Notification notification = null;
		if(notificationsList.Count > 0)
		{
			notification = notificationsList[0];
			notificationsList.RemoveAt(0) ;
		}

		return notification;
	}

	public bool IsThereAnyNotificationPending()
	{
		// Pending also covers a slot still loading or animating, not only queued items.
		bool ret = ((notificationsList!= null) && (notificationsList.Count>0));
		if(!ret)
		{
			for(int i=0; i<slots.Length; i++)
			{
				if(slots[i].state != EState.WAITTING)
				{
					ret = true;
					break;
				}
			}
		}
		return ret;
	}

	//--------------------------------------------------------------------------------------
	public void RenderInit(GameObject fastNotificationPrefab, GameObject parentGameObject)
	{
		initDone = false;
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(parentGameObject);
		if(uiRoot == null)
		{
			UIRoot[] uiRoots = NGUITools.FindActive<UIRoot>();
			if(uiRoots.Length > 0)
				uiRoot = uiRoots[0];
		}

		if(uiRoot != null)
		{
			// The screen width in UI units; slots start at half of it, the right edge of a centred
			// root.
			renderWidth = uiRoot.GetPixelSizeAdjustment(Screen.height) * Screen.width;
			rightBorder = renderWidth/2;
			float yPos = 384f;

			for(int i = 0; i < slots.Length; i++)
			{
				GameObject anotification = Object.Instantiate(fastNotificationPrefab) as GameObject;
				if(i==0)
				{
					UIWidget anotificationUIWidget = anotification.GetComponent<UIWidget>();
					if(anotificationUIWidget!=null)
					{
						width = anotificationUIWidget.width;
						height = anotificationUIWidget.height;					
					}
				}

				anotification.transform.parent = parentGameObject.transform;
				anotification.transform.localScale = Vector3.one;
				// Each slot starts off screen at the right border. Slot 0 is at y 384, and each
				// later slot is one prefab height lower.
				anotification.transform.localPosition = new Vector3(rightBorder, yPos, 0);
				anotification.SetActive(false);

				slots[i] = anotification.GetComponent<FastNotificationView>();
				slots[i].y = yPos;
				yPos -= height;
			}
			initDone = true;
		}
	}

	public void RenderUpdate()
	{
		if(!initDone)
			return;

		for(int i = 0; i < slots.Length; i++)
		{
			switch(slots[i].state)
			{
			case EState.WAITTING:
				// During the gap, this slot stays waiting and the queue is left alone.
				if(Time.time - lastNotificationLaunchedTime < MINIMUM_SECONDS_BETWEEN_NOTIFICATIONS)
					break;

				Notification notification = GetAndRemoveNextNotification();
				if(notification!=null)
				{
					slots[i].gameObject.SetActive(true);
					lastNotificationLaunchedTime = Time.time;
					slots[i].titleLabel.text = notification.titleStr;
					slots[i].bodyLabel.text  = notification.bodyStr;

					slots[i].RemoveIconPrefab();

					if(notification.iconId != null)
					{
						if(notification.iconType == EIconType.SPRITE)
						{
							// Slides left by the prefab width over 0.5 s. APPEAR begins as this
							// tween plays.
							slots[i].tweenPosition = TweenPosition.Begin(slots[i].gameObject, 0.5f, new Vector3(rightBorder-width, slots[i].y, 1));
							slots[i].tweenPosition.method = UITweener.Method.EaseOut;
							slots[i].tweenPosition.delay = 0;
							slots[i].iconSprite.gameObject.SetActive(true);
							slots[i].iconTexture.gameObject.SetActive(false);

							// Sprite icon ids have the form atlas path, a colon, then the sprite
							// name. The first part is loaded from Resources.
							string[] att = notification.iconId.Split(':');
							GameObject atlasGO = Resources.Load(att[0]) as GameObject;

							if(atlasGO != null)
							{
								slots[i].iconSprite.enabled = true;
								slots[i].iconSprite.atlas = atlasGO.GetComponent<UIAtlas>();
								slots[i].iconSprite.spriteName = att[1];
								slots[i].iconSprite.MakePixelPerfect();
								MyUtils.OptimizeImageScale( slots[i].iconSprite, slots[i].originalSpriteSize);
							} else
							{
								Debug.Log("Atlas " + att[0] + "not found");
							}

							slots[i].iconsGrid.Reposition();
							slots[i].state = EState.APPEAR;
						}
						else if(notification.iconType == EIconType.RESOURCE_ID_PREFAB)
						{
							slots[i].iconSprite.gameObject.SetActive(false);
							slots[i].iconTexture.gameObject.SetActive(false);

							// The slot stays hidden in place until the callback starts the tween
							// and moves it to APPEAR.
							slots[i].state = EState.LOADING;
							loadingToIndex.Add(InstanceManager.AssetLoader.LoadAsync(notification.iconId, PrefabCallback), i);
						}
						else if(notification.iconType == EIconType.RESOURCE_ID_TEXTURE)
						{
							slots[i].iconSprite.gameObject.SetActive(false);
							slots[i].iconTexture.gameObject.SetActive(true);

							slots[i].state = EState.LOADING;
							loadingToIndex.Add(InstanceManager.AssetLoader.LoadAsync(notification.iconId, TextureCallback), i);
						}
					} else
					{
						slots[i].tweenPosition = TweenPosition.Begin(slots[i].gameObject, 0.5f, new Vector3(rightBorder-width, slots[i].y, 1));
						slots[i].tweenPosition.method = UITweener.Method.EaseOut;
						slots[i].tweenPosition.delay = 0;
						slots[i].iconSprite.gameObject.SetActive(false);
						slots[i].iconTexture.gameObject.SetActive(true);

						// With no icon id, the slot shows the view's default texture.
						MyUtils.LoadTexture(slots[i].originalTexture, slots[i].iconTexture);
						if(slots[i].iconTexture.mainTexture != null)
						{
							slots[i].iconTexture.MakePixelPerfect();
							MyUtils.OptimizeImageScale( slots[i].iconTexture, slots[i].originalTextureSize);
						}

						slots[i].iconsGrid.Reposition();
						slots[i].state = EState.APPEAR;
					}
				}

				break;
			case EState.APPEAR:
				// The forward tween disables itself when finished. Its reverse then runs after a 2
				// s delay, so a notification stays readable about 2 s.
				if(!slots[i].tweenPosition.enabled)
				{
					slots[i].tweenPosition.delay = 2;
					slots[i].tweenPosition.PlayReverse();
					slots[i].state = EState.DISAPPEAR;
				}
				break;
			case EState.DISAPPEAR:
				// When the reverse tween ends, the slot is hidden and free for the next
				// notification.
				if(!slots[i].tweenPosition.enabled)
				{
					slots[i].tweenPosition = null;
					slots[i].state = EState.WAITTING;
					slots[i].gameObject.SetActive(false);
				}
				break;
			}
		}
	}

	private void PrefabCallback(Object resource, int id)
	{
		if(loadingToIndex.ContainsKey(id))
		{
			int i = loadingToIndex[id];
			slots[i].tweenPosition = TweenPosition.Begin(slots[i].gameObject, 0.5f, new Vector3(rightBorder-width, slots[i].y, 1));
			slots[i].tweenPosition.method = UITweener.Method.EaseOut;
			slots[i].tweenPosition.delay = 0;

			loadingToIndex.Remove(id);
			UITexture placeholder = slots[i].iconTexture;
			GameObject prefab = resource as GameObject;
			if(prefab!=null)
			{
				GameObject child = NGUITools.AddChild( placeholder.transform.parent.gameObject, prefab);
				child.transform.localPosition = Vector3.zero;

				Rect containerRect = MyUtils.GetContainerRect(child, false);
				// Scales by the dimension that overflows the placeholder more; for example a
				// 200×100 prefab in a 100×100 placeholder gives dx 100 and dy 0, so the scale is
				// 100/200 = 0.5.
				float dx = containerRect.width-placeholder.width;
				float dy = containerRect.height-placeholder.height;
				float scale = 1;
				if(dx>dy)
				{
					scale = placeholder.width/containerRect.width;
				} else
				{
					scale = placeholder.height/containerRect.height;
				}
				// A zero-sized container gives an infinite ratio, which falls back to a scale of
				// 1.
				if(Mathf.Abs(scale) == Mathf.Infinity)
				{
					scale = 1;
				}
				child.transform.localScale = Vector3.one * scale;

				// Places the icon's widgets relative to the placeholder's depth.
				MyUtils.AddDepth(child, placeholder.depth, true);

				slots[i].iconPrefab = child;
				prefab = null;

				slots[i].iconsGrid.Reposition();
				slots[i].state = EState.APPEAR;
			} else
			{
				// A failed prefab load sends the slot straight back to waiting, skipping its
				// animation.
				slots[i].state = EState.WAITTING;
			}
		}
	}

	private void TextureCallback(Object resource, int id)
	{
		if(loadingToIndex.ContainsKey(id))
		{
			int i = loadingToIndex[id];
			slots[i].tweenPosition = TweenPosition.Begin(slots[i].gameObject, 0.5f, new Vector3(rightBorder-width, slots[i].y, 1));
			slots[i].tweenPosition.method = UITweener.Method.EaseOut;
			slots[i].tweenPosition.delay = 0;

			loadingToIndex.Remove(id);
			Texture2D texture = resource as Texture2D;
			if(texture != null)
			{
				slots[i].iconTexture.mainTexture = texture;
			}

			// If the load failed, whatever texture was already set is kept and still shown.
			if(slots[i].iconTexture.mainTexture != null)
			{
				slots[i].iconTexture.MakePixelPerfect();
				MyUtils.OptimizeImageScale( slots[i].iconTexture, slots[i].originalTextureSize);
			}
			slots[i].iconsGrid.Reposition();
			slots[i].state = EState.APPEAR;
		}
	}
}
