using UnityEngine;

/// <summary>
/// A pooled particle effect: shown for lifeTime seconds after PoolStart, then given back.
/// </summary>
public class PoolableParticle : FightPoolObject
{
	public float lifeTime = 1.0f;

	private float timeLeft = 0;
	private bool playing = false;

	public override void PoolStart()
	{
		timeLeft = lifeTime;
		playing = true;
	}

	void Update()
	{
		if (!playing)
		{
			return;
		}
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0)
		{
			playing = false;
			PoolDestroy();
		}
	}
}
