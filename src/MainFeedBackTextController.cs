/*
 * Shows short feedback messages, optionally with an item, by pooling MainFeedbackText instances
 * created from a Resources prefab under this object. ShowMainFeedBackText takes a finished
 * instance from the pool or creates one, activates it, and adds it to the active list. It starts
 * the instance's animation with RelocateTexts as the completion callback. RelocateTexts therefore
 * runs both when a text is added and when one finishes, dropping finished texts and restacking the
 * rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainFeedBackTextController : MonoBehaviour
{
	const float MAIN_FEEDBACK_TEXT_TIME				= 3.0f;

	/// <summary>
	/// Every instance created so far; finished ones are reused here instead of being destroyed.
	/// </summary>
	List<MainFeedbackText> mainFeedBackTextlist 	= null;
	/// <summary>
	/// Texts still animating, in the order they were shown, which is also their top-to-bottom
	/// stacking order.
	/// </summary>
	List<MainFeedbackText> activeTexts 				= null;

	public void ShowMainFeedBackText(SSString _value, GameObject item = null, bool _ownsItem = false, float _duration = MAIN_FEEDBACK_TEXT_TIME)
	{
		MainFeedbackText mainFeedBackText = GetMainFeedBackText();

		if(mainFeedBackText != null)
		{
			NGUITools.SetActiveSelf(mainFeedBackText.gameObject, true);

			mainFeedBackText.Enter(_value, item, _ownsItem, RelocateTexts, _duration);

			if(activeTexts == null)
			{
				activeTexts = new List<MainFeedbackText>();
			}

			activeTexts.Add(mainFeedBackText);

			RelocateTexts();
		}
	}

	private MainFeedbackText CreateMainFeedBackText()
	{
		GameObject prefab = Resources.Load("Prefabs/UI/Battle/MainFeedBackText") as GameObject;

		if(prefab != null)
		{
			GameObject child = NGUITools.AddChild(gameObject, prefab);

			return child.GetComponentInChildren<MainFeedbackText>();
		}

		return null;
	}

	private MainFeedbackText GetMainFeedBackText()
	{
		if(mainFeedBackTextlist == null)
		{
			mainFeedBackTextlist = new List<MainFeedbackText>();
		}

		MainFeedbackText mainFeedBackText = null;

		// Keeps the last finished instance in the list, not the first; a fresh instance counts as
		// finished until its Enter is called.
		foreach(MainFeedbackText item in mainFeedBackTextlist)
		{
			if(item.HasFinishedAnimation)
			{
				mainFeedBackText = item;
			}
		}

		if(mainFeedBackText == null)
		{			
			mainFeedBackText = CreateMainFeedBackText();

			mainFeedBackTextlist.Add(mainFeedBackText);
		}

		return mainFeedBackText;
	}

	private void RelocateTexts()
	{

		foreach(MainFeedbackText mainFeedBackText in mainFeedBackTextlist)
		{
			if(mainFeedBackText.HasFinishedAnimation)
			{
				activeTexts.Remove(mainFeedBackText);
			}
		}

		// Stacks the texts centred on this object's origin: with heights 40 and 60 the total is
		// 100, so the first goes at y = 50 and the second at y = 50 - 40 = 10.
		if(activeTexts.Count > 0)
		{
			float totalHeight 		= 0;
			
			Bounds bounds;
			
			foreach(MainFeedbackText mainFeedBackText in activeTexts)
			{			
				bounds = NGUIMath.CalculateRelativeWidgetBounds(mainFeedBackText.transform);
				
				totalHeight += bounds.size.y;
			}
			
			float totalHeightOver2 = totalHeight / 2;
			
			Vector3 localPos = Vector3.up * totalHeightOver2;
			
			foreach(MainFeedbackText mainFeedBackText in activeTexts)
			{			
				mainFeedBackText.transform.localPosition = localPos;
				
				bounds = NGUIMath.CalculateRelativeWidgetBounds(mainFeedBackText.transform);
				
				localPos.y -= bounds.size.y;
			}
		}
	}

	private void OnDestroy()
	{
		activeTexts = null;
		
		mainFeedBackTextlist = null;
	}
}
