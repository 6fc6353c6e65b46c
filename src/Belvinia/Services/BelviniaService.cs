/*
 * Maps entity operations (get, count, create, update, delete) onto HTTP requests whose relative
 * URI starts at BaseServiceUri and is extended with path segments and a query string. The
 * criteria- and entity-based operations first check their arguments and, unless told otherwise,
 * the session. On a failed check they report through the error callback and send nothing.
 * Responses are routed by status code. A 202 answer carries a Location header that is polled after
 * random delays until the platform reports a status; a ready result is then fetched from the
 * location it names and handed to the caller. Subclasses shape the URI by overriding the virtual
 * properties.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;
using Belvinia.Core;
using Belvinia.Entities;
using Belvinia.Request;
using Belvinia.Services;

namespace Belvinia.Services
{
  /// <summary>
  /// Abstract base for the platform's entity services; subclasses mostly override BaseServiceUri
  /// and add typed wrappers around the string-based calls here.
  /// </summary>
  public abstract class BelviniaService : CommunicationModule, ICommunicationModule, IService
  {
    #region Members
    #region Constructor
    protected BelviniaService () {}
    #endregion

    #region Properties
    /// <summary>
    /// First path segment of every URI built here; ProfilesService overrides it with "profiles".
    /// </summary>
    protected virtual string BaseServiceUri { get { return "entities"; } }
    protected virtual string DefaultDomainUrlParameter { get { return "application_id"; } }
    protected virtual string DefaultEntityUrlParameter { get { return "id"; } }
    protected virtual string DefaultSubEntityUrlParameter { get { return CommunicationModule.DISABLED_URL_PARAMETER; } }
    protected virtual string QueueingEndpointName { get { return "queued"; } }

    /// <summary>
    /// Assigned only after Create's checks pass, so a call rejected by validation leaves the
    /// previous entity in place; it holds the caller's own object.
    /// </summary>
    public DictionaryBasedEntity LastCreateCallEntityArgument { get; protected set; }
    /// <summary>
    /// Holds the caller's updateCriteria object, not the new entity that Update builds to carry the
    /// ID.
    /// </summary>
    public DictionaryBasedEntity LastUpdateCallEntityArgument { get; protected set; }
    #endregion
    #endregion

    #region Methods
    #region Public
     /// <summary>
     /// Builds the path from three URL parameters in a fixed order: domain, then entity, then
     /// sub-entity, each resolved from the criteria filters or the current session. The names
     /// consumed along the way are collected in usedFilterNames and passed to attachQueryString
     /// together with the criteria.
     /// </summary>
     public void Get (Criteria criteria, Action<string> callback, Action<Exception> errorCallback = null, bool isSessionRequired = true, IEnumerable<string> customQSParameters = null)
    {
      if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback))
        return;

      if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
        return;

      if (!checkSession(errorCallback, isSessionRequired))
        return;

      var filters = criteria.Filters;
      List<string> usedFilterNames = new List<string>();

      string uri = BaseServiceUri;

      uri = addUrlParameterIfExistFromFiltersOrCurrentSession(filters, usedFilterNames, DefaultDomainUrlParameter, uri);
      uri = addUrlParameterIfExistFromFiltersOrCurrentSession(filters, usedFilterNames, DefaultEntityUrlParameter, uri);
      uri = addUrlParameterIfExistFromFiltersOrCurrentSession(filters, usedFilterNames, DefaultSubEntityUrlParameter, uri);
      uri = attachQueryString(criteria, usedFilterNames, uri, customQSParameters);

      // Hands the relative URI to the string overload, which leaves isFullURL false and gives the
      // body to callback as text.
      Get(uri, callback, errorCallback);
    }

    /// <summary>
    /// Performs no argument or session checks; isFullURL true is how the polling code passes
    /// absolute Location URLs.
    /// </summary>
    public void Get (string uri, Action<string> callback, Action<Exception> errorCallback = null, bool isFullURL = false)
    {
      PerformRequest(uri, HTTPMethods.Get, (request, response) => {
        _processResponseAsText(request, response, callback, errorCallback);
      }, errorCallback, isFullURL: isFullURL);
    }

    /// <summary>
    /// Also hands the response headers to the callback; the polling loop uses this to read the
    /// Location header of a ready result.
    /// </summary>
    public void Get (string uri, Action<string, HeaderCollection> callback, Action<Exception> errorCallback = null, bool isFullURL = false)
    {
      PerformRequest(uri, HTTPMethods.Get, (request, response) => {
        _processResponseAsTextAndHeaders(request, response, callback, errorCallback);
      }, errorCallback, isFullURL: isFullURL);
    }

    /// <summary>
    /// Only the domain parameter goes into the path, followed by a literal "count" segment and the
    /// query string. The body is parsed as uint, so "42" yields 42, while "-1" or "abc" produce a
    /// ProtocolBrokenException.
    /// </summary>
    public virtual void Count (Criteria criteria, Action<uint> callback, Action<Exception> errorCallback = null, 
      bool isSessionRequired = true, IEnumerable<string> customQSParameters = null)
    {
      if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback))
        return;

      if (!checkSession(errorCallback, isSessionRequired))
        return;
      
      var filters = criteria.Filters;
      List<string> usedFilterNames = new List<string>();

      string uri = BaseServiceUri;
      uri = addUrlParameterIfExistFromFiltersOrCurrentSession(filters, usedFilterNames, DefaultDomainUrlParameter, uri);
      uri = attachUrlParameter("count", uri);

      uri = attachQueryString(criteria, usedFilterNames, uri, customQSParameters);
      
      PerformRequest(uri, HTTPMethods.Get, (request, response) => {
        _processResponseAsUint(request, response, callback, errorCallback);
      }, errorCallback);
    }

    /// <summary>
    /// POSTs the entity as JSON without null fields to BaseServiceUri, optionally extended by
    /// actionParameter as an extra segment. arrayReceived is carried through to the polling code,
    /// where it decides whether a polled result is returned whole or unwrapped from its one-element
    /// array.
    /// </summary>
    public void Create (DictionaryBasedEntity entity, Action<string> callback = null, Action<Exception> errorCallback = null, 
      bool isSessionRequired = true, string actionParameter = null, bool arrayReceived = false)
    {
      if (!ValidatorTools.ArgumentIsNotNull(entity, "entity", errorCallback))
        return;

      if (!checkSession(errorCallback, isSessionRequired))
        return;

      LastCreateCallEntityArgument = entity;
      var serializedEntity = entity.ToJSONSkipNulls();
      var uri = BaseServiceUri;
      if (actionParameter != null)
      {
        uri = attachUrlParameter(actionParameter, uri);
      }

      PerformRequest(uri, HTTPMethods.Post, (request, response) => {
        _processPostResponseAsText(request, response, callback, errorCallback, arrayReceived);
      }, errorCallback, isFullURL: false, body: serializedEntity);
    }

    /// <summary>
    /// The id becomes a path segment directly after BaseServiceUri, and a session is always
    /// required. Extra query parameters are appended only when a dictionary is given.
    /// </summary>
    public void Delete (string id, Action callback = null, Action<Exception> errorCallback = null, Dictionary<string, object> additionalQueryParameters = null)
    {
      if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(id, "id", errorCallback))
        return;

      if (!checkSession(errorCallback))
        return;

      string uri = BaseServiceUri;
      uri = attachUrlParameter(id, uri);

      if(additionalQueryParameters != null)
      {
        uri = attachQueryString(additionalQueryParameters, uri);
      }

      PerformRequest(uri, HTTPMethods.Delete, (request, response) => {
        _processEditResponse(request, response, callback, errorCallback);
      }, errorCallback);
    }

    /// <summary>
    /// Builds a new entity from updateCriteria.Data with ID set to id, serializes it without null
    /// fields, and delegates to the protected string overload to send the PUT.
    /// </summary>
    public void Update (string id, DictionaryBasedEntity updateCriteria, Action<Exception> errorCallback = null, string domainParameter = null, Action callback = null)
    {
      if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(id, "id", errorCallback))
        return;

      if (!ValidatorTools.ArgumentIsNotNull(updateCriteria, "updateCriteria", errorCallback))
        return;

      if (!checkSession(errorCallback))
        return;

      LastUpdateCallEntityArgument = updateCriteria;
      var entity = new DictionaryBasedEntity(updateCriteria.Data);
      entity.ID = id;
      
      var serializedEntity = entity.ToJSONSkipNulls ();
      Update(id, serializedEntity, errorCallback, domainParameter, callback);
    }

    /// <summary>
    /// Any status other than 202 goes straight to callback. For a 202 the Location header is polled
    /// and callback later receives the final response. With a null callback the response is dropped
    /// and no polling starts.
    /// </summary>
    protected void ProcessAsyncResponseWithoutBodyParsing(Belvinia.Request.IRequest request, Belvinia.Request.IResponse response, Action<Belvinia.Request.IRequest, Belvinia.Request.IResponse> callback)
    {
      if (callback == null)
      {
        return;
      }
      switch (response.StatusCode)
      {
        case 202:
          string locationURL = response.Headers[HEADER_LOCATION];
          pollAsyncronousCreateResult(locationURL, callback);
          break;
        default:
          callback(request, response);
          break;
      }
    }

    /// <summary>
    /// Wraps the base overload so every response passes through
    /// ProcessAsyncResponseWithoutBodyParsing. It passes null where an error callback would go and
    /// asks for no current-token prefix.
    /// </summary>
    public Belvinia.Request.IRequest PerformRequest (string uri, HTTPMethods method = HTTPMethods.Get, 
      Action<Belvinia.Request.IRequest, Belvinia.Request.IResponse> callback = null, 
      HeaderCollection customHeaders = null, string body = null, bool isFullURL = false,
      bool includeStandardHeaders = true)
    {
      return PerformRequest(uri, method, (request, response) => {
        ProcessAsyncResponseWithoutBodyParsing(request, response, callback);
      }, null, customHeaders, body, isFullURL, includeStandardHeaders, prependCurrentToken: false);
    }
    #endregion

    #region Protected
    /// <summary>
    /// Injects the domain parameter and then the entity id into the path under their default
    /// parameter names, and PUTs the already serialized body. No session check happens here, so the
    /// public callers perform it first.
    /// </summary>
    protected void Update (string id, string entitySerialized, Action<Exception> errorCallback = null, string domainParameter = null, Action callback = null)
    {
      string uri = BaseServiceUri;
      uri = injectUrlParameter(domainParameter, DefaultDomainUrlParameter, uri);
      uri = injectUrlParameter(id, DefaultEntityUrlParameter, uri);

      PerformRequest(uri, HTTPMethods.Put, (request, response) => {
        _processEditResponse(request, response, callback, errorCallback);
      }, errorCallback, body: entitySerialized);
    }

    /// <summary>
    /// With isRequired false it returns true without looking at anything. The SessionsService null
    /// test comes first, so the CurrentSession test is reached only when the service exists.
    /// </summary>
    protected bool checkSession(Action<Exception> errorCallback, bool isRequired = true)
    {
      if (isRequired && SessionsService == null)
      {
        CallbackTools.NotifyError(new InvalidSDKUsageException("Cannot require session if SessionService property is set to null."), errorCallback);
        return false;
      }
      else if (isRequired && SessionsService.CurrentSession == null)
      {
        CallbackTools.NotifyError(new InvalidSDKUsageException("No session established with the platform. Login first to use this service."), errorCallback);
        return false;
      }
      return true;
    }

    /// <summary>
    /// 200 and 201 pass the body text to callback, 202 starts polling, and any other status becomes
    /// a ProtocolBrokenException. A null callback returns before the switch, so unexpected statuses
    /// then go unreported too.
    /// </summary>
    protected void _processPostResponseAsText(Belvinia.Request.IRequest request, Belvinia.Request.IResponse response, Action<string> callback, Action<Exception> errorCallback, bool arrayReceived = false)
    {
      if (callback == null)
      {
        return;
      }
      switch (response.StatusCode)
      {
        case 200:
          _processResponseAsText(request, response, callback, errorCallback);
          break;
        case 201:
          _processResponseAsText(request, response, callback, errorCallback);
          break; 
        case 202:
          _processAsyncResponseAsText(response, callback, errorCallback, arrayReceived);
          break;
        default:
          CallbackTools.NotifyError(new ProtocolBrokenException(
            string.Format("Unexpected response: {0} returned from server", response.StatusCode)
          ), errorCallback);
          break;
      }
    }
    
    /// <summary>
    /// A 200 invokes callback directly, and a 202 invokes it once polling reports ready. As in the
    /// POST handler, a null callback means nothing is reported, errors included.
    /// </summary>
    protected void _processEditResponse(Belvinia.Request.IRequest request, Belvinia.Request.IResponse response, Action callback, Action<Exception> errorCallback)
    {
      if (callback == null)
      {
        return;
      }
      switch (response.StatusCode)
      {
        case 200:
          callback();
          break;
        case 202:
          _processAsyncResponse(response, callback, errorCallback);
          break;
        default:
          CallbackTools.NotifyError(new ProtocolBrokenException(
            string.Format("Unexpected response: {0} returned from server", response.StatusCode)
          ), errorCallback);
          break;
      }
    }

    protected void _processResponseAsUint (Belvinia.Request.IRequest request, Belvinia.Request.IResponse response, Action<uint> callback, Action<Exception> errorCallback)
    {
      _processResponseAsText(request, response, (text) => {
        uint uintText;
        if (!uint.TryParse(text, out uintText))
          CallbackTools.NotifyError(new ProtocolBrokenException(
            string.Format("Non-integral value ({0}) returned back from the server", text)
          ), errorCallback);
        else
          CallbackTools.NotifySuccess(uintText, callback);
      }, errorCallback);
    }

    /// <summary>
    /// Without a Location header there is nothing to poll, so the caller is told to drop the
    /// response callback for this call.
    /// </summary>
    private void _processAsyncResponseAsText(Belvinia.Request.IResponse response, Action<string> callback, Action<Exception> errorCallback, bool arrayReceived = false)
    {
      if (!response.Headers.ContainsKey(HEADER_LOCATION))
      {
        CallbackTools.NotifyError(new InvalidSDKUsageException(
          "This service will never return the created resource due to multiple resources being created asynchronously: remove the response callback from this call."
        ), errorCallback);
        return;
      }
      string locationURL = response.Headers[HEADER_LOCATION];
      pollAsyncronousCreateResult(locationURL, callback, errorCallback, arrayReceived : arrayReceived);
    }

    /// <summary>
    /// Adapts a parameterless callback to the text-based polling path; the fetched text is
    /// discarded.
    /// </summary>
    private void _processAsyncResponse(Belvinia.Request.IResponse response, Action callback, Action<Exception> errorCallback)
    {
      _processAsyncResponseAsText(response, (text) => {
        callback();
      }, errorCallback);
    }
    
    /// <summary>
    /// Raw-response polling. It stops silently when AbortCommunication is set or the body does not
    /// parse as AsynchronousResult. "ready" fetches result.location and gives that response to
    /// callback, and "pending" schedules another poll after a random interval. Any other status
    /// gives the poll response itself to callback.
    /// </summary>
    protected void pollAsyncronousCreateResult(string locationURL, Action<IRequest, IResponse> callback, int retryCount = 0, bool arrayReceived = false)
    {
      if (AbortCommunication)
      {
        return;
      }
      PerformRequest(locationURL, HTTPMethods.Get, (request, response) => {
        var result = EntityFactory<AsynchronousResult>.CreateOrDefault(response.BodyAsText);
        if (result == null)
        {
          return;
        }
        switch (result.status)
        {
          case "ready":
            PerformRequest(result.location, HTTPMethods.Get, callback);
            break;
          case "pending":
            DelayDispatcher.DispatchLater(_getAsyncRandomWaitInterval(), () => {
              pollAsyncronousCreateResult(locationURL, callback, retryCount + 1, arrayReceived);
            });
            break;
          default:
            callback(request, response);
            break;
        }
      }, isFullURL: true);
    }


    /// <summary>
    /// Text polling, routed through the header-returning Get with isFullURL true because Location
    /// is absolute. "ready" works from the headers of this poll response, and "error" reports
    /// result.Error. Status strings other than the three handled here produce no callback at all.
    /// </summary>
    protected void pollAsyncronousCreateResult(string locationURL, Action<string> callback, Action<Exception> errorCallback, int retryCount = 0, bool arrayReceived = false)
    {
      if (AbortCommunication)
      {
        return;
      }
      Get(locationURL, (text, headers) => {
        var result = EntityFactory<AsynchronousResult>.CreateOrDefault(text, errorCallback: errorCallback);
        if (result == null)
        {
          return;
        }
        switch (result.status)
        {
          case "pending":
            {
              // Polls with retryCount 0 through 20 may reschedule, except the one at 20. So at
              // most 21 polls are sent before the max-retry error is reported.
              if (retryCount < 20)
              {
                DelayDispatcher.DispatchLater(_getAsyncRandomWaitInterval(), () => {
                  pollAsyncronousCreateResult(locationURL, callback, errorCallback, retryCount + 1, arrayReceived);
                });
              }
              else
              {
                CallbackTools.NotifyError(new ProtocolBrokenException(
                  "Could not poll for asynchronous object: Max retry count reached"), errorCallback);
              }
              break;
            }
          case "ready":
            _getAsynchronousCreateResult(headers, callback, errorCallback, arrayReceived);
            break;
          case "error":
            CallbackTools.NotifyError(result.Error, errorCallback);
            break;
        }
      }, (exception) => {
        CallbackTools.NotifyError(exception, errorCallback);
      }, true);
    }

    /// <summary>
    /// Works from the Location header of the ready poll response. A match with the /success URI
    /// reports an empty string, and a missing header reports null. Any other location is fetched,
    /// and its body is passed on.
    /// </summary>
    private void _getAsynchronousCreateResult (HeaderCollection headers, Action<string> callback, Action<Exception> errorCallback, bool arrayReceived = false)
    {
      // Setting Path replaces any path already in Settings.BaseUri, so the comparison is against
      // /success at the root of that host.
      if (new UriBuilder(Settings.BaseUri) { Path = "/success" }.ToString() == headers[HEADER_LOCATION])
      {
        CallbackTools.NotifySuccess(String.Empty, callback);
      }
      else if (!headers.ContainsKey(HEADER_LOCATION))
      {
        CallbackTools.NotifySuccess((string)null, callback);
      }
      else
      {
        Get(headers[HEADER_LOCATION], (text) => {
          _onGetAsynchronousCreateResultSuccess(text, callback, errorCallback, arrayReceived);
        }, errorCallback, true);
      }
    }

    /// <summary>
    /// Unless arrayReceived is set, drops the first and last character to unwrap a one-element JSON
    /// array, for example [{"a":1}] becomes {"a":1}. A body of "[]" leaves an empty string and is
    /// reported as an error.
    /// </summary>
    private void _onGetAsynchronousCreateResultSuccess(string text, Action<string> callback, Action<Exception> errorCallback, bool arrayReceived = false)
    {
      if (arrayReceived)
      {
        CallbackTools.NotifySuccess(text, callback);
      }
      else
      {
        string textToBeParsed = text.Substring(1, text.Length - 2);
        if (textToBeParsed.Length == 0)
        {
          CallbackTools.NotifyError(new ProtocolBrokenException("Platform returned an empty list after ansychrnonous polling. Object could not be created or link points to already deleted resource."), errorCallback);
          return;
        }
        CallbackTools.NotifySuccess(textToBeParsed, callback);
      }
    }

    /// <summary>
    /// Each of the three failed checks throws the same InvalidOperationException; no error callback
    /// is given to the validators here.
    /// </summary>
    public string GetCurrentApplicationId()
    {
      var exception = new InvalidOperationException("Can't determine current application id");
      if (!ValidatorTools.ArgumentIsNotNull(SessionsService, "session service"))
        throw exception;

      if (!ValidatorTools.ArgumentIsNotNull(SessionsService.CurrentSession, "current session"))
        throw exception;

      if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(SessionsService.CurrentSession.application_id, "application id"))
        throw exception;

      return SessionsService.CurrentSession.application_id;
    }

    /// <summary>
    /// Returns null for a null callback, so that callers such as _processPostResponseAsText skip
    /// the response. Otherwise the text is parsed into TEntity before callback is invoked.
    /// </summary>
    protected Action<string> convertToStringCallback<TEntity>(Action<TEntity> callback) where TEntity : DictionaryBasedEntity, new()
    {
      Action<string> convertedCallback = null;
      if (callback != null)
      {
        convertedCallback = (string text) => {
          TEntity tEntity = EntityFactory <TEntity>.Create(text);
          if (callback != null)
          {
            callback(tEntity);
          }
        };
      }

      return convertedCallback;
    }
    #endregion

    /// <summary>
    /// Explicit interface member that forwards to the inherited RequestFactory property.
    /// </summary>
    IRequestFactory IService.RequestFactory
    {
      get { return RequestFactory; }
      set { RequestFactory = value; }
    }
    #endregion

  }
}
