using UnityEngine;

/// <summary>
/// The "missed" cross over a plunder box: Play shows it and pops it from nothing to its size.
/// </summary>
public class CrossAnim : MonoBehaviour
{
	public float duration = 0.3f;

	private Vector3 fullScale = Vector3.one;

	void Awake()
	{
		fullScale = transform.localScale;
	}

	public void Play()
	{
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		TweenScale tween = TweenScale.Begin(gameObject, duration, fullScale);
		tween.from = Vector3.zero;
	}
}
