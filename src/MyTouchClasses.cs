/*
 * Plain data holders for touch input: a finger's start state, a snapshot of one touch, and a
 * two-finger pinch snapshot. Each snapshot is copied field by field into an existing instance
 * rather than shared by reference, so an instance from touchPool can be refilled.
 */
using UnityEngine;


public class MyTouchClasses
{
	public class MyFingerInfo{
		public Vector2 startPosition;
		public float startTime;
		public bool checkSwipe;
		public bool ngui;
	}


	public class MyTouch
	{	

		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float time;
		
		
		/// <summary>
		/// Overwrites every field of obj with this touch's values. obj must already exist because
		/// nothing is allocated here.
		/// </summary>
		public void CopyTo(MyTouch obj)
		{	
			obj.fingerId = this.fingerId;
			obj.phase = this.phase;
			obj.position = this.position;
			obj.deltaPosition = this.deltaPosition;
			obj.time = this.time;										
			
		}
	}
	
	public static Pool<MyTouch> touchPool = new Pool<MyTouch>();
	
	
	public class MyPinch {
		public int fingerId_1;
		public TouchPhase fingerPhase_1;
		public Vector2 position_1;
		public Vector2 position_delta_1;
		
		
		public int fingerId_2;
		public TouchPhase fingerPhase_2;
		public Vector2 position_2;
		public Vector2 position_delta_2;
		
		public Vector2 middlePos;
		
		
		/// <summary>
		/// Copies both fingers' ids, phases, positions and deltas, plus the midpoint, into obj. The
		/// midpoint is copied as stored and is not recomputed from the two positions.
		/// </summary>
		public void CopyTo(MyPinch obj)
		{	
			obj.fingerId_1 = this.fingerId_1;
			obj.fingerPhase_1 = this.fingerPhase_1;
			obj.position_1 = this.position_1;
			obj.position_delta_1 = this.position_delta_1;
			
			obj.fingerId_2 = this.fingerId_2;
			obj.fingerPhase_2 = this.fingerPhase_2;
			obj.position_2 = this.position_2;
			obj.position_delta_2 = this.position_delta_2;
			
			obj.middlePos = this.middlePos;							
			
		}
	}
	
}
