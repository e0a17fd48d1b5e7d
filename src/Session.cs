/*
 * Holds per-session state behind a lazily created singleton: the current task, the selected node,
 * empty-scene data, a pending jump between two nodes, the level load in progress and default AI
 * and ship skus.
 */
using UnityEngine;

public class Session
{
	// ---------------------------------------------------
	// INSTANCE ------------------------------------------
	// ---------------------------------------------------

	private static Session instance = null;

	/// <summary>
	/// Private, so Instance is the only way in; a second construction logs an error and leaves the
	/// first instance in place.
	/// </summary>
	private Session()
	{
		if(null != instance)
		{
			Debug.LogError("Cannot have two instances of singleton. Self destruction in 3...");
			return;
		}
		instance = this;
	}

	// ---------------------------------------------------
	// VARIABLES -----------------------------------------
	// ---------------------------------------------------

	private Task task;

	private string nodeSku = string.Empty;

	private FlowManager.EEmptySceneData emptySceneData;

	public WorldMapEvent jumpEvent;

	/// <summary>
	/// Set together by SetupJump and cleared together by ResetJump; both are null until the first
	/// jump is set up.
	/// </summary>
	private string nodeSkuFromJump;

	private string nodeSkuToJump;
	
	public AsyncOperation loadingLevel;

	public string aiSku = "ai_profile_aggressive_001";

	public string shipSku = "ship_dps_001";

	// ---------------------------------------------------
	// PROPERTIES ----------------------------------------
	// ---------------------------------------------------

	public Task Task
	{
		get { return task; }
		set { task = value; }
	}
	
	public string NodeSku
	{
		get { return nodeSku; }
		set { nodeSku = value; }
	}

	public FlowManager.EEmptySceneData EmptySceneData
	{
		get { return emptySceneData; }
		set { emptySceneData = value; }
	}

	// ---------------------------------------------------
	// METHODS -------------------------------------------
	// ---------------------------------------------------

	public void SetupJump(string _nodeSkuFromJump, string _nodeSkuToJump)
	{
		nodeSkuFromJump = _nodeSkuFromJump;

		nodeSkuToJump = _nodeSkuToJump;
	}

	public void ResetJump()
	{
		nodeSkuFromJump = null;

		nodeSkuToJump = null;
	}

	public string NodeSkuFromJump
	{
		get{ return nodeSkuFromJump; }
	}
	
	public string NodeSkuToJump
	{
		get{ return nodeSkuToJump; }
	}

	public static Session Instance
	{
		get
		{
			if(null == instance)
			{
				// The constructor stores itself in instance, so the result of new need not be
				// kept.
				new Session();
			}
			return instance;
		}
	}
}
