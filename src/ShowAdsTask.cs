/// <summary>
/// The ad shown on entering the city: AdsManager plays it and calls OnShowIntroCityDone when it
/// is over, or at once when no ad can be shown.
/// </summary>
public class ShowAdsTask : Task
{
	protected override void ExtendedPerform()
	{
		AdsManager adsManager = InstanceManager.AdsManager;
		if(adsManager != null)
		{
			adsManager.ShowIntroCityTask(this);
		}
		else
		{
			NotifyDone();
		}
	}

	public void OnShowIntroCityDone()
	{
		NotifyDone();
	}
}
