/*
 * Tracks hit points with a flat armor reduction on each hit, clamps health between 0 and max, and
 * reports each change through an optional callback.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
	public	int 	currentHealth 		= 0;
	public	int 	maxHealth 			= 0;
	public 	int 	armor 				= 0;				// expresed in power to cancell

	/// <summary>
	/// appliedVal is the change actually made to health; val is the amount asked for, taken after
	/// armor for damage. Damage is reported with negative values.
	/// </summary>
	public	delegate void OnHealthChange(int appliedVal, int val);
	public	OnHealthChange	onHealthChange = null;

	public virtual void OnDamage(int damage)
	{
		// For example, armor 3 turns a hit of 10 into 7, while a hit of 2 falls to 0 and returns
		// without calling the callback.
		damage -= armor;
		
		if (damage <= 0)
		{
			damage = 0;
			return;
		}
		
		int appliedDamage = damage;
		
		currentHealth -= damage;
		
		// For example, health 5 and damage 7 give -2, so the applied damage is 7 + (-2) = 5,
		// health becomes 0, and the callback gets (-5, -7).
		if (currentHealth < 0)
		{
			appliedDamage += currentHealth;
			currentHealth = 0;
		}

		// Send event
		if (onHealthChange != null)
			onHealthChange(-appliedDamage, -damage);
	}

	public virtual void OnRepair(int repair)
	{
		int appliedRepair = repair;
		
		currentHealth += repair;
		
		// For example, health 8, max 10 and repair 5 give 13, so the applied repair is 5 - 3 = 2
		// and the callback gets (2, 5).
		if (currentHealth > maxHealth)
		{
			appliedRepair -= currentHealth - maxHealth;
			currentHealth = maxHealth;
		}

		// Send event
		if (onHealthChange != null)
			onHealthChange(appliedRepair, repair);
	}
}
