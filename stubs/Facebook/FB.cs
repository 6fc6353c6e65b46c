// Stand-in for the Facebook SDK for Unity (Facebook.Unity; outside library, not rebuilt): no Facebook here. FB signs in a
// local user of this machine (id and name kept in PlayerPrefs, a new access token at each sign-in, the session kept until
// LogOut as the SDK keeps its token), so the game's own OAuth flow against its server runs. The Graph API answers the
// paths the game asks for that user: "/me" (id, name), "/me/friends" (no friends) and "/{id}/picture" (an address where
// no picture is served). AppRequest reports the invitation sent. Callbacks run at once.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    internal class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; internal set; }
        public string RawResult { get; internal set; }
        public AccessToken AccessToken { get; internal set; }
    }

    public static class FB
    {
        private const string USER_ID_KEY = "FB_STANDIN_USER_ID";
        private const string USER_NAME_KEY = "FB_STANDIN_USER_NAME";
        private const string TOKEN_KEY = "FB_STANDIN_TOKEN";

        /// <summary>Address of the local user's picture: nothing answers there, the game gets a blank picture.</summary>
        private const string PICTURE_ADDRESS = "http://127.0.0.1:9/facebook/{0}.png";

        public static bool IsInitialized { get; private set; }

        public static string AppId { get; private set; } = "local-facebook-app";

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>Starts the SDK; a session left open by an earlier run is taken up again.</summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            string token = PlayerPrefs.GetString(TOKEN_KEY, string.Empty);
            if (token.Length > 0)
            {
                AccessToken.CurrentAccessToken = new AccessToken(token, LocalUserId());
            }
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>Signs in the local user with the asked permissions and a new access token.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Result result = new Result();
            if (!IsInitialized)
            {
                result.Error = "FB.Init has not been called";
            }
            else
            {
                List<string> granted = permissions != null ? new List<string>(permissions) : new List<string>();
                string token = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(TOKEN_KEY, token);
                PlayerPrefs.Save();
                AccessToken.CurrentAccessToken = new AccessToken(token, LocalUserId());
                result.AccessToken = AccessToken.CurrentAccessToken;
                result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object>
                {
                    { "user_id", LocalUserId() }, { "access_token", token }, { "granted_permissions", granted }
                });
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            PlayerPrefs.DeleteKey(TOKEN_KEY);
            PlayerPrefs.Save();
        }

        /// <summary>Answers a Graph API path about the signed-in local user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Result result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = "No active session";
            }
            else
            {
                string path = query.Split('?')[0].TrimStart('/');
                string[] parts = path.Split('/');
                string id = parts[0] == "me" ? LocalUserId() : parts[0];
                if (method != HttpMethod.GET)
                {
                    result.Error = "Unsupported method " + method;
                }
                else if (parts.Length == 1 && id == LocalUserId())
                {
                    result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object> { { "id", id }, { "name", LocalUserName() } });
                }
                else if (parts.Length == 2 && parts[1] == "friends")
                {
                    result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object> { { "data", new object[0] } });
                }
                else if (parts.Length == 2 && parts[1] == "picture")
                {
                    result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "data", new Dictionary<string, object> { { "url", string.Format(PICTURE_ADDRESS, id) }, { "is_silhouette", true } } }
                    });
                }
                else
                {
                    result.Error = "Unknown path " + query;
                }
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>Reports an invitation to play sent.</summary>
        public static void AppRequest(string message, string[] to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Result result = new Result();
            if (!IsLoggedIn)
            {
                result.Error = "No active session";
            }
            else
            {
                result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object> { { "to", to ?? new string[0] } });
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>The local user's id: a number made once and kept on this machine.</summary>
        private static string LocalUserId()
        {
            string id = PlayerPrefs.GetString(USER_ID_KEY, string.Empty);
            if (id.Length == 0)
            {
                id = ((long)(BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0) % 900000000000000UL) + 100000000000000L).ToString();
                PlayerPrefs.SetString(USER_ID_KEY, id);
                PlayerPrefs.Save();
            }
            return id;
        }

        private static string LocalUserName()
        {
            string name = PlayerPrefs.GetString(USER_NAME_KEY, string.Empty);
            if (name.Length == 0)
            {
                name = string.IsNullOrEmpty(Environment.UserName) ? "Local Player" : Environment.UserName;
                PlayerPrefs.SetString(USER_NAME_KEY, name);
                PlayerPrefs.Save();
            }
            return name;
        }
    }
}
