// Stand-in for UnityEngine's coroutine types and scheduler (Unity engine): Coroutine, YieldInstruction,
// WaitForSeconds, AsyncOperation, ResourceRequest, and the engine side that resumes
// coroutines each frame and runs delayed Invoke calls.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A started coroutine runs at once to its first yield, then sits in a shared list that
	/// RunFrame walks each frame, resuming those whose wait is over. Null or an unknown value waits
	/// one frame, and WaitForSeconds waits a frame and until Time.time reaches its end. A nested
	/// coroutine or enumerator is waited on until it finishes, and loads or downloads until isDone.
	/// Stopping only marks a coroutine finished and drops it, so anything waiting on it goes on at
	/// the next RunFrame pass rather than at once, as after a normal end. Delayed Invoke calls wait
	/// in a separate list that RunInvokes fires by Time.time, dropping those whose owner is dead.
	/// </summary>
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum EWait
		{
			NextFrame,
			Seconds,
			Routine,
			Async,
			Download
		}

		internal MonoBehaviour engineOwner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool finished;
		internal EWait wait;
		internal int yieldFrame;
		internal float resumeTime;
		internal object waitTarget;
		internal bool running;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>A running load (level or resource); coroutines that yield it resume when it is done.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;

		public bool isDone
		{
			get { return done; }
		}

		public bool allowSceneActivation { get; set; }

		internal AsyncOperation()
		{
			allowSceneActivation = true;
		}

		internal void Complete()
		{
			done = true;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset
		{
			get { return loaded; }
		}

		internal ResourceRequest()
		{
		}
	}

	internal static class Coroutines
	{
		sealed class PendingInvoke
		{
			internal MonoBehaviour engineOwner;
			internal string methodName;
			internal float dueTime;
		}

		static readonly List<Coroutine> active = new List<Coroutine>();
		static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

		internal static void Reset()
		{
			foreach (Coroutine c in active)
				c.finished = true;
			active.Clear();
			invokes.Clear();
		}

		internal static Coroutine Start(MonoBehaviour engineOwner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null");
				return null;
			}
			if (engineOwner.EngineIsDead() || engineOwner.engineOwner.engineIsAsset || !engineOwner.engineOwner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + engineOwner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.engineOwner = engineOwner;
			c.routine = routine;
			c.methodName = methodName;
			active.Add(c);
			Step(c);
			return c;
		}

		/// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
		static void Step(Coroutine c)
		{
			if (c.finished || c.running)
				return;
			c.running = true;
			bool moved;
			try
			{
				moved = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				moved = false;
			}
			c.running = false;
			if (c.finished)
				return;
			if (!moved)
			{
				Finish(c);
				return;
			}
			object current = c.routine.Current;
			c.yieldFrame = Time.frameCount;
			c.waitTarget = null;
			if (current == null)
			{
				c.wait = Coroutine.EWait.NextFrame;
			}
			else if (current is WaitForSeconds)
			{
				c.wait = Coroutine.EWait.Seconds;
				c.resumeTime = Time.time + ((WaitForSeconds)current).seconds;
			}
			else if (current is Coroutine)
			{
				c.wait = Coroutine.EWait.Routine;
				c.waitTarget = current;
			}
			else if (current is IEnumerator)
			{
				Coroutine inner = Start(c.engineOwner, (IEnumerator)current, null);
				c.wait = Coroutine.EWait.Routine;
				c.waitTarget = inner;
			}
			else if (current is AsyncOperation)
			{
				c.wait = Coroutine.EWait.Async;
				c.waitTarget = current;
			}
			else if (current is WWW)
			{
				c.wait = Coroutine.EWait.Download;
				c.waitTarget = current;
			}
			else
			{
				c.wait = Coroutine.EWait.NextFrame;
			}
		}

		static void Finish(Coroutine c)
		{
			c.finished = true;
			active.Remove(c);
			// Coroutines waiting on this one go on at once, as nested coroutines do in Unity.
			foreach (Coroutine w in active.ToArray())
			{
				if (!w.finished && w.wait == Coroutine.EWait.Routine && ReferenceEquals(w.waitTarget, c))
					Step(w);
			}
		}

		static bool Ready(Coroutine c)
		{
			switch (c.wait)
			{
				case Coroutine.EWait.NextFrame:
					return Time.frameCount > c.yieldFrame;
				case Coroutine.EWait.Seconds:
					return Time.frameCount > c.yieldFrame && Time.time >= c.resumeTime;
				case Coroutine.EWait.Routine:
					return c.waitTarget == null || ((Coroutine)c.waitTarget).finished;
				case Coroutine.EWait.Async:
					return ((AsyncOperation)c.waitTarget).isDone;
				case Coroutine.EWait.Download:
					return ((WWW)c.waitTarget).isDone;
				default:
					return false;
			}
		}

		/// <summary>The per-frame pass after Update: every coroutine whose wait is over goes on.</summary>
		internal static void RunFrame()
		{
			foreach (Coroutine c in active.ToArray())
			{
				if (c.finished)
					continue;
				if (c.engineOwner.EngineIsDead())
				{
					c.finished = true;
					active.Remove(c);
					continue;
				}
				if (Ready(c))
					Step(c);
			}
		}

		internal static void Stop(MonoBehaviour engineOwner, Coroutine routine)
		{
			if (routine == null || !ReferenceEquals(routine.engineOwner, engineOwner))
				return;
			routine.finished = true;
			active.Remove(routine);
		}

		internal static void Stop(MonoBehaviour engineOwner, IEnumerator routine)
		{
			foreach (Coroutine c in active.ToArray())
			{
				if (ReferenceEquals(c.engineOwner, engineOwner) && ReferenceEquals(c.routine, routine))
					Stop(engineOwner, c);
			}
		}

		internal static void Stop(MonoBehaviour engineOwner, string methodName)
		{
			foreach (Coroutine c in active.ToArray())
			{
				if (ReferenceEquals(c.engineOwner, engineOwner) && c.methodName == methodName)
					Stop(engineOwner, c);
			}
		}

		internal static void StopAll(MonoBehaviour engineOwner)
		{
			foreach (Coroutine c in active.ToArray())
			{
				if (ReferenceEquals(c.engineOwner, engineOwner))
					Stop(engineOwner, c);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour engineOwner, string methodName, float time)
		{
			PendingInvoke p = new PendingInvoke();
			p.engineOwner = engineOwner;
			p.methodName = methodName;
			p.dueTime = Time.time + time;
			invokes.Add(p);
		}

		internal static void CancelInvoke(MonoBehaviour engineOwner, string methodName)
		{
			invokes.RemoveAll(p => ReferenceEquals(p.engineOwner, engineOwner) && (methodName == null || p.methodName == methodName));
		}

		internal static void RunInvokes()
		{
			foreach (PendingInvoke p in invokes.ToArray())
			{
				if (!invokes.Contains(p))
					continue;
				if (p.engineOwner.EngineIsDead())
				{
					invokes.Remove(p);
					continue;
				}
				if (Time.time < p.dueTime)
					continue;
				invokes.Remove(p);
				object ignored;
				if (!Lifecycle.CallByName(p.engineOwner, p.methodName, null, out ignored))
					Debug.LogError("Trying to Invoke method: " + p.engineOwner.GetType().Name + "." + p.methodName + " couldn't be called.");
			}
		}
	}
}
