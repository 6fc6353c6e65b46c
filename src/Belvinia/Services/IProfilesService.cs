/*
 * Declares the profile calls of the logged-in account: create, get all or by criteria, update by
 * the profile's own id or an explicit one, and read the current profile. Every method is generic
 * over AbstractProfile subclasses, so callers get their own profile type back.
 */
using System;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Profiles of the logged-in account (see ProfilesService).
    /// </summary>
    public interface IProfilesService
    {
        AbstractProfile CurrentProfile { get; set; }

        ISessionsService SessionsService { get; set; }

        /// <summary>
        /// Here callback is optional, unlike in Get, and setAsMyProfile defaults to false.
        /// </summary>
        void Create<TProfile>(TProfile profile, Action<TProfile> callback = null, Action<Exception> errorCallback = null, bool setAsMyProfile = false)
            where TProfile : AbstractProfile, new();

        void Get<TProfile>(Action<TProfile[]> callback, Action<Exception> errorCallback = null)
            where TProfile : AbstractProfile, new();

        void Get<TProfile>(Criteria criteria, Action<TProfile[]> callback, Action<Exception> errorCallback = null)
            where TProfile : AbstractProfile, new();

        /// <summary>
        /// Update takes errorCallback before callback, the reverse of Create and Get.
        /// </summary>
        void Update<TProfile>(TProfile updateCriteria, Action<Exception> errorCallback = null, Action callback = null)
            where TProfile : AbstractProfile, new();

        void Update<TProfile>(string id, TProfile updateCriteria, Action<Exception> errorCallback = null, Action callback = null)
            where TProfile : AbstractProfile, new();

        /// <summary>
        /// Returns its result directly rather than through a callback, and drops the new()
        /// constraint that the other generic members carry.
        /// </summary>
        TProfile GetCurrentProfileOrNullAndNotifyError<TProfile>(Action<Exception> errorCallback) where TProfile : AbstractProfile;
    }
}
