/*
 * Reads messages by criteria and collects a message's attachments, both over the messages base URI
 * inherited from BelviniaService. Get turns the raw response text into Message objects and sends
 * parse failures to errorCallback. ReceiveAttachment needs an open session and posts to the
 * message's receive path.
 */
using System;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Messages sent to profiles ("messages/{application_id}"), e.g. league rewards with attachments.
    /// </summary>
    public class MessagesService : BelviniaService
    {
        static MessagesService _instance;

        public MessagesService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static MessagesService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessagesService();
                }
                return _instance;
            }
        }

        protected override string BaseServiceUri { get { return "messages"; } }

        public void Get(Criteria criteria, Action<Message[]> callback, Action<Exception> errorCallback = null)
        {
            // The inherited text-based Get makes the request, and this wrapper only parses the
            // result. A malformed response therefore reaches errorCallback, and callback is not
            // called.
            Get(criteria, (string text) =>
            {
                Message[] messages;
                try
                {
                    messages = EntityFactory<Message>.CreateArray(text);
                }
                catch (Exception e)
                {
                    CallbackTools.NotifyError(e, errorCallback);
                    return;
                }
                CallbackTools.NotifySuccess(messages, callback);
            }, errorCallback);
        }

        /// <summary>
        /// Collects the message's attachments into the profile's inventory.
        /// </summary>
        public void ReceiveAttachment(Message message, string profileId, Action callback, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.ArgumentIsNotNull(message, "message", errorCallback))
                return;

            // The session is checked before the body is built, so without a session no request is
            // made.
            if (!checkSession(errorCallback))
                return;

            var body = new DictionaryBasedEntity();
            // profileId is not validated here, unlike message.
            body.Data["profile_id"] = profileId;
            // The path is built as messages/{message.id}/receive. The response text is ignored,
            // and callback gets no arguments.
            requestText(attachUrlParameter("receive", attachUrlParameter(message.id, BaseServiceUri)), HTTPMethods.Post, body.ToJSONSkipNulls(), (text) =>
            {
                CallbackTools.Call(callback);
            }, errorCallback);
        }
    }
}
