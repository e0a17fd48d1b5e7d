using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The engine's part of the scenes: what the root objects of each scene of BuildSettings.scenes
/// carry (scene files are not written). Each root is either prefab text (the form of
/// Resources/*.prefab) or the Resources path of a prefab to instantiate.
/// </summary>
public static class Scenes
{
	// The UI root every UI scene has: its camera and the scene's UISceneController.
	const string UIRoot =
		": UIRoot\n" +
		"Camera: Camera, UICamera\n" +
		"Camera/UISceneController: UISceneController\n" +
		"UISceneController.topUI = null\n";

	const string CityCamera =
		": Camera, CityCamera\n" +
		"GameObject.tag = MainCamera\n";

	const string City =
		": CityUI\n" +
		"mapButton: SSButtonScene, BoxCollider\n" +
		"tavernButton: SSButtonScene, BoxCollider\n" +
		"hangarButton: SSButtonScene, BoxCollider\n" +
		"arenaButton: SSButtonScene, BoxCollider\n" +
		"CityUI.mapButton = mapButton\n" +
		"CityUI.tavernButton = tavernButton\n" +
		"CityUI.hangarButton = hangarButton\n" +
		"CityUI.arenaButton = arenaButton\n" +
		"CityUI.mainButtons = mapButton, tavernButton, hangarButton, arenaButton\n";

	static readonly Dictionary<string, string[]> table = new Dictionary<string, string[]>();

	static Scenes()
	{
		string[] city = { "Main Camera", CityCamera, "UI Root", UIRoot, "Prefabs/UI/TopUI", null, "CityUI", City };
		table["LoadingScene"] = new string[] { "UI Root", UIRoot };
		table["Butchers_01"] = city;
		table["Scavengers_01"] = city;
		table["Empty"] = new string[0];
	}

	/// <summary>Makes Application.LoadLevel build the scenes of this table.</summary>
	public static void Install()
	{
		Engine.SceneBuilder = Build;
	}

	public static void Build(string sceneName)
	{
		string[] roots;
		if(!table.TryGetValue(sceneName, out roots))
		{
			Debug.LogWarning("Host: the scene table has no scene " + sceneName);
			return;
		}
		for(int i = 0; i < roots.Length; i += 2)
		{
			if(roots[i + 1] == null)
			{
				GameObject prefab = Resources.Load(roots[i]) as GameObject;
				if(prefab != null)
				{
					Object.Instantiate(prefab);
				}
			}
			else
			{
				Engine.CreateFromPrefabText(roots[i], roots[i + 1]);
			}
		}
	}
}
