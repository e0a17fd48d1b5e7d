// Stand-in for UnityEngine's Random (Unity engine): a seedable generator; it starts from a fixed seed
// so runs and tests repeat.

namespace UnityEngine
{
	public static class Random
	{
		internal const int DefaultSeed = 12345;

		static System.Random generator = new System.Random(DefaultSeed);

		public static void InitState(int newSeed)
		{
			generator = new System.Random(newSeed);
		}

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value
		{
			get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
		}

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>An int in [min, max), the upper end excluded; min when the range is empty.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return generator.Next(min, max);
		}
	}
}
