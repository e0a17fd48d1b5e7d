// Stand-in for UnityEngine's Time (Unity engine): frame time driven by Engine.RunFrame. Scaled time
// stops when timeScale is 0; realtimeSinceStartup adds up the unscaled frame times, so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		static float timeScaleValue = 1f;

		static float frameDeltaTime;
		internal static bool inFixedStep;

		/// <summary>The frame's scaled delta; fixedDeltaTime inside FixedUpdate.</summary>
		public static float deltaTime
		{
			get { return inFixedStep ? fixedDeltaTime : frameDeltaTime; }
			private set { frameDeltaTime = value; }
		}

		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale
		{
			get { return timeScaleValue; }
			set { timeScaleValue = value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScaleValue;
			time += deltaTime;
			realtimeSinceStartup += dt;
		}

		internal static void Reset()
		{
			timeScaleValue = 1f;
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			time = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
		}
	}
}
