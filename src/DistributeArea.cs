using UnityEngine;


public class DistributeArea : MonoBehaviour {

	public enum DistributionOptions{
		Horizontal,
		Vertical
	};

	public DistributionOptions distribution;

	/// <summary>
	/// Diameter on the X or Y axis; if it is 0, the screen size is used.
	/// </summary>
	public int size;	// Diameter on X or Y axis, if it's 0, use the screen size
	public bool useLocalPosition = true;


	// Use this for initialization
	void Start () {
		Distribute();
	}

	public void Distribute(){
		if (distribution == DistributionOptions.Horizontal){
			DistributeHorizontal();
		}else{
			DistributeVertical();
		}
	}

	/// <summary>
	/// Spreads active children evenly across size, with equal gaps at both ends.
	/// </summary>
	private void DistributeHorizontal(){

		if(size == 0){

			UIRoot uiRoot = FindObjectOfType<UIRoot>();
			// Width in UI units is derived from the root's fixed height and the screen aspect
			// ratio; 720 at 16:9 gives 1280.
			size = (int)(uiRoot.activeHeight * ((float)Screen.width/(float)Screen.height));
		}

		int childCount = transform.childCount;

		// Check how many do we have to distribute
		int totalWidth = 0;
		int activeChildren = 0;
		Rect rect;
		for(int i =0; i < childCount; i++){
			if (transform.GetChild(i).gameObject.activeSelf){
				rect = MyUtils.GetContainerRect(transform.GetChild(i).gameObject, useLocalPosition);
				totalWidth += Mathf.CeilToInt(rect.width);
				activeChildren++;
			}
		}

		// Calculate how big is the empty area
		int emptySize = size - totalWidth;

		// Divide the empty area in (active children + 1) parts. Is +1 because we want equal space at left and right
		int emptySpace = emptySize/(activeChildren + 1);

		// Set the position of each child
		Transform childTransform;
		float halfSize = (float)-size/2f + (float)emptySpace;
		totalWidth = 0;
		Vector3 pos;
		int activeCount = 0;
		for(int i =0; i < childCount; i++){
			childTransform = transform.GetChild(i);
			if (childTransform.gameObject.activeSelf){
				rect = MyUtils.GetContainerRect(childTransform.gameObject, useLocalPosition);
				pos = childTransform.localPosition;
				// Each child's center is offset by half its width plus the gaps and widths placed
				// before it.
				pos.x = halfSize + (rect.width/2) + (emptySpace*activeCount) + totalWidth;
				totalWidth += Mathf.CeilToInt(rect.width);
				childTransform.localPosition = pos;

				activeCount++;
			}
		}
	}

	private void DistributeVertical(){
		
		if(size == 0){
			// Height in UI units is the root's active height, as in the horizontal case.
			size = FindObjectOfType<UIRoot>().activeHeight;
		}
		
		int childCount = transform.childCount;

		int totalWidth = 0;
		int activeChildren = 0;
		Rect rect;
		for(int i =0; i < childCount; i++){
			if (transform.GetChild(i).gameObject.activeSelf){
				rect = MyUtils.GetContainerRect(transform.GetChild(i).gameObject, false);
				totalWidth += Mathf.CeilToInt(rect.height);
				activeChildren++;
			}
		}
		
		// Calculate how big is the empty area
		int emptySize = size - totalWidth;
		
		// Divide the empty area in (active children + 1) parts. Is +1 because we want equal space at top and bottom
		int emptySpace = emptySize/(activeChildren + 1);
		
		// Set the position of each child
		Transform childTransform;
		float halfSize = (float)-size/2f + (float)emptySpace;
		totalWidth = 0;
		Vector3 pos;
		int activeCount = 0;
		for(int i =0; i < childCount; i++){
			childTransform = transform.GetChild(i);
			
			if (childTransform.gameObject.activeSelf){			
				rect = MyUtils.GetContainerRect(childTransform.gameObject, false);
				
				pos = childTransform.localPosition;
				// Children are stacked upward from the bottom, so the first child ends up lowest.
				pos.y = halfSize + (rect.height/2) + (emptySpace*activeCount) + totalWidth;
				totalWidth += Mathf.CeilToInt(rect.height);
				childTransform.localPosition = pos;
				activeCount++;
			}
		}
	}
}
