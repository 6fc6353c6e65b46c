/*
 * Wraps the Facebook Unity SDK in a singleton that tracks one state value for initialization,
 * login, logout and friend loading. Login, Logout and GetFriends turn a call away while another
 * step is running. Login runs initialization, then the SDK login dialog, then two requests at
 * once, one for the user's name and one for their photo; the stored login callback fires once both
 * have arrived. Friend loading fetches the friend list, downloads each friend's picture one after
 * another through a shared index, appends the current user, caches the list and passes it to the
 * stored friends callback. Each picture takes two steps: a Graph request that returns the image
 * URL, then a coroutine that downloads it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;
using FenvaLin.Localization;

public class FacebookManager : Singleton<FacebookManager>
{
	/// <summary>
	/// Login, Logout and GetFriends read this value. Login accepts NOT_INITIALIZED or INITIALIZED,
	/// while Logout and GetFriends need INITIALIZED.
	/// </summary>
	private enum FacebookManagerState
	{
		NOT_INITIALIZED,
		INITIALIZING,
		INITIALIZED,
		LOGGING_IN,
		LOGGING_OUT,
		RETRIEVING_FRIENDS
	}

	private FacebookManagerState state;

	/// <summary>
	/// Set only after the profile info request succeeds and cleared on logout. A non-null value is
	/// what IsLoggedIn and the getters treat as logged in.
	/// </summary>
	private Dictionary<string,string> profile;
	private Texture profileTexture;

	public delegate void Callback();
	private Callback loginCallback;
	public delegate void ErrorCallback(string error);
	private ErrorCallback loginErrorCallback;
	public delegate void FriendsCallback(List<FacebookUser> friends);
	private FriendsCallback friendsCallback;
	private ErrorCallback friendsErrorCallback;
	private Callback inviteFriendsCallback;

	/// <summary>
	/// The name request and the photo request can finish in either order. Each sets its own flag,
	/// and whichever finishes second fires loginCallback.
	/// </summary>
	bool hasLoadedProfileInfo = false;
	bool hasLoadedProfilePhoto = false;

	/// <summary>
	/// Cached after the first successful load and cleared on logout, so GetFriends reloads only
	/// when this is null.
	/// </summary>
	private List<FacebookUser> friends;
	/// <summary>
	/// Holds the same friend IDs in list order, without the current user. InviteFriends passes it
	/// as the recipient list.
	/// </summary>
	private string[] friendIds;
	/// <summary>
	/// Index of the friend whose picture is being downloaded. Only GetFriendsPictureCallback moves
	/// it forward.
	/// </summary>
	private int friendPhotosRequestControl;

	/// <summary>
	/// Becomes true only once profile info has loaded, not as soon as the SDK holds a token.
	/// </summary>
	public bool IsLoggedIn => profile != null;

	public void Init()
	{
		// A call made during or after initialization is ignored.
		if (state != FacebookManagerState.NOT_INITIALIZED)
			return;
		
		state = FacebookManagerState.INITIALIZING;
		FB.Init(SetInit, OnHideUnity);
	}

	public void Login(Callback callback, ErrorCallback errorCallback)
	{
		if (state != FacebookManagerState.NOT_INITIALIZED && state != FacebookManagerState.INITIALIZED)
		{
			// Busy
			if (errorCallback != null)
				errorCallback("FacebookManager::Login - Wrong state on FacebookManager");
			// Only a pending initialization is started again; a login, logout or friends load
			// keeps running.
			if (state == FacebookManagerState.INITIALIZING)
				FB.Init(SetInit, OnHideUnity);
            return;
		}

		// These are stored before branching so the later asynchronous steps can use them. A new
		// accepted Login call replaces them.
		loginErrorCallback = errorCallback;
		loginCallback = callback;

		if (state == FacebookManagerState.INITIALIZED)
		{
			// If the user is already signed in and the profile is loaded, the callback runs at
			// once with no network request.
			if (profile != null)
			{
				if (callback != null)
					callback();
			}
			else
			{
				Login();
			}
		}
		else if (state == FacebookManagerState.NOT_INITIALIZED)
		{
			// Initializes first. SetInitAndLogin then continues the login.
			InitAndLogin();
		}
	}

	public void Logout(Callback callback)
	{
		if (state != FacebookManagerState.INITIALIZED)
			return;
		
		// The state goes to LOGGING_OUT and back within this one call. Clearing the cached friends
		// makes the next GetFriends reload them.
		state = FacebookManagerState.LOGGING_OUT;
		FB.LogOut();
		profile = null;
		profileTexture = null;
		hasLoadedProfileInfo = false;
		hasLoadedProfilePhoto = false;
        friends = null;
        friendIds = null;
        state = FacebookManagerState.INITIALIZED;
		if (callback != null)
			callback();
	}
		
	public void GetFriends( FriendsCallback callback, ErrorCallback errorCallback)
	{
		if (state != FacebookManagerState.INITIALIZED)
		{
			// Busy
			if (errorCallback != null)
				errorCallback("FacebookManager::GetFriends - Wrong state on FacebookManager " + state);
            return;
		}

		friendsCallback = callback;
		friendsErrorCallback = errorCallback;

		// A cached list is returned at once. It already has the current user appended as its last
		// entry.
		if (friends != null)
		{
			if (friendsCallback != null)
				friendsCallback(friends);
		}
		else
		{
			LoadFriends();
		}
	}

	public string GetUserName()
	{
		if (profile == null)
			return String.Empty;

		return profile["name"];
	}

	public string GetUserId()
	{
		if (profile == null)
			return String.Empty;
		
		// The profile check is only a gate; the ID itself comes from the SDK's current access
		// token.
		return AccessToken.CurrentAccessToken.UserId;
	}

    public string GetAppId()
    {
        if (state != FacebookManagerState.INITIALIZED)
            return String.Empty;

        return FB.AppId;
    }

    public string GetAccessToken()
	{
		if (profile == null)
			return String.Empty;
		
		return AccessToken.CurrentAccessToken.TokenString;
	}

	public Texture GetProfilePicture()
	{
		return profileTexture;
	}

	public void InviteFriends(Callback callback)
	{
		// The callback still runs when the user isn't logged in, so the caller's flow goes on.
		if (!IsLoggedIn)
		{
			if (callback != null)
				callback();
			return;
		}

		inviteFriendsCallback = callback;

		string description = LocalizationManager.Instance.GetLocalizedString("ID_FB_INVITE_MSG");
		string title = LocalizationManager.Instance.GetLocalizedString("ID_FB_INVITE_TITLE");
		// The description and title are localized. The recipients come from the last friend load.
		FB.AppRequest(description, default(string[]), default(IEnumerable<object>), friendIds, default(int?), string.Empty, title, FriendCallback);
	}

	/// <summary>
	/// The result is ignored, so the callback runs however the dialog ended.
	/// </summary>
	private void FriendCallback(IResult result)
	{
		if (inviteFriendsCallback != null)
 			inviteFriendsCallback();
	}

	private void SetInit()
	{
		state = FacebookManagerState.INITIALIZED;
	}

	private void InitAndLogin()
	{
		if (state != FacebookManagerState.NOT_INITIALIZED)
			return;
		
		state = FacebookManagerState.INITIALIZING;
		FB.Init(SetInitAndLogin, OnHideUnity);
	}

	private void SetInitAndLogin()
	{
		// With an existing SDK session the dialog is skipped and profile loading starts straight
		// away.
		if (FB.IsLoggedIn )
		{
			state = FacebookManagerState.INITIALIZED;
			OnLoggedIn();
		}
		else if (!FB.IsLoggedIn )
		{
			state = FacebookManagerState.INITIALIZED;
			Login();
		}
	}

	private void Login()
	{
		// LOGGING_IN is set before the check, so public calls are refused until the profile
		// finishes loading.
		state = FacebookManagerState.LOGGING_IN;
		if (FB.IsLoggedIn)
		{
			OnLoggedIn();
			return;
		}
		// The user_friends permission is what lets the later /me/friends request return data.
		FB.LogInWithReadPermissions(new string[] { "email", "user_friends" }, SetLogin);
	}

	private void SetLogin(ILoginResult result)
	{
		if (FB.IsLoggedIn)
		{
			OnLoggedIn();
		}
		else 
		{
			// On failure or cancel, the SDK's error text goes to the stored error callback.
			if (loginErrorCallback != null)
			{
				state = FacebookManagerState.INITIALIZED;
				loginErrorCallback(result.Error);
			}
		}
	}

	private void OnHideUnity(bool isGameShown)
	{
	}

	private void LoadFriends()
	{
		state = FacebookManagerState.RETRIEVING_FRIENDS;
		FB.API("/me/friends", HttpMethod.GET, GetFriendsCallback);
	}

	private void GetFriendsCallback(IGraphResult response)
	{
		if (response.Error != null)
		{
			state = FacebookManagerState.INITIALIZED;
			if (friendsErrorCallback != null)
				friendsErrorCallback(response.Error);
		}
		else
		{
			// Parse the string
			Dictionary<string, object> jsonResult = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
			object result;
			if (jsonResult.TryGetValue("data", out result ))
			{
				List<object> friendList = (List<object>)result;
                friends = new List<FacebookUser>();
                // The array is sized to the raw list. For example, three friends fill indices 0, 1
                // and 2.
                friendIds = new string[friendList.Count];
                int i = 0;
				foreach (Dictionary<string, object> dict in friendList)
				{
				    FacebookUser friend = new FacebookUser((string)dict["name"], (string)dict["id"]);
                    friends.Add(friend);
                    friendIds[i] = friend.ID;
                    i++;
				}
				// Starts the picture chain at friend 0.
				if (friends.Count > 0)
				{
					friendPhotosRequestControl = 0;
					LoadPicture(
					    GetPictureURL(friends[0].ID, 128, 128)
					    , GetFriendsPictureCallback);
				}
				else
				{
					// With no friends, the result is a list holding only the current user.
					IncludeUserOnFriendList();
                    state = FacebookManagerState.INITIALIZED;
					if (friendsCallback != null)
						friendsCallback(friends);
				}
			}
			else
			{
				state = FacebookManagerState.INITIALIZED;
				if (friendsErrorCallback != null)
					friendsErrorCallback("Response Wrong Format");
			}
		}
	}

	private void IncludeUserOnFriendList()
	{
		// The user is appended after the picture chain, so they get no picture request and no slot
		// in friendIds. Their photo is the one cached at login.
		FacebookUser user = new FacebookUser(GetUserName(), GetUserId());
		user.Photo = GetProfilePicture();
		friends.Add(user);
	}

	private void GetFriendsPictureCallback(Texture texture)
	{
		if (texture == null)
		{
			// A null texture asks for the same index again without moving forward.
			LoadPicture(
			    GetPictureURL(friends[friendPhotosRequestControl].ID, 128, 128)
			    , GetFriendsPictureCallback);
		}
		else
		{
			friends[friendPhotosRequestControl].Photo = texture;
			// With three friends the index goes 0, 1, 2, 3, and at 3 the load finishes.
			friendPhotosRequestControl++;
			if (friendPhotosRequestControl < friends.Count)
			{
				LoadPicture(
				    GetPictureURL(friends[friendPhotosRequestControl].ID, 128, 128)
				    , GetFriendsPictureCallback);
			}
			else
			{
				IncludeUserOnFriendList();
	            state = FacebookManagerState.INITIALIZED;
				if (friendsCallback != null)
					friendsCallback(friends);
			}
		}
	}

	private void OnLoggedIn()
	{
		// Both requests are sent together.
		FB.API("/me?fields=id,name", HttpMethod.GET, GetInfoCallback);
		LoadPicture(GetPictureURL("me", 128, 128), MyPictureCallback);
	}

	private void GetInfoCallback(IGraphResult result)
	{
		if (result.Error != null)
		{
			// On an error the same request is sent again.
			FB.API("/me?fields=id,name", HttpMethod.GET, GetInfoCallback);
		}
		else
		{
			profile = DeserializeJSONProfile(result.RawResult);
			hasLoadedProfileInfo = true;
			if (hasLoadedProfilePhoto)
			{
				state = FacebookManagerState.INITIALIZED;
				if(loginCallback != null)
					loginCallback();
			}
		}
	}

	private void MyPictureCallback(Texture texture)
	{
		if(texture == null)
		{
			LoadPicture(GetPictureURL("me", 128, 128)
			    , MyPictureCallback);
		}
		else
		{
			profileTexture = texture;
			hasLoadedProfilePhoto = true;
			if (hasLoadedProfileInfo)
			{
				state = FacebookManagerState.INITIALIZED;
				if(loginCallback != null)
					loginCallback();
			}
		}
	}

	private Dictionary<string,string> DeserializeJSONProfile(string response)
	{
		var agg = new Dictionary<string, string>(){};
		Dictionary<string, object> jsonResult = Json.Deserialize(response) as Dictionary<string, object>;
		object resultName;
		// Only "name" is kept; the user ID comes from the access token instead.
		if (jsonResult.TryGetValue("name", out resultName))
		{
			agg["name"] = (string)resultName;
		}
		return agg;
	}

    public delegate void LoadPictureCallback(Texture texture);
    /// <summary>
    /// For example, GetPictureURL("me", 128, 128) builds "/me/picture", then the query
    /// "&amp;width=128&amp;height=128&amp;redirect=false", and returns
    /// "/me/picture?g&amp;width=128&amp;height=128&amp;redirect=false".
    /// </summary>
    private string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url = string.Format("/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width.ToString() : String.Empty;
        query += height != null ? "&height=" + height.ToString() : String.Empty;
        query += type != null ? "&type=" + type : String.Empty;
        // With redirect=false, Graph answers with JSON that contains the image URL instead of the
        // image itself.
        query += "&redirect=false";
        if (query != String.Empty)
            url += ("?g" + query);
        return url;
    }

    private IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
    {
        WWW www = new WWW(url);
        // Waits until the download finishes, then passes its texture to the callback.
        yield return www;
        if (callback != null)
            callback(www.texture);
    }

    private void LoadPicture(string url, LoadPictureCallback callback)
    {
        // On a Graph error the callback receives a blank texture (a null one is asked for again by
        // the callers), so a picture chain waiting on it continues.
        FB.API(url, HttpMethod.GET, delegate (IGraphResult result)
        {
            if (result.Error != null)
            {
                if (callback != null)
                    callback(new Texture2D(2, 2));
                return;
            }
            var imageUrl = DeserializePictureURLString(result.RawResult);
            // Second step: the image URL from the Graph response is downloaded in a coroutine.
            StartCoroutine(LoadPictureEnumerator(imageUrl, callback));
        });
    }

    private string DeserializePictureURLString(string response)
    {
        return DeserializePictureURLObject(Json.Deserialize(response));
    }

    private string DeserializePictureURLObject(object pictureObj)
    {
            // Expects a shape like {"data":{"url":...}}. When "url" is absent it returns null.
            var picture = (Dictionary<string, object>)(((Dictionary<string, object>)pictureObj)["data"]);
            object urlH = null;
            if (picture.TryGetValue("url", out urlH))
            {
                return (string)urlH;
            }

        return null;
    }

}
