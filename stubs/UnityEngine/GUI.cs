// Stand-in for UnityEngine's immediate-mode GUI (Unity engine): GUI, GUISkin and GUIStyle. Nothing is
// drawn; buttons are never pressed and toggles keep their value.
namespace UnityEngine
{
	public static class GUI
	{
		static GUISkin currentSkin = new GUISkin();

		public static GUISkin skin
		{
			get { return currentSkin; }
			set { currentSkin = value ?? new GUISkin(); }
		}

		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, Texture image) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle toggle { get; set; } = new GUIStyle();
	}

	public sealed class GUIStyle
	{
		public int fontSize { get; set; }
	}
}
