// Stand-in for UnityEngine's Input, KeyCode, Touch and TouchPhase (Unity engine): nothing is pressed
// unless a caller sets it. SetKeyDown, SetMouseButtonDown and SetMousePosition are the test hooks; a
// key or button set before a frame reads as pressed during that frame only.

namespace UnityEngine
{
	using System.Collections.Generic;

	public static class Input
	{
		static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static HashSet<int> pendingButtons = new HashSet<int>();
		static HashSet<int> buttonsDown = new HashSet<int>();
		static Vector3 mouse = Vector3.zero;

		/// <summary>Test hook: the key reads as pressed (GetKeyDown and GetKey) during the next frame.</summary>
		public static void SetKeyDown(KeyCode key)
		{
			pendingKeys.Add(key);
		}

		/// <summary>Test hook: the mouse button reads as pressed during the next frame.</summary>
		public static void SetMouseButtonDown(int button)
		{
			pendingButtons.Add(button);
		}

		/// <summary>Test hook: where the mouse is, in screen pixels.</summary>
		public static void SetMousePosition(Vector3 position)
		{
			mouse = position;
		}

		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
		public static bool GetMouseButton(int button) { return buttonsDown.Contains(button); }

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch GetTouch(int index)
		{
			throw new System.ArgumentException("Index out of bounds.");
		}

		public static Vector3 acceleration
		{
			get { return new Vector3(0f, 0f, -1f); }
		}

		public static string[] GetJoystickNames()
		{
			return new string[0];
		}

		internal static void BeginFrame()
		{
			keysDown = pendingKeys;
			pendingKeys = new HashSet<KeyCode>();
			buttonsDown = pendingButtons;
			pendingButtons = new HashSet<int>();
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			buttonsDown.Clear();
		}

		internal static void Reset()
		{
			pendingKeys.Clear();
			keysDown.Clear();
			pendingButtons.Clear();
			buttonsDown.Clear();
			mouse = Vector3.zero;
		}
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		LeftShift = 304,
		RightShift = 303,
		LeftControl = 306,
		RightControl = 305,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
