using UnityEngine;

public class Launcher : MonoBehaviour 
{
	bool toggle = false;
	
	void OnGUI() 
	{
		// Skips drawing once the launch button has disabled this component.
		if(!enabled) 
		{
			return;
		}
		
		GUI.skin.button.fontSize = 16;
		GUI.skin.toggle.fontSize = 16;

		if(GUI.Button(new Rect(80,80,200,32),"LAUNCH!")) 
		{
			enabled = false;
			
			Application.LoadLevel("LoadingScene");
		}		
		
		// The result is stored back into the field so the toggle keeps its state between GUI
		// calls.
		toggle = GUI.Toggle(new Rect(80,180,200,100),toggle," New user");		
	}
}
