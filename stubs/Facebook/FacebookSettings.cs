// Stand-in for the Facebook SDK's FacebookSettings (Facebook SDK for Unity): the app id the SDK would
// read from its settings asset.
namespace Facebook.Unity
{
	/// <summary>
	/// There is no settings asset here; the app id is a fixed local name.
	/// </summary>
	public static class FacebookSettings
	{
		public static string AppId
		{
			get { return "local-test-app"; }
		}
	}
}
