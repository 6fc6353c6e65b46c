/*
 * GetFriends either returns the cached friend list or asks Facebook for it. FBFriendsCallback
 * wraps each Facebook user in a handler-less BelviniaUser, and LoadFriendsBelviniaIds then queries
 * profiles by a comma-joined list of facebook_ids. FriendsProfilesSuccess fills in ID and profile
 * on each matching friend, and a successful Synchronize ends the chain by passing the list to the
 * caller. Callbacks are replaced on every GetFriends call, so a later call takes over the
 * callbacks of a request still running. A server failure sets the list to null, so the next call
 * starts over.
 */
using System;
using System.Collections.Generic;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Managers;
using Belvinia.Services;

/// <summary>
/// Loads a user's Facebook friends, matches them to Belvinia profiles by facebook_id, then syncs
/// the friend relations.
/// </summary>
public class BelviniaUserFBFriendsHandler
{
    /// <summary>
    /// Null means not loaded yet; non-null, even empty, means cached. The list is assigned before
    /// profile matching finishes, so a GetFriends call made mid-chain receives it only partly
    /// filled.
    /// </summary>
    private List<BelviniaUser> fbFriends;

    private FriendsCallback friendsCallback;

    private ErrorCallback friendsErrorCallback;

    public BelviniaUserFBFriendsHandler()
    {
    }

    public List<BelviniaUser> Friends
    {
        get
        {
            return this.fbFriends;
        }
    }

    private void FBFriendsCallback(List<FacebookUser> friendsList)
    {
        Helpers.DebugLog("BelviniaUserFBFriendsHandler::FBFriendsCallback", DebugType.GENERIC);
        // A null Facebook list is reported through the error path with a fixed message.
        if (object.Equals(friendsList, null))
        {
            this.FBFriendsErrorCallback("BelviniaUserFBFriendsHandler::FBFriendsCallback - not possible to retrieve FB Friends list");
        }
        else
        {
            Helpers.DebugLog(string.Concat("BelviniaUserFBFriendsHandler::FBFriendsCallback - friends count: ", friendsList.Count), DebugType.GENERIC);
            this.fbFriends = new List<BelviniaUser>();
            foreach (FacebookUser name in friendsList)
            {
                // Created with friend true, so these instances carry no handlers of their own.
                BelviniaUser belviniaUser = new BelviniaUser(true)
                {
                    FBUser = name
                };
                this.fbFriends.Add(belviniaUser);
                Helpers.DebugLog(string.Concat("BelviniaUserFBFriendsHandler::FBFriendsCallback - a friend: ", name.Name), DebugType.GENERIC);
            }
            // With no friends, the empty list goes straight to the caller and stays cached; no
            // profile query or synchronization runs.
            if (this.fbFriends.Count <= 0)
            {
                if (this.friendsCallback != null)
                {
                    this.friendsCallback(this.fbFriends);
                }
            }
            else
            {
                this.LoadFriendsBelviniaIds();
            }
        }
    }

    private void FBFriendsErrorCallback(string error)
    {
        Helpers.DebugLog(string.Concat("BelviniaUserFBFriendsHandler::FBFriendsErrorCallback - error: ", error), DebugType.GENERIC);
        if (this.friendsErrorCallback != null)
        {
            this.friendsErrorCallback(error);
        }
    }

    private void FriendsProfilesError(Exception error)
    {
        string str = (object.Equals(error, null) || error.Message == null ? "Server generic error" : error.Message.ToString());
        Helpers.DebugLog(string.Concat("BelviniaUserFBFriendsHandler::FriendsProfilesError - error: ", str), DebugType.GENERIC);
        // Dropping the cache makes the next GetFriends request start again from Facebook.
        this.fbFriends = null;
        if (this.friendsErrorCallback != null)
        {
            this.friendsErrorCallback(str);
        }
    }

    private void FriendsProfilesSuccess(Profile[] profiles)
    {
        Helpers.DebugLog("BelviniaUserFBFriendsHandler::FriendsProfilesSuccess", DebugType.GENERIC);
        if (!object.Equals(profiles, null))
        {
            string str = "BelviniaUserFBFriendsHandler::FriendsProfilesSuccess - friends profiles count: ";
            int num = (int)profiles.Length;
            Helpers.DebugLog(string.Concat(str, num.ToString()), DebugType.GENERIC);
            List<string> strs = new List<string>();
            for (int i = 0; i < (int)profiles.Length; i++)
            {
                Profile profile = profiles[i];
                Dictionary<string, object> dictionary = profile.properties;
                // Profiles without a facebook_id property are skipped.
                if (dictionary.ContainsKey("facebook_id"))
                {
                    string item = (string)dictionary["facebook_id"];
                    // Find returns the first friend with the same Facebook id. The player's own
                    // profile, which the query also returns, matches no friend and so is not added
                    // to strs.
                    BelviniaUser belviniaUser = this.fbFriends.Find((BelviniaUser f) => f.FBUser.ID.Equals(item));
                    if (!object.Equals(belviniaUser, null))
                    {
                        belviniaUser.ID = profile.ID;
                        belviniaUser.BelviniaProfile = profile;
                        strs.Add(profile.ID);
                        Helpers.DebugLog(string.Concat("BelviniaUserFBFriendsHandler::FriendsProfilesSuccess - found a friend Belvinia Profile: ", belviniaUser.FBUser.Name, ", id: ", profile.id), DebugType.GENERIC);
                    }
                }
            }
            // Synchronizes using only the ids of matched friends, which may be an empty list. The
            // caller's callback runs only after this call succeeds.
            FriendsManager.Instance.Synchronize(strs, new Action(this.SynchronizeFriendRelationSuccessCallback), new Action<Exception>(this.SynchronizeFriendRelationErrorCallback));
        }
    }

    public void GetFriends(FriendsCallback callback, ErrorCallback errorCallback)
    {
        Helpers.DebugLog("BelviniaUserFBFriendsHandler::GetFriends", DebugType.GENERIC);
        // Stored before the cache check, so the callbacks of any earlier call are replaced even
        // when the cached list is returned.
        this.friendsCallback = callback;
        this.friendsErrorCallback = errorCallback;
        // The cached list is returned without a new Facebook request. After logout it is emptied
        // and dropped, so the next call loads the friends again.
        if (this.fbFriends != null)
        {
            Helpers.DebugLog("BelviniaUserFBFriendsHandler::GetFriends - friends aleady loaded", DebugType.GENERIC);
            if (this.friendsCallback != null)
            {
                this.friendsCallback(this.fbFriends);
            }
        }
        else
        {
            Singleton<FacebookManager>.Instance.GetFriends(new FacebookManager.FriendsCallback(this.FBFriendsCallback), new FacebookManager.ErrorCallback(this.FBFriendsErrorCallback));
        }
    }

    public void HandleLogout()
    {
        if (this.fbFriends != null)
        {
            // Clearing before dropping the reference also empties any list that a caller still
            // holds from the Friends property.
            this.fbFriends.Clear();
        }
        this.fbFriends = null;
        this.friendsCallback = null;
        this.friendsErrorCallback = null;
    }

    private void LoadFriendsBelviniaIds()
    {
        Helpers.DebugLog("BelviniaUserFBFriendsHandler::LoadFriendsBelviniaIds", DebugType.GENERIC);
        if (this.fbFriends != null)
        {
            // Joins the friends' Facebook ids with commas; for example, ids 11, 22 and 33 give
            // "11,22,33".
            string str = string.Empty;
            for (int i = 0; i < this.fbFriends.Count; i++)
            {
                str = string.Concat(str, this.fbFriends[i].FBUser.ID);
                if (i != this.fbFriends.Count - 1)
                {
                    str = string.Concat(str, ",");
                }
            }
            // The player's own Facebook id is added when it is not already in the string.
            // Continuing the example, id 99 gives "11,22,33,99".
            if (str.Length <= 0 || str.Contains(Singleton<BelviniaManager>.Instance.User.FBUser.ID))
            {
                if (str.Length == 0)
                {
                    str = string.Concat(str, Singleton<BelviniaManager>.Instance.User.FBUser.ID);
                }
            }
            else
            {
                str = string.Concat(str, ",");
                str = string.Concat(str, Singleton<BelviniaManager>.Instance.User.FBUser.ID);
            }
            Criteria criterion = new Criteria();
            // The whole comma-joined string is passed as a single facebook_id filter value.
            criterion.Filters.AddSimpleValueFilter("facebook_id", str);
            ProfilesService.Instance.Get<Profile>(criterion, new Action<Profile[]>(this.FriendsProfilesSuccess), new Action<Exception>(this.FriendsProfilesError));
        }
    }

    private void SynchronizeFriendRelationErrorCallback(Exception error)
    {
        string str = (object.Equals(error, null) || error.Message == null ? "Server generic error" : error.Message.ToString());
        Helpers.DebugLog(string.Concat("BelviniaUserFBFriendsHandler::AddFriendRelationErrorCallback - error: ", str), DebugType.GENERIC);
        this.fbFriends = null;
        if (this.friendsErrorCallback != null)
        {
            this.friendsErrorCallback(str);
        }
    }

    private void SynchronizeFriendRelationSuccessCallback()
    {
        if (this.friendsCallback != null)
        {
            // Last step of the chain: the list now holds the matched IDs and profiles.
            this.friendsCallback(this.fbFriends);
        }
    }
}
