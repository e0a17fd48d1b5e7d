/*
 * Builds Facebook feed posts from "newsfeed" definition nodes and hands them to the Facebook
 * manager. Both share methods fill a NewsFeed with the lazily resolved link URL, localized title
 * and description, and a picture URL made from the node's sku. They log any exception instead of
 * throwing it. A cheat hook cycles through two test skus.
 */
using FacebookAPI;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class NewsFeedManager
{
	public string newsfeedUrl = null;
    public string NewsfeedUrl
    {
        get
        {
            // The URL is looked up in settings only while the field is null, and a fixed page is
            // used when settings give an empty value; setting it back to null makes the next read
            // look it up again.
            if (newsfeedUrl == null)
            {
                newsfeedUrl = RulesManager.Instance.GetSettingsNewsfeedUrl();
                if (string.IsNullOrEmpty(newsfeedUrl))
                {
                    newsfeedUrl = "http://www.facebook.com/examplegame";
                }
            }
            return newsfeedUrl;
        }
        set
        {
            newsfeedUrl = value;
        }
    }
	
	public void ShareNewsFeed(string newsFeedSku)
	{	
		try
		{
			Dictionary<string, DefinitionNode> newsfeedNode = DefinitionsManager.Instance.GetDefinitions("newsfeed");
			// A sku missing from the dictionary makes the indexer throw rather than return null,
			// so that case ends in the catch block.
			DefinitionNode node = newsfeedNode[newsFeedSku];
			
			if(node != null)
			{
				NewsFeed newsfeed = new NewsFeed();
				newsfeed.toId 			= string.Empty;
				newsfeed.link 			= NewsfeedUrl;
				newsfeed.linkName 		= Localization.Get(node.Get("tidTittle"));
				newsfeed.linkDescription = Localization.Get(node.Get("tidDesc"));
				newsfeed.linkCaption 	= string.Empty;
				newsfeed.picture 		= ResourceLoader.ObtainAssetURL(TransformSkuToFileName(node.Get("sku")));
				
				InstanceManager.FacebookManager.PostToFeed(newsfeed);
			}
		}
		catch
		{
			Debug.LogError("Error proccessing share newsfeed: " + newsFeedSku);
		}
	}

	public void ShareBattleNewsFeed(string _shipType, string _enemy)
	{
		try
		{
			DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory("newsfeed", "nf_victory");
			
			if(node != null)
			{
				NewsFeed newsfeed = new NewsFeed();
				newsfeed.toId 			= string.Empty;
				newsfeed.link 			= NewsfeedUrl;
				// One temporary text object is used for both the title and the description, each
				// with its own tag replaced.
				SSString feedText = SSString.GetSSStringTemp(0);
				feedText.Tid = node.Get("tidTittle");
				feedText.SetTagParamText("%enemyLvl%", _enemy);
				newsfeed.linkName = feedText.Text;
				feedText.Clear();
				feedText.Tid = node.Get("tidDesc");
				feedText.SetTagParamText("%shipName%", _shipType);
				newsfeed.linkDescription = feedText.Text;
				newsfeed.linkCaption 	= string.Empty;
				newsfeed.picture 		= ResourceLoader.ObtainAssetURL(TransformSkuToFileName(node.Get("sku")));
				
				InstanceManager.FacebookManager.PostToFeed(newsfeed);
			}
		}
		catch
		{
			Debug.LogError("Error proccessing share newsfeed: nf_victory");
		}
	}

   

	private string TransformSkuToFileName(string sku)
	{
		// For example, sku "nf_victory" gives "newsfeed/nf_victory.png".
		return "newsfeed/"+ sku +".png";
	}

	private string[] debug_newsFeedSkus = { "nf_victory", "nf_plunder_room" };
	private int debug_newsFeedSkusIndex = 0;

	public void CheatEvent(string eventName)
	{
		switch (eventName)
		{
			case "nf.share":
			// The modulo wraps the index, so calls 0, 1 and 2 share nf_victory, nf_plunder_room
			// and then nf_victory again.
			ShareNewsFeed(debug_newsFeedSkus[debug_newsFeedSkusIndex%debug_newsFeedSkus.Length]);
			debug_newsFeedSkusIndex++;
			break;
		}

	}

}
