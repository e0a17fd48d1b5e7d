// Stand-in for the Chartboost SDK's Chartboost (Chartboost ads for Unity): no ads are available, so
// every interstitial fails to load.
using System;
using UnityEngine;

namespace ChartboostSDK
{
	/// <summary>
	/// The component the game adds to its ads object, and the static interstitial calls. Each
	/// request answers didFailToLoadInterstitial (NoAdFound) on a later frame.
	/// </summary>
	public class Chartboost : MonoBehaviour
	{
		// No ad is ever shown, so it is never dismissed.
		#pragma warning disable CS0067
		public static event Action<CBLocation> didDismissInterstitial;
		#pragma warning restore CS0067
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;

		public static void showInterstitial(CBLocation location)
		{
			Debug.Log("[Chartboost stand-in] showInterstitial " + location + ": no ad available");
			AdsDispatcher.Post(delegate()
			{
				if (didFailToLoadInterstitial != null)
				{
					didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
				}
			});
		}
	}
}
