/*
 * Tracks which friends on the device's social platform and on Facebook also play, keeping one list
 * of ids per platform key. Update polls both login states each frame. A login schedules a sync,
 * which sends the friend ids through RequestNetwork.GetSocialMapping once the network session is
 * logged in. A logout drops that platform's list and schedules a notification. The
 * "/api/social/mappings" response refills the lists and schedules a notification, which a later
 * Update delivers through onFriendsUpdated. The constructor subscribes to the network's social
 * callbacks, so Destroy must be called to unsubscribe them.
 */
using System.Collections.Generic;
using SimpleJSON;
using Facebook.Unity;

public class FriendsManager
{
    private const string PLATFORM_FACEBOOK_KEY = "facebook";
    private const string DEBUG_TAG = "[FriendsMng] ";

    // AUTH
    private bool isAuthenticated = false;
    private bool isFbLoggedIn = false;
    /// <summary>
    /// Maps a platform key to the ids the mapping response returned for it. It stays null until the
    /// first response with data, and Reset only empties it, never nulls it.
    /// </summary>
    private Dictionary<string, List<string>> friends = null;
    private bool needsToNotifyFriends = false;
    public OnFriendsUpdated onFriendsUpdated;
    private bool needsToSyncFriends = false;

    public FriendsManager()
    {
        // Setup runs Reset first, so both login flags start false. An already signed-in user is
        // therefore seen as a fresh login on the first Update, which schedules a sync.
        Setup();
    }

    public void Destroy()
    {
        RequestNetwork rn = InstanceManager.RequestNetwork;
        if (rn != null)
        {
            rn.onSocialResponse -= OnSocialResponse;
            rn.onSocialResponseError -= OnSocialResponseError;
        }
    }

    public void Reset()
    {
        isAuthenticated = false;
        isFbLoggedIn = false;
        needsToSyncFriends = false;
        needsToNotifyFriends = false;

        if (friends != null)
        {
            friends.Clear();
        }
    }
    
    private void Setup()
    {
        Reset();

        RequestNetwork rn = InstanceManager.RequestNetwork;
        if (rn != null)
        {
            rn.onSocialResponse += OnSocialResponse;
            rn.onSocialResponseError += OnSocialResponseError;
        }
    }

    public void Update()
    {
        bool isAuth = UnityEngine.Social.localUser.authenticated;
        // The cached flag is compared with the live value, so each branch runs once per change.
        // true→false is a logout and drops that platform's friends. false→true is a login and asks
        // for a sync.
        if (isAuthenticated != isAuth)
        {
            if (isAuthenticated)
            {
                DiscardPlatformFriends(GetSocialPlatformKey());
                needsToNotifyFriends = true;
            }
            else
            {
                needsToSyncFriends = true;
            }
            isAuthenticated = isAuth;
        }

        if (InstanceManager.FacebookManager != null)
        {
            isAuth = InstanceManager.FacebookManager.IsLoggedIn();
            if (isFbLoggedIn != isAuth)
            {
                if (isFbLoggedIn)
                {
                    DiscardPlatformFriends(PLATFORM_FACEBOOK_KEY);
                    needsToNotifyFriends = true;
                }
                else
                {
                    needsToSyncFriends = true;
                }
                isFbLoggedIn = isAuth;
            }
        }

        // A pending sync takes priority: no notification is sent while it waits. The mapping
        // response or its error then sets needsToNotifyFriends again.
        if (needsToSyncFriends)
        {
            // The flag stays set until the network session is logged in, so the sync is retried
            // every frame until then.
            if (InstanceManager.RequestNetwork.IsLogged())
            {
                SyncFriends();
                needsToSyncFriends = false;
            }
        }
        else if (needsToNotifyFriends)
        {
            NotifyFriends();
            needsToNotifyFriends = false;
        }
    }

    private void OnSocialResponse(string _action, JSONNode _result)
    {
        switch (_action)
        {
            case "/api/social/mappings":
                {
                    JSONNode jsonNode = _result;
                    if (_result != null)
                    {
                        UnityEngine.Debug.Log(jsonNode.ToString());

                        string key = GetSocialPlatformKey();
                        // Both platform keys are read on every response. A platform whose node is
                        // null keeps its earlier list.
                        AddPlatformFriends(key, jsonNode[key]);

                        key = PLATFORM_FACEBOOK_KEY;
                        AddPlatformFriends(key, jsonNode[key]);

                        needsToNotifyFriends = true;
                    }
                }
                break;
        }
    }

    private void OnSocialResponseError(string action, JSONNode result)
    {
        // An error still notifies, so listeners waiting for a sync are released even though no
        // list changed.
        needsToNotifyFriends = true;
    }

    private string GetSocialPlatformKey()
    {
        return LoginManager.GetSocialPlatformKeyFromPlatform(InstanceManager.RequestNetwork.platform);
    }

    private void DiscardPlatformFriends(string _platformKey)
    {
        if (friends != null && friends.ContainsKey(_platformKey))
        {
            friends.Remove(_platformKey);
        }
    }
    
    /// <summary>
    /// A non-null node replaces the whole list for that key with the nodes' Value strings. The
    /// dictionary and the entry are created on first use.
    /// </summary>
    private void AddPlatformFriends(string _platformKey, JSONNode platformNode)
    {
        if (platformNode != null)
        {
            if (friends == null)
            {
                friends = new Dictionary<string, List<string>>();
            }

            if (!friends.ContainsKey(_platformKey))
            {
                friends.Add(_platformKey, new List<string>());
            }

            List<string> platfomList = friends[_platformKey];
            platfomList.Clear();
            foreach (JSONNode node in platformNode.Childs)
            {
                platfomList.Add(node.Value);
            }
        }
    }

    public bool IsSynchronizing()
    {
        return needsToSyncFriends;
    }

    private void NotifyFriends()
    {
        if (onFriendsUpdated != null)
        {
            onFriendsUpdated();
        }
    }

    /// <summary>
    /// Sums the list sizes across platforms, so an id listed under both keys counts twice. For
    /// example, 3 platform ids and 2 Facebook ids give 5.
    /// </summary>
    public int GetFriendsPlayingAmount()
    {
        int num = 0;
        if (friends != null)
        {
            foreach(KeyValuePair<string, List<string>> pair in friends)
            {
                num += pair.Value.Count;
            }
        }
        return num;
    }

    private void SyncFriends()
    {
        RequestNetwork rn = InstanceManager.RequestNetwork;
        if (rn != null)
        {
            JSONNode syncFriendsNode = new JSONClass();
            
            if (UnityEngine.Social.localUser.authenticated)
            {
                JSONArray friends = new JSONArray();

                foreach (UnityEngine.SocialPlatforms.IUserProfile userProfile in UnityEngine.Social.localUser.friends)
                {
                    friends.Add(userProfile.id);
                }
                // The social list is keyed by rn.platform in the request, while the response is
                // read under GetSocialPlatformKey(), which is derived from that same platform
                // value.
                syncFriendsNode.Add(rn.platform, friends);
            }

            if (FB.IsLoggedIn)
            {
                JSONArray friends = new JSONArray();
                // Facebook ids come from the "id" field of each entry in the cached profile's
                // friends.data array.
                JSONArray friendsNode = InstanceManager.FacebookManager.userProfile["friends"]["data"].AsArray;
                foreach(JSONNode node in friendsNode)
                {
                    friends.Add(node["id"]);
                }
                syncFriendsNode.Add("facebook", friends);
            }

            rn.GetSocialMapping(syncFriendsNode);
        }
    }

    public static void Log(string _msg)
    {
        UnityEngine.Debug.Log(DEBUG_TAG + _msg);
    }

    public static void LogError(string _msg)
    {
        UnityEngine.Debug.LogError(DEBUG_TAG + _msg);
    }

    public void CheatEvent(string _cmd)
    {
        switch(_cmd)
        {
            case "fm.np":
                {
                    Log("Num friends playing = " + GetFriendsPlayingAmount());
                }
                break;
        }
    }

    public delegate void OnFriendsUpdated();
}
