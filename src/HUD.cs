/*
 * Runs a HUD drawn by its own camera. On start, each panel is placed at a fraction of the screen
 * and its world position is stored; a left-click on a panel's child collider then slides the panel
 * out or back. For each tracked cannon, LateUpdate projects the cannon and its enemy target from
 * the ship cameras onto a plane one unit beyond the HUD camera's near plane. It moves the marker
 * objects there and draws a line to a stored screen point. getCanon manages the list of cannon
 * entries, reusing free ones before it creates new ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUD : MonoBehaviour {

	public GameObject	target;
	public GameObject	lineRenderer;
	
	public ShipControl 	shipControl;
	
	public Camera		hudCamera;
	public Camera 		myCamera;
	public Camera		enemyCamera;
	
	[System.Serializable]
	public class SCanonTargeting
	{
		public GameObject	canon;
		/// <summary>
		/// Screen point in pixels where the targeting line ends, set by canonTargeting.
		/// </summary>
		public Vector2		pos;
		public GameObject	objetive;
		public GameObject	target_1;
		public GameObject	target_2;
		public GameObject	line;
		public SCanonTargeting()
		{
			canon = null;
			objetive = null;
			target_1 = null;
			target_2 = null;
		}
	}
	public List<SCanonTargeting>	canons = new List<SCanonTargeting>();

	[System.Serializable]
	public class PanelMovement
	{
		public GameObject	panel;
		public bool			isIn;
		/// <summary>
		/// Position as a fraction of the screen: (0.5, 1) is the top centre and (0, 0) is the
		/// bottom left.
		/// </summary>
		public Vector2		startScreenPos;
		public Vector3		startWorldPos;
		/// <summary>
		/// World offset added to startWorldPos when the panel slides out.
		/// </summary>
		public Vector3		outMove;
	}
	public List<PanelMovement>	panels = new List<PanelMovement>();
	
	// Use this for initialization
	void Start () {
		repositionPanels();

		
	}
	
	private void repositionPanels()
	{
		Vector3	absWorldPos;
		
		for (int i = 0; i < panels.Count; ++i)
		{
			PanelMovement panelMov = panels[i];
			
			Vector2 relScreenPos = panelMov.startScreenPos;
			
			// Depth nearClipPlane + 1 places every panel one unit in front of the HUD camera's
			// near plane, the same plane the cannon markers use.
			absWorldPos = hudCamera.ScreenToWorldPoint( new Vector3(	relScreenPos.x * Screen.width   , 
																		relScreenPos.y * Screen.height, 
																		hudCamera.nearClipPlane + 1 ) );
				
			panelMov.panel.transform.position = absWorldPos;
			panelMov.startWorldPos = absWorldPos;
		}
		
	}
	
	// Update is called once per frame
	void Update()
   	{  
		if ( Input.GetMouseButtonDown(0) )
		{
			onTouchBegan( 0, Input.mousePosition );
		}
	}
	
	void onTouchBegan(int id, Vector2 pos)
	{
		RaycastHit hit;
		// Bit mask for the HUD layer only, so the ray ignores ship and world colliders.
		LayerMask mask = (1 << LayerMask.NameToLayer("HUD"));
		
		Ray ray = hudCamera.ScreenPointToRay(pos);
		
		if ( Physics.Raycast(ray, out hit, 1000.0f, mask) )
		{
			if ( hit.collider.transform.parent != null )
			{
				for (int i = 0; i < panels.Count; ++i)
				{

					// A panel is hit when the collider belongs to a direct child of the panel
					// object.
					if ( panels[i].panel.transform == hit.collider.transform.parent )
					{
						PanelMovement panel = panels[i];

						Vector3	targetPos;
						// isIn false moves the panel back to its start; isIn true moves it out by
						// outMove. The flag is then flipped, so each tap alternates between the
						// two positions.
						if (panel.isIn == false)
						{
							targetPos = panel.startWorldPos;
						}
						else
						{
							targetPos = panel.startWorldPos + panel.outMove;
						}

						panel.panel.transform.positionTo(0.1f, targetPos);
						
						panel.isIn = !panel.isIn;

						break;
						
					}
				}
			}
		}
	}

	void LateUpdate()
	{
		int num = canons.Count;
		for (int i = 0; i < num; ++i)
		{
			SCanonTargeting canTr = canons[i];

			if (canTr.canon != null)
			{
				// The cannon is seen by the player's ship camera; its screen point is turned back
				// into HUD space at the shared depth.
				Vector2 screenPos = myCamera.WorldToScreenPoint( canTr.canon.transform.position );
				Vector3 worldPos = hudCamera.ScreenToWorldPoint( new Vector3(screenPos.x, screenPos.y, hudCamera.nearClipPlane + 1.0f) );

				canTr.target_1.transform.position = worldPos;
				
				// The second marker moves only while an enemy part is set; otherwise it stays
				// where it last was.
				if (canTr.objetive != null)
				{
					screenPos = enemyCamera.WorldToScreenPoint( canTr.objetive.transform.position );
					Vector3 objetiveWorldPos = hudCamera.ScreenToWorldPoint( new Vector3(screenPos.x, screenPos.y, hudCamera.nearClipPlane + 1.0f) );
					
					canTr.target_2.transform.position = objetiveWorldPos;
				}

				// The line runs from the cannon marker to the stored screen point, which is
				// converted at the same depth.
				screenPos = canTr.pos;
				Vector3 worldPos2 = hudCamera.ScreenToWorldPoint( new Vector3(screenPos.x, screenPos.y, hudCamera.nearClipPlane + 1.0f) );
				
				LineRenderer line = canTr.line.GetComponent<LineRenderer>();
				line.SetPosition(0, worldPos);
				line.SetPosition(1, worldPos2);
				line.SetWidth(0.2f, 0.15f);
			}
		}
	}
	
	/// <summary>
	/// Returns the entry for this cannon if there is one; otherwise it returns the last entry whose
	/// cannon is null, without assigning the cannon. If there is neither, it makes a new entry with
	/// fresh marker and line instances and adds it.
	/// </summary>
	SCanonTargeting getCanon(GameObject canon)
	{
		SCanonTargeting st = new SCanonTargeting();
		
		// found stays true only when no entry has a null cannon, and that is the case where a new
		// entry is created.
		bool found = true;
		for (int i = 0; i < canons.Count; ++i)
		{
			if (canons[i].canon == canon)
				return canons[i];
			if (canons[i].canon == null)
			{
				found = false;
				st = canons[i];
			}
		}
		
		if (found)
		{
			st = new SCanonTargeting();
			st.canon = null;
			st.objetive = null;
			
			st.target_1 = Instantiate( target );
			st.target_2 = Instantiate( target );
			st.line = Instantiate( lineRenderer );
			canons.Add(st);
			return st;
		}
		
		return st;
	}
	
	void selectCanon(GameObject canon)
	{
		SCanonTargeting st = getCanon(canon);
		
		st.canon = canon;
		// Drops any earlier enemy target, which is why the second marker is hidden below.
		st.objetive = null;
		
		st.target_1.SetActive(true);
		st.target_2.SetActive(false);
		st.line.GetComponent<Renderer>().enabled = true;
		
		LineRenderer line = st.line.GetComponent<LineRenderer>();
		line.SetPosition(0, Vector3.zero);
		line.SetPosition(1, Vector3.zero);
		line.SetWidth(0.2f, 0.15f);
	}
	
	void deselectCanon(GameObject canon)
	{
		SCanonTargeting st = getCanon(canon);
		
		st.target_1.SetActive(false);
		st.target_2.SetActive(false);
		st.line.GetComponent<Renderer>().enabled = false;
	}
	
	void canonTargeting(GameObject canon, Vector2 screenPos, GameObject enemyPart)
	{
		SCanonTargeting st = getCanon(canon);
		
		st.pos = screenPos;

		// The second marker is shown or hidden only when the target changes, and it is visible
		// exactly when there is an enemy part.
		if (st.objetive != enemyPart)
		{
			if (enemyPart == null)
			{
				st.target_2.SetActive(false);
			}
			else
			{
				st.target_2.SetActive(true);
			}
		}

		st.objetive = enemyPart;
	}
}
