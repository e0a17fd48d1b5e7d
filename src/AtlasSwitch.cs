/*
 * On Awake, points the sibling UIAtlas's replacement at an atlas under Resources/Atlas: HD when
 * the screen is at least 2048 pixels wide, SD otherwise.
 */
using UnityEngine;
using System;

public class AtlasSwitch : MonoBehaviour
{
	static int HDResolution = 2048;

	public String SDAtlasName;
	public String HDAtlasName;

	void Awake(){
		UIAtlas atlas = GetComponent<UIAtlas>();

		int width = Screen.width;

		if (width >= HDResolution){
			atlas.replacement = Resources.Load("Atlas/" + HDAtlasName,typeof(UIAtlas)) as UIAtlas;
		} else {
			atlas.replacement = Resources.Load("Atlas/" + SDAtlasName,typeof(UIAtlas)) as UIAtlas;
		}
	}
};
