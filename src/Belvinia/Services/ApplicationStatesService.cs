using System;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// The platform's state machines ("states"): actions are posted to "states/{action}" and the states kept
    /// are listed under "states/{application_id}".
    /// </summary>
    public class ApplicationStatesService : BelviniaService
    {
        static ApplicationStatesService _instance;

        public ApplicationStatesService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static ApplicationStatesService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ApplicationStatesService();
                }
                return _instance;
            }
        }

        protected override string BaseServiceUri { get { return "states"; } }

        /// <summary>
        /// Applies action (e.g. "train") with the given state; callback gets the resulting state.
        /// </summary>
        public void Create(string action, AppliedState appliedState, Action<State> callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(action, "action", errorCallback))
                return;

            Create(appliedState, convertToStringCallback(callback), errorCallback, true, action);
        }
    }
}
