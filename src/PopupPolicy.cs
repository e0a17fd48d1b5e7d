/*
 * Shows the policy; accepting saves its version, reports it, and closes.
 */
using UnityEngine;

public class PopupPolicy : Popup
{
	public void OnPolicyLink()
	{
		MyUtils.OpenPolicy();
	}

	public void OnAccept()
	{
        InstanceManager.SettingsManager.PolicyAccepted(RulesManager.Instance.GetPolicyVersion());
		InstanceManager.MetricsManager.LegalAccepted();
        Close();
	}
}
