using System;

namespace Belvinia
{
    /// <summary>
    /// Null-safe invocation of the callbacks the game hands to the SDK.
    /// </summary>
    public static class CallbackTools
    {
        /// <summary>
        /// Without an error callback the error is only logged.
        /// </summary>
        public static void NotifyError(Exception exception, Action<Exception> errorCallback)
        {
            if (errorCallback != null)
            {
                errorCallback(exception);
            }
            else
            {
                Log.Warning("Unhandled SDK error: {0}", exception);
            }
        }

        public static void NotifySuccess<T>(T result, Action<T> callback)
        {
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void Call(Action callback)
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
}
