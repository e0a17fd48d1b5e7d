// Stand-in for the namespace FacebookAPI of the older Facebook SDK (Facebook SDK for Unity):
// NewsFeedManager.cs has `using FacebookAPI;` but uses nothing from it.
namespace FacebookAPI
{
	/// <summary>
	/// Holds the namespace so the using directive resolves; it has no members.
	/// </summary>
	internal static class FacebookApiNamespace
	{
	}
}
