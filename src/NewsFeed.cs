/*
 * Holds the recipient id, link texts, picture, media source, and action name and link of a feed
 * post, each an initially empty public string.
 */
using UnityEngine;
using Facebook.Unity;
using SimpleJSON;

public class NewsFeed
{
    public string toId = string.Empty;
    public string link = string.Empty;
    public string linkName = string.Empty;
    public string linkCaption = string.Empty;
    public string linkDescription = string.Empty;
    public string picture = string.Empty;
    public string mediaSource = string.Empty;
    public string actionName = string.Empty;
    public string actionLink = string.Empty;
}
