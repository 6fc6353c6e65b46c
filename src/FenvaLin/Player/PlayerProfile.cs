/*
 * Keeps the player's single loaded backend profile and exposes its free-form properties dictionary
 * through typed getters and setters. Most setters push the whole profile to the server right after
 * writing. LoadPlayerProfile must succeed before anything else: it stores the profile, starts a
 * five-second autosave loop, registers the profile with the profiles service and refreshes
 * PlayerProgress. Player and multiplayer state are kept as JSON strings in profile properties and
 * mirrored locally through SaveHelper with timestamps. On load, whichever copy has the later
 * timestamp wins.
 */
using System;
using Belvinia;
using Belvinia.Entities;
using Belvinia.Utils;
using UnityEngine;
using System.Collections;

namespace FenvaLin.Player
{
    public class PlayerProfile : Singleton<PlayerProfile> 
    {
        /// <summary>
        /// Set only by OnGetProfile and null until a load succeeds; the autosave loop and the
        /// property setters dereference it.
        /// </summary>
        private Belvinia.Entities.Profile playerProfile;

        /// <summary>
        /// These keys name both the profile property and the local SaveHelper entry, so the server
        /// and local copies of each state string share one key.
        /// </summary>
        private const string PLAYER_STATE_SAVE_TAG = "PlayerStateData";
        private const string MULTIPLAYER_STATE_SAVE_TAG = "MultiplayerStateData";

        public PlayerStateData PlayerStateData;
        public MultiplayerStateData MultiplayerStateData;

        public Action<int> LevelUpCallback;
        public Action RateAppCallback;
        public Action SpecialRewardCallback;
        public bool ShowSeasonEndPopup;

        /// <summary>
        /// Kept in the profile properties under the same key. The setter is private, so changes go
        /// through SetUniqueTeamName, which also copies the value into the profile's name field.
        /// </summary>
        public string UniqueTeamName
        {
            get { return GetPropertyAsString("UniqueTeamName"); }
            private set
            {
                SetProperty("UniqueTeamName", value);
            }
        }
        private PlayerProgress playerProgress;

        /// <summary>
        /// Created lazily on first access and kept for the life of this object. A missing profile
        /// is only logged, so callers still get an instance whose data has not been refreshed.
        /// </summary>
        public PlayerProgress PlayerProgress
        {
            get
            {
                if(playerProfile == null)
                {
                    Debug.LogError("[PlayerProfile] PlayerProgress. Profile not loaded, getting invalid progress.");
                }
                if(playerProgress == null)
                {
                    playerProgress = new PlayerProgress();
                }
                return playerProgress;
            }
        }

        /// <summary>
        /// Asynchronous. onSuccess runs only after OnGetProfile accepts exactly one profile; onFail
        /// runs with either the backend error or the too-many-profiles exception.
        /// </summary>
        public void LoadPlayerProfile(Action onSuccess, Action<Exception> onFail)
        {
            BelviniaManager.Instance.GetProfile(
                (Belvinia.Entities.Profile[] profiles) =>
                {
                    OnGetProfile(profiles, onSuccess, onFail);
                },
                (Exception ex) =>
                {
                    OnGetProfileFail(ex, onFail);
                }
            );
        }

        /// <summary>
        /// Logs an error and returns null until LoadPlayerProfile has succeeded.
        /// </summary>
        public Belvinia.Entities.Profile GetProfile()
        {
            if(playerProfile == null)
            {
                Debug.LogError("[PlayerProfile] GetProfile(). Profile not loaded, returning null");
            }
            return playerProfile;
        }

        /// <summary>
        /// Sends the current in-memory profile to the backend. Nearly every setter below calls
        /// this, so each Set call is a separate network update. On failure only an error is logged
        /// and callback is not called.
        /// </summary>
        public void UpdateProfile(Action callback)
        {
            BelviniaManager.Instance.UpdateProfile(playerProfile, callback,
                (Exception ex) =>
                {
                    OnUpdateProfileFail(ex, callback);
                }
            );
        }

        /// <summary>
        /// With withUniqueCheck, an empty name reports false and the current name reports true,
        /// neither with a server call; otherwise the backend decides, and the name is stored and
        /// pushed only when it is unique. Without the check the name is stored and pushed
        /// unconditionally, and callback gets true without waiting for the update.
        /// </summary>
        public void SetUniqueTeamName(bool withUniqueCheck, string name, Action<bool> callback)
        {
            if(withUniqueCheck)
            {
                if(string.IsNullOrEmpty(name))
                {
                    if(callback != null) callback(false);
                    return;
                }
                if(name == UniqueTeamName)
                {
                    if(callback != null) callback(true);
                    return;
                }
                BelviniaManager.Instance.IsProfileTeamNameUnique(name, 
                    (bool isUnique) =>
                    {
                        if(isUnique)
                        {
                            // The property and the profile's own name field are both set before
                            // pushing, so the two stay in step.
                            UniqueTeamName = name;
                            playerProfile.name = name;
                            UpdateProfile(null);
                        }
                        if(callback != null) callback(isUnique);
                    },
                    null);
            }
            else
            {
                UniqueTeamName = name;
                playerProfile.name = name;
                UpdateProfile(null);
                if(callback != null) callback(true);
            }
        }

        /// <summary>
        /// Loops every five seconds while a profile is loaded and exits once playerProfile is null.
        /// Each pass lets career data save itself if needed, and saves player state only when its
        /// ShouldBeSaved flag is set; SavePlayerStateData clears that flag.
        /// </summary>
        private IEnumerator AutoSaveCoroutine()
        {
            while(playerProfile != null)
            {
                if(GameDataManager.Instance.CareerStateData != null)
                {
                    GameDataManager.Instance.CareerStateData.SaveProgressIfNeeded();
                }
                if(PlayerStateData != null && PlayerStateData.ShouldBeSaved)
                {
                    SavePlayerStateData(null);
                }
                yield return new WaitForSeconds(5f);
            }
        }

        private void OnGetProfile(Belvinia.Entities.Profile[] profiles, Action onSuccess, Action<Exception> onFail)
        {
            // Any count other than exactly one, including an empty array, goes to onFail and
            // leaves the previous profile in place.
            if (profiles.Length == 1)
            {
                playerProfile = profiles[0];

                // The loop is restarted on each successful load after playerProfile is set, so its
                // while condition holds on entry.
                StopCoroutine("AutoSaveCoroutine");
                StartCoroutine(AutoSaveCoroutine());

                Belvinia.Services.ProfilesService.Instance.CurrentProfile = playerProfile;

                // Must follow the assignment above, because RefreshProfile reads the profile back
                // through GetProfile.
                PlayerProgress.RefreshProfile();
                
                if (onSuccess != null) onSuccess();
            }
            else
            {
              if (onFail != null) onFail(new Exception("This player has to many profiles!"));
            }
        }

        private void OnGetProfileFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[PlayerProfile] OnGetProfileFail. ex:" + ex.Message);

            if (onFail != null) onFail(ex);
        }

        private void OnProfileUpdated()
        {
        }

        /// <summary>
        /// Only logs; the callback passed to UpdateProfile is not called on this path.
        /// </summary>
        private void OnUpdateProfileFail(Exception ex, Action callback)
        {
            Debug.LogError("[PlayerProfile] OnUpdateProfileFail. ex:" + ex.Message);
        }

        //tutorial step
        public int GetTutorialStep()
        {
            // Reads as 1 when the property has never been set.
            return GetPropertyAsInt("TUTORIAL_STEP", 1);
        }

        public void SetTutorialStep(int step)
        {
            SetProperty("TUTORIAL_STEP", step);
            UpdateProfile(null);
        }

        public int GetSeasonCurrentCompetitionId()
        {
            // Reads as 708 while no competition id is stored.
            return GetPropertyAsInt("SeasonCurrentCompetitionId", 708);
        }

        public void SetSeasonCurrentCompetitionId(int competitionId)
        {
            SetProperty("SeasonCurrentCompetitionId", competitionId);
            UpdateProfile(null);
        }

        public int GetSeasonNumber()
        {
            return GetPropertyAsInt("SeasonNumber", 1);
        }

        public void SetSeasonNumber(int number)
        {
            SetProperty("SeasonNumber", number);
            UpdateProfile(null);
        }

        public int GetMoraleItemsReceived()
        {
            return GetPropertyAsInt("MoraleItemsReceived", 0);
        }

        public void SetMoraleItemsReceived(int number)
        {
            SetProperty("MoraleItemsReceived", number);
            UpdateProfile(null);
        }

        public bool GetMoraleIngameShown()
        {
            // The flag is stored as the integer 1. A missing property reads as 0, which gives
            // false.
            return GetPropertyAsInt("GetMoraleIngameShown", 0) == 1;
        }

        /// <summary>
        /// With save set to false the flag changes only in memory and reaches the server with the
        /// next UpdateProfile call.
        /// </summary>
        public void SetMoraleIngameShown(bool save = true)
        {
            SetProperty("GetMoraleIngameShown", 1);
            if (save)
            {
                UpdateProfile(null);
            }
        }

        public string GetNationality()
        {
            return GetPropertyAsString("Nationality");
        }

        public void SetNationality(string nationality)
        {
            SetProperty("Nationality", nationality);
            UpdateProfile(null);
        }

        public JerseyStaticData GetJersey()
        {
            // Looks up the stored id, or Globals.PLAYER_DEFAULT_JERSEY_ID when none is stored, in
            // the static jersey list. The property is re-read for each element tested, and
            // List.Find returns the type's default value when no jersey matches.
            return GameDataManager.Instance.JerseysStaticDataList.Find(j => { return j.JerseyDataId == GetPropertyAsInt("Jersey", Globals.PLAYER_DEFAULT_JERSEY_ID); });
        }

        public void SetJersey(JerseyStaticData jersey)
        {
            SetProperty("Jersey", jersey.JerseyDataId);
            UpdateProfile(null);
        }

        /// <summary>
        /// Parses a comma-separated string: "3,7,12" yields [3, 7, 12], and a missing or empty
        /// property yields an empty list. Each part must parse as an int, or int.Parse throws.
        /// </summary>
        public System.Collections.Generic.List<int> GetBoughtJerseysIds()
        {
            string idsString = GetPropertyAsString("BoughtJerseysIds");
            System.Collections.Generic.List<int> jerseysIds = new System.Collections.Generic.List<int>();
            if(idsString != null && idsString.Length > 0)
            {
                string[] idsParts = idsString.Split(',');
                for(int i = 0; i < idsParts.Length; i++)
                {
                    jerseysIds.Add(int.Parse(idsParts[i]));
                }
            }
            return jerseysIds;
        }

        /// <summary>
        /// Joins ids with commas and no trailing separator, so [3, 7, 12] becomes "3,7,12". An
        /// empty list stores an empty string, which GetBoughtJerseysIds reads back as an empty
        /// list.
        /// </summary>
        public void SetBoughtJerseysIds(System.Collections.Generic.List<int> boughtJerseysIds)
        {   
            string idsString = string.Empty;
            for(int i = 0; i < boughtJerseysIds.Count; i++)
            {
                idsString += boughtJerseysIds[i].ToString();
                if(i < boughtJerseysIds.Count - 1)
                {
                    idsString += ",";
                }
            }
            SetProperty("BoughtJerseysIds", idsString);
            UpdateProfile(null);
        }

        public bool WasSurveyFilled()
        {
            return GetPropertyAsInt("SurveyFilled", 0) == 1;
        }

        public void SetSurveyFilled()
        {
            SetProperty("SurveyFilled", 1);
            UpdateProfile(null);
        }

        //league level
        public int GetLeagueScore()
        {
            // The score is kept under the LeagueLevel key and defaults to 0.
            return GetPropertyAsInt("LeagueLevel", 0);
        }

        /// <summary>
        /// A read-modify-write on the in-memory property: a stored 40 plus 15 stores 55 and pushes
        /// the profile once.
        /// </summary>
        public void AddLeagueScore(int score)
        {            
            SetLeagueScore(GetLeagueScore() + score);
        }

        public void SetLeagueScore(int score)
        {
            SetProperty("LeagueLevel", score);
            UpdateProfile(null);
        }

        public void SetLeagueInternalName(string leagueName)
        {
            SetProperty("LeagueInternalName", leagueName);
            UpdateProfile(null);
        }

        public string GetLeagueInternalName()
        {
            return GetPropertyAsString("LeagueInternalName");
        }

        //bike
        public void SetBikeLevel(int level)
        {
            SetProperty("BikeLevel", level);
            UpdateProfile(null);
        }

        public int GetBikeLevel()
        {
            return GetPropertyAsInt("BikeLevel", 0);
        }

        //team rating
        public void SetTeamRating(int rating)
        {
            SetProperty("TeamRating", rating);
            UpdateProfile(null);
        }

        public int GetTeamRating()
        {
            return GetPropertyAsInt("TeamRating", 0);
        }

        //team for tournaments
        public void SetPlayerTournamentsTeam(string data)
        {
            SetProperty("TeamForTournaments", data);
            UpdateProfile(null);
        }

        /// <summary>
        /// Gets the full data of the custom team the player saved to play tournaments
        /// </summary>
        /// <returns>The player tournaments team.</returns>        
        public string GetPlayerTournamentsTeam()
        {          
            return GetPropertyAsString("TeamForTournaments");
        }

        public int GetCyclistRewardSeen(int cyclistId)
        {
            // Uses one property per cyclist; for example, id 12 uses key GetCyclistRewardSeen_12.
            // Returns 1 once SetCyclistRewardSeen has run for that id, and 0 before.
            return GetPropertyAsInt("GetCyclistRewardSeen_" + cyclistId.ToString(), 0);
        }

        public void SetCyclistRewardSeen(int cyclistId)
        {
            SetProperty("GetCyclistRewardSeen_" + cyclistId.ToString(), 1);
            UpdateProfile(null);
        }

        /// <summary>
        /// Counts whole days from profile creation to now, using server time once it is synced and
        /// local time before that. The cast truncates, so 2.9 days gives 2, and a profile without a
        /// creation date gives 0. Needs a loaded profile.
        /// </summary>
        public int GetNumberOfDaysFromProfileCreation()
        {
            int days = 0;
            DateTime today = DateTime.Now;
            if(ServerTime.IsUpdated)
            {
                today = ServerTime.Now;
            }
            if(playerProfile.created.HasValue)
            {
                if(playerProfile.created.HasValue)
                    days = (int)(today.Subtract(playerProfile.created.Value).TotalDays);
            }
            return days;
        }

        /// <summary>
        /// Serializes PlayerStateData into its profile property, copies that same string and the
        /// new timestamp to local storage, clears ShouldBeSaved so the autosave loop skips it, then
        /// pushes the profile. The timestamp is set first so the in-memory data and the local
        /// timestamp hold the same server time.
        /// </summary>
        public void SavePlayerStateData(Action callback = null)
        {
            PlayerStateData.Timestamp = ServerTime.Now.ToString();

            SetProperty(PLAYER_STATE_SAVE_TAG, PlayerStateData.SaveToJSON());

            SaveHelper.SaveData(PLAYER_STATE_SAVE_TAG, GetPropertyAsString(PLAYER_STATE_SAVE_TAG));
            SaveHelper.SaveTimestamp(PLAYER_STATE_SAVE_TAG, PlayerStateData.Timestamp);
            PlayerStateData.ShouldBeSaved = false;

            UpdateProfile(callback);
        }

        /// <summary>
        /// Follows the same flow as SavePlayerStateData for multiplayer state, except that no
        /// ShouldBeSaved flag is touched.
        /// </summary>
        public void SaveMultiplayerStateData(Action callback = null)
        {
            MultiplayerStateData.Timestamp = ServerTime.Now.ToString();

            SetProperty(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.SaveToJSON());

            SaveHelper.SaveData(MULTIPLAYER_STATE_SAVE_TAG, GetPropertyAsString(MULTIPLAYER_STATE_SAVE_TAG));
            SaveHelper.SaveTimestamp(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.Timestamp);

            UpdateProfile(callback);
        }

        /// <summary>
        /// Loads the server copy from the profile property first. It switches to the local copy
        /// when the server copy has no timestamp or the local timestamp is later, then saves that
        /// data back so both sides match. For example, if the local timestamp is an hour later than
        /// the server's, the local JSON replaces the loaded data and is uploaded again.
        /// </summary>
        public void LoadPlayerStateData()
        {
            if (PlayerStateData == null)
            {
                PlayerStateData = new PlayerStateData();
            }

            PlayerStateData.LoadFromJSON(GetPropertyAsString(PLAYER_STATE_SAVE_TAG));
      
            string localTimestamp = SaveHelper.LoadTimestamp(PLAYER_STATE_SAVE_TAG);

            if (PlayerStateData.Timestamp == null || (localTimestamp != null && PlayerStateData.Timestamp != null && DateTime.Parse(localTimestamp) > DateTime.Parse(PlayerStateData.Timestamp)))
            {
                PlayerStateData.LoadFromJSON(SaveHelper.LoadData(PLAYER_STATE_SAVE_TAG));
                SavePlayerStateData();
            }
        }

        /// <summary>
        /// Applies the same reconciliation as LoadPlayerStateData to multiplayer state.
        /// </summary>
        public void LoadMultiplayerStateData()
        {
            if (MultiplayerStateData == null)
            {
                MultiplayerStateData = new MultiplayerStateData();
            }

            MultiplayerStateData.LoadFromJSON(GetPropertyAsString(MULTIPLAYER_STATE_SAVE_TAG));

            string localTimestamp = SaveHelper.LoadTimestamp(MULTIPLAYER_STATE_SAVE_TAG);

            if (MultiplayerStateData.Timestamp == null || (localTimestamp != null && MultiplayerStateData.Timestamp != null && DateTime.Parse(localTimestamp) > DateTime.Parse(MultiplayerStateData.Timestamp)))
            {
                MultiplayerStateData.LoadFromJSON(SaveHelper.LoadData(MULTIPLAYER_STATE_SAVE_TAG));
                SaveMultiplayerStateData();
            }
        }

        /// <summary>
        /// Returns null both when no profile is loaded and when the key is absent; the typed
        /// getters turn that null into their defaults.
        /// </summary>
        public object GetProperty(string name)
        {
            object value = null;
            if(playerProfile != null)
            {
                if (playerProfile.properties.ContainsKey(name))
                {
                    value = playerProfile.properties[name];
                }
            }
            return value;
        }

        /// <summary>
        /// Convert.ToInt32 accepts numeric types and numeric strings, so a stored long 5 or string
        /// "5" both return 5; a value it cannot convert throws.
        /// </summary>
        public int GetPropertyAsInt(string name, int defaultValue = 0)
        {
            object value = GetProperty(name);
            if (value != null)
            {
                return Convert.ToInt32(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// A missing property reads as false. Otherwise Convert.ToBoolean decides: "True" gives
        /// true, and a non-zero number gives true.
        /// </summary>
        public bool GetPropertyAsBool(string name)
        {
            object value = GetProperty(name);
            if (value != null)
            {
                return Convert.ToBoolean(value);
            }
            return false;
        }

        /// <summary>
        /// Returns null, not an empty string, for a missing property.
        /// </summary>
        public string GetPropertyAsString(string name)
        {
            object value = GetProperty(name);
            if (value != null)
            {
                return Convert.ToString(value);
            }
            return null;
        }

        /// <summary>
        /// Adds or overwrites the key in memory only; nothing reaches the server until
        /// UpdateProfile runs. Unlike GetProperty, it does not check for a loaded profile.
        /// </summary>
        public void SetProperty(string name, object value)
        {
            if (playerProfile.properties.ContainsKey(name))
            {
                playerProfile.properties[name] = value;
            }
            else
            {
                playerProfile.properties.Add(name, value);
            }
        }
    }
}
