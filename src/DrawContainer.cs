/*
 * Returns this object's rectangle as computed by MyUtils.GetContainerRect, with its second
 * argument set to true.
 */
using UnityEngine;

public class DrawContainer : MonoBehaviour {
	
	public Rect GetRect()
	{
		return MyUtils.GetContainerRect( this.gameObject, true );
	}
}
