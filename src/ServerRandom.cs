/// <summary>
/// Seeded random stream whose whole state is its current seed, so a copy started from
/// getCurrentSeed() draws exactly the same values as the original.
/// </summary>
public class ServerRandom
{
	private const ulong MULTIPLIER = 6364136223846793005UL;
	private const ulong INCREMENT = 1442695040888963407UL;

	private ulong seed = 0;

	public void setSeed(long _seed)
	{
		seed = (ulong)_seed;
	}

	public long getCurrentSeed()
	{
		return (long)seed;
	}

	/// <summary>
	/// Advances the stream one step and returns a value in [0, 1), taken from the top 24 bits.
	/// </summary>
	public float random()
	{
		seed = seed * MULTIPLIER + INCREMENT;
		return (float)(seed >> 40) / 16777216.0f;
	}
}
