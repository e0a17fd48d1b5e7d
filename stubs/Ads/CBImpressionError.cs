// Stand-in for the Chartboost SDK's CBImpressionError (Chartboost ads for Unity): why an ad did not show.
namespace ChartboostSDK
{
	/// <summary>
	/// Why an ad did not show; here it is always that none was found.
	/// </summary>
	public enum CBImpressionError
	{
		NoAdFound
	}
}
