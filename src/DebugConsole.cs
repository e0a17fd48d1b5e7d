using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The debug build's console: log lines, the last PvP data of each kind and the last ping, plus the
/// debug switches rooms read. It writes to the log.
/// </summary>
public class DebugConsole
{
	// Shows a room's energy fill even when it is not charging.
	public static bool debugEnergyFill = false;
	// Shield rooms cost a quarter of their energy.
	public static bool debugShieldByFour = false;

	private static DebugConsole instance = null;

	private Dictionary<int, string> pvpData = new Dictionary<int, string>();
	private int logPing;

	public static DebugConsole Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new DebugConsole();
			}
			return instance;
		}
	}

	private DebugConsole()
	{
	}

	public void Log(string _message)
	{
		Debug.Log("[DebugConsole] " + _message);
	}

	/// <summary>
	/// Keeps the latest data sent of each kind.
	/// </summary>
	public void UpdatePvpData(int _type, string _data)
	{
		pvpData[_type] = _data;
	}

	public int LogPing
	{
		get
		{
			return logPing;
		}
		set
		{
			logPing = value;
		}
	}
}
