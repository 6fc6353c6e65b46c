using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BestHTTP;
using Belvinia.Entities;
using Belvinia.Request;
using Belvinia.Services;

namespace Belvinia.Core
{
    /// <summary>
    /// Base of everything that talks to the platform: builds request URLs (path parameters and query strings
    /// from Criteria), sends the requests with the standard headers and turns error replies into the SDK's
    /// exceptions. Replies reach the callbacks on the main thread.
    /// </summary>
    public abstract class CommunicationModule : ICommunicationModule
    {
        /// <summary>
        /// Name of a URL parameter that is switched off: it never adds a path segment.
        /// </summary>
        public const string DISABLED_URL_PARAMETER = "";

        public const string HEADER_LOCATION = "Location";

        const string HEADER_AUTHORIZATION = "Authorization";

        const string DOMAIN_PARAMETER = "application_id";

        static readonly System.Random random = new System.Random();

        public ISessionsService SessionsService { get; set; }

        public IRequestFactory RequestFactory { get; set; }

        /// <summary>
        /// When set, replies still in flight are dropped and polling stops.
        /// </summary>
        public bool AbortCommunication { get; set; }

        /// <summary>
        /// Sends a request to uri (relative to Settings.BaseUri unless isFullURL). A 2xx reply goes to callback;
        /// any other status, or no reply at all, goes to errorCallback as the matching exception. The session
        /// token travels in the Authorization header (a 401 reply to it ends CurrentSession); prependCurrentToken is
        /// kept for callers but the path is never prefixed.
        /// </summary>
        public IRequest PerformRequest(string uri, HTTPMethods method = HTTPMethods.Get,
            Action<IRequest, IResponse> callback = null, Action<Exception> errorCallback = null,
            HeaderCollection customHeaders = null, string body = null, bool isFullURL = false,
            bool includeStandardHeaders = true, bool prependCurrentToken = false)
        {
            var headers = new HeaderCollection();
            Session session = null;
            if (includeStandardHeaders)
            {
                headers[HeaderCollection.BelviniaRequestIdHeaderName] = Guid.NewGuid().ToString();
                if (SessionsService != null && SessionsService.CurrentSession != null && SessionsService.CurrentSession.token != null)
                {
                    session = SessionsService.CurrentSession;
                    headers[HEADER_AUTHORIZATION] = "Bearer " + session.token;
                }
            }
            if (customHeaders != null)
            {
                headers.MergeWithOther(customHeaders);
            }

            var request = new PlatformRequest(ResolveUri(uri, isFullURL), method, headers, body);
            Log.Debug("Belvinia request {0} {1}", method, request.Uri);
            request.Send((sentRequest, response) =>
            {
                if (AbortCommunication)
                {
                    return;
                }
                Exception error = ExceptionFromResponse(response);
                if (response.StatusCode == 401 && session != null && SessionsService.CurrentSession == session)
                {
                    SessionsService.CurrentSession = null;
                }
                if (error != null)
                {
                    CallbackTools.NotifyError(error, errorCallback);
                }
                else if (callback != null)
                {
                    callback(sentRequest, response);
                }
            }, (exception) =>
            {
                if (!AbortCommunication)
                {
                    CallbackTools.NotifyError(exception, errorCallback);
                }
            });
            return request;
        }

        /// <summary>
        /// Absolute address of a service path.
        /// </summary>
        internal static Uri ResolveUri(string uri, bool isFullURL = false)
        {
            if (isFullURL)
            {
                return new Uri(uri);
            }
            string baseUri = Settings.BaseUri ?? string.Empty;
            if (!baseUri.EndsWith("/"))
            {
                baseUri += "/";
            }
            return new Uri(baseUri + uri.TrimStart('/'));
        }

        /// <summary>
        /// The exception a reply stands for, or null for a 2xx reply. The error body's fields are copied onto
        /// the exception; Data["status"] holds the HTTP status.
        /// </summary>
        internal static Exception ExceptionFromResponse(IResponse response)
        {
            int status = response.StatusCode;
            if (status >= 200 && status < 300)
            {
                return null;
            }

            Dictionary<string, object> fields = null;
            try
            {
                fields = JSONConverter.ToObject(response.BodyAsText) as Dictionary<string, object>;
            }
            catch (Exception)
            {
            }
            fields = fields ?? new Dictionary<string, object>();
            string message = fieldText(fields, "message") ?? fieldText(fields, "title") ?? string.Format("Platform returned {0}", status);

            BaseException exception;
            switch (status)
            {
                case 401:
                case 403:
                    exception = new IllegalAccessException(message);
                    break;
                case 404:
                    exception = new UndefinedObjectException(message);
                    break;
                case 412:
                    exception = new PreconditionFailedException(message);
                    break;
                case 429:
                case 503:
                    exception = new ServerIsBusyException(message);
                    break;
                default:
                    exception = new BaseException(message);
                    break;
            }
            exception.Status = status;
            exception.Type = fieldText(fields, "type");
            exception.Title = fieldText(fields, "title");
            exception.Error = fieldText(fields, "error");
            object details;
            if (fields.TryGetValue("details", out details))
            {
                exception.Details = details;
            }
            return exception;
        }

        static string fieldText(Dictionary<string, object> fields, string name)
        {
            object value;
            return fields.TryGetValue(name, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        protected void _processResponseAsText(IRequest request, IResponse response, Action<string> callback, Action<Exception> errorCallback)
        {
            Exception error = ExceptionFromResponse(response);
            if (error != null)
            {
                CallbackTools.NotifyError(error, errorCallback);
                return;
            }
            CallbackTools.NotifySuccess(response.BodyAsText, callback);
        }

        protected void _processResponseAsTextAndHeaders(IRequest request, IResponse response, Action<string, HeaderCollection> callback, Action<Exception> errorCallback)
        {
            Exception error = ExceptionFromResponse(response);
            if (error != null)
            {
                CallbackTools.NotifyError(error, errorCallback);
                return;
            }
            if (callback != null)
            {
                callback(response.BodyAsText, response.Headers);
            }
        }

        /// <summary>
        /// Seconds to wait before asking again about a queued job: 1 to 3, at random, so that many clients do
        /// not poll in step.
        /// </summary>
        protected float _getAsyncRandomWaitInterval()
        {
            lock (random)
            {
                return 1f + (float)random.NextDouble() * 2f;
            }
        }

        /// <summary>
        /// Sends a request and hands the reply body to callback as text.
        /// </summary>
        protected void requestText(string uri, HTTPMethods method, string body, Action<string> callback, Action<Exception> errorCallback)
        {
            PerformRequest(uri, method, (request, response) =>
            {
                _processResponseAsText(request, response, callback, errorCallback);
            }, errorCallback, body: body);
        }

        /// <summary>
        /// Sends a request whose reply is one entity (a JSON object).
        /// </summary>
        protected void requestEntity<TEntity>(string uri, HTTPMethods method, string body, Action<TEntity> callback, Action<Exception> errorCallback)
            where TEntity : DictionaryBasedEntity, new()
        {
            requestText(uri, method, body, (text) =>
            {
                TEntity entity = EntityFactory<TEntity>.CreateOrDefault(text, errorCallback);
                if (entity != null)
                {
                    CallbackTools.NotifySuccess(entity, callback);
                }
            }, errorCallback);
        }

        /// <summary>
        /// Sends a request whose reply is a JSON array of entities.
        /// </summary>
        protected void requestEntities<TEntity>(string uri, HTTPMethods method, string body, Action<TEntity[]> callback, Action<Exception> errorCallback)
            where TEntity : DictionaryBasedEntity, new()
        {
            requestText(uri, method, body, (text) =>
            {
                TEntity[] entities;
                try
                {
                    entities = EntityFactory<TEntity>.CreateArray(text);
                }
                catch (Exception e)
                {
                    CallbackTools.NotifyError(e, errorCallback);
                    return;
                }
                CallbackTools.NotifySuccess(entities, callback);
            }, errorCallback);
        }

        /// <summary>
        /// Application of the current session, or the configured one.
        /// </summary>
        protected string currentApplicationId()
        {
            if (SessionsService != null && SessionsService.CurrentSession != null && !string.IsNullOrEmpty(SessionsService.CurrentSession.application_id))
            {
                return SessionsService.CurrentSession.application_id;
            }
            return Settings.ApplicationID;
        }

        /// <summary>
        /// Id of the player's current profile; null (with the error reported) when none is set.
        /// </summary>
        protected string currentProfileId(Action<Exception> errorCallback)
        {
            AbstractProfile profile = Belvinia.Services.ProfilesService.Instance.GetCurrentProfileOrNullAndNotifyError<AbstractProfile>(errorCallback);
            return profile != null ? profile.id : null;
        }

        /// <summary>
        /// A reply that is a bare JSON true or false.
        /// </summary>
        protected static bool parseBool(string text)
        {
            return text != null && text.Trim() == "true";
        }

        /// <summary>
        /// Adds the value of the parameter as the next path segment: from the filter of that name (which is
        /// then marked used), or, for the application id, from the current session.
        /// </summary>
        protected string addUrlParameterIfExistFromFiltersOrCurrentSession(Criteria.FilterCollection filters, List<string> usedFilterNames, string paramName, string uri)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return uri;
            }
            Criteria.Filter filter;
            if (filters != null && filters.TryGetValue(paramName, out filter) && filter != null && filter.Value != null)
            {
                usedFilterNames.Add(paramName);
                return attachUrlParameter(ValueToText(filter.Value), uri);
            }
            if (paramName == DOMAIN_PARAMETER && SessionsService != null && SessionsService.CurrentSession != null
                && !string.IsNullOrEmpty(SessionsService.CurrentSession.application_id))
            {
                return attachUrlParameter(SessionsService.CurrentSession.application_id, uri);
            }
            return uri;
        }

        protected string attachUrlParameter(string segment, string uri)
        {
            return uri.TrimEnd('/') + "/" + Uri.EscapeDataString(segment);
        }

        /// <summary>
        /// Adds value as the segment of paramName; a null value adds nothing.
        /// </summary>
        protected string injectUrlParameter(string value, string paramName, string uri)
        {
            if (value == null)
            {
                return uri;
            }
            return attachUrlParameter(value, uri);
        }

        /// <summary>
        /// Query string of a criteria (filters not used as path segments, searches, paging) plus the extra
        /// "name=value" parameters given.
        /// </summary>
        protected string attachQueryString(Criteria criteria, List<string> usedFilterNames, string uri, IEnumerable<string> customQSParameters)
        {
            var parameters = new List<string>();
            if (criteria.Filters != null)
            {
                foreach (KeyValuePair<string, Criteria.Filter> pair in criteria.Filters)
                {
                    if (usedFilterNames != null && usedFilterNames.Contains(pair.Key) || pair.Value == null)
                    {
                        continue;
                    }
                    string name = pair.Key;
                    switch (pair.Value.Operator)
                    {
                        case Criteria.Filter.Operators.greater:
                            name += "__gt";
                            break;
                        case Criteria.Filter.Operators.lesser:
                            name += "__lt";
                            break;
                    }
                    parameters.Add(queryParameter(name, ValueToText(pair.Value.Value)));
                    if (pair.Value.PropertyCastType != null)
                    {
                        parameters.Add(queryParameter(pair.Key + "__cast", castName(pair.Value.PropertyCastType)));
                    }
                }
            }
            foreach (KeyValuePair<string, string> search in criteria.Searches)
            {
                parameters.Add(queryParameter("search." + search.Key, search.Value));
            }
            if (criteria.Limit.HasValue)
            {
                parameters.Add(queryParameter("limit", criteria.Limit.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (criteria.Offset.HasValue)
            {
                parameters.Add(queryParameter("offset", criteria.Offset.Value.ToString(CultureInfo.InvariantCulture)));
            }
            if (customQSParameters != null)
            {
                parameters.AddRange(customQSParameters);
            }
            return appendQuery(uri, parameters);
        }

        protected string attachQueryString(Dictionary<string, object> parameters, string uri)
        {
            return appendQuery(uri, parameters.Select(pair => queryParameter(pair.Key, ValueToText(pair.Value))).ToList());
        }

        /// <summary>
        /// Text of a value in a URL: invariant numbers, lower-case bools.
        /// </summary>
        protected static string ValueToText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected static string queryParameter(string name, string value)
        {
            return Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty);
        }

        static string appendQuery(string uri, List<string> parameters)
        {
            if (parameters.Count == 0)
            {
                return uri;
            }
            return uri + (uri.Contains("?") ? "&" : "?") + string.Join("&", parameters.ToArray());
        }

        static string castName(Type type)
        {
            if (type == typeof(int) || type == typeof(long) || type == typeof(uint))
            {
                return "int";
            }
            if (type == typeof(bool))
            {
                return "bool";
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return "float";
            }
            return "string";
        }
    }
}
