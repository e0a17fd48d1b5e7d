// Stand-in for the Facebook SDK's HttpMethod (Facebook SDK for Unity): the Graph request verb.
namespace Facebook.Unity
{
	/// <summary>
	/// Graph request verb; only GET is used.
	/// </summary>
	public enum HttpMethod
	{
		GET
	}
}
