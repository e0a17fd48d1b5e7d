// Stand-in for the Facebook SDK's FacebookSettings (Facebook SDK for Unity): the settings the SDK
// reads from its asset in Resources. Here that asset is Resources/FacebookSettings.json, which names
// the local test user's friends; the app id is a fixed local name.
using SimpleJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FacebookSettings
	{
		public static string AppId
		{
			get { return "local-test-app"; }
		}

		/// <summary>
		/// The local test user's friends as the Graph API lists them ({id, first_name} each), from
		/// the settings asset; none without it.
		/// </summary>
		internal static JSONArray TestUserFriends
		{
			get
			{
				TextAsset settings = Resources.Load("FacebookSettings", typeof(TextAsset)) as TextAsset;
				JSONNode friends = settings != null ? JSON.Parse(settings.text)["testUserFriends"] : null;
				return (friends as JSONArray) ?? new JSONArray();
			}
		}
	}
}
