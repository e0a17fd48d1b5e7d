// Stand-in for the Chartboost SDK's CBLocation (Chartboost ads for Unity): a named ad placement.
namespace ChartboostSDK
{
	/// <summary>
	/// A named place in the game where an ad may show.
	/// </summary>
	public class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");

		private readonly string name;

		private CBLocation(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
