/*
 * Creates UI pieces for the game. It fills reward icons and amount labels from raw transaction
 * strings through Transaction helpers, and it instantiates prefabs loaded from Resources by fixed
 * paths. World map hazard signals are built by looking up the hazard definition and getting its
 * icon name from RulesManager. That icon name and the other options are then passed to
 * WorldMapSignal.Setup.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourcesCatalog
{
    private static Dictionary<string, int> rewardSpriteLookup;

    public ResourcesCatalog()
    {
    }
    
    #region "Rewards"
    public string GetRewardSCSpriteName()
    {
        return "icon_coins";
    }
    public string GetRewardPCSpriteName()
    {
        return "icon_currency";
    }
    /// <summary>
    /// Maps "sc" to the coins icon and "pc" to the currency icon; any other value leaves the
    /// sprite's current name unchanged.
    /// </summary>
    public void SetRewardIcon(UISprite _sprite, string _currency)
    {
        if(_sprite != null)
        {
            switch(_currency)
            {
                case "sc":
                _sprite.spriteName = GetRewardSCSpriteName();
                break;
                case "pc":
                _sprite.spriteName = GetRewardPCSpriteName();
                break;
            }
        }       
    }
    public void SetRewardAmount(UILabel _amountLabel, string _amount)
    {
        if(_amountLabel != null)
        {
            _amountLabel.SetText(_amount, true);
        }
    }
    /// <summary>
    /// Each part is filled only when its widget is given, so either one can be passed as null.
    /// </summary>
    public void SetReward(UISprite _icon, UILabel _amountLabel, string _rawCurrency)
    {
        if(_icon != null)
        {
            string icon = Transaction.GetCurrencyInRawTransaction(_rawCurrency);
            SetRewardIcon(_icon, icon);
        }
        if(_amountLabel != null)
        {
            string amount = Transaction.GetAmountInRawTransaction(_rawCurrency);
            SetRewardAmount(_amountLabel, amount);
        }
    }
    #endregion
    
    public GameObject CreateRoomButton()
    {
        string resoucePath = "Prefabs/UI/Battle/RoomButton";
        return InstantiatePrefab(resoucePath);
    }
    
    /// <summary>
    /// Logs and returns null when nothing is found at the Resources path, so callers must check the
    /// result.
    /// </summary>
    GameObject InstantiatePrefab(string _name)
    {
        GameObject newInstance = null;
        Object resource = Resources.Load(_name);
        if(resource == null)
        {
            Debug.LogError("Prefab " + _name + " not found.");            
        }
        else
        {
            newInstance = Object.Instantiate(resource) as GameObject;
        }
        return newInstance;
    }
    GameObject CreateWorldMapSignal(string _iconName, bool _showClickableEffect, bool _showFullMode, WorldMapSignal.OnClickDelegate _onClicked)
    {
        string resoucePath = "Prefabs/UI/WorldMap/WorldMapSignal";        
        GameObject newInstance = InstantiatePrefab(resoucePath);
        if(newInstance != null)
        {
            WorldMapSignal worldMapSignal = newInstance.GetComponent<WorldMapSignal>();
            if(worldMapSignal != null)
            {
                worldMapSignal.Setup(_iconName, _showClickableEffect, _showFullMode, _onClicked);
            }
        }
        return newInstance;
    }
    /// <summary>
    /// Returns null when the sku has no definition in the "hazards" category or the prefab can't be
    /// loaded. Setup is skipped if the prefab has no WorldMapSignal component.
    /// </summary>
    public GameObject CreateWorldMapHazardSignal(string _hazardSku, bool _showClickableEffect, bool _showFullMode = false, WorldMapSignal.OnClickDelegate _onClicked = null)
    {
        GameObject newInstance = null;
        DefinitionNode hazardData = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", _hazardSku);
        if(hazardData != null)
        {
            string iconName = RulesManager.Instance.GetHazardIconName(hazardData);
            newInstance = CreateWorldMapSignal(iconName, _showClickableEffect, _showFullMode, _onClicked);
        }
        return newInstance;
    }    
}
