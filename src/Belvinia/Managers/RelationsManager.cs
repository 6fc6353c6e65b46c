/*
 * Tracks a single current relation id and turns element-level requests into RelationsService
 * calls. An empty id is treated as having no relation: Get yields an empty array, Add and
 * AddMultiple start a new relation, and Remove reports an error. A null id, the initial state,
 * makes Get, Add, AddMultiple and Remove return without calling either callback. Whenever a new
 * relation is created, its id is adopted and an OnNewRelationCreated subscriber runs before the
 * caller's callback.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;
using Belvinia.Services;

namespace Belvinia.Managers
{
	/// <summary>
	/// Relations manager. Manages currently active relation and provides methods.
	/// </summary>
	public class RelationsManager<TRelationElement> : IRelationsManager<TRelationElement>
		where TRelationElement : RelationElement, new()
	{
		public RelationsManager() 
		{
			// The default service singleton. The property can be replaced.
			RelationsService = Services.RelationsService.Instance;
		}

		/// <summary>
		/// Occurs when new relation created.
		/// </summary>
		public event NewRelationCreatedEventHandler<TRelationElement> OnNewRelationCreated;
		
		
		public IRelationsService RelationsService { get; set; }
		
		/// <summary>
		/// Gets or sets the currently active relation identifier.
		/// Throws exception if invalid input.
		/// </summary>
		/// <exception cref="InvalidSDKUsageException"/>
		public string CurrentRelationID
		{
			get { return relationID; }
			// Validation throws synchronously, including when an id returned by the service is
			// assigned inside a callback.
			set 
			{
				if (!ValidatorTools.StringIsValidUUID(value, null, null, false)) 
				{
					throw new InvalidSDKUsageException("Invalid relation id");
				}
				relationID = value;
			}
		}

		/// <inheritdoc />
		public void Get( Action<TRelationElement[]> callback, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
				return;

			// An empty id yields an empty array without contacting the service.
			if (CurrentRelationID == string.Empty) 
			{
				callback(new TRelationElement[0]);
			} 
			else if (CurrentRelationID != null) 
			{
				RelationsService.Get<TRelationElement>(
					CurrentRelationID
					, callback
					, error => {
						// A relation missing on the service side is treated as empty rather than
						// as a failure.
						if (error is UndefinedObjectException)
						{
							callback(new TRelationElement[0]);
						}
						else
						{
							CallbackTools.NotifyError(error, errorCallback);
						}
					}
				);
			} 

		}

		/// <inheritdoc />
		public void Add( string elementID, Action<TRelationElement> callback, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(elementID, "elementID", errorCallback))
				return;

			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
				return;

			// The element carries the current id. A null or empty id is handled by the branches
			// below.
			var element = new TRelationElement();
			element.element_id = elementID;
			element.relation_id = CurrentRelationID;

			if (CurrentRelationID == string.Empty)
			{
				_createNewRelation(element, callback, errorCallback);
			}
			else if (CurrentRelationID != null) 
			{
				RelationsService.Create(
					element,
					callback,
					exception => {
						// A stale relation id is recovered by creating a new relation around the
						// same element.
						if (exception is UndefinedObjectException)
						{
							_createNewRelation(element, callback, errorCallback);
						}
						else
						{
							CallbackTools.NotifyError(exception, errorCallback);
						}
					}
				);
			}
		}
		
		/// <inheritdoc />
		public void AddMultiple( IEnumerable<string> elementIDs, Action<TRelationElement[]> callback, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.EnumerableArgumentIsNotNullOrEmpty(elementIDs, "elementIDs", errorCallback))
				return;

			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
				return;

			string relationID = CurrentRelationID;
			bool isNewRelationCreated = false;
			
			// The local id is null for a new relation and flags it so the result is adopted. A
			// null current id returns silently, before any element is built.
			if (CurrentRelationID == string.Empty) 
			{
				relationID = null;
				isNewRelationCreated = true;
			}
			else if (CurrentRelationID != null) 
			{
				relationID = CurrentRelationID;
			}
			else 
			{
				return;
			}

			var elementsToCreate = new LinkedList<TRelationElement>();
			foreach (string elementID in elementIDs)
			{
				var element = new TRelationElement();
				element.element_id = elementID;
				element.relation_id = relationID;
				elementsToCreate.AddLast(element);
			}

			RelationsService.CreateMultiple(
				elementsToCreate, 
				returnedElements => _onCreateMultipleSucceeded(returnedElements, callback, errorCallback, isNewRelationCreated),	
				exception => {
					// The retry happens only once. If the first attempt already created a new
					// relation, a missing-object error goes straight to the caller.
					if (!isNewRelationCreated && exception is UndefinedObjectException)
					{
						// A stale relation id is recovered by creating a new relation around
						// these elements.
						foreach (var elementToCreate in elementsToCreate)
						{
							// Clears the ids so the retry builds a fresh relation, and passes true
							// so the new id is adopted.
							elementToCreate.relation_id = null;
						}
						RelationsService.CreateMultiple(
							elementsToCreate,
							recreatedElements => _onCreateMultipleSucceeded(recreatedElements, callback, errorCallback, true),
							errorCallback
						);
					}
					else
					{
						CallbackTools.NotifyError(exception, errorCallback);
					}
				}
			);
		}
		
		/// <inheritdoc />
		public void Remove( string elementID, Action callback = null, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(elementID, "elementID", errorCallback))
				return;

			// Removing from an empty relation is an error, not a silent no-op.
			if (CurrentRelationID == string.Empty) {
				CallbackTools.NotifyError(new UndefinedObjectException("Empty friend relation or current relation id not set"), errorCallback);
			} else if (CurrentRelationID != null) {
				RelationsService.DeleteElement(CurrentRelationID, elementID, callback, errorCallback);
			} 
		}
		
		/// <inheritdoc />
		public void Synchronize( IEnumerable<String> elementIDs, Action callback = null, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.ArgumentIsNotNull(elementIDs, "elementIDs", errorCallback))
				return;

			// Fetches the current elements first, then adds and removes to match elementIDs, which
			// is enumerated several times.
			Get(relation => _onSynchronizeCurrentElementsReceived(elementIDs, relation, callback, errorCallback),
			    errorCallback
			);
		}
		
		private void _createNewRelation(TRelationElement element, Action<TRelationElement> callback, Action<Exception> errorCallback)
		{
			// A null relation_id makes this element start a new relation.
			element.relation_id = null;
			
			RelationsService.Create(element, 
				returnedElement => {
					// The new id is stored before any subscriber or callback runs, so they see it.
					CurrentRelationID = returnedElement.relation_id;

					// A subscriber takes over completion and receives the caller's callback to
					// invoke.
					if (OnNewRelationCreated != null)
					{
						OnNewRelationCreated(returnedElement, callback, errorCallback);
					}
					else 
					{
						callback(returnedElement);
					}
				}, errorCallback
			);
		}

		private void _onCreateMultipleSucceeded(TRelationElement[] returnedElements, Action<TRelationElement[]> callback, Action<Exception> errorCallback, bool isNewRelationCreated)
		{
			if (isNewRelationCreated)
			{
				// Assumes a non-empty result and adopts the first element's relation id.
				var returnedMainElement = returnedElements[0];
				CurrentRelationID = returnedMainElement.relation_id;

				if (OnNewRelationCreated != null) 
				{
					// The subscriber's element argument is ignored, and the caller always gets the
					// full array.
					OnNewRelationCreated(returnedMainElement, 
						elementNotUsed => callback(returnedElements),
						errorCallback
					);
				} else
				{
					callback(returnedElements);
				}
			} else
			{
				callback(returnedElements);
			}
		}
		
		private void _onSynchronizeCurrentElementsReceived(IEnumerable<String> elementIDs, TRelationElement[] relation, Action callback, Action<Exception> errorCallback)
		{
			// Computes the two-way difference with nested loops. For example, relation {A,B} with
			// input {B,C} gives add [C] and delete [A]. Duplicate input ids are added once each.
			var elementsToAdd = new LinkedList<String>();
			var elementsToDelete = new LinkedList<String>();
			
			foreach (var newElementID in elementIDs)
			{
				bool elementAlreadyInRelation = false;
				foreach (var element in relation)
				{
					if (element.element_id == newElementID) 
					{
						elementAlreadyInRelation = true;
						break;
					}
				}
				
				if (!elementAlreadyInRelation)
				{
					elementsToAdd.AddLast(newElementID);
				}
			}
			
			foreach (var element in relation)
			{
				bool elementIsInNewSet = false;
				foreach (var newElementID in elementIDs)
				{
					if (element.element_id == newElementID) 
					{
						elementIsInNewSet = true;
						break;
					}
				}
				
				if (!elementIsInNewSet) 
				{
					elementsToDelete.AddLast(element.element_id);
				}
			}
			
			_onSynchronizeOperation(elementsToAdd, elementsToDelete, callback, errorCallback);
		}
		
		private void _onSynchronizeOperation(LinkedList<String> elementsToAdd, LinkedList<String> elementsToDelete, Action callback, Action<Exception> errorCallback)
		{
			// A single id goes through Add and two or more go through AddMultiple; both recover when
			// the relation is missing.
			if (elementsToAdd.Count == 1)
			{
				// Clearing the list makes the recursive call move on to deletions, so all adds
				// finish before any delete.
				Add(elementsToAdd.Last.Value, added => {
					elementsToAdd.Clear();
					_onSynchronizeOperation(elementsToAdd, elementsToDelete, callback, errorCallback);
				}, errorCallback);
			}
			else if (elementsToAdd.Count > 1)
			{
				AddMultiple(elementsToAdd, added => {
					elementsToAdd.Clear();
					_onSynchronizeOperation(elementsToAdd, elementsToDelete, callback, errorCallback);
				}, errorCallback);
			}
			else if (elementsToDelete.Count > 0)
			{
				var elementToDelete = elementsToDelete.Last.Value;
				// Deletes run one at a time from the end of the list, each started from the
				// previous one's callback. The first error stops the chain, so the final callback
				// is never called.
				Remove(elementToDelete, () => {
					elementsToDelete.RemoveLast();
					_onSynchronizeOperation(elementsToAdd, elementsToDelete, callback, errorCallback);
				}, errorCallback);
			}
			else if (callback != null)
			{
				// Reached only once both lists are empty. A null callback ends the chain silently.
				callback();
			}
		}

		private string relationID;
	}
}
