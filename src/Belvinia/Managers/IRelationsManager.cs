using System;
using System.Collections.Generic;
using Belvinia.Entities;
using Belvinia.Services;

namespace Belvinia.Managers
{
    /// <summary>
    /// Called when a manager has made a new relation for its first element; the handler finishes with
    /// callback (or errorCallback).
    /// </summary>
    public delegate void NewRelationCreatedEventHandler<TRelationElement>(TRelationElement element, Action<TRelationElement> callback, Action<Exception> errorCallback);

    /// <summary>
    /// Keeps one current relation and its elements (see RelationsManager).
    /// </summary>
    public interface IRelationsManager<TRelationElement> where TRelationElement : RelationElement, new()
    {
        string CurrentRelationID { get; set; }

        IRelationsService RelationsService { get; set; }

        void Get(Action<TRelationElement[]> callback, Action<Exception> errorCallback = null);

        void Add(string elementID, Action<TRelationElement> callback, Action<Exception> errorCallback = null);

        void AddMultiple(IEnumerable<string> elementIDs, Action<TRelationElement[]> callback, Action<Exception> errorCallback = null);

        void Remove(string elementID, Action callback = null, Action<Exception> errorCallback = null);

        void Synchronize(IEnumerable<string> elementIDs, Action callback = null, Action<Exception> errorCallback = null);
    }
}
