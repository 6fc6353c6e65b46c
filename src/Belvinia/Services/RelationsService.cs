/*
 * Reads, adds, changes and removes relation elements over the relations base URI inherited from
 * BelviniaService. An element class may carry a TypeInFilter. setType copies that value into the
 * element's relation_type field before sending, and Get filters by it when reading, so each
 * element class sees only its own kind. Reads and single creations go through the inherited Get
 * and Create. Batch creation, update and element deletion build their own URIs and check the
 * session first. Update and DeleteElement hand the raw response, with both callbacks, to
 * _processEditResponse.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Belvinia.Core;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Relations ("relations"): elements grouped under a relation id, listed by "relations/{application_id}"
    /// with filters or "relations/{application_id}/{relation_id}", changed by "relations/{relation_id}/{element_id}".
    /// </summary>
    public class RelationsService : BelviniaService, IRelationsService
    {
        const string RELATION_TYPE = "relation_type";

        static RelationsService _instance;

        public RelationsService()
        {
            SessionsService = Belvinia.Services.SessionsService.Instance;
        }

        public static RelationsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RelationsService();
                }
                return _instance;
            }
        }

        protected override string BaseServiceUri { get { return "relations"; } }

        /// <summary>
        /// This is the name of the field that identifies a relation, and Get uses it as the filter
        /// key for relationId.
        /// </summary>
        protected override string DefaultEntityUrlParameter { get { return "relation_id"; } }

        /// <summary>
        /// The elements of one relation (of the element class's relation type, when it has one).
        /// </summary>
        public void Get<TRelationElement>(string relationId, Action<TRelationElement[]> callback, Action<Exception> errorCallback = null)
            where TRelationElement : RelationElement, new()
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(relationId, "relationId", errorCallback))
                return;

            var criteria = new Criteria();
            criteria.Filters.AddSimpleValueFilter(DefaultEntityUrlParameter, relationId);
            // A throwaway instance is built, which is why the new() constraint is needed, only to
            // read the element class's type. A null type means no relation_type filter is added.
            string type = new TRelationElement().TypeInFilter;
            if (type != null)
            {
                criteria.Filters.AddSimpleValueFilter(RELATION_TYPE, type);
            }
            // For relationId r and type t, the request filters on relation_id = r and
            // relation_type = t.
            Get(criteria, (text) =>
            {
                TRelationElement[] elements;
                try
                {
                    // Parse errors go to errorCallback, and callback is skipped.
                    elements = EntityFactory<TRelationElement>.CreateArray(text);
                }
                catch (Exception e)
                {
                    CallbackTools.NotifyError(e, errorCallback);
                    return;
                }
                CallbackTools.NotifySuccess(elements, callback);
            }, errorCallback);
        }

        /// <summary>
        /// Adds the element to its relation; without a relation id a new relation is made for it.
        /// </summary>
        public void Create<TRelationElement>(TRelationElement element, Action<TRelationElement> callback, Action<Exception> errorCallback = null)
            where TRelationElement : RelationElement, new()
        {
            if (!ValidatorTools.ArgumentIsNotNull(element, "element", errorCallback))
                return;

            // setType must run before the inherited Create serializes the element. Otherwise a
            // typed element would be sent without its relation_type.
            setType(element);
            Create(element, convertToStringCallback(callback), errorCallback);
        }

        /// <summary>
        /// Adds the elements to their relation (a new one when they have no relation id); callback gets them
        /// in the order sent.
        /// </summary>
        public void CreateMultiple<TRelationElement>(IEnumerable<TRelationElement> elements, Action<TRelationElement[]> callback, Action<Exception> errorCallback = null)
            where TRelationElement : RelationElement, new()
        {
            if (!ValidatorTools.ArgumentIsNotNull(elements, "elements", errorCallback))
                return;

            if (!checkSession(errorCallback))
                return;

            // Every element gets its type before the whole collection is serialized into one
            // request body for relations/multiple.
            foreach (TRelationElement element in elements)
            {
                setType(element);
            }
            requestEntities(attachUrlParameter("multiple", BaseServiceUri), HTTPMethods.Post, JSONConverter.ToJSONFromEntities(elements), callback, errorCallback);
        }

        /// <summary>
        /// Replaces the element's fields. domainParameter, when given, names the application of the relation.
        /// </summary>
        public void Update(string relationId, string elementId, string domainParameter, RelationElement element, Action<Exception> errorCallback = null, Action callback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(relationId, "relationId", errorCallback))
                return;

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(elementId, "elementId", errorCallback))
                return;

            if (!ValidatorTools.ArgumentIsNotNull(element, "element", errorCallback))
                return;

            if (!checkSession(errorCallback))
                return;

            // domainParameter is injected under the default domain parameter name. relationId and
            // then elementId are attached after it, in that order.
            string uri = injectUrlParameter(domainParameter, DefaultDomainUrlParameter, BaseServiceUri);
            uri = attachUrlParameter(elementId, attachUrlParameter(relationId, uri));
            // The element, with null fields skipped, is sent as the PUT body.
            PerformRequest(uri, HTTPMethods.Put, (request, response) =>
            {
                _processEditResponse(request, response, callback, errorCallback);
            }, errorCallback, body: element.ToJSONSkipNulls());
        }

        public void DeleteRelation(string relationId, Action callback = null, Action<Exception> errorCallback = null)
        {
            // Validation and the session check are left to the inherited Delete, which receives
            // relationId as the entity id.
            Delete(relationId, callback, errorCallback);
        }

        public void DeleteElement(string relationId, string elementId, Action callback = null, Action<Exception> errorCallback = null)
        {
            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(relationId, "relationId", errorCallback))
                return;

            if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(elementId, "elementId", errorCallback))
                return;

            if (!checkSession(errorCallback))
                return;

            // The path has the same shape as in Update, relationId then elementId, but without the
            // domain segment.
            PerformRequest(attachUrlParameter(elementId, attachUrlParameter(relationId, BaseServiceUri)), HTTPMethods.Delete, (request, response) =>
            {
                _processEditResponse(request, response, callback, errorCallback);
            }, errorCallback);
        }

        static void setType(RelationElement element)
        {
            // A relation_type already present in Data is kept, so a value set explicitly by the
            // caller wins over the class's TypeInFilter. Classes without a type leave Data
            // untouched.
            if (element.TypeInFilter != null && !element.Data.ContainsKey(RELATION_TYPE))
            {
                element.Data[RELATION_TYPE] = element.TypeInFilter;
            }
        }
    }
}
