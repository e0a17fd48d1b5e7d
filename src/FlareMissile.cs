/*
 * Moves a pooled flare from a source object toward the midpoint of a missile's path, then rides
 * along with the missile, and finally bursts into an explosion and a sound before going back to
 * its pool. The caller sets the pool and the missile with SetFightPool and SetMissile. PoolStart
 * resets the timer and plays the activation sound. Update moves the flare each frame while both
 * references are set, and Explode clears them and releases the object.
 */
using UnityEngine;

public class FlareMissile : FightPoolObject
{
	// Private
	private Vector3 startPos;
	private Vector3 endPos;
	private float deltaTime  = 0f;
	private float travelTime = 0f;
	public Missile missile  = null;
	private Transform from   = null;
	
	public GameObject explosionPrefab;
	public AudioClip onActivationSound;
	public AudioClip onDestroySound;
	
	// Public
	public long owner = 0;
	
	// Private
	private FightPool fightPool = null;

	public override void OnDestroy()
	{
		missile    = null;
		from       = null;
		
		explosionPrefab   = null;
		onActivationSound = null;
		onDestroySound    = null;
		
		PoolDestroy();
		
		fightPool = null;
	}

	public override void PoolStart()
	{
		// Set the destination
		startPos     = GetComponent<Transform>().position;		
		deltaTime    = 0f;

		if (onActivationSound != null)
		{
			InstanceManager.AudioManager.PlayClipAtPoint(onActivationSound, transform.position, 1f);
		}
	}

	public void SetFightPool(FightPool _fightPool)
	{
		fightPool = _fightPool;
		
	}
	
	public void SetMissile(GameObject _from, Missile _missile)
	{
		missile = _missile;
		// The flare covers its leg in 1/2.5 of the missile's travel time; e.g. a 5 s missile gives
		// the flare 2 s.
		travelTime = missile.travelTime / 2.5f;
		from   = _from.GetComponent<Transform>();
	}

	void Update()
	{
		if (from != null && missile != null)
		{
			deltaTime += Time.deltaTime;
			
			// Once the missile is at least halfway, the flare simply follows it.
			if (missile.GetTravelDelta() >= 0.5f)
			{
				transform.position = missile.transform.position;
			}
			else
			{
				// Vector3.Lerp clamps goal to 0..1, so after travelTime the flare waits at the
				// missile's midpoint; at 1 s of 2 s it sits halfway between the source and that
				// midpoint.
				float goal = deltaTime / travelTime;
				
				// The start is re-read each frame so the flare tracks a moving source.
				this.startPos = from.position;
				this.endPos   = missile.GetMovementPosition(0.5f);
				
				Vector3 bulletNewPosition = Vector3.Lerp(startPos, endPos, goal);
				transform.position = bulletNewPosition;
				transform.LookAt (missile.transform.position);
			}
		}
	}
	
	public override void PoolDestroy()
	{
		// Without a pool the object is destroyed instead of reused.
		gameObject.SetActive(false);
		if (pool != null)
		{
			ReturnToPool();
		}
		else
		{
			Object.Destroy(gameObject);
		}
	}
	
	public void Explode()
	{
		// Children nullameos
		from = null;
		missile = null;
		
		if (explosionPrefab != null)
		{
			// Both pooled and instantiated explosions are placed at the flare.
			if (fightPool != null)
			{
				GameObject explostionObject = fightPool.Get(explosionPrefab);
				explostionObject.transform.position = transform.position;
				explostionObject.transform.rotation = transform.rotation;
				PoolableParticle poolableEplosion = explostionObject.GetComponent<PoolableParticle>();
				if(poolableEplosion != null) poolableEplosion.PoolStart();
			}
			else
			{
				GameObject explostionObject = Instantiate(explosionPrefab, transform.position, 
				                                          transform.rotation) as GameObject;
				if (explostionObject != null)
				{
					// Parenting to the flare's parent keeps the explosion alive after the flare
					// itself is deactivated.
					explostionObject.transform.parent = transform.parent;
				}
			}
		}

		if (onDestroySound != null)
		{
			InstanceManager.AudioManager.PlayClipAtPoint(onDestroySound, transform.position, 1f);
		}

		PoolDestroy ();
	}
	
	
	
	
}
