/*
 * Holds career progress at three levels: one LVL1 record in the profile's career_progress
 * property, LVL2 records per step number, and LVL3 records per competition id. The LVL2 and LVL3
 * records are cached in dictionaries and fetched from the backend on first request. RefreshProfile
 * must run after the profile is loaded, because it sets the profile reference the save methods
 * write into. Saving a LVL3 record stamps one server time on all three levels, updates the parent
 * records, and writes each level locally through SaveHelper. It then pushes LVL3, LVL2 and finally
 * LVL1 to the backend, in that order.
 */
using System;
using System.Collections.Generic;
using Belvinia.Entities;
using Belvinia.Utils;
using UnityEngine;

namespace FenvaLin.Player
{
	public class PlayerProgress
	{		
		private const string PROGRESS_RELATION_TYPE = "CompetitionProgress";
		private const string LVL2_RELATION_TYPE = "LVL2Progress";
		private const string LVL3_RELATION_TYPE = "LVL3Progress";
		
		private const string CAREER_PROGRESS_FIELD_NAME = "career_progress";

		private Belvinia.Entities.Profile playerProfile;

		/// <summary>
		/// Static, so every instance passes the same handlers to the backend when fetched data is
		/// merged.
		/// </summary>
		public static Action OnSynchronizingCallback;
		public static Action SynchronizationCompleteCallback;

		private LVL1ProgressData LVL1ProgressData { get; set; }
		private Dictionary<int, LVL2ProgressData> LVL2ProgressData { get; set; }
		private Dictionary<int, LVL3ProgressData> LVL3ProgressData { get; set; }

		public PlayerProgress()
		{
			LVL1ProgressData = new LVL1ProgressData();
			LVL2ProgressData = new Dictionary<int, LVL2ProgressData>();
			LVL3ProgressData = new Dictionary<int, LVL3ProgressData>();
		}

		/// <summary>
		/// Clears all cached progress, reloads LVL1 from the profile, then reconciles it with the
		/// local copy. With no local timestamp, the current data is stamped with server time and
		/// written locally only. If the profile copy has no timestamp or the local one is later,
		/// the local data wins and is written back into the profile and pushed.
		/// </summary>
		public void RefreshProfile()
		{
			playerProfile = PlayerProfile.Instance.GetProfile();

            LVL1ProgressData.Reset();
			LVL2ProgressData.Clear();
			LVL3ProgressData.Clear();

			if(playerProfile.properties.ContainsKey(CAREER_PROGRESS_FIELD_NAME))
			{
				LVL1ProgressData.LoadFromJSON(playerProfile.properties[CAREER_PROGRESS_FIELD_NAME].ToString());				
			}

			string localTimestamp = SaveHelper.LoadTimestamp(LVL1ProgressData.Tag);
            if (localTimestamp == null)
			{
                LVL1ProgressData.Timestamp = ServerTime.Now.ToString();

				SaveHelper.SaveData(LVL1ProgressData.Tag, LVL1ProgressData.SaveToJSON());
                SaveHelper.SaveTimestamp(LVL1ProgressData.Tag, LVL1ProgressData.Timestamp);
			}
            else if (LVL1ProgressData.Timestamp == null || DateTime.Parse(localTimestamp) > DateTime.Parse(LVL1ProgressData.Timestamp))
            {
                LVL1ProgressData.LoadFromJSON(SaveHelper.LoadData(LVL1ProgressData.Tag));

                LVL1ProgressData.Timestamp = localTimestamp;
                playerProfile.properties[CAREER_PROGRESS_FIELD_NAME] = LVL1ProgressData.SaveToJSON();

                PlayerProfile.Instance.UpdateProfile(null);
            }
		}

		/// <summary>
		/// Stamps server time, stores the serialized LVL1 data in the profile property and pushes
		/// the whole profile. Requires RefreshProfile to have set playerProfile.
		/// </summary>
		public void SaveLVL1Progress(Action callback = null)
		{
            LVL1ProgressData.Timestamp = ServerTime.Now.ToString();
		
			playerProfile.properties[CAREER_PROGRESS_FIELD_NAME] = LVL1ProgressData.SaveToJSON();
            PlayerProfile.Instance.UpdateProfile(callback);
		}

		public LVL1ProgressData GetLVL1ProgressData()
		{
			return LVL1ProgressData;
		}

		/// <summary>
		/// Serves a cached step synchronously. Otherwise it fetches the step and calls itself
		/// again, relying on OnGetLVL2ProgressData having stored the entry so the second call hits
		/// the cache.
		/// </summary>
		public void GetLVL2ProgressData(int stepNum, Action<LVL2ProgressData> callback)
		{
			if (LVL2ProgressData.ContainsKey(stepNum))
			{
				callback(LVL2ProgressData[stepNum]);
			}
			else
			{
                FetchLVL2ProgressDataFromBelvinia(stepNum, () => { GetLVL2ProgressData(stepNum, callback); });
			}
		}

		/// <summary>
		/// Looks in the cache only: returns null for an uncached step and never fetches.
		/// </summary>
		public LVL2ProgressData GetLVL2ProgressData(int stepNum)
		{		
			if (LVL2ProgressData.ContainsKey(stepNum))
			{
				return LVL2ProgressData[stepNum];
			}

			return null;
		}

		/// <summary>
		/// Uses the same cache-or-fetch pattern as the LVL2 version, keyed by competition id.
		/// </summary>
		public void GetLVL3ProgressData(int competitionId, Action<LVL3ProgressData> callback)
		{
			if(LVL3ProgressData.ContainsKey(competitionId))
			{
				callback(LVL3ProgressData[competitionId]);
			}
			else
			{
                FetchLVL3ProgressDataFromBelvinia(competitionId, () => { GetLVL3ProgressData(competitionId, callback); });
			}
		}

		/// <summary>
		/// Creates an empty record for an unknown competition, so the save below always has an
		/// object to stamp and upload.
		/// </summary>
		public void SaveLVL3ProgressData(int stepNum, int competitionId, Action callback)
		{
			if (!LVL3ProgressData.ContainsKey(competitionId))
			{
			    LVL3ProgressData[competitionId] = new LVL3ProgressData(competitionId);
			}
			var progressData = LVL3ProgressData[competitionId];

            SaveLVL3ProgressData(progressData, stepNum, competitionId, callback);
        }

        /// <summary>
        /// All local work happens before any network call. All three levels share one timestamp,
        /// and the LVL2 and LVL1 aggregates are updated only when the step's LVL2 record is cached.
        /// The remote chain then tries to update each relation and falls back to creating it,
        /// recording the new relation id on LVL1. LVL1 is saved last so those ids are set before it
        /// is serialized, and callback runs even when both update and create fail.
        /// </summary>
        public void SaveLVL3ProgressData(LVL3ProgressData progressData, int stepNum, int competitionId, Action callback)
        {
            progressData.Timestamp = ServerTime.Now.ToString();            

            LVL3ProgressData[competitionId] = progressData;
			if (LVL2ProgressData.ContainsKey(stepNum))
			{
                LVL2ProgressData[stepNum].Timestamp = progressData.Timestamp;
			}
            LVL1ProgressData.Timestamp = progressData.Timestamp;			

			if (LVL2ProgressData.ContainsKey(stepNum))
			{
                LVL2ProgressData[stepNum].Update(competitionId, progressData);                
				LVL1ProgressData.Update(LVL2ProgressData[stepNum]);
			}
			
			SaveHelper.SaveData(progressData.Tag, progressData.SaveToJSON());
			SaveHelper.SaveTimestamp(progressData.Tag, progressData.Timestamp);

			if (LVL2ProgressData.ContainsKey(stepNum))
			{
				LVL2ProgressData[stepNum].Timestamp = progressData.Timestamp;
				SaveHelper.SaveData(LVL2ProgressData[stepNum].Tag, LVL2ProgressData[stepNum].SaveToJSON());
                SaveHelper.SaveTimestamp(LVL2ProgressData[stepNum].Tag, LVL2ProgressData[stepNum].Timestamp);
			}

            LVL1ProgressData.Timestamp = progressData.Timestamp;
			SaveHelper.SaveData(LVL1ProgressData.Tag, LVL1ProgressData.SaveToJSON());
			SaveHelper.SaveTimestamp(LVL1ProgressData.Tag, LVL1ProgressData.Timestamp);

            // Cleared as soon as the local copies are written, before any upload result is known.
            progressData.ShouldBeSaved = false;
            progressData.ObjectivesData.ShouldBeSaved = false;

			// The competition id is turned into a GUID string to key the relation element; the
			// LVL2 element below uses the step number the same way.
			var LVL3Element = BelviniaManager.Instance.CreateRelationElement(progressData, Helpers.IntToGuid(competitionId).ToString(), LVL1ProgressData.LVL3RelationId, LVL3_RELATION_TYPE);
			GenericRelationElement LVL2Element = null;
			if (LVL2ProgressData.ContainsKey(stepNum))
			{
			    LVL2Element = BelviniaManager.Instance.CreateRelationElement(LVL2ProgressData[stepNum],
			        Helpers.IntToGuid(stepNum).ToString(), LVL1ProgressData.LVL2RelationId, LVL2_RELATION_TYPE);
			}
			
			Action InnerCallback = () =>
			{
				if (callback != null)
				{
					callback();
				}
			};

			// Runs once the LVL3 relation has been updated, created or has failed both ways. It
			// repeats the update-then-create pattern for LVL2, then saves LVL1.
			Action OnSavedLVL3 = () =>
			{
				if (LVL2ProgressData.ContainsKey(stepNum))
				{
                    BelviniaManager.Instance.UpdateRelation(LVL2Element, ()=>
                    {
                        SaveLVL1Progress(InnerCallback);
                    }, 
                    (Exception ex) => 
                    {
                        BelviniaManager.Instance.CreateRelation(LVL2Element, 
                            (GenericRelationElement data) =>
                            {
                                LVL1ProgressData.LVL2RelationId = data.relation_id;
                                SaveLVL1Progress(InnerCallback);
                            }, 
                            (Exception exc) => 
                            {
                                SaveLVL1Progress(InnerCallback);
                            });
                    });
				}
				else
				{
					SaveLVL1Progress(InnerCallback);
				}
			};

			BelviniaManager.Instance.UpdateRelation(LVL3Element, OnSavedLVL3,(Exception ex) =>
			{
			    BelviniaManager.Instance.CreateRelation(LVL3Element, (GenericRelationElement data) =>
			    {
			        LVL1ProgressData.LVL3RelationId = data.relation_id;
			        OnSavedLVL3();
			    }, (Exception exc) =>
				{
                    OnSavedLVL3();
                });
			});
		}

        public void UnlockCompetitionWithCash(CompetitionStaticData compStaticData, Action callback = null)
        {
        }

		private void FetchLVL3ProgressDataFromBelvinia(int competitionId, Action callback)
		{
            // The fetch key embeds the id, so competition 5 uses LVL3_5. The id is passed along so
            // OnGetLVL3ProgressData knows which entry to fill.
            BelviniaManager.Instance.FetchSavedDataFromBelvinia("LVL3_" + competitionId, competitionId, OnGetLVL3ProgressData, callback);
		}		

		private void FetchLVL2ProgressDataFromBelvinia(int stepNum, Action callback)
		{
            BelviniaManager.Instance.FetchSavedDataFromBelvinia("LVL2_STEP_" + stepNum, stepNum, OnGetLVL2ProgressData, callback);
		}

		/// <summary>
		/// Merges fetched data into the cached record when one exists, or into a new one, and
		/// stores the result under the competition id, so later lookups hit the cache.
		/// </summary>
		private void OnGetLVL3ProgressData(string data, int competitionId)
		{
			LVL3ProgressData progressData = null;

			if (LVL3ProgressData.ContainsKey(competitionId))
			{
				progressData = LVL3ProgressData[competitionId];
			}
			else
			{
				progressData = new LVL3ProgressData(competitionId);
			}

			BelviniaManager.Instance.OnGetProgressData(progressData, data, OnSynchronizingCallback, SynchronizationCompleteCallback);

			if (LVL3ProgressData.ContainsKey(competitionId))
			{
				LVL3ProgressData[competitionId] = progressData;
			}
			else
			{
				LVL3ProgressData.Add(competitionId, progressData);
			}
		}

		private void OnGetLVL2ProgressData(string data, int stepNum)
		{
			LVL2ProgressData progressData = LVL2ProgressData.ContainsKey(stepNum) ? LVL2ProgressData[stepNum] : new LVL2ProgressData(stepNum);

            BelviniaManager.Instance.OnGetProgressData(progressData, data, OnSynchronizingCallback, SynchronizationCompleteCallback);

			LVL2ProgressData[stepNum] = progressData;
		}
	}
}
