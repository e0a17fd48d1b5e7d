using UnityEngine;

/// <summary>
/// Base of battle effects that a FightPool reuses: PoolStart when taken from the pool,
/// PoolDestroy when done, which gives the object back to its pool (pool) if it has one.
/// </summary>
public abstract class FightPoolObject : MonoBehaviour
{
	[HideInInspector]
	public FightPool pool;

	public virtual void OnDestroy()
	{
	}

	public abstract void PoolStart();

	public virtual void PoolDestroy()
	{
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

	/// <summary>
	/// Puts the (inactive) object back in its pool for the next Get.
	/// </summary>
	public void ReturnToPool()
	{
		if (pool != null)
		{
			pool.Return(gameObject);
		}
	}
}
