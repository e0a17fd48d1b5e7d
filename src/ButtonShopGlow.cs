/*
 * Plays a recurring glow over a button by copying a sprite. After timeToGlow seconds, the copy is
 * shown and tweened from full alpha at 0.95 scale to zero alpha at 1.2 scale. It is then hidden,
 * and the wait starts again.
 */
using UnityEngine;

public class ButtonShopGlow : MonoBehaviour 
{

	public float timeToGlow = 5f;
	public float tweenDuration = 1f;
	
	public GameObject originalSprite;

	float timer;
	GameObject glowSprite;
	
	bool initialized = false;
	
	TweenAlpha tweenAlpha;
	TweenScale tweenScale;
	
	bool tweenPlaying = false;
	
	void Start () 
	{
		// With no originalSprite, initialized stays false and Update does nothing.
		if (originalSprite != null)
		{
			glowSprite = NGUITools.AddChild(gameObject, originalSprite);
		
			tweenAlpha = TweenAlpha.Begin(glowSprite, tweenDuration, 0f);
			tweenAlpha.from = 1;
			
			Vector3 scale = new Vector3(1.2f,1.2f,0f);
			
			tweenScale = TweenScale.Begin(glowSprite, tweenDuration, scale);
			tweenScale.from = new Vector3(0.95f, 0.95f,0);
			
			// Only the scale tween signals the end of a cycle, since both tweens share
			// tweenDuration.
			tweenScale.AddOnFinished (new EventDelegate.Callback(OnFinishTween));	
			
			glowSprite.transform.Rotate(new Vector3(0,0,-180));
			
			glowSprite.SetActive(false);
			
			initialized = true;
		}
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (initialized && !tweenPlaying)
		{
			// The timer only advances between glows, so each wait starts after the previous glow
			// has finished.
			timer += Time.deltaTime;
		
			if (timer > timeToGlow)
			{
				glowSprite.SetActive(true);
				
				tweenAlpha.ResetToBeginning();
				tweenScale.ResetToBeginning();
				
				tweenScale.PlayForward();
				tweenAlpha.PlayForward();
				
				tweenPlaying = true;
			}
		}
	}
	
	void OnFinishTween()
	{
		glowSprite.SetActive(false);
		
		timer = 0f;
		tweenPlaying = false;
	}
}
