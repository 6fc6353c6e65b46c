namespace Belvinia.Entities
{
    /// <summary>
    /// A player account (sign-in by e-mail address and password).
    /// </summary>
    public class Account : DictionaryBasedEntity
    {
        public string email_address
        {
            get { return GetString("email_address"); }
            set { SetValue("email_address", value); }
        }

        public string password
        {
            get { return GetString("password"); }
            set { SetValue("password", value); }
        }

        public string fullname
        {
            get { return GetString("fullname"); }
            set { SetValue("fullname", value); }
        }
    }

    /// <summary>
    /// An outside sign-in (e.g. Facebook) linked to an account.
    /// </summary>
    public class OAuthAccount : DictionaryBasedEntity
    {
    }

    /// <summary>
    /// An open session: its token authorizes the requests made for the account in the application.
    /// </summary>
    public class Session : DictionaryBasedEntity
    {
        public string token
        {
            get { return GetString("token"); }
        }

        public string account_id
        {
            get { return GetString("account_id"); }
        }

        public string application_id
        {
            get { return GetString("application_id"); }
        }
    }

    /// <summary>
    /// Credentials of a password sign-in.
    /// </summary>
    public class LoginData : DictionaryBasedEntity
    {
        public string email_address
        {
            get { return GetString("email_address"); }
            set { SetValue("email_address", value); }
        }

        public string password
        {
            get { return GetString("password"); }
            set { SetValue("password", value); }
        }
    }

    /// <summary>
    /// The platform's version answer, with the platform's clock.
    /// </summary>
    public class PlatformVersion : DictionaryBasedEntity
    {
        /// <summary>
        /// The platform's time when it answered (ISO 8601 text).
        /// </summary>
        public object server_time
        {
            get { return GetValue("server_time"); }
        }
    }

    /// <summary>
    /// State of a job the platform queued (202 reply): "pending", "ready" (with the result's location) or
    /// "error".
    /// </summary>
    public class AsynchronousResult : DictionaryBasedEntity
    {
        public string status
        {
            get { return GetString("status"); }
        }

        public string location
        {
            get { return GetString("location"); }
        }

        /// <summary>
        /// The job's error, built from the error fields of the result.
        /// </summary>
        public System.Exception Error
        {
            get
            {
                var error = new BaseException(GetString("message") ?? GetString("title") ?? "Asynchronous job failed");
                error.Type = GetString("type");
                error.Title = GetString("title");
                error.Error = GetString("error");
                error.Details = GetValue("details");
                error.Status = GetInt("status") ?? 0;
                return error;
            }
        }
    }
}
