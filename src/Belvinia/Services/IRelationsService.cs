/*
 * Declares the relation calls: a raw criteria query whose callback gets the reply text, and a
 * typed read of one relation's elements. It also covers single and batch element creation, and
 * removal of one element by its relation id and element id.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;

namespace Belvinia.Services
{
    /// <summary>
    /// Relations: lists of elements under a relation id (see RelationsService).
    /// </summary>
    public interface IRelationsService
    {
        /// <summary>
        /// Same signature as IService.Get, and isSessionRequired defaults to true here as well.
        /// </summary>
        void Get(Criteria criteria, Action<string> callback, Action<Exception> errorCallback = null, bool isSessionRequired = true, IEnumerable<string> customQSParameters = null);

        void Get<TRelationElement>(string relationId, Action<TRelationElement[]> callback, Action<Exception> errorCallback = null)
            where TRelationElement : RelationElement, new();

        void Create<TRelationElement>(TRelationElement element, Action<TRelationElement> callback, Action<Exception> errorCallback = null)
            where TRelationElement : RelationElement, new();

        /// <summary>
        /// Batch form of Create; its callback gets an array instead of one element.
        /// </summary>
        void CreateMultiple<TRelationElement>(IEnumerable<TRelationElement> elements, Action<TRelationElement[]> callback, Action<Exception> errorCallback = null)
            where TRelationElement : RelationElement, new();

        /// <summary>
        /// Works on ids only, so unlike the typed members it is not generic.
        /// </summary>
        void DeleteElement(string relationId, string elementId, Action callback = null, Action<Exception> errorCallback = null);
    }
}
