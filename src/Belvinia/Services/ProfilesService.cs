/*
 * Profile service on the "profiles" path, reached through a lazily created singleton that is wired
 * to the SessionsService and RelationsService singletons. Creating a profile stamps it with the
 * application id and the session's account id, posts it, parses the reply, and can store the
 * result as CurrentProfile. Listing filters by account and application. Updates default to the id
 * of CurrentProfile, which therefore has to be set first.
 */
using System;
using Belvinia.Entities;
using Belvinia.Core;
using Belvinia.Services;

namespace Belvinia.Services
{
  public class ProfilesService : BelviniaService, IProfilesService
  {
    #region Members
    #region Public
    public const string DEFAULT_INVENTORY_ID_PROPERTY_FIELD_NAME = "inventory_id";
    
    /// <summary>
    /// Current active instance of profile service.
    /// </summary>
    private static IProfilesService _instance;

    #region Properties
    /// <summary>
    /// The current profile of the player.
    /// </summary>
    public AbstractProfile CurrentProfile { get; set; }

    public IRelationsService RelationsService { get; set; }
    #endregion
    #endregion
    #region Constructor
    /// <summary>
    /// Binds to the shared singleton instances, so every ProfilesService sees the same session as
    /// the rest of the SDK.
    /// </summary>
    public ProfilesService ()
    {      
      SessionsService = Belvinia.Services.SessionsService.Instance;
      RelationsService = Belvinia.Services.RelationsService.Instance;
    }
    #endregion
    #region Protected
    /// <summary>
    /// Returns the base uri for the service. This implementation returns "profiles".
    /// </summary>
    protected override string BaseServiceUri { get { return "profiles"; } }
    #endregion
    #endregion

    #region Methods
    #region Public
    /// <summary>
    /// Shortcut for the two-type overload when the reply is parsed into the same type that was
    /// sent.
    /// </summary>
    public void Create<TProfile> (TProfile profile, Action<TProfile> callback = null,
      Action<Exception> errorCallback = null, bool setAsMyProfile = false)
        where TProfile : AbstractProfile, new()
    {
      Create<TProfile, TProfile>(profile, callback, errorCallback, setAsMyProfile);
    }

    /// <summary>
    /// Steps run in order: validate the profile, check the session, fill the common fields, build
    /// the reply callback, then post. base.Create checks the session again and records the profile
    /// as LastCreateCallEntityArgument.
    /// </summary>
    public void Create<TProfile, TProfileReturned> (TProfile profile, Action<TProfileReturned> callback = null,
      Action<Exception> errorCallback = null, bool setAsMyProfile = false)
        where TProfile : AbstractProfile, new()
        where TProfileReturned : AbstractProfile, new()
    {
      if (!ValidatorTools.ArgumentIsNotNull(profile, "profile", errorCallback))
        return ;

      if (!checkSession(errorCallback))
        return ;
      
      // Has to come after checkSession because it reads CurrentSession.account_id. It overwrites
      // application_id and account_id on the caller's own object.
      _fillCommonProfileEntityFields(profile, errorCallback);
      
      var profileCreatedCallback = _constructCreateProfileCallback(callback, setAsMyProfile);
      
      base.Create(profile, profileCreatedCallback, errorCallback);
    }
    
    /// <summary>
    /// Lists the logged-in account's profiles by adding an account_id filter; the criteria overload
    /// then adds application_id.
    /// </summary>
    public void Get<TProfile> (Action<TProfile[]> callback, Action<Exception> errorCallback = null)
      where TProfile : AbstractProfile, new()
    {
      if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
        return ;

      if (!checkSession(errorCallback))
        return;
      
      Criteria criteria = new Criteria ();
      criteria.Filters["account_id"] = new Criteria.Filter() { Value = SessionsService.CurrentSession.account_id };
      
      Get<TProfile>(criteria, callback, errorCallback);
    }

    public void Get<TProfile> (Criteria criteria, Action<TProfile[]> callback, Action<Exception> errorCallback = null)
      where TProfile : AbstractProfile, new()
    {
      if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback))
        return ;

      if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
        return ;

      if (!checkSession(errorCallback))
        return ;

      // Overwrites any application_id filter already in the caller's Criteria. Its key equals
      // DefaultDomainUrlParameter, which base Get resolves first.
      criteria.Filters["application_id"] = new Criteria.Filter() { Value = Settings.ApplicationID };
      Get(criteria, (responseText) => {
        callback(EntityFactory<TProfile>.CreateArray(responseText));
      }, errorCallback);
    }

    /// <summary>
    /// Uses CurrentProfile.id as the target; without a current profile an InvalidSDKUsageException
    /// is reported and nothing is sent.
    /// </summary>
    public void Update<TProfile> (TProfile updateCriteria, Action<Exception> errorCallback = null, Action callback = null)
      where TProfile : AbstractProfile, new()
    {
      if (CurrentProfile == null)
      {
        CallbackTools.NotifyError(new InvalidSDKUsageException("Current profile not set."), errorCallback);
        return;
      }
      Update<TProfile>(CurrentProfile.id, updateCriteria, errorCallback, callback);
    }
    
    public void Update<TProfile> (string id, TProfile updateCriteria, Action<Exception> errorCallback = null, Action callback = null)
      where TProfile : AbstractProfile, new()
    {
      if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(id, "id", errorCallback))
        return;
      
      if (!ValidatorTools.ArgumentIsNotNull(updateCriteria, "updateCriteria", errorCallback))
        return;

      // Passes null as domainParameter; the base Update runs the session check before sending.
      Update(id, updateCriteria, errorCallback, null, callback);
    }
    #endregion

    #region Private
    private void _fillCommonProfileEntityFields(AbstractProfile profile, Action<Exception> errorCallback)
    {
      profile.application_id = Settings.ApplicationID;
      profile.account_id = SessionsService.CurrentSession.account_id;
    }

    private Action<string> _constructCreateProfileCallback<TProfile>(Action<TProfile> callback, bool setAsMyProfile)
      where TProfile : AbstractProfile, new()
    {
      Action<string> profileCreatedCallback = null;
      // When the caller wants neither a callback nor a new current profile, null is returned, and
      // base Create then ignores the response, including any error status.
      if (callback != null || setAsMyProfile)
      {
        profileCreatedCallback = (text) => {
          TProfile receivedProfile = EntityFactory<TProfile>.Create(text);
          if (setAsMyProfile)
            CurrentProfile = receivedProfile;
          if (callback != null)
            callback(receivedProfile);
        };
      }
      return profileCreatedCallback;
    }
    #endregion
    #region Public
    /// <summary>
    /// Still returns after notifying, so the result is null when no profile is set. A
    /// CurrentProfile of another type makes the cast throw InvalidCastException.
    /// </summary>
    public TProfile GetCurrentProfileOrNullAndNotifyError<TProfile> (Action<Exception> errorCallback) where TProfile : AbstractProfile
    {
      if (CurrentProfile == null)
      {
        CallbackTools.NotifyError(new InvalidSDKUsageException("Current Profile not set. Set current profile or use score service directly."), errorCallback);
      }
      return (TProfile)CurrentProfile;
    }
    #endregion
    #endregion

    #region Singleton support
    /// <summary>
    /// Singleton instance of the profile service.
    /// </summary>
    public static IProfilesService Instance { get {
        // Created on first access. After ResetInstance the next access builds a new instance bound
        // to the current singleton services.
        if (_instance == null)
        {
          _instance = new ProfilesService();
        }
        return _instance;
      } }

    /// <summary>
    /// Reset singleton instance
    /// </summary>
    public static void ResetInstance()
    {
      _instance = null;
    }
    #endregion

    #region Explicit Interface Members
    /// <summary>
    /// Exposes the inherited SessionsService through the interface.
    /// </summary>
    ISessionsService IProfilesService.SessionsService
    {
      get { return SessionsService; }
      set { SessionsService = value; }
    }
    #endregion
  }
}
