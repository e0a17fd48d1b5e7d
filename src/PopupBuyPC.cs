/*
 * Popup offering the premium currency pack that covers a needed amount. Setup shows the message,
 * picks a pack from the credit packs listed in the first shop category and fills the amount and
 * price labels. OnBuy buys that pack through the shop manager, calls onResponseBuy and closes, at
 * most once per popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PopupBuyPC : Popup
{

    public delegate void ResponseBuy();

    public UILabel m_title;
    public UILabel m_text;
    public UILabel m_buyButtonLabel;
    public UILabel m_packPCAmount;
    public UISprite m_packPCIcon;

    public ResponseBuy onResponseBuy;

    private DefinitionNode m_defPackPC;

    /// <summary>
    /// Cleared by the first OnBuy, so repeated taps don't buy twice.
    /// </summary>
    private bool canBuy = true;

    public override void OnDestroy()
    {
        base.OnDestroy();

        m_title = null;
        m_text = null;
        m_buyButtonLabel = null;
        m_packPCIcon = null;
        m_packPCAmount = null;

        m_defPackPC = null;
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

        BuyPremiumCurrency();
        if (onResponseBuy != null)
            onResponseBuy();

        Close();
    }

    public void SetText(SSString text)
    {
        m_text.ssString = text;
    }

    /// <summary>
    /// Walks shop_category_1's comma-separated items in order, keeps those found in the credits
    /// definitions, and returns the first whose useAction amount is at least pcNeeded, or else the
    /// last one. Example: packs of 100, 500 and 1200 with pcNeeded 300 give the 500 pack; with 2000
    /// they give the 1200 pack. Returns null when the category is missing.
    /// </summary>
    private DefinitionNode GetPackForPC(long pcNeeded)
    {
        Dictionary<string, DefinitionNode> defShopCategories = DefinitionsManager.Instance.GetDefinitions("shopCategories");

        DefinitionNode defCategory1;
        DefinitionNode defSelected = null;

        if (defShopCategories.ContainsKey("shop_category_1"))
        {
            defCategory1 = defShopCategories["shop_category_1"];

            string defItems = defCategory1.Get("items");

            // They all belong to categories 1 and they are PC packs
            string[] items = defItems.Split(new Char[] { ',' });

            int iLength = items.Length;

            List<DefinitionNode> defPackPCArray = new List<DefinitionNode>();

            // The definitions of PC packs are in useAction of categ 1, so we check it
            Dictionary<string, DefinitionNode> defPackPCDictionary = DefinitionsManager.Instance.GetDefinitions("credits");

            DefinitionNode defPackTemp = null;
            for (int i = 0; i < iLength; ++i)
            {
                if (defPackPCDictionary.ContainsKey(items[i]))
                {
                    defPackTemp = defPackPCDictionary[items[i]];
                    if (defPackTemp != null)
                    {
                        defPackPCArray.Add(defPackTemp);
                    }
                }
            }

            DefinitionNode[] defPackArray = defPackPCArray.ToArray();

            int length = defPackArray.Length;

            for (int i = 0; i < length; ++i)
            {
                string useAction = defPackArray[i].Get("useAction");
                int premiumCurrency = Convert.ToInt32(useAction);

                if (premiumCurrency >= pcNeeded)
                {
                    defSelected = defPackArray[i];
                    break;
                }
            }
            if(defSelected == null)
            {
                defSelected = defPackArray[length - 1];
            }
        }

        return defSelected;
    }

    /// <summary>
    /// Labels are filled only for packs of type premium_currency. The button shows the store's
    /// formatted price, or priceUSD with a dollar sign when the store returns null.
    /// </summary>
    private void SetPackPC(DefinitionNode def)
    {
        m_defPackPC = def;

        string sType = def.Get("type");

        if (sType == "premium_currency")
        {
            string sPrice = def.Get("useAction");

            m_packPCAmount.SetText("x" + sPrice, true);
            string price = InstanceManager.StoreManager.GetProductFormattedPriceByProductId(def.Get(StoreManager.GetStoreDefinitionsID()));
            if (price == null)
                price = "$" + def.Get("priceUSD");
            m_buyButtonLabel.SetText(price, true);
        }
    }

    public void Setup(SSString text, long pcNeeded)
    {
        
        SetText(text);

        DefinitionNode defPackPC = GetPackForPC(pcNeeded);
        if (defPackPC != null)
            SetPackPC(defPackPC);
        else
            Debug.LogError("No PC pack found.");
    }

    /// <summary>
    /// Uses the pack chosen in Setup, so Setup must have found one first.
    /// </summary>
    public void BuyPremiumCurrency()
    {
        string sSlotIndex = m_defPackPC.Get("sku");
        InstanceManager.ShopManager.BuyItem(sSlotIndex, true, true);
    }
}
