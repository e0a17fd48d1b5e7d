/*
 * Gives a UILabel a text glitch effect. At start it builds labelsCount hidden child copies that
 * draw one depth below the source. It then alternates between a waiting phase and a glitching
 * phase of random length. While glitching, a random number of the copies appear with random
 * colours and position offsets. Each frame the copies take the source label's text and width
 * whenever the text changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Glitch : MonoBehaviour
{
	public float maxTimeInterval = 0.2f;
	public float minTimeInverval = 0.05f;
	public int labelsCount = 3;
	public Vector2 glitchPositionOffset = new Vector2(5f, 5f);
	
	/// <summary>
	/// The state starts at Waiting, the enum's first value, so the first glitch begins after 0.5
	/// seconds.
	/// </summary>
	float glitchInterval = 0.5f;
	float glitchIntervalTimer = 0f;
	EGlitchStates glitchState;
	
	UILabel currentLabel;
	string currentText;
	List<UILabel> objectsList = new List<UILabel>();
	
	enum EGlitchStates
	{
		Waiting,
		Glitching
	}
	
	void Start()
	{
		currentLabel = GetComponent<UILabel>();
		
		for (int i=0; i<labelsCount; i++) {
			GameObject go = new GameObject();
			UILabel label = go.AddComponent<UILabel>();
			MyUtils.CopyComponent(currentLabel, label);
			label.transform.parent = transform;
			label.transform.localScale = Vector3.one;
			label.enabled = false;
			// Copies drop any shadow or outline effect copied from the source.
			label.effectStyle = UILabel.Effect.None;
			label.depth = currentLabel.depth-1;
			objectsList.Add(label);
		}
		
		currentText = currentLabel.text;
	}

	void Update()
	{
		if (currentText != currentLabel.text)
		{
			currentText = currentLabel.text;
			foreach (UILabel label in objectsList) {
				label.text = currentText;
				label.width = currentLabel.width;
			}
		}
		
		glitchIntervalTimer += Time.deltaTime;
		switch(glitchState)
		{
		case EGlitchStates.Waiting:
			if (glitchIntervalTimer >= glitchInterval)
			{
				ChangeState(EGlitchStates.Glitching);
			}
			break;
			
		case EGlitchStates.Glitching:
			if (glitchIntervalTimer >= glitchInterval)
			{
				ChangeState(EGlitchStates.Waiting);
			}
			break;
		}
	}
	
	void ChangeState(EGlitchStates newState)
	{
		glitchState = newState;
		glitchIntervalTimer = 0;
		
		switch (glitchState)
		{
		case EGlitchStates.Waiting:
			foreach (UILabel label in objectsList) {
				label.enabled = false;
			}
			
			// Waiting lasts between minTimeInverval and maxTimeInterval, 0.05 to 0.2 seconds by
			// default.
			glitchInterval = Random.Range(minTimeInverval, maxTimeInterval);
			break;
			
		case EGlitchStates.Glitching:
			// The integer Random.Range excludes its upper bound, so with 3 labels num is 1, 2 or
			// 3. Copies are taken from index 0, so lower-index copies appear more often.
			int num = Random.Range(1, labelsCount+1);
			Vector3 posOffset = new Vector3();
			// The glitch phase always lasts 0.1 to 0.5 seconds, whatever the interval fields hold.
			glitchInterval = Random.Range(0.1f, 0.5f);
			
			for (int i=0; i<num; i++) {
				UILabel label = objectsList[i];
				label.enabled = true;
				
				Color color = new Color();
				color.r = Random.Range(0f, 1f);
				color.g = Random.Range(0f, 1f);
				color.b = Random.Range(0f, 1f);
				color.a = Random.Range(0.1f, 0.9f);
				label.color = color;
				
				// The offset is relative to the source label and random on each axis, within ±5
				// units by default. Copies not picked this round stay disabled from the last
				// Waiting phase.
				posOffset.x = Random.Range(-glitchPositionOffset.x, glitchPositionOffset.x);
				posOffset.y = Random.Range(-glitchPositionOffset.y, glitchPositionOffset.y);
				label.transform.localPosition = posOffset;
			}
			
			break;
		}
	}
}
