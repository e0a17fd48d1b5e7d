/*
 * Lays out the widgets under this object in one horizontal row centred on the local origin. Start
 * records each widget and its starting width once, then DoCenterWidgets can be called again
 * whenever widgets are shown, hidden or relabelled. Only active widgets are measured and moved,
 * and labels are resized to their printed text width plus 2.
 */
using UnityEngine;
using System.Collections.Generic;

public class CenterWidgets : MonoBehaviour {

	private List<UIWidget> widgets;
	private List<int> widtgetsWidth;
	private int widgetsCount;

	// Use this for initialization
	void Start () {

		UIWidget[] allWidgets = gameObject.GetComponentsInChildren<UIWidget>();
		widgets = new List<UIWidget>();
		widtgetsWidth = new List<int>();
		
		for(int i= 0; i<allWidgets.Length; i++){
			if(allWidgets[i].transform.IsChildOf(transform)){
				widgets.Add(allWidgets[i]);
				widtgetsWidth.Add(allWidgets[i].width);
			}
		}
		
		widgetsCount = widgets.Count;

		DoCenterWidgets();
	}
	
	// Update is called once per frame
	void Update () {
				
	}

	public void DoCenterWidgets(){
		int totalWidth = 0;
		for(int i = 0; i< widgetsCount;i++){
			UIWidget w = widgets[i];
			
			if(w.gameObject.activeSelf){
				UILabel tempLabel = w as UILabel;
				// Restoring the recorded width first keeps non-label widgets at their starting
				// size on every re-run.
				w.width = widtgetsWidth[i];
				if(tempLabel!=null){
					w.width = Mathf.RoundToInt(tempLabel.printedSize.x) + 2;
				}
				totalWidth+=w.width;
			}
		}
		
		// The row starts half the total width left of centre; e.g. centre-pivot widths 100 and 60
		// give total 160, start -80, placed at -30 and 50, ending at 80.
		float posX = -totalWidth*0.5f;
		Vector3 tempPos;
		float halfWidth = 0f;
		
		for(int i= 0; i<widgetsCount;i++){
			UIWidget w = widgets[i];
			
			if(w.gameObject.activeSelf){
				tempPos = w.transform.localPosition;
				switch(w.pivot){
					
				case UIWidget.Pivot.Top:
				case UIWidget.Pivot.Center:
				case UIWidget.Pivot.Bottom:
					posX += w.width * 0.5f;
					halfWidth = w.width * 0.5f ;
					break;
				case UIWidget.Pivot.TopLeft:
				case UIWidget.Pivot.Left:
				case UIWidget.Pivot.BottomLeft:
					halfWidth = w.width;
					break;
				}
				
				tempPos.x = posX;
				posX+=halfWidth;			
				
				w.transform.localPosition = tempPos;
			}
		}
	}
}
