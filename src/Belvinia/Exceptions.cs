using System;

namespace Belvinia
{
    /// <summary>
    /// Error reported by the platform (or the SDK), with the fields of the platform's error body. The HTTP
    /// status is also kept in Data["status"].
    /// </summary>
    public class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }

        public string Type { get; set; }

        public int Status
        {
            get { return Data["status"] != null ? Convert.ToInt32(Data["status"]) : 0; }
            set { Data["status"] = value; }
        }

        public string Title { get; set; }

        public object Details { get; set; }

        public string Error { get; set; }
    }

    /// <summary>
    /// The game called the SDK in a way it cannot serve (missing argument, no session...).
    /// </summary>
    public class InvalidSDKUsageException : BaseException
    {
        public InvalidSDKUsageException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The platform answered something the SDK does not understand.
    /// </summary>
    public class ProtocolBrokenException : BaseException
    {
        public ProtocolBrokenException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 404: the asked object does not exist.
    /// </summary>
    public class UndefinedObjectException : BaseException
    {
        public UndefinedObjectException(string message) : base(message)
        {
            Status = 404;
        }
    }

    /// <summary>
    /// 401/403: the session is missing, expired or not allowed to do this.
    /// </summary>
    public class IllegalAccessException : BaseException
    {
        public IllegalAccessException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The platform could not be reached at all.
    /// </summary>
    public class ServerUnreachableException : BaseException
    {
        public ServerUnreachableException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 429/503: the platform asks to come back later.
    /// </summary>
    public class ServerIsBusyException : BaseException
    {
        public ServerIsBusyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 412: a request with this request id was already made.
    /// </summary>
    public class PreconditionFailedException : BaseException
    {
        public PreconditionFailedException(string message) : base(message)
        {
            Status = 412;
        }
    }

    public class JSONDeserializationException : Exception
    {
        public JSONDeserializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
