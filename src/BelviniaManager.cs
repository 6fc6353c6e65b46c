/*
 * Routes the game's server calls through one singleton: profiles, sign-in, accounts, training
 * states, inventory, purchases, relations, leaderboards, resources and saved progress. Most
 * wrappers send failures through HandleErrors, which hides the waiting popup and sorts the
 * exception into a session, connectivity, busy or generic case. It raises the matching public
 * event and then runs the caller's error callback. Resource queries are paged 100 at a time
 * through a shared list and offset. Saved progress is kept as tagged relation elements, and
 * OnGetProgressData reconciles the newest server copy with the local save by timestamp.
 */
using DG.Tweening;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Entities.Inventory;
using Belvinia.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;

using Item = Belvinia.Entities.Item;

public class BelviniaManager : Singleton<BelviniaManager>
{
	/// <summary>
	/// Template name sent with every profile created by CreateProfileFromTemplate.
	/// </summary>
	const string PROFILE_TEMPLATE_NAME = "default_profile";

	/// <summary>
	/// Private constructor that builds the three sub-managers used by the Leagues,
	/// CyclistStatistics and CyclistMorale regions, so those fields are set before any of their
	/// wrappers runs.
	/// </summary>
	BelviniaManager()
	{
		leaguesManager = new BelviniaLeaguesManager();
		cyclistStatisticsDataManager = new BelviniaCyclistStatisticsManager();
		cyclistMoraleDataManager = new BelviniaCyclistMoraleManager();
	}

	AbstractModalController _waitingModal;
	/// <summary>
	/// Looks the modal up lazily on first use. While the lookup yields null, or ModalManager is
	/// absent, each access tries again, so a modal registered later is still found.
	/// </summary>
	AbstractModalController WaitingModal
	{
		get
		{
			if (_waitingModal == null && ModalManager.Instance != null)
			{
				_waitingModal = ModalManager.Instance.GetModal<AbstractModalController>("WaitingModal");
			}
			return _waitingModal;
		}
	}

	public void GetProfile(Action<Profile[]> onSuccess, Action<Exception> onFail)
	{
		// Like most wrappers here, the service's failure goes through HandleErrors, so the popup
		// is hidden and global events fire before onFail runs.
		ProfilesService.Instance.Get(onSuccess, (ex) =>
		{
			HandleErrors(ex, onFail);
		});
	}

	public void CreateProfileFromTemplate(Action<TemplatedProfile> callback, Action<System.Exception> errorCallback)
	{
		TemplatedProfile profile = new TemplatedProfile();
		profile.profile_template = PROFILE_TEMPLATE_NAME;
		ProfilesService.Instance.Create(profile, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		}, false);
	}

	/// <summary>
	/// Asks the server to count profiles whose UniqueTeamName equals the given name. onSuccess gets
	/// true only when that count is zero. On failure onSuccess is not called at all.
	/// </summary>
	public void IsProfileTeamNameUnique(string name, Action<bool> onSuccess, Action<Exception> onFail)
	{
		Criteria criteria = new Criteria();
		criteria.Filters.Add("UniqueTeamName", new Criteria.Filter() { Value = name, Operator = Criteria.Filter.Operators.equals });

		((IService)ProfilesService.Instance).Count(criteria, (count) =>
		{
			if (onSuccess != null)
			{
				onSuccess(count == 0);
			}
		}, (ex) =>
		{
			HandleErrors(ex, onFail);
		});
	}

    public void OAuthIsUserIdUsed(string userId, string providerName, Action<bool> callback, Action<System.Exception> errorCallback)
    {
        OAuthService.Instance.IsUserIdUsed(userId, providerName, callback, (ex) =>
        {
            HandleErrors(ex, errorCallback);
        });
    }

    public void LoginWithOAuth(string providerName, string userId, string accessToken, bool autoCreateAccount, Action<Session> callback, Action<System.Exception> errorCallback)
    {
        OAuthService.Instance.LogIn(providerName, userId, accessToken, autoCreateAccount, callback, (ex) =>
        {
            HandleErrors(ex, errorCallback);
        });
    }

    public void CreateSession(LoginData loginData, Action<Session> callback, Action<System.Exception> errorCallback)
    {
        SessionsService.Instance.Login(loginData, callback, (ex) =>
        {
            HandleErrors(ex, errorCallback);
        });
    }

    /// <summary>
    /// The update call takes the error handler before the success callback, the reverse of the
    /// create calls, hence the argument order here.
    /// </summary>
    public void UpdateAccount(Account account, Action callback, Action<System.Exception> errorCallback)
    {
        AccountsService.Instance.Update(account, (ex) =>
        {
            HandleErrors(ex, errorCallback);
        }, callback);
    }

    public void EnableAuthorization(string providerName, string userId, string accessToken, Action<OAuthAccount> callback, Action<Exception> errorCallback)
    {
        OAuthService.Instance.EnableAuthorization(providerName, userId, accessToken, callback, (ex) =>
        {
            HandleErrors(ex, errorCallback);
        });
    }

    /// <summary>
    /// The "inventory_id" key is removed from the caller's own properties dictionary, not from a
    /// copy. The profile object therefore lacks it afterwards too.
    /// </summary>
    public void UpdateProfile(Profile playerProfile, Action callback, Action<System.Exception> errorCallback)
    {
        if (playerProfile.properties.ContainsKey("inventory_id"))
        {
            playerProfile.properties.Remove("inventory_id");
        }

        ProfilesService.Instance.Update(playerProfile, (ex) =>
        {
            HandleErrors(ex, errorCallback);
        }, callback);
    }

    /// <summary>
    /// Unlike the other wrappers, errorCallback goes straight to the service, so a failure here
    /// skips HandleErrors, its popup hiding and its events.
    /// </summary>
    public void CreateAccount(Account account, Action<Account> callback, Action<Exception> errorCallback)
    {
        AccountsService.Instance.Create(account, callback, errorCallback);
    }

	public void LoadTrainingStaticData(Action<string> callback, Action<System.Exception> errorCallback)
	{
		Criteria criteria = new Criteria();
		// Selects resources of type TrainingConfiguration. The raw response string goes back to
		// the caller unparsed.
		criteria.Filters.AddSimpleValueFilter("resource_type", "TrainingConfiguration");

		((IService)ResourcesService.Instance).Get(criteria, callback, (ex) =>
			{
				HandleErrors(ex, errorCallback);
			});
	}

	/// <summary>
	/// Posts the "train" state. The popup is shown for the duration and hidden on both success and
	/// failure. callback is invoked without a null check, so it must be non-null.
	/// </summary>
	public void StartTraining(AppliedState training, Action<State> callback, Action<System.Exception> errorCallback)
	{
		ShowWaitingPopup(true);
		ApplicationStatesService.Instance.Create("train", training, (state) =>
		{
			ShowWaitingPopup(false);
			callback(state);
		},
			(ex) =>
			{
				ShowWaitingPopup(false);
				HandleErrors(ex, errorCallback);
			});
	}

	public void FinishTraining(AppliedState trainingState, Action<State> callback, Action<System.Exception> errorCallback)
	{
		ShowWaitingPopup(true);
		// Same flow as StartTraining, but posts the "finish" state.
		ApplicationStatesService.Instance.Create("finish", trainingState, (state) =>
		{
			ShowWaitingPopup(false);
			callback(state);
		},
			(ex) =>
			{
				ShowWaitingPopup(false);
				HandleErrors(ex, errorCallback);
			});
	}

	/// <summary>
	/// Finds the current profile's StartTraining states whose reward_received is false.
	/// PlayerProfile must already hold a loaded profile, since its id and application_id are read
	/// here.
	/// </summary>
	public void GetRunningTrainings(Action<string> callback, Action<System.Exception> errorCallback)
	{
		Criteria criteria = new Criteria();
		criteria.Filters.AddSimpleValueFilter("profile_id", PlayerProfile.Instance.GetProfile().id);
		criteria.Filters.AddSimpleValueFilter("application_id", PlayerProfile.Instance.GetProfile().application_id);
		criteria.Filters.AddSimpleValueFilter("name", "StartTraining");

		// The boolean filter carries an explicit cast type; the plain AddSimpleValueFilter calls
		// above do not set one.
		criteria.Filters.Add("reward_received", new Criteria.Filter() { Value = false, Operator = Criteria.Filter.Operators.equals, PropertyCastType = typeof(bool) });

		((IService)ApplicationStatesService.Instance).Get(criteria, callback, (ex) =>
			{
				HandleErrors(ex, errorCallback);
			});
	}

    public void LoadTrainingBenefitsStaticData(Action<CustomResource[]> callback, Action<Exception> errorCallback)
    {
        Criteria criteria = new Criteria();
        criteria.Filters.AddSimpleValueFilter("resource_type", "TrainingBenefits");
        // Passes useGenericGet false, so the pages are fetched as raw strings and parsed by
        // GetResourcesCallback.
        GetResources<CustomResource>(criteria, callback, errorCallback, false);
    }

    public void SpeedUpTraining(AppliedState trainingState, Action<State> callback, Action<System.Exception> errorCallback)
	{
		ShowWaitingPopup(true);
		// Same popup-wrapped flow as StartTraining, posting the "speedup" state.
		ApplicationStatesService.Instance.Create("speedup", trainingState, (state) =>
		{
			ShowWaitingPopup(false);
			callback(state);
		},
			(ex) =>
			{
				ShowWaitingPopup(false);
				HandleErrors(ex, errorCallback);
			});
	}

	public void GetTrainingBenefits(Action<string> callback, Action<Exception> errorCallback)
	{
		Criteria criteria = new Criteria();
		criteria.Filters.AddSimpleValueFilter("relation_type", "TrainingBenefitsRelation");
		criteria.Filters.AddSimpleValueFilter("element_id", PlayerProfile.Instance.GetProfile().id);

		GetRelationElements(criteria, callback, errorCallback);
	}

	public void GetPlayerInventory(Action<Belvinia.Entities.Inventory.ItemsCollection> callback, Action<Exception> errorCallback)
	{
		InventoryService.Instance.GetMyInventory(callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void AddItemsToInventory(Belvinia.Entities.Inventory.ItemsCollection itemsCollection, Action<bool> callback, Action<Exception> errorCallback)
	{
		InventoryService.Instance.AddItemsToMyInventory(itemsCollection, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	/// <summary>
	/// On failure errorCallback runs first, and HandleErrors is then called without it. The
	/// caller's handler therefore fires before the popup is hidden and before the global events,
	/// and only once.
	/// </summary>
	public void RemoveItemsFromInventory(Belvinia.Entities.Inventory.ItemsCollection items, Action<bool> callback, Action<Exception> errorCallback = null)
	{
		InventoryService.Instance.RemoveItemsFromMyInventory(items, callback, (ex) =>
		{
			if (errorCallback != null)
			{
				errorCallback(ex);
			}
			HandleErrors(ex);
		});
	}

	public void GetItems(Action<Belvinia.Entities.Item[]> callback, Action<Exception> errorCallback)
	{
		// An empty Criteria requests every Item, gathered across all pages by GetResources.
		Criteria criteria = new Criteria();
		GetResources<Belvinia.Entities.Item>(criteria, callback, errorCallback);
	}

	public void BuyItem(Belvinia.Entities.Item belviniaItem, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback)
	{
		TransactionService.Instance.BuyItem(belviniaItem, price, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void BuyItemPackage(ItemPackage package, Price price, Action<BuyTransaction> callback, Action<Exception> errorCallback)
	{
		TransactionService.Instance.BuyPackage(package, price, callback, (ex) => 
		{
			HandleErrors(ex, errorCallback);
		});
	}

	/// <summary>
	/// Looks for this profile's existing WeeklyEventPlayersRelation element. The first match is
	/// updated. When there are none, or the lookup fails, a fresh element is passed on, which makes
	/// the next method create one.
	/// </summary>
	public void UpdateMultiplayerTeam(WeeklyEventPlayer player)
	{
		Criteria criteria = new Criteria();
        criteria.Filters.AddSimpleValueFilter("owner_profile_id", PlayerProfile.Instance.GetProfile().id);
        criteria.Filters.AddSimpleValueFilter("relation_type", "WeeklyEventPlayersRelation");

		GetRelationElements(criteria, (GenericRelationElement[] elements) =>
		{
			if (elements.Length >= 1)
			{
				UpdateMultiplayerTeamRelationProperties(elements [0], player);
			}
			else
			{
				UpdateMultiplayerTeamRelationProperties(new GenericRelationElement(), player);
			}
		}, 
		(ex) =>
		{
			UpdateMultiplayerTeamRelationProperties(new GenericRelationElement(), player);
		});
	}

	void UpdateMultiplayerTeamRelationProperties(GenericRelationElement element, WeeklyEventPlayer player)
	{
		// Bike level and team rating are stored twice under plain and "_internal" names.
		// GetOpponents puts the lower bound on one name and the upper bound on the other.
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("BikeLevel", player.BikeLevel);
		properties.Add("BikeLevel_internal", player.BikeLevel);
		properties.Add("TeamRating", player.TeamRating);
		properties.Add("TeamRating_internal", player.TeamRating);
		properties.Add("Name", player.Name);
		properties.Add("Team", player.Team.SaveToJson());
		properties.Add("owner_profile_id", PlayerProfile.Instance.GetProfile().id);

		element.properties = properties;

		// A freshly constructed element has no relation_type, which is how this method tells
		// create from update. Both calls pass null callbacks, so the result is not awaited.
		if (element.relation_type == null)
		{
            element.relation_type = "WeeklyEventPlayersRelation";
            element.element_id = PlayerProfile.Instance.GetProfile().id;
            CreateRelation(element, null, null);
		}
		else
		{
			UpdateRelation(element, null, null);
		}

		// The local profile is updated right away, whatever the outcome of the server write above.
		PlayerProfile.Instance.SetBikeLevel(player.BikeLevel);
		PlayerProfile.Instance.SetTeamRating(player.TeamRating);
		PlayerProfile.Instance.SetPlayerTournamentsTeam(player.Team.SaveToJson());
	}

	/// <summary>
	/// Builds a band around the player's values. For example, bikeLevel 10 with bikeLevelDiff 2
	/// asks for BikeLevel greater than 8 and BikeLevel_internal lesser than 12. The team rating is
	/// handled the same way.
	/// </summary>
	public void GetOpponents(int teamRating, int teamRatingDiff, int bikeLevel, int bikeLevelDiff, Action<string> callback, Action<Exception> errorCallback)
	{
		Criteria criteria = new Criteria();
		criteria.Filters.Add("BikeLevel", new Criteria.Filter { Value = bikeLevel - bikeLevelDiff, Operator = Criteria.Filter.Operators.greater, PropertyCastType = typeof(int) }); 
		criteria.Filters.Add("BikeLevel_internal", new Criteria.Filter { Value = bikeLevel + bikeLevelDiff, Operator = Criteria.Filter.Operators.lesser, PropertyCastType = typeof(int) }); 
		criteria.Filters.Add("TeamRating", new Criteria.Filter { Value = teamRating - teamRatingDiff, Operator = Criteria.Filter.Operators.greater, PropertyCastType = typeof(int) });
		criteria.Filters.Add("TeamRating_internal", new Criteria.Filter { Value = teamRating + teamRatingDiff, Operator = Criteria.Filter.Operators.lesser, PropertyCastType = typeof(int) });
		
		criteria.Filters.AddSimpleValueFilter("relation_type", "WeeklyEventPlayersRelation");

		// Returns the raw string response; callers parse it themselves.
		GetRelationElements(criteria,  callback, errorCallback);
	}

	public void GetLeaderboard(string name, Action<Leaderboard> callback, Action<Exception> errorCallback = null, bool current = false)
	{
		LeaderboardsService.Instance.GetSingleByName(name, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		}, current);
	}

	public void GetPlayerLeaderboardRank(Action<Score> callback, Action<Exception> errorCallback = null)
	{
		LeaderboardsService.Instance.GetMyScore(callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void SubmitPlayerScore(int value, Action<Score> callback, Action<Exception> errorCallback = null)
	{
		LeaderboardsService.Instance.SubmitScore(value, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	/// <summary>
	/// The ints are cast to uint without checks, so a negative limit such as -1 becomes 4294967295.
	/// Only the name, Nationality and Jersey fields are requested with each score.
	/// </summary>
	public void GetScores(int limit, int offset, Action<Score[]> callback, Action<Exception> errorCallback = null)
	{
		LeaderboardsService.Instance.GetScores(callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		}, (uint)limit, (uint)offset, new string[] { "name", "Nationality", "Jersey" });

	}

	public void GetScoreCount(Action<uint> callback, Action<Exception> errorCallback = null)
	{
		LeaderboardsService.Instance.Count(callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void CreateRelation(GenericRelationElement element, Action<GenericRelationElement> callback, Action<Exception> errorCallback)
	{
		RelationsService.Instance.Create(element, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	/// <summary>
	/// Addresses the element by its relation_id and element_id. errorCallback goes straight to the
	/// service, so failures here do not pass through HandleErrors.
	/// </summary>
	public void UpdateRelation(GenericRelationElement element, Action callback, Action<Exception> errorCallback)
	{
		RelationsService.Instance.Update(element.relation_id, element.element_id, null, element, errorCallback, callback);
	}

	public void DeleteRelation(string relationId, Action callback = null, Action<Exception> errorCallback = null)
	{
		RelationsService.Instance.DeleteRelation(relationId, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void DeleteRelationElement(string relationId, string elementId, Action callback = null, Action<Exception> errorCallback = null)
	{
		RelationsService.Instance.DeleteElement(relationId, elementId, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void GetRelationElements(Criteria criteria, Action<string> callback, Action<Exception> errorCallback)
	{
		((IService)RelationsService.Instance).Get(criteria, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	/// <summary>
	/// Parses the response into elements. A null response reaches the callback as null, not as an
	/// empty array, so callers must check for it.
	/// </summary>
	public void GetRelationElements(Criteria criteria, Action<GenericRelationElement[]> callback, Action<Exception> errorCallback)
	{
		((IService)RelationsService.Instance).Get(criteria, (string response) =>
		{
			if (response != null)
			{
				callback(EntityFactory<GenericRelationElement>.CreateArray(response));
			}
			else
			{
				callback(null);
			}
		}, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}
	public void StartIAPTransaction(string packageId, Action<IAPTransaction> callback, Action<Exception> errorCallback)
	{
		IAPService.Instance.Start(packageId, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void IAPBuy(string transactionID, string payload, string localizedPriceString, Action<IAPTransaction> callback, Action<Exception> errorCallback)
	{
		IAPService.Instance.Buy(transactionID, payload, localizedPriceString, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	/// <summary>
	/// The Hashtable must hold "json" and "signature" entries. A missing entry yields null, and the
	/// ToString call then throws before any request is sent.
	/// </summary>
	public void IAPBuy(string transactionID, Hashtable payloadDecode, string localizedPriceString, Action<IAPTransaction> callback, Action<Exception> errorCallback)
	{
		string payload = payloadDecode["json"].ToString();
		string signature = payloadDecode["signature"].ToString();

		IAPService.Instance.Buy(transactionID, payload, signature, localizedPriceString, callback, (ex) =>
		{
			HandleErrors(ex, errorCallback);
		});
	}

	public void GetIAPPackages(Action<IAPPackage[]> callback, Action<Exception> errorCallback)
	{
		Criteria criteria = new Criteria();
		GetResources<IAPPackage>(criteria, callback, errorCallback);
	}
		

	/// <summary>
	/// Every show must be paired with a hide. HandleErrors always hides, so failed calls do not
	/// leave the modal up.
	/// </summary>
	public void ShowWaitingPopup(bool show)
	{
		#region Note
		// For unknown reasons, tutorails seems to break. Therefore, for now, we simply do not show
		// server waiting popups during mandatory tutorials. This popup is purely visual therefore
		// there is no risk of breakage.
		#endregion Note
        if (WaitingModal == null || TutorialController.IsMandatoryTutorialInProgress())
        {
            return;
        }

        if (show)
        {
            WaitingModal.TransitionIn();
        }
        else
        {
            WaitingModal.TransitionOut(null);
        }
	}

	/// <summary>
	/// Works as a connectivity probe as well: any successful reply clears the flag set by
	/// HandleErrors and fires OnInternetConnectionRestored once, then runs callback.
	/// </summary>
	public void GetVersion(Action callback, Action<Exception> errorCallback)
	{
		UtilsService.Instance.GetVersion((PlatformVersion version) =>
		{
			if (noInternetConnection)
			{
				noInternetConnection = false;
				if (OnInternetConnectionRestored != null)
				{
					OnInternetConnectionRestored();
				}
			}
			if (callback != null)
			{
				callback();
			}
		}, 
		(exc)=>
		{
			HandleErrors(exc, errorCallback);
		});
	}

	/// <summary>
	/// Starts a paged load. Each reply goes to GetResourcesCallback, which gathers pages until one
	/// returns fewer than 100 items. The caller's errorCallback is wrapped in HandleErrors on both
	/// the first request and the later pages.
	/// </summary>
	public void GetResources<T>(Criteria criteria, Action<T[]> callback, Action<System.Exception> errorCallback, bool useGenericGet = true) where T : Resource, new()
	{
		if (useGenericGet)
		{
            
			ResourcesService.Instance.Get<T>(criteria, (response) =>
				{
					GetResourcesCallback(criteria, response, callback, (ex) =>
						{
							HandleErrors(ex, errorCallback);
						});
				}, (ex) =>
				{
					HandleErrors(ex, errorCallback);
				}, true);
		}
		else
		{
			((IService)ResourcesService.Instance).Get(criteria, (string response) =>
				{
					GetResourcesCallback(criteria, response, callback, (ex) =>
						{
							HandleErrors(ex, errorCallback);
						});
				}, 
				(ex) =>
			    {
				    HandleErrors(ex, errorCallback);
			    }
            );
		}
	}

	public void GetSettings(Action<Setting[]> callback, Action<System.Exception> errorCallback)
	{
		Criteria criteria = new Criteria();
		GetResources<Setting>(criteria, callback, errorCallback);
	}

	/// <summary>
	/// Paging state shared by every GetResources load. It resets only when a load finishes or a
	/// later page fails, so its contents belong to whichever load is in progress.
	/// </summary>
	uint currentOffset = 0;
	List<Resource> resourcesTempList = new List<Resource>();
    
	void ClearResourceList()
	{
		currentOffset = 0;
		resourcesTempList.Clear();
	}

	/// <summary>
	/// Packs a saved-data object into relation properties. The tag, json and timestamp keys are the
	/// ones OnGetProgressData reads back, and owner_profile_id and tag are what
	/// FetchSavedDataFromBelvinia filters on.
	/// </summary>
	public GenericRelationElement CreateRelationElement(ISavedData progressData, string elementId, string relationId,
		string relationType)
	{
		Dictionary<string, System.Object> properties = new Dictionary<string, System.Object>();
		properties.Add("tag", progressData.Tag);
		properties.Add("json", progressData.SaveToJSON());
		properties.Add("timestamp", progressData.Timestamp);
		properties.Add("owner_profile_id", PlayerProfile.Instance.GetProfile().id);
			
		return new GenericRelationElement()
		{
			element_id = elementId,
			relation_id = relationId,
			relation_type = relationType,
			properties = properties
		};
	}

	/// <summary>
	/// On failure HandleErrors still runs, after which callback receives null, the same value used
	/// for "no data".
	/// </summary>
	public void FetchSavedDataFromBelvinia(string tag, Action<string> callback)
	{
		Criteria criteria = new Criteria();
		criteria.Filters.Add("owner_profile_id", new Criteria.Filter{ Value = PlayerProfile.Instance.GetProfile().id, Operator = Criteria.Filter.Operators.equals, PropertyCastType = typeof(string) });
		criteria.Filters.Add("tag", new Criteria.Filter{ Value = tag, Operator = Criteria.Filter.Operators.equals, PropertyCastType = typeof(string) });
		GetRelationElements(criteria, callback, (ex) =>
		{
            callback(null);
		});
	}

	/// <summary>
	/// innerCallback receives the data, or null on failure, together with the given id. callback
	/// then runs on both paths without a null check, so it must be non-null.
	/// </summary>
	public void FetchSavedDataFromBelvinia(string tag, int id, Action<string, int> innerCallback, Action callback)
	{
		Criteria criteria = new Criteria();
		criteria.Filters.Add("owner_profile_id", new Criteria.Filter{ Value = PlayerProfile.Instance.GetProfile().id, Operator = Criteria.Filter.Operators.equals, PropertyCastType = typeof(string) });
		criteria.Filters.Add("tag", new Criteria.Filter{ Value = tag, Operator = Criteria.Filter.Operators.equals, PropertyCastType = typeof(string) });
		GetRelationElements(criteria, (string data) =>
			{
				if (innerCallback != null)
				{
					innerCallback(data, id);
				}
				callback();
			}, (ex) =>
			{
				if (innerCallback != null)
				{
					innerCallback(null, id);
				}
                callback();
			});
	}

	/// <summary>
	/// Takes the raw response from FetchSavedDataFromBelvinia and does nothing when it is null or
	/// holds no elements. Otherwise it keeps the newest server save, reconciles it with the local
	/// save and loads the winner into progressData.
	/// </summary>
	public void OnGetProgressData(ISavedData progressData, string data,  System.Action OnSynchronizingCallback = null,  System.Action SynchronizationCompleteCallback = null)
	{
		if (data != null)
		{
			GenericRelationElement[] elements = EntityFactory<GenericRelationElement>.CreateArray(data);

			if (elements.Length  >= 1)
			{
				if (elements.Length > 1)
				{
					// Sorts newest first by parsed timestamp and deletes every older duplicate on
					// the server. For the sort, each element needs a timestamp property that
					// DateTime.Parse accepts.
					elements = elements.OrderByDescending(item => DateTime.Parse(item.properties["timestamp"].ToString())).ToArray();
					for (int i = 1; i < elements.Length; ++i)
					{
						DeleteRelationElement(elements[i].relation_id, elements[i].element_id);
					}
				}

				GenericRelationElement element = elements[0];
				string tag = element.properties["tag"] as string;
				string json = element.properties["json"] as string;
				string timestamp = element.properties["timestamp"] as string;

				string localSaveTimestamp = SaveHelper.LoadTimestamp(tag);

				// With no local save, the server copy is written locally. localSaveTimestamp stays
				// null afterwards, so the check below then keeps the server copy.
				if (localSaveTimestamp == null && timestamp != null) 
				{
					Debug.Log("BelviniaManager::OnGetProgressData - no local save for this competition exists - will save it loaded from server");
					SaveHelper.SaveData(tag, json);
					SaveHelper.SaveTimestamp(tag, timestamp);
				}

				// Local data wins when the server copy has no timestamp, or when both exist and
				// the local one is later. In that case the local json is pushed to the server and
				// used.
				if ((timestamp == null) ||
					(localSaveTimestamp != null && timestamp != null && DateTime.Parse(localSaveTimestamp) > DateTime.Parse(timestamp)))
				{
					Debug.Log("BelviniaManager::OnGetProgressData - local save is newer than belvinia save");
					json = SaveHelper.LoadData(tag);
					element.properties["json"] = json;
					element.properties["timestamp"] = localSaveTimestamp;
					timestamp = localSaveTimestamp;

					if (OnSynchronizingCallback != null)
					{
						OnSynchronizingCallback();
					}
					// OnSynchronizingCallback runs before the upload and
					// SynchronizationCompleteCallback only on success. progressData is loaded
					// below without waiting for the upload.
					UpdateRelation(element, () =>
						{
							if (SynchronizationCompleteCallback != null)
							{
								SynchronizationCompleteCallback();
							}
						}, null);
				}

				// Runs whichever copy won, so progressData always ends up matching what is now
				// stored locally or on the server.
				progressData.Tag = tag;
				progressData.Timestamp = timestamp;
				progressData.LoadFromJSON(json);
			}
		}
	}

	/// <summary>
	/// Set by the first ServerUnreachableException and cleared only by a successful GetVersion, so
	/// repeated failures raise OnInternetConnectionLost once per outage.
	/// </summary>
	bool noInternetConnection = false;

	public System.Action OnSessionExpiredException;
	public System.Action OnInternetConnectionLost;
	public System.Action OnInternetConnectionRestored;
	public System.Action OnServerErrorException;
	public System.Action OnServerBusyErrorException;
	public System.Action<ulong, ulong> OnNoFreeSpaceOnDevice;
	public System.Action<IBelviniaDownloader> OnDownloadStarted;
    /// <summary>
    /// Runs the caller's errorCallback last and in every branch, after the popup is hidden and any
    /// event is raised.
    /// </summary>
    void HandleErrors(Exception exception, Action<Exception> errorCallback = null)
	{		
		ShowWaitingPopup(false);
		// UndefinedObjectException gets no logging and no event; only the popup hiding and the
		// callback apply.
		if (exception is UndefinedObjectException)
		{
		}
		else if (exception is IllegalAccessException)
		{
			Debug.LogError("Session expired!");
			if (OnSessionExpiredException != null)
			{
				OnSessionExpiredException();
			}
		}
		else if (exception is ServerUnreachableException)
		{
			Debug.LogError("Can't connect to server!");
			// Only the transition into the offline state raises the event; later unreachable
			// errors only log.
			if (!noInternetConnection)
			{
				noInternetConnection = true;
				if (OnInternetConnectionLost != null)
				{
					OnInternetConnectionLost();
				}	
				else
				{
					Debug.LogError("OnInternetConnectionLost is null");
				}
			}
		}
		else if (exception is ServerIsBusyException)
		{
			Debug.LogError("Server is busy!");
			if (OnServerBusyErrorException != null)
			{
				OnServerBusyErrorException();
			}
			GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "Server is busy");
		}
		else if (exception is PreconditionFailedException)
		{
			Debug.LogError("Request was already made!");
		}
		else
		{
			// Every other exception type falls here, raises OnServerErrorException and records an
			// analytics error event.
			Debug.LogError("Undefined server error!");
			if (OnServerErrorException != null)
			{
				OnServerErrorException();
			}
			GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "Undefined server error (popup shown)");
		}
		if (errorCallback != null)
			errorCallback(exception);
	}

	void GetResourcesCallback<T>(Criteria criteria, string data, Action<T[]> callback, Action<System.Exception> errorCallback) where T : Resource, new()
	{
		T[] elements = EntityFactory<T>.CreateArray(data);
		GetResourcesCallback(criteria, elements, callback, errorCallback, false);
	}

	/// <summary>
	/// Appends the page and advances the offset by 100. For example, 250 resources arrive as pages
	/// of 100, 100 and 50: after the second page the offset is 200, and the third page, being
	/// shorter than 100, ends the load with all 250.
	/// </summary>
	void GetResourcesCallback<T>(Criteria criteria, T[] elements, Action<T[]> callback, Action<System.Exception> errorCallback, bool useGenericGet = true) where T : Resource, new()
	{
		resourcesTempList.AddRange(elements);
		currentOffset += 100;
        
		if (elements.Length >= 100)
		{
			// Writes the offset onto the caller's Criteria object itself, so that object keeps the
			// last offset after the load.
			criteria.Offset = currentOffset;

			// A failed later page discards what was gathered so the next load starts empty.
			Action<System.Exception> pageErrorCallback = (ex) =>
			{
				ClearResourceList();
				if (errorCallback != null)
				{
					errorCallback(ex);
				}
			};

			if (useGenericGet)
			{
				ResourcesService.Instance.Get<T>(criteria, (response) =>
					{
						GetResourcesCallback(criteria, response, callback, errorCallback);
					}, pageErrorCallback, false);
			}
			else
			{
				((IService)ResourcesService.Instance).Get(criteria, (string response) =>
					{
						GetResourcesCallback(criteria, response, callback, errorCallback);
					}, pageErrorCallback);
			}
		}
		else
		{
			if (callback != null)
			{
				// Casts the gathered resources back to T; the list holds only this load's pages,
				// so each cast succeeds.
				callback(resourcesTempList.ConvertAll<T>(s => s as T).ToArray());
			}
			ClearResourceList();
		}
	}

	public static string GetLeaderBoardNameFromDates(DateTime startTime, DateTime endTime, string baseName)
	{
		// Builds the name from the year, month and day of each date. Month and day are not
		// zero-padded, so month 3 appears as "3".
		return baseName + '_' + startTime.Year + '-' + startTime.Month + '-' + startTime.Day + "_to_" + endTime.Year + '-' + endTime.Month + '-' + endTime.Day;
	}

    #region Leagues
    private BelviniaLeaguesManager leaguesManager;
    public void SetupLeagues()
    {
        leaguesManager.Setup();
    }

    public void CheckLeagueSeasonEnd()
    {
        leaguesManager.Update();
    }

    public TimeSpan GetLeagueSeasonEndTime()
    {
        return leaguesManager.GetLeagueSeasonEndTime();
    }

    public LeagueInfo GetPlayerLeague()
    {
        return leaguesManager.PlayerLeague;
    }

    public bool IsPlayerNotAssignedToLeague()
    {
        // Negates the sub-manager's flag, so true means the player has no league yet.
        return !leaguesManager.PlayerAssignedToLeague;
    }

    public bool AllLeaguesDataInitialized()
    {
        return leaguesManager.AllInitialized;
    }

    public int GetPlayerLeagueRank()
    {
        return leaguesManager.GetPlayerLeagueRank();
    }

    public Leaderboard GetMainLeagueLeaderboard()
    {
        return leaguesManager.GetMainLeagueLeaderboard();
    }

    public List<Score> GetPlayerLeagueGroupScores()
    {
        return leaguesManager.GetPlayerLeagueScores();
    }

    public List<Score> GetBestLeaguePlayersScores()
    {
        return leaguesManager.GetBestPlayersScores();
    }

    public void SubmitLeagueScore(int score)
    {
        leaguesManager.SubmitLeagueScore(score);
    }
    #endregion Leagues

    #region CyclistStatistics
    private BelviniaCyclistStatisticsManager cyclistStatisticsDataManager;
    public void LoadCyclistStatisticsData()
    {
        cyclistStatisticsDataManager.LoadData();
    }

    public CyclistStatisticData GetCyclistStatisticsData(int cyclistId)
    {
        return cyclistStatisticsDataManager.GetCyclistStatisticsData(cyclistId);
    }

    public void UpdateCyclistStatisticsData(CyclistStatisticData data)
    {
        cyclistStatisticsDataManager.UpdateCyclistStatisticsData(data);
    }
    #endregion CyclistStatistics

    #region CyclistMorale
    private BelviniaCyclistMoraleManager cyclistMoraleDataManager;
    public void LoadCyclistMoraleData()
    {
        cyclistMoraleDataManager.LoadData();
    }

    public CyclistMoraleData GetCyclistMoraleData(int cyclistId)
    {
        return cyclistMoraleDataManager.GetCyclistMoraleData(cyclistId);
    }

    public void UpdateCyclistMoraleData(CyclistMoraleData data)
    {
        cyclistMoraleDataManager.UpdateCyclistMoraleData(data);
    }
    #endregion CyclistMorale
}
