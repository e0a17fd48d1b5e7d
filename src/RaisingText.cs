using UnityEngine;

/// <summary>
/// A short battle pop-up over a room, drone or missile: a health change, a critical hit, or a
/// shot blocked by the shield or intercepted by a flare. It rises, fades and removes itself.
/// </summary>
public class RaisingText : MonoBehaviour
{
	public enum Mode
	{
		HEALTH_CHANGE,
		CRITICAL_DAMAGE,
		BLOCKED,
		INTERCEPTED
	}

	public UILabel valueLabel;
	/// <summary>
	/// One object per mode, shown when that mode is set (for example a "blocked" label).
	/// </summary>
	public GameObject healthChangeRoot;
	public GameObject criticalRoot;
	public GameObject blockedRoot;
	public GameObject interceptedRoot;
	public Color damageColor = Color.red;
	public Color healColor = Color.green;
	public float lifeTime = 1.2f;
	public float riseSpeed = 40.0f;

	private Mode mode = Mode.HEALTH_CHANGE;
	private float age = 0;

	public void SetMode(Mode _mode)
	{
		mode = _mode;
		SetActive(healthChangeRoot, mode == Mode.HEALTH_CHANGE);
		SetActive(criticalRoot, mode == Mode.CRITICAL_DAMAGE);
		SetActive(blockedRoot, mode == Mode.BLOCKED);
		SetActive(interceptedRoot, mode == Mode.INTERCEPTED);
		if (valueLabel != null)
		{
			valueLabel.gameObject.SetActive(mode == Mode.HEALTH_CHANGE || mode == Mode.CRITICAL_DAMAGE);
		}
	}

	/// <summary>
	/// Shows a signed value: "-12" in the damage colour, "+5" in the heal colour.
	/// </summary>
	public void SetValue(int value)
	{
		if (valueLabel != null)
		{
			valueLabel.text = value > 0 ? "+" + value : value.ToString();
			valueLabel.color = value < 0 ? damageColor : healColor;
		}
	}

	void Update()
	{
		age += Time.deltaTime;
		transform.localPosition += Vector3.up * riseSpeed * Time.deltaTime;
		if (valueLabel != null && lifeTime > 0)
		{
			valueLabel.alpha = Mathf.Clamp01(1.0f - age / lifeTime);
		}
		if (age >= lifeTime)
		{
			Destroy(gameObject);
		}
	}

	private void SetActive(GameObject go, bool active)
	{
		if (go != null)
		{
			go.SetActive(active);
		}
	}
}
