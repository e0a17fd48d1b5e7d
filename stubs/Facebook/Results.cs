// Stand-in for the Facebook SDK's result interfaces (Facebook SDK for Unity): ILoginResult,
// IGraphResult, IShareResult, IAppRequestResult and the one class that answers them all.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	/// <summary>
	/// A finished call: Error is null on success, RawResult holds the JSON answer.
	/// </summary>
	internal class FacebookResult : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
	{
		public string Error { get; private set; }

		public string RawResult { get; private set; }

		public AccessToken AccessToken { get; private set; }

		internal FacebookResult(string error, string rawResult, AccessToken accessToken)
		{
			Error = error;
			RawResult = rawResult;
			AccessToken = accessToken;
		}
	}
}
