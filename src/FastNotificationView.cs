/*
 * One on-screen notification slot driven by FastNotificationsEngine: labels, icon sprite or
 * texture, icon grid, and the engine-owned state, tween and row position.
 */
using UnityEngine;

public class FastNotificationView : MonoBehaviour
{
	#region notification
	public UITexture iconTexture;
	public UISprite iconSprite;
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public UIGrid iconsGrid;
	public GameObject iconPrefab;
	#endregion

	#region weird shit
	[HideInInspector]
	public FastNotificationsEngine.EState state;
	[HideInInspector]
	public TweenPosition tweenPosition;
	[HideInInspector]
	public float y;
	public string originalTexture;
	[HideInInspector]
	public Vector2 originalSpriteSize;
	[HideInInspector]
	public Vector2 originalTextureSize;
	#endregion

	void Awake()
	{
		// Icon sizes from the prefab are recorded once so that each loaded icon can be scaled back
		// to fit them.
		originalSpriteSize		= new Vector2(iconSprite.width, iconSprite.height);
		originalTextureSize		= new Vector2(iconTexture.width, iconTexture.height);
	}

	public void RemoveIconPrefab()
	{
		if(iconPrefab != null)
		{
			DestroyImmediate(iconPrefab);
			iconPrefab = null;
		}
	}
}
