/*
 * Declares the untyped calls that entity services share: criteria queries returning raw text,
 * counts, deletion by id, and the factory that requests come from.
 */
using System;
using System.Collections.Generic;
using Belvinia.Request;

namespace Belvinia.Services
{
    /// <summary>
    /// The generic REST calls every entity service answers (see BelviniaService).
    /// </summary>
    public interface IService
    {
        void Get(Criteria criteria, Action<string> callback, Action<Exception> errorCallback = null, bool isSessionRequired = true, IEnumerable<string> customQSParameters = null);

        /// <summary>
        /// Takes the same parameters as Get, but callback receives an unsigned count instead of
        /// text.
        /// </summary>
        void Count(Criteria criteria, Action<uint> callback, Action<Exception> errorCallback = null, bool isSessionRequired = true, IEnumerable<string> customQSParameters = null);

        /// <summary>
        /// additionalQueryParameters defaults to null.
        /// </summary>
        void Delete(string id, Action callback = null, Action<Exception> errorCallback = null, Dictionary<string, object> additionalQueryParameters = null);

        IRequestFactory RequestFactory { get; set; }
    }
}
