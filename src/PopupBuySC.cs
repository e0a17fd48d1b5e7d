/*
 * Popup showing a premium currency price and the soft currency and three other resource amounts it
 * converts to. OnBuy runs onResponseBuy once and closes; it does not buy anything itself.
 */
using UnityEngine;

public class PopupBuySC : Popup
{

    public delegate void ResponseBuy();

    public UILabel m_title;
    public UILabel m_text;
    public UILabel m_buyButtonLabel;
    public GameObject m_packSCGroup;
    public UILabel m_packSCAmount;
    public GameObject m_packR1Group;
    public UILabel m_packR1Amount;
    public GameObject m_packR2Group;
    public UILabel m_packR2Amount;
    public GameObject m_packR3Group;
    public UILabel m_packR3Amount;

    public DistributeArea m_distributeArea;

    public ResponseBuy onResponseBuy;

    /// <summary>
    /// Stops a second OnBuy from firing the callback again.
    /// </summary>
    private bool canBuy = true;

    public override void OnDestroy()
    {
        base.OnDestroy();

        m_title = null;
        m_text = null;
        m_buyButtonLabel = null;
    }

    public void OnClose()
    {
        Close();
    }

    public void OnBuy()
    {
        if (!canBuy)
            return;
        
        canBuy = false;
        
        if (onResponseBuy != null)
            onResponseBuy();
        
        Close();
    }

    /// <summary>
    /// Each of the four groups is shown only when its amount is above zero, so an r2 amount of 0
    /// hides that group. Distribute runs after all groups are toggled, so it lays out the final
    /// set.
    /// </summary>
    public void Setup(SSString text, long pcPrice, long scConvertion, long r1Convertion, long r2Convertion, long r3Convertion)
    {
        m_text.ssString = text;
        m_buyButtonLabel.text = pcPrice.ToString();

        SetupGroup(scConvertion, m_packSCGroup, m_packSCAmount);
        SetupGroup(r1Convertion, m_packR1Group, m_packR1Amount);
        SetupGroup(r2Convertion, m_packR2Group, m_packR2Amount);
        SetupGroup(r3Convertion, m_packR3Group, m_packR3Amount);

        m_distributeArea.Distribute();
    }

    private void SetupGroup(long convertion, GameObject group, UILabel text)
    {
        if (convertion > 0)
        {
            group.SetActive(true);
            text.text = convertion.ToString();
        }
        else
        {
            group.SetActive(false);
        }
    }
}
