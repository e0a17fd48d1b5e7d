/*
 * Applies customization JSON sent by the server. An optional "experiment" object and an optional
 * "customizations" array are each passed to processContent, which rewrites definition properties
 * from "rules" and adds welcome popups from "popups". Before each entry is processed, its "code"
 * is stored in customizationCode, and AddPopups stores each popup type in customizationPopupType,
 * so reward buttons built for that entry capture both values. Popups are assembled by AddPopup
 * from the entry's texts, pictures, params and buttons sub-objects through the Parse helpers.
 * After all entries are handled, the rule set is reloaded through RulesManager.
 */
using System;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Manage all changes received from Customizer that will be applied through collection rule values
///</summary>
public class CustomizerManager {
    const bool DEBUG_ENABLED = false;
    const string DEBUG_TAG = "[CUSTOMIZER] ";

    /// <summary>
    /// Code of the entry being processed, or -1 until the first entry is read; ParseButton attaches
    /// it to reward buttons.
    /// </summary>
    long customizationCode = -1;
    /// <summary>
    /// Popup type key being processed, set by AddPopups and passed to reward buttons.
    /// </summary>
    string customizationPopupType = string.Empty;

    public CustomizerManager() {
    }

    /**
     * Process the received json and update Definition and popups
     */
    public void processCustomizer(JSONNode customizerJson, bool onlyPopups = false) {
        // The experiment is processed before the customizations array, so any definition property
        // set by both receives the array's value after the experiment's.
        Debug.Log (DEBUG_TAG + "JSON object received from Server:  " + customizerJson.ToString ());

        //Create GUI popup
        JSONNode bodyObject = customizerJson ["experiment"];
        if (bodyObject != null) {
            //Set new customization code
            this.customizationCode = bodyObject["code"].AsLong;

            //Process the experiment
            processContent(bodyObject, onlyPopups);
        }

        //Modify rules with customizations
        var customizationObjects = customizerJson ["customizations"] as JSONArray;
        if (customizationObjects != null) {  // bodyObject is a JSONArray
            for (int i = 0; i < customizationObjects.Count; i++) {
                JSONNode customizationObject = customizerJson ["customizations"] [i];
                if (customizationObject != null) {
                    //Set new customization code
                    this.customizationCode = customizationObject["code"].AsLong;

                    //Process each customization
                    processContent(customizationObject, onlyPopups);
                }
            }
        }

        //Parse customized definitions
        RulesManager.Instance.LoadRules();
    }

    /// <summary>
    /// With onlyPopups true, the "rules" section is skipped and only popups are added; an entry
    /// without "content" does nothing.
    /// </summary>
    void processContent(JSONNode bodyJObj, bool onlyPopups = false) {
        JSONNode contentJObj = bodyJObj ["content"];
        if (contentJObj != null) {

            //Update definitions ?
            if (onlyPopups == false) {
                JSONNode rulesJObj = contentJObj ["rules"];
                if (rulesJObj != null) {
                    this.AlterRulesFiles (rulesJObj);
                }
            }

            //Add popups
            JSONNode popupsJObj = contentJObj ["popups"];
            if (popupsJObj != null) {
                this.AddPopups (popupsJObj);
            }
        }
    }

    /**
     * Replace rule properties with received values over generic rules
     */
    void AlterRulesFiles(JSONNode rulesJObj) {

        // Walks three object levels: rule group key, then definition id, then attribute id mapped
        // to its new value. The group key is only used to reach its children, and definitions are
        // looked up by id alone.
        foreach (String defId in rulesJObj.AsObject.m_Dict.Keys) {//definitions with this tag ex: CreaturesDeck, ShopCard

            JSONNode definitionJSONNode = rulesJObj [defId];

            if (definitionJSONNode != null) {

                foreach (String customDefId in definitionJSONNode.AsObject.m_Dict.Keys) {//definitions with this id ex: cat, CustomizableCardDeck1

                    DefinitionNode defNode = DefinitionsManager.Instance.GetDefinition (customDefId);
                    JSONNode attributesJObj = definitionJSONNode [customDefId];

                    // Unknown definition ids and unknown attributes are reported through the error
                    // notifier and skipped, and the remaining entries still apply.
                    if (defNode == null) {
                        InstanceManager.ErrorNotifier.Customizer_NoDefinitionFound (customDefId);
                    } else {
                        if (attributesJObj != null) {

                            foreach (String attId in attributesJObj.AsObject.m_Dict.Keys) {//attributes with this tag ex: Errate, Desc

                                if (defNode.ContainsProperty (attId)) {

                                    // Values are handed over as strings, whatever their JSON type.
                                    defNode.changeValueByCustomizer (attId, (String)attributesJObj [attId]);

                                } else {

                                    InstanceManager.ErrorNotifier.Customizer_NoAttributeFound (customDefId, attId);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /**
     * Create a popup for each one the received by Customizer
     */
    void AddPopups(JSONNode popupsJObj) {

        foreach (String popupType in popupsJObj.AsObject.m_Dict.Keys) {//Popups with this tag, ex: default, url

            // Set before AddPopup so that ParseButton can pass the current type to reward buttons.
            this.customizationPopupType = popupType;

            JSONNode popupJObj = popupsJObj [popupType];

            AddPopup (popupType, popupJObj);
        }
    }

    void AddPopup(String popupType, JSONNode popupJObj) {

        // Only the "default" and "url" types produce a popup, and any other key is ignored;
        // "default" uses its single "button" for both the accept and cancel slots.
        if (popupType.Equals("default")) {
            string title = ParseText (popupJObj, "title");
            string message = ParseText (popupJObj, "message");
            WelcomePopupsManager.ButtonAction button = ParseButton (popupJObj, "button");
            string iconURL = ParseImageURL (popupJObj, "icon");

            InstanceManager.WelcomePopupsManager.AddWelcomePopup (title, message,
                button, button, iconURL);

        } else if (popupType.Equals("url")) {
            string title = ParseText (popupJObj, "title");
            string message = ParseText (popupJObj, "message");
            WelcomePopupsManager.ButtonAction buttonAccept = ParseButton (popupJObj, "buttonAccept");
            WelcomePopupsManager.ButtonAction buttonCancel = ParseButton (popupJObj, "buttonCancel");
            string iconURL = ParseImageURL (popupJObj, "icon");

            InstanceManager.WelcomePopupsManager.AddWelcomePopup (title, message,
                buttonAccept, buttonCancel, iconURL);
        }
    }

    /// <summary>
    /// Reads texts[key]; with no "texts" object it returns an empty string, while ParseImageURL and
    /// ParseParams return null in the same case.
    /// </summary>
    string ParseText(JSONNode popupJObj, string key) {
        JSONNode textsJObj = popupJObj ["texts"];

        if (textsJObj != null) {
            return (String)textsJObj [key];
        }

        return string.Empty;
    }

    string ParseImageURL(JSONNode popupJObj, string key) {
        JSONNode imagesJObj = popupJObj ["pictures"];

        if (imagesJObj != null) {
            return (String)imagesJObj [key];
        }

        return null;
    }

    string ParseParams(JSONNode popupJObj, string key) {
        JSONNode paramsJObj = popupJObj ["params"];

        if (paramsJObj != null) {
            return (String)paramsJObj [key];
        }

        return null;
    }

    /// <summary>
    /// A button's label comes from texts under the same key as the button: key "buttonAccept" reads
    /// buttons.buttonAccept.action and texts.buttonAccept. For "reward", the button's "param" names
    /// a key inside "params", and the current customizationCode and customizationPopupType are
    /// attached.
    /// </summary>
    WelcomePopupsManager.ButtonAction ParseButton(JSONNode popupJObj, string key) {
        JSONNode buttonsJObj = popupJObj ["buttons"];

        if (buttonsJObj != null) {
            JSONNode buttonJObj = buttonsJObj [key];

            if (buttonJObj != null) {
                string action = (String)buttonJObj ["action"];

                if (string.IsNullOrEmpty (action) == false) {
                    switch (action) {
                    
                    case "close":
                        return WelcomePopupsManager.GetButtonAction_Close (ParseText (popupJObj, key));
                    
                    case "buy":
                        // A "buy" action, an unknown action, an empty action or a missing button
                        // all end at the close button with an empty label below.
                        break;
                    
                    case "shop":
                        return WelcomePopupsManager.GetButtonAction_OpenShop (ParseText (popupJObj, key));

                    case "url":
                        return WelcomePopupsManager.GetButtonAction_OpenURL (ParseText (popupJObj, key), (String)buttonJObj ["url"]);

                    case "reward":
                        return WelcomePopupsManager.GetButtonAction_Reward (ParseText (popupJObj, key), ParseParams (popupJObj, (String)buttonJObj ["param"]), this.customizationCode, this.customizationPopupType);
                    }
                }
            }
        }

        return WelcomePopupsManager.GetButtonAction_Close (string.Empty);
    }
}
