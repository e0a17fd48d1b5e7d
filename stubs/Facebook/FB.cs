// Stand-in for the Facebook SDK's FB (Facebook SDK for Unity): sign-in with a local test user. Nothing
// leaves the machine; every answer is built here from the local user and delivered on a later frame
// through the callback the caller passed, as the SDK does.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using SimpleJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	/// <summary>
	/// The SDK entry point. LogInWithReadPermissions logs in the local test user (LOCAL_USER_ID /
	/// LOCAL_USER_NAME) with a token made here; API answers "/me" from that user (its friends are
	/// those FacebookSettings names) and any user's "/{id}/picture" as a picture with no image
	/// address.
	/// </summary>
	public static class FB
	{
		public const string LOCAL_USER_ID = "100000000000001";
		public const string LOCAL_USER_NAME = "Local Tester";
		public const string LOCAL_USER_FIRST_NAME = "Local";
		public const string LOCAL_USER_LAST_NAME = "Tester";

		private const string LOG_TAG = "[FB stand-in] ";

		private static bool isInitialized = false;
		private static int postCounter = 0;

		public static bool IsInitialized
		{
			get { return isInitialized; }
		}

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			Debug.Log(LOG_TAG + "Init (app id " + FacebookSettings.AppId + ")");
			FacebookDispatcher.Post(delegate()
			{
				isInitialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		/// <summary>Logs in the local test user, granting the permissions asked for.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log(LOG_TAG + "LogInWithReadPermissions: logging in the local test user " + LOCAL_USER_ID);
			List<string> granted = new List<string>();
			if (permissions != null)
			{
				granted.AddRange(permissions);
			}
			FacebookDispatcher.Post(delegate()
			{
				AccessToken token = new AccessToken(MakeTokenString(), LOCAL_USER_ID, granted);
				AccessToken.CurrentAccessToken = token;
				JSONClass raw = new JSONClass();
				raw["user_id"] = token.UserId;
				raw["access_token"] = token.TokenString;
				raw["granted_permissions"] = string.Join(",", granted);
				if (callback != null)
				{
					callback(new FacebookResult(null, raw.ToString(), token));
				}
			});
		}

		public static void LogOut()
		{
			Debug.Log(LOG_TAG + "LogOut");
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// Graph request. "/me" (or the local user's id) answers the requested profile fields when
		/// logged in; "/{id}/picture" answers the picture description. Other paths answer an error.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Debug.Log(LOG_TAG + "API " + method + " " + query);
			FacebookDispatcher.Post(delegate()
			{
				string error;
				string raw = AnswerGraph(query, out error);
				if (callback != null)
				{
					callback(new FacebookResult(error, raw, AccessToken.CurrentAccessToken));
				}
			});
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			Debug.Log(LOG_TAG + "ShareLink " + contentURL + " \"" + contentTitle + "\" \"" + contentDescription + "\" " + photoURL);
			FacebookDispatcher.Post(delegate()
			{
				postCounter++;
				JSONClass raw = new JSONClass();
				raw["postId"] = LOCAL_USER_ID + "_" + postCounter;
				if (callback != null)
				{
					callback(new FacebookResult(null, raw.ToString(), AccessToken.CurrentAccessToken));
				}
			});
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Debug.Log(LOG_TAG + "AppRequest \"" + title + "\": \"" + message + "\"");
			FacebookDispatcher.Post(delegate()
			{
				postCounter++;
				JSONClass raw = new JSONClass();
				raw["request"] = postCounter.ToString();
				raw["to"] = new JSONArray();
				if (callback != null)
				{
					callback(new FacebookResult(null, raw.ToString(), AccessToken.CurrentAccessToken));
				}
			});
		}

		public static void LogAppEvent(string logEvent, float valueToSum)
		{
			Debug.Log(LOG_TAG + "LogAppEvent " + logEvent + " " + valueToSum);
		}

		public static void LogPurchase(float logPurchase, string currency)
		{
			Debug.Log(LOG_TAG + "LogPurchase " + logPurchase + " " + currency);
		}

		private static string MakeTokenString()
		{
			byte[] bytes = new byte[24];
			RandomNumberGenerator.Fill(bytes);
			return "LOCAL" + Convert.ToHexString(bytes);
		}

		private static string AnswerGraph(string query, out string error)
		{
			error = null;
			string path = query ?? string.Empty;
			string queryString = string.Empty;
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				queryString = path.Substring(q + 1);
				path = path.Substring(0, q);
			}
			string[] parts = path.Trim('/').Split('/');
			// Every user has a picture edge; nobody has a photo here.
			if (parts.Length == 2 && parts[1] == "picture")
			{
				return Picture().ToString();
			}
			if (!IsLoggedIn)
			{
				error = "An active access token must be used to query information about the current user.";
				return null;
			}
			if (parts.Length == 1 && (parts[0] == "me" || parts[0] == LOCAL_USER_ID))
			{
				return Profile(GetParameter(queryString, "fields")).ToString();
			}
			error = "Unsupported get request: only the local test user and pictures are known here.";
			return null;
		}

		/// <summary>The local user's profile, with the fields asked for (id and name when none are).</summary>
		private static JSONNode Profile(string fields)
		{
			JSONClass profile = new JSONClass();
			if (string.IsNullOrEmpty(fields))
			{
				fields = "id,name";
			}
			foreach (string field in SplitFields(fields))
			{
				switch (field)
				{
				case "id":
					profile["id"] = LOCAL_USER_ID;
					break;
				case "name":
					profile["name"] = LOCAL_USER_NAME;
					break;
				case "first_name":
					profile["first_name"] = LOCAL_USER_FIRST_NAME;
					break;
				case "last_name":
					profile["last_name"] = LOCAL_USER_LAST_NAME;
					break;
				case "friends":
					JSONClass friends = new JSONClass();
					friends["data"] = FacebookSettings.TestUserFriends;
					profile["friends"] = friends;
					break;
				}
			}
			if (profile["id"] == null)
			{
				profile["id"] = LOCAL_USER_ID;
			}
			return profile;
		}

		/// <summary>No photo: no image address (the game then loads a blank texture).</summary>
		private static JSONNode Picture()
		{
			return JSON.Parse("{\"data\":{\"url\":\"\"}}");
		}

		/// <summary>Top-level names of a fields list, e.g. "id,friends.limit(100).fields(id)" gives id, friends.</summary>
		private static List<string> SplitFields(string fields)
		{
			List<string> names = new List<string>();
			int depth = 0;
			int start = 0;
			for (int i = 0; i <= fields.Length; i++)
			{
				char c = i < fields.Length ? fields[i] : ',';
				if (c == '(' || c == '{')
				{
					depth++;
				}
				else if (c == ')' || c == '}')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					string item = fields.Substring(start, i - start).Trim();
					int end = item.IndexOfAny(new char[] { '.', '(', '{' });
					names.Add(end >= 0 ? item.Substring(0, end) : item);
					start = i + 1;
				}
			}
			return names;
		}

		private static string GetParameter(string queryString, string name)
		{
			foreach (string pair in queryString.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq) == name)
				{
					return Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			}
			return null;
		}
	}
}
