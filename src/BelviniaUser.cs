/*
 * Represents either the signed-in player or one of that player's Facebook friends, and carries out
 * the player's login. Login signs in to Facebook if needed, then to the Belvinia OAuth service,
 * then fetches the account's profile, creating one when none exists, and finally calls the stored
 * login callback. Each step ends in a callback method that starts the next step. The login
 * callbacks are kept in fields so any later step can report success or failure. Friend and
 * leaderboard requests go to two handlers that exist only on the player's own instance, and Logout
 * clears the local sign-in state and tells both handlers to drop their data.
 */
using System;
using System.Collections.Generic;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Managers;
using Belvinia.Services;

public class BelviniaUser
{
    /// <summary>
    /// For the player this is the account_id from the OAuth session. For a friend it is set to the
    /// matched profile's ID by the friends handler.
    /// </summary>
    public string ID;

    public FacebookUser FBUser;

    public Profile BelviniaProfile;

    /// <summary>
    /// Set true only in GetProfileSuccess once exactly one profile is adopted, and set false again
    /// by Logout.
    /// </summary>
    private bool isLoggedIn;

    /// <summary>
    /// Copied from the profile's friend_relation_id property when that key exists; otherwise it
    /// stays null.
    /// </summary>
    private string relationId;

    private BelviniaUserFBFriendsHandler belviniaUserFBFriendsHandler;

    private BelviniaUserLeaderboardsHandler belviniaUserLeaderboardsHandler;

    /// <summary>
    /// Stored on each Login call made while logged out, and invoked at the end of
    /// GetProfileSuccess.
    /// </summary>
    private Callback loginCallback;

    private ErrorCallback loginErrorCallback;

    /// <summary>
    /// An instance built with friend true has no handlers. Its Friends property returns null, so
    /// GetFriends, the leaderboard methods and Logout must only be called on the player's own
    /// instance.
    /// </summary>
    public BelviniaUser(bool friend = false)
    {
        if (!friend)
        {
            this.belviniaUserFBFriendsHandler = new BelviniaUserFBFriendsHandler();
            this.belviniaUserLeaderboardsHandler = new BelviniaUserLeaderboardsHandler();
        }
    }

    public List<BelviniaUser> Friends
    {
        get
        {
            return (this.belviniaUserFBFriendsHandler != null ? this.belviniaUserFBFriendsHandler.Friends : null);
        }
    }

    public bool IsLogged
    {
        get
        {
            return this.isLoggedIn;
        }
    }

    public string Name
    {
        get
        {
            // Returns the literal "Error" when no Facebook user is set, for example after Logout.
            return (this.FBUser != null ? this.FBUser.Name : "Error");
        }
    }

    public string RelationId
    {
        get
        {
            return this.relationId;
        }
    }

    /// <summary>
    /// Needs FBUser and ID already set, which happens in ConnectBelviniaWithFacebookCallback.
    /// Stores facebook_id so friend lookups can match this profile later.
    /// </summary>
    private void CreateProfile()
    {
        Profile cyclist = new Profile();
        cyclist.name = this.FBUser.Name;
        cyclist.account_id = this.ID;
        cyclist.properties = new Dictionary<string, object>();
        cyclist.properties.Add("facebook_id", this.FBUser.ID);
        // On success the new profile goes through CreateProfileSuccess into the same adoption path
        // as a fetched profile.
        ProfilesService.Instance.Create<Profile>(cyclist, new Action<Profile>(this.CreateProfileSuccess), new Action<Exception>(this.CreateProfileError), true);
    }

    private void CreateProfileError(Exception error)
    {
        // A null exception or a null message falls back to a fixed text, so the error callback
        // always receives a non-null string. The other error handlers in this class follow the
        // same pattern.
        string str = (object.Equals(error, null) || error.Message == null ? "Server generic error" : error.Message.ToString());
        Helpers.DebugLog(string.Concat("BelviniaUser::CreateProfileError - error exception: ", str), DebugType.GENERIC);
        // When no error callback was stored, the failure is only logged through HandleError.
        if (this.loginErrorCallback == null)
        {
            this.HandleError(str);
        }
        else
        {
            this.loginErrorCallback.Invoke(str);
        }
    }

    private void CreateProfileSuccess(Profile profile)
    {
        Helpers.DebugLog(string.Concat("BelviniaUser::CreateProfileSuccess - response profile: ", (!object.Equals(profile, null) ? profile.ToString() : "NULL")), DebugType.GENERIC);
        if (!object.Equals(profile, null))
        {
            // Wrapping the created profile in a one-element array sends it through
            // GetProfileSuccess's single-profile branch, which finishes the login.
            this.GetProfileSuccess(new Profile[] { profile });
        }
        else
        {
            // A null created profile is reported with a null exception, which becomes "Server
            // generic error".
            this.CreateProfileError(null);
        }
    }

    /// <summary>
    /// After Facebook sign-in, Login runs again; it now takes the branch that signs in to Belvinia.
    /// </summary>
    private void FBLoginCallback()
    {
        Helpers.DebugLog("BelviniaUser::FBLoginCallback", DebugType.GENERIC);
        this.Login(this.loginCallback, this.loginErrorCallback);
    }

    private void FBLoginErrorCallback(string error)
    {
        Helpers.DebugLog("BelviniaUser::FBLoginErrorCallback", DebugType.GENERIC);
        // Unlike the other error handlers, there is no HandleError fallback here; without a stored
        // callback, the failure is only logged above.
        if (this.loginErrorCallback != null)
        {
            this.loginErrorCallback.Invoke(error);
        }
    }

    private void ConnectBelviniaWithFacebookCallback(Session session)
    {
        Helpers.DebugLog(string.Concat("BelviniaUser::ConnectBelviniaWithFacebookCallback - respons session: ", session.ToString()), DebugType.GENERIC);
        // Marked logged in only once the profile is loaded, so a profile failure leaves
        // IsLogged false.
        this.FBUser = new FacebookUser(Singleton<FacebookManager>.Instance.GetUserName(), Singleton<FacebookManager>.Instance.GetUserId());
        // This account id is what CreateProfile later writes into the new profile's account_id.
        this.ID = session.account_id;
        // The number of profiles returned decides in GetProfileSuccess whether an existing profile
        // is adopted or a new one is created.
        ProfilesService.Instance.Get<Profile>(new Action<Profile[]>(this.GetProfileSuccess), new Action<Exception>(this.GetProfileError));
    }

    private void ConnectBelviniaWithFacebookErrorCallback(Exception error)
    {
        string str = (object.Equals(error, null) || error.Message == null ? "Server generic error" : error.Message.ToString());
        Helpers.DebugLog(string.Concat("BelviniaUser::ConnectBelviniaWithFacebookErrorCallback - error exception: ", str), DebugType.GENERIC);
        if (this.loginErrorCallback == null)
        {
            this.HandleError(str);
        }
        else
        {
            this.loginErrorCallback.Invoke(str);
        }
    }

    public void GetFriends(FriendsCallback callback, ErrorCallback errorCallback)
    {
        // Throws NullReferenceException on a friend instance, because the handler is null there.
        this.belviniaUserFBFriendsHandler.GetFriends(callback, errorCallback);
    }

    /// <summary>
    /// A failure to fetch the profile is reported as a login error; a missing profile arrives as
    /// an empty result and is created in GetProfileSuccess.
    /// </summary>
    private void GetProfileError(Exception error)
    {
        string str = (object.Equals(error, null) || error.Message == null ? "Server generic error" : error.Message.ToString());
        Helpers.DebugLog(string.Concat("BelviniaUser::GetProfileError - error exception: ", str), DebugType.GENERIC);
        if (this.loginErrorCallback == null)
        {
            this.HandleError(str);
        }
        else
        {
            this.loginErrorCallback.Invoke(str);
        }
    }

    private void GetProfileSuccess(Profile[] profiles)
    {
        Helpers.DebugLog(string.Concat("BelviniaUser::GetProfileSuccess - profiles count: ", (object.Equals(profiles, null) ? "NULL" : profiles.Length.ToString())), DebugType.GENERIC);
        // There are three outcomes. An empty array creates a profile; exactly one profile is
        // adopted; a null array or two or more profiles, for example two, report "Server game
        // profile error".
        if (object.Equals(profiles, null) || (int)profiles.Length != 0)
        {
            if (object.Equals(profiles, null) || (int)profiles.Length != 1)
            {
                Helpers.AssertError(false, "BelviniaUser::GetProfileSuccess - profiles count is not equal 1");
                string str = "Server game profile error";
                if (this.loginErrorCallback == null)
                {
                    this.HandleError(str);
                }
                else
                {
                    this.loginErrorCallback.Invoke(str);
                }
            }
            else
            {
                Helpers.DebugLog("BelviniaUser::GetProfileSuccess - profile found, setting as current profile", DebugType.GENERIC);
                Profile item = profiles[0];
                // Overwrites the stored name with the current Facebook name. The Update call below
                // then sends the profile back to the server.
                item.name = this.Name;
                this.BelviniaProfile = item;
                // The flag is set before loginCallback runs, so a Login call made from inside that
                // callback takes the already-logged-in branch.
                this.isLoggedIn = true;
                ProfilesService.Instance.CurrentProfile = item;
                this.SetFirstAccessMade();
                // Assumes the profile's properties dictionary is non-null, because ContainsKey is
                // called on it directly.
                if (item.properties.ContainsKey("friend_relation_id"))
                {
                    // The cast requires the stored value to be a string; a value of any other type
                    // throws InvalidCastException.
                    this.relationId = (string)item.properties["friend_relation_id"];
                }
                Helpers.DebugLog(string.Concat("BelviniaUser::GetProfileSuccess - relation id: ", (this.relationId != null ? this.relationId : "NULL")), DebugType.GENERIC);
                // Update is given no callbacks, so login finishes without waiting for the server's
                // reply.
                ProfilesService.Instance.Update<Profile>(item, null, null);
                this.FBUser.Photo = Singleton<FacebookManager>.Instance.GetProfilePicture();
                if (this.loginCallback != null)
                {
                    this.loginCallback.Invoke();
                }
            }
        }
        else
        {
            Helpers.DebugLog("BelviniaUser::GetProfileSuccess - creating new profile", DebugType.GENERIC);
            this.CreateProfile();
        }
    }

    public void GetSingleplayerLeaderboardScores(int stageNumber, CompetitionType competitionType, LeaderboardCallback callback, ErrorCallback errorBallback)
    {
        this.belviniaUserLeaderboardsHandler.GetSingleplayerLeaderboardScores(stageNumber, competitionType, callback, errorBallback);
    }

    public void HandleError(string error)
    {
        Helpers.DebugLog(string.Concat("BelviniaManager::HandleError - error:\n", error), DebugType.GENERIC);
    }

    public bool IsFirstAccess()
    {
        // Stays true until SetFirstAccessMade saves the key. Logout does not clear that key, so
        // the result survives logging out.
        return !SaveHelper.HasSavedData("BELVINIA_FIRST_ACCESS");
    }

    /// <summary>
    /// Flow: Facebook sign-in if needed, then Belvinia OAuth, then fetch the profile or create one,
    /// then loginCallback. Calling Login while a sign-in is still running replaces the stored
    /// callbacks.
    /// </summary>
    public void Login(Callback callback, ErrorCallback errorCallback)
    {
        Helpers.DebugLog("BelviniaUser::Login", DebugType.GENERIC);
        // When already logged in, the new callbacks are not stored: callback runs at once and
        // errorCallback is ignored.
        if (!this.isLoggedIn)
        {
            this.loginCallback = callback;
            this.loginErrorCallback = errorCallback;
            // When Facebook is not signed in, Facebook login runs first and FBLoginCallback then
            // re-enters Login, which takes the else branch.
            if (!Singleton<FacebookManager>.Instance.IsLoggedIn)
            {
                Singleton<FacebookManager>.Instance.Login(new FacebookManager.Callback(this.FBLoginCallback), new FacebookManager.ErrorCallback(this.FBLoginErrorCallback));
            }
            else
            {
                Helpers.DebugLog("BelviniaUser::Login - calling - OAuthService.Instance.LogIn", DebugType.GENERIC);
                // Signs in to Belvinia with the "facebook" provider name, the Facebook user id and
                // the Facebook access token. The session comes back in
                // ConnectBelviniaWithFacebookCallback.
                OAuthService.Instance.LogIn("facebook", Singleton<FacebookManager>.Instance.GetUserId(), Singleton<FacebookManager>.Instance.GetAccessToken(), true, new Action<Session>(this.ConnectBelviniaWithFacebookCallback), new Action<Exception>(this.ConnectBelviniaWithFacebookErrorCallback), null);
            }
        }
        else
        {
            Helpers.DebugLog("BelviniaUser::Login - already logged in", DebugType.GENERIC);
            if (callback != null)
            {
                callback();
            }
        }
    }

    public void Logout(Callback logoutComplete, ErrorCallback logoutError)
    {
        if (!this.isLoggedIn)
        {
            // Both logout callbacks are invoked without a null check, so callers must pass
            // non-null delegates.
            logoutError("Not logged in");
        }
        else
        {
            // Server logout is not awaited; local state is cleared at once. BelviniaProfile and
            // relationId are kept.
            SessionsService.Instance.Logout(null, null);
            SessionsService.Instance.CurrentSession = null;
            Singleton<FacebookManager>.Instance.Logout(null);
            if (this.FBUser != null)
            {
                this.FBUser.Photo = null;
            }
            this.FBUser = null;
            this.ID = null;
            this.isLoggedIn = false;
            // Both handlers are called directly, which is another reason Logout requires the
            // player's own instance.
            this.belviniaUserFBFriendsHandler.HandleLogout();
            this.belviniaUserLeaderboardsHandler.HandleLogout();
            logoutComplete();
        }
    }

    public void ReportSingleplayerLeaderboardScore(int _scoreToSend, int _etapeTourId, CompetitionType _competitionType, float _teamValue, int _jerseyId, int _nationalityId, int[] _teamCyclistsIds, int[] _bikeLevels, Callback _callback, ErrorCallback _errorCallback)
    {
        this.belviniaUserLeaderboardsHandler.ReportSingleplayerLeaderboardScore(_scoreToSend, _etapeTourId, _competitionType, _teamValue, _jerseyId, _nationalityId, _teamCyclistsIds, _bikeLevels, _callback, _errorCallback);
    }

    public void SetFirstAccessMade()
    {
        // Saves the key only once; later calls find it and do nothing.
        if (!SaveHelper.HasSavedData("BELVINIA_FIRST_ACCESS"))
        {
            SaveHelper.SaveData("BELVINIA_FIRST_ACCESS");
        }
    }

    public void UpdateProfile(Action callback = null, Action<Exception> errorCallback = null)
    {
        Helpers.DebugLog("BelviniaUser::UpdateProfile", DebugType.GENERIC);
        // Sends the whole current BelviniaProfile, including any field changes callers have made
        // to it.
        ProfilesService.Instance.Update<Profile>(this.BelviniaProfile, errorCallback, callback);
    }
}
