/*
 * Keeps the current profile's friends as one relation in which the profile itself is the element
 * with ord 0. Every public operation first needs the relation id. If CurrentRelationID is not a
 * valid UUID, FindExistingFriendRelation searches for that ord-0 element, caches its relation id,
 * and then delegates to RelationsManager. When the search reports UndefinedObjectException, Add,
 * AddMultiple and Synchronize create the relation instead, with the profile first. Get and Remove
 * pass that error on.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;
using Belvinia.Services;

namespace Belvinia.Managers
{
	public class FriendsManager : IFriendsManager
	{
		/// <summary>
		/// Defaults to the service singletons, and both properties can be replaced after
		/// construction.
		/// </summary>
		public FriendsManager() 
		{
			ProfilesService = Services.ProfilesService.Instance;
			RelationsManager = new RelationsManager <Friend>();
		}

		/// <summary>
		/// Created lazily on first access. ResetInstance makes the next access build a new manager
		/// with no cached relation id.
		/// </summary>
		public static IFriendsManager Instance 
		{
			get 
			{
				if (_instance == null) 
				{
					_instance = new FriendsManager();
				}
				return _instance;
			}
		}

		public static void ResetInstance() 
		{
			_instance = null;
		}

		
		public IRelationsManager<Friend> RelationsManager { get; set; }
		
		public IProfilesService ProfilesService { get; set; }
		
		public IRelationsService RelationsService 
		{
			get { return RelationsManager.RelationsService; }
			set { RelationsManager.RelationsService = value; }
		}
		
		/// <summary>
		/// The id lives in RelationsManager, so assigning a new RelationsManager discards it. With
		/// the default RelationsManager, setting an invalid UUID throws InvalidSDKUsageException.
		/// </summary>
		public string CurrentRelationID 
		{
			get { return RelationsManager.CurrentRelationID; }
			set { RelationsManager.CurrentRelationID = value; }
		}
		
		public void Get( Action<Friend[]> callback, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
				return;

			// A valid id means the relation was already found or created, so the lookup is
			// skipped.
			if (ValidatorTools.StringIsValidUUID(CurrentRelationID, string.Empty, null, false)) 
			{
				RelationsManager.Get(callback, errorCallback);
			}
			else 
			{
				// A missing relation arrives at errorCallback as UndefinedObjectException, not as
				// an empty array.
				FindExistingFriendRelation(foundID => 
					{
						CurrentRelationID = foundID;
						RelationsManager.Get(callback, errorCallback);
					}, errorCallback
				);
			}
		}
		
		public void Add( String friendProfileID, Action<Friend> callback, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(friendProfileID, "friendProfileID", errorCallback))
				return;

			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
				return;

			if (!ValidatorTools.StringIsValidUUID(CurrentRelationID, string.Empty, null, false))
			{
				FindExistingFriendRelation(relationId =>
					{
						CurrentRelationID = relationId;
						RelationsManager.Add(friendProfileID, callback, errorCallback);
					},
					error => {
						// Only a missing relation leads to creation. Any other lookup failure is
						// reported unchanged.
						if (error is UndefinedObjectException)
						{
							var friends = new List<string>() {friendProfileID};
							InitializeFriendRelation(friends,
							                         returnedFriends =>
							                         {
							                         	// InitializeFriendRelation puts the profile at index
							                         	// 0, so a new friend is at index 1. A single
							                         	// returned element means the friend id was dropped
							                         	// because it was not a valid UUID or was the
							                         	// profile's own id. The relation is still recorded,
							                         	// but an error is reported.
							                         	if (returnedFriends.Length > 1)
							                         	{
							                         		FriendRelationInitialized(returnedFriends, callback, null);
							                         	}
							                         	else
							                         	{
							                         		FriendRelationInitialized(returnedFriends, null, null);
							                         		CallbackTools.NotifyError(new ArgumentException("friend profile id was not added", "friendProfileID"), errorCallback);
							                         	}
							                         }
							                         , errorCallback
							);
						}
						else
						{
							CallbackTools.NotifyError(error, errorCallback);
						}
					}
				);
			
			}
			else
			{
				RelationsManager.Add(friendProfileID, callback, errorCallback);
			}
		}
		
		public void AddMultiple( IEnumerable<String> friendProfileIDs, Action<Friend[]> callback, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.EnumerableArgumentIsNotNullOrEmpty(friendProfileIDs, "friendProfileIDs", errorCallback))
				return;

			if (!ValidatorTools.ArgumentIsNotNull(callback, "callback", errorCallback))
				return;

			if (!ValidatorTools.StringIsValidUUID(CurrentRelationID, string.Empty, null, false))
			{
				FindExistingFriendRelation(relationId =>
					{
						CurrentRelationID = relationId;
						RelationsManager.AddMultiple(friendProfileIDs, callback, errorCallback);
					},
					error => {
						if (error is UndefinedObjectException)
						{
							// The callback receives the whole created array, including the
							// profile's own element at index 0.
							InitializeFriendRelation(friendProfileIDs,
							                         returnedFriends => FriendRelationInitialized(returnedFriends, null, callback)
							                         , errorCallback
							);
						}
					 	else
						{
							CallbackTools.NotifyError(error, errorCallback);
						}
					}
				);
			
			}
			else
			{
				RelationsManager.AddMultiple(friendProfileIDs, callback, errorCallback);
			}
		}
		
		/// <summary>
		/// Unlike Add, a missing relation is not created here, and the lookup error goes straight
		/// to errorCallback.
		/// </summary>
		public void Remove( String friendProfileID, Action callback = null, Action<Exception> errorCallback = null )
		{
			if (!ValidatorTools.StringArgumentIsNotNullOrEmpty(friendProfileID, "friendProfileID", errorCallback))
				return;

			if (!ValidatorTools.StringIsValidUUID(CurrentRelationID, string.Empty, null, false))
			{
				FindExistingFriendRelation(relationId =>
					{
						CurrentRelationID = relationId;
						RelationsManager.Remove(friendProfileID, callback, errorCallback);
					},
					errorCallback
				);
			}
			else
			{
				RelationsManager.Remove(friendProfileID, callback, errorCallback);
			}
		}
		
		public void Synchronize( IEnumerable<String> friendProfileIDs, Action callback = null, Action<Exception> errorCallback = null )
		{
			var profile = ProfilesService.CurrentProfile;
			if (!ValidatorTools.ArgumentIsNotNull(profile, "current profile", errorCallback))
				return;

			if (!ValidatorTools.StringIsValidUUID(profile.id, "profile id", errorCallback))
				return;

			if (!ValidatorTools.ArgumentIsNotNull(friendProfileIDs, "friendProfileIDs", errorCallback))
				return;

			// The profile id is added to the target set so that synchronizing cannot delete the
			// ord-0 owner element. The HashSet also drops duplicate ids.
			var friendIds = new HashSet<String>(friendProfileIDs);
			friendIds.Add(profile.id);

			// Checked silently with a null error callback, so an invalid id only leads to the
			// lookup.
			if (ValidatorTools.StringIsValidUUID(CurrentRelationID, "friend relation id", null, false))
			{
				RelationsManager.Synchronize(friendIds, callback, errorCallback);
			}
			else
			{
				FindExistingFriendRelation(relationId =>
					{
						CurrentRelationID = relationId;
						RelationsManager.Synchronize(friendIds, callback, errorCallback);
					},
					error => {
						if (error is UndefinedObjectException)
						{
							// Builds from the caller's list, since InitializeFriendRelation adds
							// the profile itself. The created elements are dropped and the
							// callback is invoked with no arguments.
							InitializeFriendRelation(friendProfileIDs,
							                         returnedFriends => FriendRelationInitialized(returnedFriends, null,
							                                                                      createdFriends =>
							             													CallbackTools.Call(callback))
							                         , errorCallback
							);
						}
						else
						{
							CallbackTools.NotifyError(error, errorCallback);
						}
					}
				);
			}
		}
		
		/// <summary>
		/// Builds the element list for a brand-new relation. The profile goes first with ord 0,
		/// which is the marker FindExistingFriendRelation searches for. Ids that are not valid
		/// UUIDs are skipped silently, and duplicates, including the profile's own id, are removed
		/// by a linear search. For example, [A, A, profile] yields [profile, A].
		/// </summary>
		private void InitializeFriendRelation( IEnumerable<String> friendIds, Action<Friend[]> callback, Action<Exception> errorCallback)
		{
			var profile = ProfilesService.CurrentProfile;

			if (!ValidatorTools.ArgumentIsNotNull(profile, "current profile", errorCallback))
				return;

			if (!ValidatorTools.StringIsValidUUID(profile.ID, "profile id", errorCallback))
				return;

			if (!ValidatorTools.ArgumentIsNotNull(friendIds, "friend identifiers", errorCallback))
				return;

			var friends = new List<Friend>();

			var mainFriend = new Friend()
			{
				element_id = profile.id,
				ord = 0
			};
			friends.Add(mainFriend);

			foreach (var id in friendIds)
			{
				if (!ValidatorTools.StringIsValidUUID(id, "friend id", null, false))
					continue;

				var friend = friends.Find(x => x.element_id == id);
				if (friend != null) continue;

				friend = new Friend()
				{
					element_id = id
				};

				friends.Add(friend);
			}

			RelationsService.CreateMultiple(friends, callback, errorCallback);
		}
		
		/// <summary>
		/// Reads friends[0] and, on the add path, friends[1], so callers must ensure the array is
		/// long enough. With both callbacks null, only the relation id is recorded.
		/// </summary>
		private void FriendRelationInitialized(Friend[] friends, Action<Friend> addCallback, Action<Friend[]> addMultipleCallback)
		{
			CurrentRelationID = friends[0].relation_id;

			if (addCallback != null)
			{
				addCallback(friends[1]);
				return;
			}

			if (addMultipleCallback != null) 
			{
				addMultipleCallback(friends);
				return;
			}
		}

		private void FindExistingFriendRelation(Action<String> callback, Action<Exception> errorCallback)
		{
			var profile = ProfilesService.CurrentProfile;

			if (!ValidatorTools.ArgumentIsNotNull(profile, "current profile", errorCallback))
				return;

			if (!ValidatorTools.StringIsValidUUID(profile.ID, "profile id", errorCallback))
				return;
			
			// Matches the owner's marker element, element_id equal to the profile id and ord 0,
			// and needs only one result.
			var criteria = new Criteria();
			criteria.Filters.AddSimpleValueFilter("element_id", profile.id);
			criteria.Filters.AddSimpleValueFilter("ord", 0);
			criteria.Limit = 1;

			RelationsService.Get(criteria, json => {
				var friends = EntityFactory<Friend>.CreateArray(json);
				// No match becomes UndefinedObjectException, which the public methods use to
				// decide whether to create the relation.
				if (friends.Length == 0) {
					var exception = new UndefinedObjectException("Friend relation current does not exist");
					CallbackTools.NotifyError(exception, errorCallback);
				} else {
					var relationId = ((Friend)friends[0]).relation_id;
					CallbackTools.NotifySuccess(relationId, callback);					
				}
			}, errorCallback);
		}

		private static IFriendsManager _instance = null;
	}
}
