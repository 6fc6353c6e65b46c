/*
 * Argument checks placed at the top of service methods. Each check returns true when the argument
 * passes. Otherwise it reports an InvalidSDKUsageException naming the argument through
 * CallbackTools.NotifyError and returns false, so the caller can stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvinia
{
    /// <summary>
    /// Argument checks of the SDK: each returns whether the argument is fine and, when it is not, reports an
    /// InvalidSDKUsageException to the error callback (unless told not to).
    /// </summary>
    public static class ValidatorTools
    {
        public static bool ArgumentIsNotNull(object argument, string name, Action<Exception> errorCallback = null)
        {
            if (argument != null)
            {
                return true;
            }
            CallbackTools.NotifyError(new InvalidSDKUsageException(string.Format("Argument {0} cannot be null", name)), errorCallback);
            return false;
        }

        public static bool StringArgumentIsNotNullOrEmpty(string argument, string name, Action<Exception> errorCallback = null, bool notify = true)
        {
            if (!string.IsNullOrEmpty(argument))
            {
                return true;
            }
            // With notify set to false the check stays silent, which lets a caller test an
            // optional string without reporting an error.
            if (notify)
            {
                CallbackTools.NotifyError(new InvalidSDKUsageException(string.Format("Argument {0} cannot be null or empty", name)), errorCallback);
            }
            return false;
        }

        public static bool EnumerableArgumentIsNotNullOrEmpty(IEnumerable<string> argument, string name, Action<Exception> errorCallback = null)
        {
            // Any() reads at most the first element, so a lazy sequence is not fully enumerated
            // here.
            if (argument != null && argument.Any())
            {
                return true;
            }
            CallbackTools.NotifyError(new InvalidSDKUsageException(string.Format("Argument {0} cannot be null or empty", name)), errorCallback);
            return false;
        }

        public static bool StringIsValidUUID(string argument, string name, Action<Exception> errorCallback = null, bool notify = true)
        {
            Guid parsed;
            // Guid.TryParse accepts the common GUID formats, with or without hyphens or braces.
            // Anything else, including null, fails the check.
            if (argument != null && Guid.TryParse(argument, out parsed))
            {
                return true;
            }
            if (notify)
            {
                CallbackTools.NotifyError(new InvalidSDKUsageException(string.Format("Argument {0} is not a valid UUID", name)), errorCallback);
            }
            return false;
        }
    }
}
