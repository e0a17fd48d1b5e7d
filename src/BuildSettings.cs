/*
 * 
 * Principales configuraciones del Build process.
 * 
 */
public class BuildSettings
{
	public const string APPLICATION_ID = "";


	/// <summary>
	/// Build-wide settings read by other code; each is static readonly, so it holds one value for
	/// the whole run.
	/// </summary>
	public static readonly EBuildMode BUILD_MODE = EBuildMode.RELEASE;
	
	/*
	 * 
	 * ENVIRONMENT SETTINGS
	 * By modifing these values you set the server where the game will target
	 * 
	 * 
	 * 
	 */
	public static readonly ETargetEnvironment TARGET_ENVIRONMENT = ETargetEnvironment.PROD;
	
	/*
	 * 
	 * 
	 * FLOW MODE SETTINGS
	 * By modifing these values you set the flow for the current build
	 * 
	 * 
	 */
	
	public static readonly EFlowMode FLOW_MODE = EFlowMode.FULL;
	
	/*
	 * 
	 * 
	 * SOURCE PLATFORM SETTINGS
	 * 
	 * 
	 * 
	 */
	
	public static readonly ESourcePlatform SOURCE_PLATFORM = ESourcePlatform.AUTO_DETECT;

	public enum EBuildMode
	{
		RELEASE,
		DEBUG,
		CUSTOM
	}


	public enum EFlowMode
	{	
		NONE,
		FULL,
		DEMO,
		PROFILER
	}
	
	public enum ETargetEnvironment
	{

		PROD,
		STAGE,
		TESTING,
		DEV,
		INTEGRATION,
		LOCAL,
		OFFLINE,
		MANEL,
		NACHO
	}
	
	public enum ESourcePlatform
	{
		AUTO_DETECT,
		APPLE,
		GOOGLE,
		AMAZON
	}

	/// <summary>
	/// Order matters: GetSceneByIndex looks scenes up by position, so index 0 is the loading scene
	/// and inserting an entry shifts every later index.
	/// </summary>
	public static string[] scenes = 
	{
			"Assets/Sandstorm/Scenes/LoadingScene.unity",
			"Assets/Sandstorm/Scenes/LoginScene.unity",
			"Assets/Sandstorm/Scenes/Cities/Butchers_01.unity",
			"Assets/Sandstorm/Scenes/Cities/Scavengers_01.unity",
			"Assets/Sandstorm/Scenes/WorldMap/Suburbs_01.unity",
			"Assets/Sandstorm/Scenes/WorldMap/Dunes_01.unity",
			"Assets/Sandstorm/Scenes/Taverns/Tavern_scavenger.unity",
			"Assets/Sandstorm/Scenes/Taverns/Tavern_butcher.unity",
			"Assets/Sandstorm/Scenes/MoviePlayer.unity",

			"Assets/Sandstorm/Scenes/Cities/Butchers_cities_var/Butchers_City_Var_02.unity",
			"Assets/Sandstorm/Scenes/Cities/Butchers_cities_var/Butchers_City_Var_03.unity",
			"Assets/Sandstorm/Scenes/Cities/Butchers_cities_var/Butchers_City_Var_04.unity",


			"Assets/Sandstorm/Scenes/Cities/Scavengers_cities_var/Scavengers_City_Var_02.unity",
			"Assets/Sandstorm/Scenes/Cities/Scavengers_cities_var/Scavengers_City_Var_03.unity",
			"Assets/Sandstorm/Scenes/Cities/Scavengers_cities_var/Scavengers_City_Var_04.unity",

			"Assets/Sandstorm/Scenes/Empty.unity",

			"Assets/Sandstorm/Scenes/PvPLoading.unity",
			"Assets/Sandstorm/Scenes/Profiler.unity",
			"Assets/Sandstorm/Scenes/WorldMap/Tyrants_01.unity"
	};

	/// <summary>
	/// Returns null for an index outside 0..scenes.Length-1 and also when _onlyName is false;
	/// otherwise it returns the bare scene name, e.g. index 1 gives "LoginScene".
	/// </summary>
	public static string GetSceneByIndex(int _index, bool _onlyName = true)
	{
		string res = null;

		if(_index > -1 && _index < scenes.Length)
		{
			if(_onlyName)
				res = GetSceneNameFromFullPath(scenes[_index]);
		}

		return res;
	}

	public static string GetSceneNameFromFullPath(string _fullPath)
	{
		string sceneName = _fullPath;

		// Keeps the last '/' segment, then the text before the first '.', e.g.
		// ".../Butchers_City_Var_02.unity" becomes "Butchers_City_Var_02"; a name with extra dots
		// is cut at the first one, and a path without '/' is used whole.
		string[] rawSceneName = sceneName.Split('/');
		sceneName = rawSceneName[rawSceneName.Length - 1];

		rawSceneName = sceneName.Split('.');
		sceneName = rawSceneName[0];
		return sceneName;
	}

}
