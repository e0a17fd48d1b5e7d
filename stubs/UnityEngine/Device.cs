// Stand-in for UnityEngine's Screen, SystemInfo, QualitySettings, SleepTimeout and LayerMask (Unity
// engine): a 1280x720 screen (SetResolution changes it), plain device values, and a fixed table of
// layer names.

namespace UnityEngine
{
	using System.Collections.Generic;

	/// <summary>
	/// Screen size starts at 1280x720 and changes through SetResolution, which ignores its
	/// fullscreen flag, or Reset. SystemInfo returns fixed strings and zero rather than the
	/// device's values, and NameToLayer gives -1 for names outside its fixed table.
	/// </summary>
	public static class Screen
	{
		internal const int DefaultWidth = 1280;
		internal const int DefaultHeight = 720;

		public static int width { get; private set; } = DefaultWidth;
		public static int height { get; private set; } = DefaultHeight;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}

		internal static void Reset()
		{
			width = DefaultWidth;
			height = DefaultHeight;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static string operatingSystem { get { return "Android OS 4.4 / API-19"; } }
	}

	public static class QualitySettings
	{
		public static int masterTextureLimit { get; set; }
		public static float shadowDistance { get; set; } = 50f;
	}

	public struct LayerMask
	{
		static readonly string[] layerNames = new string[32];

		static LayerMask()
		{
			layerNames[0] = "Default";
			layerNames[1] = "TransparentFX";
			layerNames[2] = "Ignore Raycast";
			layerNames[4] = "Water";
			layerNames[5] = "UI";
			layerNames[8] = "Ship";
			layerNames[9] = "ShipRoom";
			layerNames[10] = "HUD";
			layerNames[11] = "Over2D";
			layerNames[12] = "Darkener";
			layerNames[13] = "First Camera Objs";
			layerNames[14] = "Second Camera Objs";
		}

		int mask;

		public int value
		{
			get { return mask; }
			set { mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m = new LayerMask();
			m.mask = intVal;
			return m;
		}

		/// <summary>The layer's index, or -1 for a name not in the table.</summary>
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < layerNames.Length; i++)
			{
				if (layerNames[i] != null && layerNames[i] == layerName)
					return i;
			}
			return -1;
		}
	}
}
