using System;
using System.Collections.Generic;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// The application's catalogue ("resources/{application_id}"): items, currencies, IAP packages, settings,
    /// configuration entries and files. Typed lookups ask only for the kind of resource their entity class
    /// stands for.
    /// </summary>
    public class ResourcesService : BelviniaService
    {
        const string RESOURCE_TYPE = "resource_type";
        const int DEFAULT_LIMIT = 100;

        static ResourcesService _instance;

        public ResourcesService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static ResourcesService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ResourcesService();
                }
                return _instance;
            }
        }

        protected override string BaseServiceUri { get { return "resources"; } }

        /// <summary>
        /// Resources of type T matching criteria, at most limit of them. fromFirstPage starts the listing at
        /// its beginning (later pages pass false and set criteria.Offset themselves). Catalogue reads work
        /// without a session when isSessionRequired is false.
        /// </summary>
        public void Get<T>(Criteria criteria, Action<T[]> callback, Action<Exception> errorCallback = null,
            bool fromFirstPage = true, int limit = DEFAULT_LIMIT, bool isSessionRequired = true) where T : Resource, new()
        {
            if (!ValidatorTools.ArgumentIsNotNull(criteria, "criteria", errorCallback))
                return;

            if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
                return;

            string resourceType = resourceTypeOf(typeof(T));
            if (resourceType != null && !criteria.Filters.ContainsKey(RESOURCE_TYPE))
            {
                criteria.Filters.AddSimpleValueFilter(RESOURCE_TYPE, resourceType);
            }
            if (!criteria.Limit.HasValue)
            {
                criteria.Limit = (uint)limit;
            }
            if (fromFirstPage)
            {
                criteria.Offset = null;
            }

            Get(criteria, (text) =>
            {
                T[] resources;
                try
                {
                    resources = EntityFactory<T>.CreateArray(text);
                }
                catch (Exception e)
                {
                    CallbackTools.NotifyError(e, errorCallback);
                    return;
                }
                callback(resources);
            }, errorCallback, isSessionRequired);
        }

        /// <summary>
        /// Resources of type T with the given label in the given application.
        /// </summary>
        public void GetByLabel<T>(string label, string applicationId, Action<T[]> callback, Action<Exception> errorCallback = null,
            int limit = DEFAULT_LIMIT, bool isSessionRequired = true) where T : Resource, new()
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(label, "label", errorCallback))
                return;

            var criteria = new Criteria();
            criteria.Filters.AddSimpleValueFilter(DefaultDomainUrlParameter, applicationId);
            criteria.Filters.AddSimpleValueFilter("label", label);
            Get<T>(criteria, callback, errorCallback, true, limit, isSessionRequired);
        }

        /// <summary>
        /// The catalogue kind(s) an entity class stands for; null for classes that any kind can fill.
        /// </summary>
        static string resourceTypeOf(Type type)
        {
            if (typeof(Item).IsAssignableFrom(type))
                return "Item,Currency";
            if (typeof(IAPPackage).IsAssignableFrom(type))
                return "IAPPackage";
            if (typeof(Setting).IsAssignableFrom(type))
                return "Setting";
            if (typeof(FileHandler).IsAssignableFrom(type))
                return "File";
            return null;
        }
    }
}
