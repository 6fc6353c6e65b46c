/*
 * Fetches the platform version with a single GET on the version path. The lazily created Instance
 * serves as the shared entry point.
 */
using System;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Platform information: its version (and time).
    /// </summary>
    public class UtilsService : CommunicationModule
    {
        static UtilsService _instance;

        public UtilsService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static UtilsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UtilsService();
                }
                return _instance;
            }
        }

        public void GetVersion(Action<PlatformVersion> callback, Action<Exception> errorCallback = null)
        {
            // No arguments are validated and no session check runs here. The response is read into
            // a PlatformVersion.
            requestEntity("version", HTTPMethods.Get, null, callback, errorCallback);
        }
    }
}
