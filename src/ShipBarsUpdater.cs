/*
 * Each frame it first animates whichever tutorial pulses are on, then, once SetShip has given it a
 * model, writes every bar's fill and label from that model. Clear unbinds the model and stops both
 * pulses, leaving the bars as last written. Unassigned UI references are skipped.
 */
using UnityEngine;

/// <summary>
/// The battle HUD bars of one ship: hull, energy, shield and flares, refreshed every frame from
/// the ship's model, with the pulses the tutorial uses to point at the energy and shield bars.
/// </summary>
public class ShipBarsUpdater : MonoBehaviour
{
	/// <summary>
	/// Health bar colours: c1 when whole, c2 when empty.
	/// </summary>
	public static Color c1 = new Color(77.0f / 255.0f, 243.0f / 255.0f, 155.0f / 255.0f);
	public static Color c2 = Color.red;

	private const float PULSE_SPEED = 6.0f;
	private const float PULSE_SCALE = 0.15f;

	public UISprite hpBar;
	public UISprite energyBar;
	public UISprite shieldBar;
	public UISprite flaresBar;
	public UILabel hpLabel;
	public UILabel energyLabel;
	public UILabel shieldLabel;
	public UILabel flaresLabel;
	public GameObject shieldSection;
	public Transform energyTutorialFocusAnchor;

	private ShipModel ship = null;
	private bool energyPulse = false;
	private bool shieldPulse = false;
	private float pulseTime = 0;

	public void SetShip(ShipModel _ship)
	{
		ship = _ship;
	}

	public void Clear()
	{
		ship = null;
		StopEnergyPulse();
		StopShieldPulse();
	}

	public void StartEnergyPulse()
	{
		energyPulse = true;
	}

	/// <summary>
	/// Update only writes the scale while a pulse is on, so stopping has to restore the normal size
	/// here or the bar would stay enlarged.
	/// </summary>
	public void StopEnergyPulse()
	{
		energyPulse = false;
		if (energyBar != null)
		{
			energyBar.transform.localScale = Vector3.one;
		}
	}

	public void StartShieldPulse()
	{
		shieldPulse = true;
	}

	public void StopShieldPulse()
	{
		shieldPulse = false;
		if (shieldSection != null)
		{
			shieldSection.transform.localScale = Vector3.one;
		}
	}

	void Update()
	{
		if (energyPulse || shieldPulse)
		{
			pulseTime += Time.deltaTime;
			// The scale runs from 1 to 1.15 and back every pi/6 ≈ 0.52 s. Both pulses share one
			// clock, so they move in step.
			float scale = 1.0f + PULSE_SCALE * Mathf.Abs(Mathf.Sin(pulseTime * PULSE_SPEED));
			if (energyPulse && energyBar != null)
			{
				energyBar.transform.localScale = Vector3.one * scale;
			}
			if (shieldPulse && shieldSection != null)
			{
				shieldSection.transform.localScale = Vector3.one * scale;
			}
		}

		if (ship == null)
		{
			return;
		}
		// A maxHP of 0 shows an empty bar instead of dividing by zero. Half HP, for example, fills
		// 0.5 and colours the bar halfway from red to c1.
		float hp = ship.maxHP > 0 ? Mathf.Clamp01((float)ship.currentHP / ship.maxHP) : 0;
		SetBar(hpBar, hpLabel, hp, ship.currentHP.ToString());
		if (hpBar != null)
		{
			hpBar.color = Color.Lerp(c2, c1, hp);
		}
		float energy = ship.maxEnergy > 0 ? Mathf.Clamp01(ship.currentEnergy / ship.maxEnergy) : 0;
		// The label floors the energy, so 7.9 shows as 7 while the bar uses the exact fraction.
		SetBar(energyBar, energyLabel, energy, Mathf.FloorToInt(ship.currentEnergy).ToString());
		int maxShield = ship.GetMaxShield();
		SetBar(shieldBar, shieldLabel, maxShield > 0 ? Mathf.Clamp01((float)ship.currentShield / maxShield) : 0, ship.currentShield.ToString());
		int maxFlares = ship.GetMaxFlares();
		SetBar(flaresBar, flaresLabel, maxFlares > 0 ? Mathf.Clamp01((float)ship.currentFlares / maxFlares) : 0, ship.currentFlares.ToString());
	}

	private void SetBar(UISprite bar, UILabel label, float fill, string text)
	{
		if (bar != null)
		{
			bar.fillAmount = fill;
		}
		if (label != null)
		{
			label.text = text;
		}
	}
}
