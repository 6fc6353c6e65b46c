using Belvinia.Core;
using UnityEngine;

namespace Belvinia
{
    /// <summary>
    /// Scene component that starts the SDK: it hands the address and application id set on it to Settings,
    /// and each frame runs the replies and delayed calls that are waiting for the main thread, so that every
    /// SDK callback runs on the main thread like the rest of the game.
    /// </summary>
    public class Controller : Singleton<Controller>
    {
        /// <summary>
        /// Platform address, e.g. "http://127.0.0.1:8787/".
        /// </summary>
        public string BaseUri;

        public string ApplicationID;

        public bool IsLogEnabled;

        public bool IsLogPersisted;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            Settings.BaseUri = BaseUri;
            Settings.ApplicationID = ApplicationID;
            Settings.IsLogEnabled = IsLogEnabled;
            Settings.IsLogPersisted = IsLogPersisted;
            JSONConverter.Init();
            Log.Init();
        }

        void Update()
        {
            DelayDispatcher.RunDue();
        }
    }
}
