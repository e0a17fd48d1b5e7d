// Stand-in for the Facebook SDK's AccessToken (Facebook SDK for Unity): the local test user's token.
using System.Collections.Generic;

namespace Facebook.Unity
{
	/// <summary>
	/// The token of the logged-in user; CurrentAccessToken is null while nobody is logged in.
	/// </summary>
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }

		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions;
		}

		public override string ToString()
		{
			return "{UserId: " + UserId + ", Permissions: " + string.Join(",", Permissions) + "}";
		}
	}
}
