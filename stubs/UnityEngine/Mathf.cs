// Stand-in for UnityEngine's Mathf (Unity engine): float maths helpers.

namespace UnityEngine
{
	using System;

	public static class Mathf
	{
		public const float PI = 3.14159274f;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Min(params float[] values)
		{
			if (values.Length == 0)
				return 0f;
			float r = values[0];
			for (int i = 1; i < values.Length; i++)
				r = Math.Min(r, values[i]);
			return r;
		}

		public static float Max(params float[] values)
		{
			if (values.Length == 0)
				return 0f;
			float r = values[0];
			for (int i = 1; i < values.Length; i++)
				r = Math.Max(r, values[i]);
			return r;
		}

		public static int Min(params int[] values)
		{
			if (values.Length == 0)
				return 0;
			int r = values[0];
			for (int i = 1; i < values.Length; i++)
				r = Math.Min(r, values[i]);
			return r;
		}

		public static int Max(params int[] values)
		{
			if (values.Length == 0)
				return 0;
			int r = values[0];
			for (int i = 1; i < values.Length; i++)
				r = Math.Max(r, values[i]);
			return r;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		public static float LerpAngle(float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			if (d > 180f)
				d -= 360f;
			return a + d * Clamp01(t);
		}

		public static float Repeat(float t, float length)
		{
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}
	}
}
