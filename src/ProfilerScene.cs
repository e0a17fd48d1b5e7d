using UnityEngine;

/// <summary>
/// The Profiler scene's script: tells SSProfiler that its scene is up, and setting build in the
/// inspector starts the profiler's tour of the build's scenes once, then resets the flag.
/// </summary>
public class ProfilerScene : MonoBehaviour
{
	public bool build = false;

	void Start()
	{
		InstanceManager.SSProfiler.NotifyProfilerSceneLoaded();
	}

	private void Update()
	{
		if (build)
		{
			InstanceManager.SSProfiler.Build();
			build = false;
		}
	}
}
