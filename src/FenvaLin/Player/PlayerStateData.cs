/*
 * Holds a player's persistent progress: team rosters, busy cyclists, XP and level rewards,
 * purchase flags, last played events, and two ticket pools that refill over time. Property setters
 * set the ShouldBeSaved dirty flag, while the XP, busy-cyclist, consume and refill methods ask
 * PlayerProfile to save directly. SaveToJSON flattens the state into a MiniJSON hashtable with
 * indexed keys. LoadFromJSON reads it back key by key over the values already present, so it is
 * meant to run after the constructor or Reset. Level, ticket counts and refill timers are derived
 * from static config in GameDataManager and from ServerTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;
using Belvinia.AsyncWebDLL;
using Belvinia.Entities.Inventory;
using FenvaLin.Shop;

namespace FenvaLin.Player
{
	/// <summary>
	/// Construction reads GameDataManager.Instance, and most members go through the PlayerProfile,
	/// PlayerInventory and TrainingManager singletons, so those must exist before this class is
	/// used.
	/// </summary>
	public class PlayerStateData
	{
		/// <summary>
		/// Dirty flag set by the public setters and by team-slot, cyclist and busy changes, and
		/// cleared by Reset. Direct writes to backing fields in LoadFromJSON, GrantXP and the
		/// ticket-count code do not set it.
		/// </summary>
		public bool ShouldBeSaved;

		/// <summary>
		/// Holds five entries after InitIfNeeded, indexed by team slot. The JSON methods put that
		/// index into the key name.
		/// </summary>
		public List<TeamData> TeamDataList;
		/// <summary>
		/// Cyclist ids marked busy, kept free of duplicates by SetCyclistBusy. SaveToJSON writes at
		/// most LastUnlockedTeamSlot() of them.
		/// </summary>
		public List<int> BusyCyclistsList;
		public BikeData BikeData;

		private bool _pushNotificationsOn;
		private int _totalTrainingsDone;
		private bool _everTrained5CyclistsAtOnce;

		// stats
		private LevelStaticData levelData;
		private int _xp;
		/// <summary>
		/// Invoked at the end of every GrantXP call, right after the save has been requested.
		/// </summary>
		public UpdateProfileLevelCallback updateProfileLevelCallback;
		/// <summary>
		/// Number of level rewards already paid out, which is also the next index into
		/// RewardsForLevels to grant. Only GrantXP advances it.
		/// </summary>
		private int highestLevelRewardClaimed;

		private int _inAppPurchasesMade;
		private DateTime? _lastIAPDate;
		private bool _is1stTimeOfferBought;

		/// <summary>
		/// Neither SaveToJSON nor LoadFromJSON touches this dictionary.
		/// </summary>
		public Dictionary<int, string> PlayerDefinedCustomCyclistNames = new Dictionary<int,string>();

	    private int _lastPlayedCompetitionId;
	    public TournamentType _lastPlayedMultiEventType;
	    public string _lastPlayedMultiEventId;

        /// <summary>
        /// Ticket counts and the moment their current refill interval started. See
        /// CheckTourTicketRefill for how these advance.
        /// </summary>
        private int _tourTickets;
        private DateTime _tourTokenLastRefillTime;
        private int _playPasses;
        private DateTime _playPassLastRefillTime;

        /// <summary>
        /// Stored and restored as-is by the JSON methods.
        /// </summary>
        public string Timestamp { get; set; }

	    /// <summary>
	    /// Replaced on each GrantXP call with the level rewards granted by that call, so callers
	    /// can read the latest batch afterwards.
	    /// </summary>
	    public ItemsCollection lastRewards = new ItemsCollection();

		/// <summary>
		/// These three properties hold no state here; they pass through to PlayerProfile and are
		/// not part of this class's JSON.
		/// </summary>
		public string PlayerDefinedTeamName
		{
			get
			{
				return PlayerProfile.Instance.UniqueTeamName;
			}
		}

		public string PlayerDefinedTeamNationality
		{
			get
			{
				return PlayerProfile.Instance.GetNationality();
			}
			set
			{
				PlayerProfile.Instance.SetNationality(value);
			}
		}

		public JerseyStaticData PlayerDefinedTeamJersey
		{
			get
			{
				return PlayerProfile.Instance.GetJersey();
			}
			set
			{
				PlayerProfile.Instance.SetJersey(value);
			}
		}

		public bool PushNotificationsOn
		{ 
			get { return _pushNotificationsOn; }
			set { _pushNotificationsOn = value; ShouldBeSaved = true; }
		}

		public int TotalTrainingsDone
		{
			get { return _totalTrainingsDone; }
			set { _totalTrainingsDone = value; ShouldBeSaved = true; }
		}

		public bool EverTrained5CyclistsAtOnce
		{
			get { return _everTrained5CyclistsAtOnce; }
			set { _everTrained5CyclistsAtOnce = value; ShouldBeSaved = true; }
		}

		public int XP
		{ 
			get { return _xp; }
			set { _xp = value; ShouldBeSaved = true; }
		}

		/// <summary>
		/// Counts how many thresholds in ExpRequiredForNextLevel the XP has reached, plus one. With
		/// thresholds [100, 250, 500] and XP 260, the loop passes 100 and 250, stops at 500, and
		/// returns 3. XP at or above every threshold gives Length + 1.
		/// </summary>
		public int Level
		{ 
			get
			{
				int lvl = 0;
				while (lvl < levelData.ExpRequiredForNextLevel.Length && XP >= levelData.ExpRequiredForNextLevel[lvl])
				{
					lvl++;
				}
				return lvl + 1;
			}
		}

		/// <summary>
		/// Fraction of the way from the current level's threshold to the next one. With thresholds
		/// [100, 250, 500] and XP 260, lvl is 2, so (260-250)/(500-250) = 0.04. With XP 50, lvl is
		/// 0 and the result is 50/100 = 0.5. At the top level, or with an empty table, it returns
		/// 1.
		/// </summary>
		public float LevelProgress
		{
			get
			{
				int lvl = Level-1;
				if (lvl >= levelData.ExpRequiredForNextLevel.Length) { return 1f; }
			
				int expNeeded = levelData.ExpRequiredForNextLevel[lvl];
				int expPossessed = _xp;
				if (lvl > 0)
				{
					expNeeded -= levelData.ExpRequiredForNextLevel[lvl - 1];
					expPossessed -= levelData.ExpRequiredForNextLevel[lvl - 1];
				}

				return (float) expPossessed / expNeeded;
			}
		}

		public bool IsIAPAlreadyMade
		{
			get
			{
				if (InAppPurchasesMade > 0){return true;}
				return false;
			}
		}

		public int InAppPurchasesMade
		{
			get { return _inAppPurchasesMade; }
			set { _inAppPurchasesMade = value; ShouldBeSaved = true; }
		}

		public DateTime? LastIAPDate
		{
			get { return _lastIAPDate; }
			set { _lastIAPDate = value; ShouldBeSaved = true; }
		}

		public bool Is1stTimeOfferBought
		{
			get { return _is1stTimeOfferBought; }
			set { _is1stTimeOfferBought = value; ShouldBeSaved = true; }
		}

	    public int LastPlayedCompetitionId
	    {
	        get { return _lastPlayedCompetitionId; }
	        set { _lastPlayedCompetitionId = value; ShouldBeSaved = true; }
	    }

	    /// <summary>
	    /// Returns "None" when no competition was recorded (id 0 or below) or when the id has no
	    /// static data.
	    /// </summary>
	    public string LastPlayedCompetitionLocId
	    {
	        get
	        {
	            if (LastPlayedCompetitionId > 0)
	            {
	                var sd = GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(LastPlayedCompetitionId);
	                if (sd != null) return sd.NameLocalizationId;
	            }

                return "None";
	        }
	    }

	    public TournamentType LastPlayedMultiEventType
	    {
            get { return _lastPlayedMultiEventType; }
            set { _lastPlayedMultiEventType = value; ShouldBeSaved = true; }
	    }

	    public string LastPlayedMultiEventId
	    {
            get { return _lastPlayedMultiEventId; }
            set { _lastPlayedMultiEventId = value; ShouldBeSaved = true; }
	    }

	    /// <summary>
	    /// The stored event type chooses which event list to search, with the weekly list for any
	    /// other type. It returns the matching event's EventName, or "None" when the id is null or
	    /// not found.
	    /// </summary>
	    public string LastPlayedMultiEventLocId
	    {
	        get
	        {
	            var list = GameDataManager.Instance.WeeklyEventStaticDataList;
	            switch (_lastPlayedMultiEventType)
	            {
	                default: list = GameDataManager.Instance.WeeklyEventStaticDataList; break;
                    case TournamentType.BRONZE_ONLY: list = GameDataManager.Instance.BronzeEventsStaticDataList; break;
                    case TournamentType.SILVER_ONLY: list = GameDataManager.Instance.SilverEventsStaticDataList; break;
                    case TournamentType.GOLD_ONLY: list = GameDataManager.Instance.GoldEventsStaticDataList; break;
	            }
	            var sd = list.Find((e) => e.EventID == _lastPlayedMultiEventId);
	            if (sd != null) return sd.EventName;
                return "None";
	        }
	    }

        /// <summary>
        /// The setter is private, so outside code changes the count only through the Check, Consume
        /// and Refill methods.
        /// </summary>
        public int TourTickets
        {
            get { return _tourTickets; }
            private set { _tourTickets = value; ShouldBeSaved = true; }
        }

        public DateTime TourTokenLastRefillTime
        {
            get { return _tourTokenLastRefillTime; }
            private set { _tourTokenLastRefillTime = value; ShouldBeSaved = true; }
        }

        public int PlayPasses
        {
            get { return _playPasses; }
            private set { _playPasses = value; ShouldBeSaved = true; }
        }

        public DateTime PlayPassLastRefillTime
        {
            get { return _playPassLastRefillTime; }
            private set { _playPassLastRefillTime = value; ShouldBeSaved = true; }
        }

        /// <summary>
        /// Level data is cached before Reset, because Reset needs GameDataManager to be ready for
        /// the ticket maximums.
        /// </summary>
        public PlayerStateData()
        {
            levelData = GameDataManager.Instance.LevelStaticData;
            Reset();
        }

		/// <summary>
		/// Keys are flat, with index suffixes for list entries, because MiniJSON encodes a single
		/// Hashtable. Team data is nested as each TeamData's own JSON string.
		/// </summary>
		public string SaveToJSON()
		{
			var hashtable = new Hashtable();

			hashtable["Timestamp"] 							= Timestamp;
            for (int i = 0; i < TeamDataList.Count; i++)
            {
                hashtable["PlayerTeamData_" + i.ToString()] = TeamDataList[i].SaveToJson();
            }
			// Busy ids past LastUnlockedTeamSlot() are dropped here. For example, with 2 unlocked
			// slots and 3 busy ids, only indices 0 and 1 are written.
			for (int i = 0; i < BusyCyclistsList.Count && i < LastUnlockedTeamSlot(); i++)
			{
				hashtable["BusyCyclistsList_" + i.ToString()]= BusyCyclistsList[i];
			}
			hashtable["TotalTrainingsDone"] 				= TotalTrainingsDone;
			// False booleans and a null IAP date are left out. On load their fields then keep
			// their current values, which after Reset are the defaults.
			if (EverTrained5CyclistsAtOnce)
			{
				hashtable["EverTrained5CyclistsAtOnce"] 	= EverTrained5CyclistsAtOnce;
			}
			hashtable["XP"] 								= XP;
			hashtable["HighestLevelRewardClaimed"] 			= highestLevelRewardClaimed;
			hashtable["InAppPurchasesMade"] 				= InAppPurchasesMade;
			if (LastIAPDate != null)
			{
				if (LastIAPDate.HasValue)
				{
					hashtable["LastIAPDate"] 				= LastIAPDate.Value.ToString();
				}
			}
			if (Is1stTimeOfferBought)
			{
				hashtable["Is1stTimeOfferBought"] 			= Is1stTimeOfferBought;
			}
			hashtable["PushNotificationsOn"] 				= PushNotificationsOn;
			hashtable["TourTickets"] 						= TourTickets;
			hashtable["PlayPasses"] 						= PlayPasses;
            // DateTime.ToString uses the current culture and LoadFromJSON reads it back with
            // DateTime.Parse, so the round trip relies on the same culture settings at both ends.
            hashtable["TourTokenLastRefillTime"] 			= TourTokenLastRefillTime.ToString();
            hashtable["PlayPassLastRefillTime"] 			= PlayPassLastRefillTime.ToString();
            hashtable["GameVersion"]                        = "1.9.5";
			hashtable["LastPlayedCompetitionId"]			= LastPlayedCompetitionId.ToString();
			// The enum is stored as its integer value, and LoadFromJSON casts it back.
			hashtable["LastPlayedMultiEventType"]			= ((int)LastPlayedMultiEventType).ToString();
		    if (LastPlayedMultiEventId != null)
				hashtable["LastPlayedMultiEventId"]			= LastPlayedMultiEventId.ToString();

			return MiniJSON.JsonEncode(hashtable);
		}

		/// <summary>
		/// Overwrites only the fields whose keys are present. Fields are written directly, so
		/// ShouldBeSaved stays unchanged. A hashtable that fails to decode logs a warning and
		/// returns early.
		/// </summary>
		public void LoadFromJSON(string json)
		{
			if (json != null)
			{
				var hash = (Hashtable) MiniJSON.JsonDecode(json);

				if (hash == null)
				{
					Debug.LogWarning("[PlayerStateData] Hash is null, something went wrong!");
					return;
				}

                if (hash.ContainsKey("Timestamp"))
                {
                    Timestamp = (string)hash["Timestamp"];
                }

                // The fixed count of five matches the list built in InitIfNeeded. A missing key
                // leaves that team unchanged.
                for (int i = 0; i < 5; i++)
                {
                    string key = "PlayerTeamData_" + i.ToString();
                    if (hash.ContainsKey(key))
                    {
                        TeamDataList[i].LoadFromJson((string)hash[key]);
                    }                    
                }

			    // Indices are read from 0 upward and stop at the first missing one, so ids after a
			    // gap are ignored.
			    BusyCyclistsList.Clear();
				for (int i = 0; hash.ContainsKey("BusyCyclistsList_" + i); i++)
				{
					BusyCyclistsList.Add(int.Parse(hash["BusyCyclistsList_" + i].ToString()));
				}

			    // int.Parse and bool.Parse throw on malformed values, which aborts the rest of the
			    // load.
			    if (hash.ContainsKey("TotalTrainingsDone")) { _totalTrainingsDone = int.Parse(hash["TotalTrainingsDone"].ToString()); }
				if (hash.ContainsKey("EverTrained5CyclistsAtOnce")) { _everTrained5CyclistsAtOnce = bool.Parse(hash["EverTrained5CyclistsAtOnce"].ToString()); }
				if (hash.ContainsKey("XP")){ _xp = int.Parse(hash["XP"].ToString()); }

				if (hash.ContainsKey("HighestLevelRewardClaimed")) { highestLevelRewardClaimed = int.Parse(hash["HighestLevelRewardClaimed"].ToString()); }

                if (hash.ContainsKey("InAppPurchasesMade")) { _inAppPurchasesMade = int.Parse(hash["InAppPurchasesMade"].ToString()); }
				if (hash.ContainsKey("LastIAPDate")) 
				{ 
					_lastIAPDate = DateTime.Parse(hash["LastIAPDate"].ToString()); 
				}
				if (hash.ContainsKey("Is1stTimeOfferBought")) { _is1stTimeOfferBought = bool.Parse(hash["Is1stTimeOfferBought"].ToString()); }
				if (hash.ContainsKey("PushNotificationsOn")) { _pushNotificationsOn = bool.Parse(hash["PushNotificationsOn"].ToString()); }

			    if (hash.ContainsKey("TourTickets")) { _tourTickets = int.Parse(hash["TourTickets"].ToString()); }
                if (hash.ContainsKey("PlayPasses")) { _playPasses = int.Parse(hash["PlayPasses"].ToString()); }
                if (hash.ContainsKey("TourTokenLastRefillTime")) { _tourTokenLastRefillTime = DateTime.Parse(hash["TourTokenLastRefillTime"].ToString()); }
                if (hash.ContainsKey("PlayPassLastRefillTime")) { _playPassLastRefillTime = DateTime.Parse(hash["PlayPassLastRefillTime"].ToString()); }

			    if (hash.ContainsKey("LastPlayedCompetitionId")) { _lastPlayedCompetitionId = int.Parse(hash["LastPlayedCompetitionId"].ToString()); }
			    if (hash.ContainsKey("LastPlayedMultiEventType")) { _lastPlayedMultiEventType = (TournamentType) int.Parse(hash["LastPlayedMultiEventType"].ToString()); }
			    if (hash.ContainsKey("LastPlayedMultiEventId")) { _lastPlayedMultiEventId = hash["LastPlayedMultiEventId"].ToString(); }
			}

			// Runs when json is null too, but not after the early return for an undecodable
			// hashtable.
			BelviniaManager.Instance.LoadCyclistStatisticsData();
			BelviniaManager.Instance.LoadCyclistMoraleData();
		}

		/// <summary>
		/// Restores defaults: zero progress, notifications on, both ticket pools full, no last
		/// event, and fresh team, busy and bike objects. Refill times are not touched here.
		/// </summary>
		public void Reset()
		{
            _totalTrainingsDone = 0;
            _everTrained5CyclistsAtOnce = false;
			_xp = 0;
			highestLevelRewardClaimed = 0;

			_inAppPurchasesMade = 0;

			_lastIAPDate = null;

			_is1stTimeOfferBought = false;

			_pushNotificationsOn = true;

            _tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
            _playPasses = GameDataManager.Instance.PlaypassStaticData.MaxTickets;

			_lastPlayedCompetitionId = 0;
		    _lastPlayedMultiEventType = TournamentType.STANDARD;
		    _lastPlayedMultiEventId = null;

			// InitIfNeeded replaces the list and bike objects, so any references held elsewhere to
			// the old ones stop seeing changes.
			InitIfNeeded();

			// Cleared last so that a freshly defaulted state does not count as needing a save.
			ShouldBeSaved = false;
		}

        /// <summary>
        /// Always builds new objects: five TeamData entries, an empty busy list and a new BikeData.
        /// </summary>
        private void InitIfNeeded()
        {
            TeamDataList = new List<TeamData>();
            for (int i = 0; i < 5; i++)
            {
                TeamDataList.Add(new TeamData(null, true, false));
            }
            BusyCyclistsList = new List<int>();
            BikeData = new BikeData();
        }

		public bool IsNextTeamSlotAffordable()
		{
			return PlayerInventory.Instance.IsNextTeamSlotAffordable();
		}

        public int LastUnlockedTeamSlot()
        {
            return PlayerInventory.Instance.LastUnlockedTeamSlot();
        }

        /// <summary>
        /// After the inventory purchase succeeds, the slot count is read again and used 1-based.
        /// For example, if LastUnlockedTeamSlot() now returns 3, TeamDataList[2] is reset.
        /// errorCallback goes straight to the inventory call.
        /// </summary>
        public void BuyNextTeamSlot(Action callback, Action<Exception> errorCallback)
        {
            PlayerInventory.Instance.BuyNextTeamSlot(() =>
            {
                int lastUnlockedTeamSlot = PlayerInventory.Instance.LastUnlockedTeamSlot();
                TeamDataList[lastUnlockedTeamSlot-1].Reset();

                ShouldBeSaved = true;

                if (callback != null)
                {
                    callback();
                }
            }, errorCallback);
        }

		/// <summary>
		/// Puts newCyclist at currentSelectedID in the given team. The id is checked by assertion
		/// against the team's cyclist count. Returns false and changes nothing when newCyclist is
		/// null or its id is not among the bought cyclist ids.
		/// </summary>
		public bool ReplaceCyclist(int currentTeamID, int currentSelectedID, CyclistData newCyclist)
        {
            Helpers.AssertError(currentSelectedID >= 0 && currentSelectedID < TeamDataList[currentTeamID].Cyclists.Count,
                "PlayerStateData::ReplaceCyclist - wrong selected ID: " + currentSelectedID + ", cyclists count in the team: " + TeamDataList[currentTeamID].Cyclists.Count);

			CyclistData currentCyclist = TeamDataList[currentTeamID].Cyclists[currentSelectedID];
			if (newCyclist != null
				&& (PlayerInventory.Instance.BoughtCyclistsIds.Contains(newCyclist.StaticData.CyclistId))) // check 'own cyclist' exploit
			{
				// we need to SWAP
				CyclistData cyclistAlreadyInTeam = TeamDataList[currentTeamID].Cyclists.Find(c => c.StaticData.CyclistId == newCyclist.StaticData.CyclistId);
				if (cyclistAlreadyInTeam != null)
				{
					int alreadyInTeamPosition = TeamDataList[currentTeamID].Cyclists.IndexOf(cyclistAlreadyInTeam);
					int currentPos = TeamDataList[currentTeamID].Cyclists.IndexOf(currentCyclist);

					TeamDataList[currentTeamID].Cyclists[alreadyInTeamPosition] = currentCyclist;
					TeamDataList[currentTeamID].Cyclists[currentPos] = newCyclist;
					ShouldBeSaved = true;
				}
				else
				{
						// When the cyclist is not already in the team, it takes the removed
						// cyclist's index. Its TeamData back-reference is set and the team cache
						// is cleared so derived team values are recomputed.
						int positionInCyclistsArray = TeamDataList[currentTeamID].Cyclists.IndexOf(currentCyclist);
						TeamDataList[currentTeamID].Cyclists.Remove(currentCyclist);

						newCyclist.TeamData = TeamDataList[currentTeamID];
						TeamDataList[currentTeamID].Cyclists.Insert(positionInCyclistsArray, newCyclist);
						TeamDataList[currentTeamID].ResetCache();

						ShouldBeSaved = true;
				}

				return true;
			}

			return false;
		}

        /// <summary>
        /// Busy status comes only from TrainingManager. BusyCyclistsList is not consulted.
        /// </summary>
        public bool IsCyclistBusy(int cyclistId)
		{
			return IsCyclistBusyWithTraining(cyclistId);
		}

		public bool IsCyclistBusyWithTour(int cyclistId)
		{
			return false;
		}

		public bool IsCyclistBusyWithTraining(int cyclistId)
		{
			return TrainingManager.Instance.IsCyclistInTraining(cyclistId);
		}

        /// <summary>
        /// Each change is made with forceSave false, then one save covers the whole batch.
        /// </summary>
        public void SetCyclistsBusy(List<CyclistData> cyclists, bool isBusy)
        {
			foreach (var cyclist in cyclists)
			{
				SetCyclistBusy(cyclist.StaticData.CyclistId, isBusy, false);
			}
			PlayerProfile.Instance.SavePlayerStateData();
        }

        /// <summary>
        /// Changes the list and the dirty flag only when the state actually differs, so repeated
        /// calls add no duplicates. It still saves on every call unless forceSave is false.
        /// </summary>
        public void SetCyclistBusy(int cyclistId, bool isBusy, bool forceSave = true)
        {
            if (BusyCyclistsList.Contains(cyclistId) && !isBusy)
            {
                BusyCyclistsList.Remove(cyclistId);
                ShouldBeSaved = true;
            }
            else if (!BusyCyclistsList.Contains(cyclistId) && isBusy)
            {
                BusyCyclistsList.Add(cyclistId);
                ShouldBeSaved = true;
            }
		    if (forceSave) PlayerProfile.Instance.SavePlayerStateData();
        }

		/// <summary>
		/// Adds XP, pays out rewards for every level newly passed, raises LevelUpCallback when the
		/// level rose, then saves. When rewards exist, the save waits for the inventory to accept
		/// them, and callback runs after that save.
		/// </summary>
		public void GrantXP(int xp, Action callback)
		{
			int oldLevel = Level;

			_xp+= xp;

			lastRewards = new ItemsCollection();

			var lvlCount = levelData.RewardsForLevels.Length;
			// Reward i belongs to reaching level i + 2. For example, with
			// highestLevelRewardClaimed 1 and a new Level of 4, i takes the values 1 and 2, and
			// highestLevelRewardClaimed ends at 3. The loop is capped by the reward table's
			// length.
			for (int i = highestLevelRewardClaimed; i < Level - 1 && i < lvlCount; i++)
			{
				Helpers.AddItemsToItemCollection(ref lastRewards, levelData.RewardsForLevels[i]);

				highestLevelRewardClaimed = i + 1;
			}


			int newLevel = Level;
			if (newLevel > oldLevel)
			{
                Debug.Log("New level unlocked!");
				if (PlayerProfile.Instance.LevelUpCallback != null)
				{
					PlayerProfile.Instance.LevelUpCallback(newLevel);
				}
			}

			if (lastRewards.Count > 0)
			{
				PlayerInventory.Instance.AddItems(lastRewards, (success) => PlayerProfile.Instance.SavePlayerStateData(callback));

				foreach (var item in lastRewards)
				{
					// Each granted item is reported as an analytics resource source, with
					// underscores removed from its key.
					GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, item.Key.Replace("_", string.Empty), item.Value, "Reward", "LevelUpReward");
				}
			}
			else
			{
                PlayerProfile.Instance.SavePlayerStateData(callback);
			}

			// Called right away, without waiting for the inventory or the save to finish.
			if (updateProfileLevelCallback != null)
			{
				updateProfileLevelCallback();
			}

		}

        /// <summary>
        /// Refreshes the pool first, so a refill that is due is counted. A full pool returns
        /// "00:00"; otherwise it returns hours:minutes:seconds until the next refill.
        /// </summary>
        public string GetTimeLeftForNextPlaypass()
        {
            CheckPlaypassRefill();

            if (_playPasses == GameDataManager.Instance.PlaypassStaticData.MaxTickets)
            {
                return "00:00";
            }

            // Example: with MinutesToRefill 30 and 12.5 minutes elapsed, 17.5 minutes remain,
            // which formats as "00:17:30". A negative remainder is clamped to zero.
            TimeSpan leftAmount = TimeSpan.FromMinutes(GameDataManager.Instance.PlaypassStaticData.MinutesToRefill - ServerTime.Now.Subtract(PlayPassLastRefillTime).TotalMinutes);
            if (leftAmount < TimeSpan.Zero)
            {
                leftAmount = TimeSpan.Zero;
            }

            return String.Format("{0:00}:{1:00}:{2:00}", leftAmount.Hours, leftAmount.Minutes, leftAmount.Seconds);
        }

        /// <summary>
        /// Same as GetTimeLeftForNextPlaypass, but for the tour ticket pool and its config.
        /// </summary>
        public string GetTimeLeftForNextTourTicket()
        {
            CheckTourTicketRefill();

            if (_tourTickets == GameDataManager.Instance.TourTicketStaticData.MaxTickets)
            {
                return "00:00";
            }

			TimeSpan leftAmount = TimeSpan.FromMinutes(GameDataManager.Instance.TourTicketStaticData.MinutesToRefill - ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes);
            if (leftAmount < TimeSpan.Zero)
            {
                leftAmount = TimeSpan.Zero;
            }

            return String.Format("{0:00}:{1:00}:{2:00}", leftAmount.Hours, leftAmount.Minutes, leftAmount.Seconds);
        }

        /// <summary>
        /// Elapsed time as a fraction of one refill interval, without calling the refill check
        /// first and without clamping. For example, 15 of 30 minutes gives 0.5, and 45 minutes
        /// gives 1.5.
        /// </summary>
        public float GetPlaypassRefillPercentage()
        {
            float totalMinutesPassed = (float)ServerTime.Now.Subtract(PlayPassLastRefillTime).TotalMinutes;
            return totalMinutesPassed / GameDataManager.Instance.PlaypassStaticData.MinutesToRefill;
        }

        public float GetTourTicketRefillPercentage()
        {
            float totalMinutesPassed = (float)ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes;
            return totalMinutesPassed / GameDataManager.Instance.TourTicketStaticData.MinutesToRefill;
        }

        /// <summary>
        /// Does nothing until ServerTime is updated. An unset refill time (MinValue) starts at the
        /// current time. Whole intervals elapsed become tickets, and the refill time moves forward
        /// by exactly those intervals, so any partial interval carries over.
        /// </summary>
        public void CheckTourTicketRefill()
        {
            if (ServerTime.IsUpdated)
            {
                if (TourTokenLastRefillTime == DateTime.MinValue)
                {
                    TourTokenLastRefillTime = ServerTime.Now;
                }

                double timePassed = ServerTime.Now.Subtract(TourTokenLastRefillTime).TotalMinutes;
                // Example: MinutesToRefill 30 and 75 minutes elapsed gives 2 tickets. The refill
                // time advances 60 minutes, leaving 15 toward the next ticket, and the count is
                // capped at MaxTickets.
                int numOfTicketsToGive = (int) (timePassed / GameDataManager.Instance.TourTicketStaticData.MinutesToRefill);
                // At full count nothing is granted and the refill time stays put;
                // ConsumeTourTicket restarts it when the first ticket is used.
                if (numOfTicketsToGive > 0 && _tourTickets < GameDataManager.Instance.TourTicketStaticData.MaxTickets)
                {
                    TourTokenLastRefillTime = TourTokenLastRefillTime.AddMinutes(GameDataManager.Instance.TourTicketStaticData.MinutesToRefill * numOfTicketsToGive);
                    _tourTickets += numOfTicketsToGive;
        
                    if(_tourTickets > GameDataManager.Instance.TourTicketStaticData.MaxTickets)
                        _tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
                }
                else if (numOfTicketsToGive < 0)
                {
                    // Reached only when server time is at least one full interval earlier than the
                    // stored refill time, for example -45 min / 30 truncating to -1. The timer
                    // then restarts from now.
                    TourTokenLastRefillTime = ServerTime.Now;
                }
            }
        }

        /// <summary>
        /// Unlike the tour version, this grants and advances the refill time even when the pool is
        /// already full, and the cap then discards the extra passes.
        /// </summary>
        public void CheckPlaypassRefill()
        {
            if (ServerTime.IsUpdated)
            {
                if (PlayPassLastRefillTime == DateTime.MinValue)
                {
                    PlayPassLastRefillTime = ServerTime.Now;
                }

                double timePassed = ServerTime.Now.Subtract(PlayPassLastRefillTime).TotalMinutes;
                int numOfTicketsToGive = (int) (timePassed / GameDataManager.Instance.PlaypassStaticData.MinutesToRefill);
                if (numOfTicketsToGive > 0)
                {
                    PlayPassLastRefillTime = PlayPassLastRefillTime.AddMinutes(GameDataManager.Instance.PlaypassStaticData.MinutesToRefill * numOfTicketsToGive);
                    _playPasses += numOfTicketsToGive;

                    if(_playPasses > GameDataManager.Instance.PlaypassStaticData.MaxTickets)
                        _playPasses = GameDataManager.Instance.PlaypassStaticData.MaxTickets;
                }
                else if (numOfTicketsToGive < 0)
                {
                    PlayPassLastRefillTime = ServerTime.Now;
                }
            }
        }


        /// <summary>
        /// Refreshes the pool first so the count is current. A consume while ServerTime is not
        /// updated does nothing and saves nothing. Consuming from a full pool starts the refill
        /// timer now, and the count never goes below zero.
        /// </summary>
        public void ConsumeTourTicket()
        {
            CheckTourTicketRefill();
            int beginningMaxTokens = GameDataManager.Instance.TourTicketStaticData.MaxTickets;
            if (ServerTime.IsUpdated)
            {
                if (_tourTickets == beginningMaxTokens)
                {
                    TourTokenLastRefillTime = ServerTime.Now;
                }

                _tourTickets--;
                if (_tourTickets < 0)
                {
                    _tourTickets = 0;
                }
                PlayerProfile.Instance.SavePlayerStateData();
            }
        }

        /// <summary>
        /// Same flow as ConsumeTourTicket, applied to play passes.
        /// </summary>
        public void ConsumePlaypass()
        {
            CheckPlaypassRefill();
            int beginningMaxTokens = GameDataManager.Instance.PlaypassStaticData.MaxTickets;
            if (ServerTime.IsUpdated)
            {
                if (_playPasses == beginningMaxTokens)
                {
                    PlayPassLastRefillTime = ServerTime.Now;
                }

                _playPasses--;
                if (_playPasses < 0)
                {
                    _playPasses = 0;
                }
                PlayerProfile.Instance.SavePlayerStateData();
            }
        }

        public bool CanAffordBuyingTourTickets()
        {
            // Builds a single-entry price of RefillPrice under the "C_HARD" key and asks the
            // inventory whether the player holds that much.
            Belvinia.Entities.Price price = new Belvinia.Entities.Price();
            price.Add("C_HARD", GameDataManager.Instance.TourTicketStaticData.RefillPrice);
            return PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
        }

        public bool CanAffordBuyingPlayPasses()
        {
            Belvinia.Entities.Price price = new Belvinia.Entities.Price();
            price.Add("C_HARD", GameDataManager.Instance.PlaypassStaticData.RefillPrice);
            return PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
        }

        /// <summary>
        /// Affordability is not checked here. The count goes to max first, the currency is removed
        /// only inside the save callback, and the UI refresh runs after that removal. The refresh
        /// casts ScreenManager.Instance to FENVALINScreenManager.
        /// </summary>
        public void RefillPlaypass()
        {
            _playPasses = GameDataManager.Instance.PlaypassStaticData.MaxTickets;
            PlayerProfile.Instance.SavePlayerStateData(() =>
            {
                PlayerInventory.Instance.RemoveCurrencies(0, GameDataManager.Instance.PlaypassStaticData.RefillPrice,
                    result => (ScreenManager.Instance as FENVALINScreenManager).refreshUI());
            });

            GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), GameDataManager.Instance.PlaypassStaticData.RefillPrice, "Refill", "PlaypassRefill");
            // A second sink event, with different analytics categories, is sent only when
            // IAPManager reports a recent in-game purchase.
            if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
            {
                GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), GameDataManager.Instance.PlaypassStaticData.RefillPrice, "AfterIAP", "Refill");
            }
        }

        /// <summary>
        /// Same order as RefillPlaypass: count set to max, then save, then currency removal in the
        /// save callback. There is no UI refresh callback and no analytics event.
        /// </summary>
        public void RefillTourTickets()
        {
            _tourTickets = GameDataManager.Instance.TourTicketStaticData.MaxTickets;

            PlayerProfile.Instance.SavePlayerStateData(() =>
            {
                PlayerInventory.Instance.RemoveCurrencies(0, GameDataManager.Instance.TourTicketStaticData.RefillPrice, null);
            });
        }


        public delegate void UpdateProfileLevelCallback();
	}

}
