/*
 * Loads training prices and benefit tables from the Belvinia backend and keeps the player's
 * running trainings and per-card benefit levels in memory. It also sends start, finish and
 * speed-up requests. Initialize runs its steps in order: speed-up settings, training static data,
 * benefit static data, current benefits and running trainings, each started from the previous
 * step's success callback. Server actions refresh the cached lists afterwards and set
 * ShouldRefreshUI. Each refresh of running trainings reschedules the single local notification for
 * the earliest-finishing training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinia;
using Belvinia.Entities;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.Localization;
using UnityEngine;
using FenvaLin.Shop;

public class TrainingManager : Singleton<TrainingManager>
{
    /// <summary>
    /// One entry per benefit pool, each holding the sum of that pool's benefits over all levels;
    /// rebuilt by OnLoadBenefitsStaticData.
    /// </summary>
    public List<float> MaxFlatTrainingEffect;
    public List<float> MaxMountainTrainingEffect;
    public List<float> MaxCooperationTrainingEffect;
    public List<float> MaxDeterminationTrainingEffect;
    public List<float> MaxFinishingTrainingEffect;

    /// <summary>
    /// Set to true after server actions; nothing in this class clears it.
    /// </summary>
    public bool ShouldRefreshUI = false;

    /// <summary>
    /// Replaced wholesale on every running-trainings response.
    /// </summary>
    private List<TrainingState> trainings = new List<TrainingState>();
    /// <summary>
    /// Keyed by cyclist card label; entries are added or replaced but never removed.
    /// </summary>
    private Dictionary<string, TrainingBenefits> cyclistsBenefits = new Dictionary<string, TrainingBenefits>();
    /// <summary>
    /// The outer index is league minus 1 and the inner lists are sorted by TrainingLevel, so
    /// [league - 1][level - 1] is the config for a level when levels run from 1 without gaps.
    /// </summary>
    public List<List<TrainingStaticData>> TrainingStaticDataList = new List<List<TrainingStaticData>>();
    /// <summary>
    /// The outer index comes from the third label part minus 1 and the inner lists are sorted by
    /// CardLevel; GetBenefitsForCyclistCard indexes it by league.
    /// </summary>
    private List<List<TrainingBenefits>> TrainingBenefitsStaticDataList = new List<List<TrainingBenefits>>();

    public void Initialize(Action<bool> callback)
    {
        // callback receives true only after all five steps succeed; a failure reports false once
        // and stops the chain.
        BelviniaManager.Instance.GetSettings((Setting[] settings) =>
        {
            SetTrainingSettings(settings);

            // A failure in either static-data load is logged and the callback gets false.
            Action<Exception> staticDataFail = (Exception ex) =>
            {
                OnLoadTrainingStaticDataFail(ex);
                if (callback != null)
                {
                    callback(false);
                }
            };
            // The benefit load starts only after the training config arrives, and both loads share
            // staticDataFail.
            LoadTrainingStaticData(() =>
            {
                LoadBenefitsStaticData(() =>
                {
                // Get Current Cyclist Badges
                GetTrainingBenefits(() =>
                    {
                        // Get Current Trainings
                        GetRunningTrainings(() =>
                        {
                            if (callback != null)
                            {
                                callback(true);
                            }
                        }, (Exception ex) =>
                        {
                            Debug.LogError("[GetRunningTrainings] Exception: " + ex.Message);
                            if (callback != null)
                            {
                                callback(false);
                            }
                        });
                    },
                    (Exception ex) =>
                    {
                        Debug.LogError("[GetTrainingBenefits] Exception: " + ex.Message);
                        if (callback != null)
                        {
                            callback(false);
                        }
                    });
                }, staticDataFail);
            }, staticDataFail);
        }, (Exception ex) =>
        {
            Debug.LogError("[GetSettings] Exception: " + ex.Message);
            if (callback != null)
            {
                callback(false);
            }
        });
    }

    /// <summary>
    /// Without an errorCallback, failures are only logged and callback never runs.
    /// </summary>
    public void LoadTrainingStaticData(Action callback, Action<Exception> errorCallback = null)
    {
        BelviniaManager.Instance.LoadTrainingStaticData((string data) =>
        {
            OnLoadTrainingStaticData(data, callback);
        }, 
        errorCallback ?? OnLoadTrainingStaticDataFail);
    }

    public void LoadBenefitsStaticData(Action callback, Action<Exception> errorCallback = null)
    {
        // Cleared before the request, so until the response arrives GetBenefitsForCyclistCard
        // returns null for any level above 0.
        foreach (List<TrainingBenefits> pool in TrainingBenefitsStaticDataList)
        {
            pool.Clear();
        }
        TrainingBenefitsStaticDataList.Clear();

        BelviniaManager.Instance.LoadTrainingBenefitsStaticData((CustomResource[] response) =>
       {
           OnLoadBenefitsStaticData(response, callback);
       },
        errorCallback ?? OnLoadTrainingStaticDataFail);
    }

    /// <summary>
    /// errorCallback is passed through as given, with no logging fallback.
    /// </summary>
    public void GetRunningTrainings(Action callback, Action<Exception> errorCallback = null)
    {
        BelviniaManager.Instance.GetRunningTrainings((string results) =>
        {
            OnGetRunningTrainings(results, callback);
        }, errorCallback);
    }

    /// <summary>
    /// ToArray builds a new array, so later refreshes do not change what callers hold.
    /// </summary>
    public TrainingState[] GetCurrentTrainings()
    {
        return trainings.ToArray();
    }

    public bool IsCyclistInTraining(int cyclistId)
    {
        return trainings.Exists(tr => tr.CyclistId == cyclistId);
    }

    /// <summary>
    /// cyclistLevel is 1-based. A level of 0 or less gives an empty level-0 benefits object, league
    /// 2 with level 3 reads entry [1][2], and out-of-range values give null.
    /// </summary>
    public TrainingBenefits GetBenefitsForCyclistCard(LeagueCategory league, int cyclistLevel)
    {
        cyclistLevel--;
        if (cyclistLevel < 0)
        {
            return new TrainingBenefits(null, 0, null);
        }

        int leagueIndex = (int)league - 1;
        if (leagueIndex < this.TrainingBenefitsStaticDataList.Count && cyclistLevel < this.TrainingBenefitsStaticDataList[leagueIndex].Count)
        {
            return this.TrainingBenefitsStaticDataList[leagueIndex][cyclistLevel];
        }
        return null;
    }

    public bool CanTrainCyclist(CyclistStaticData cyclistData)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
        // The next level is one above the known CardLevel, or 1 when the card has no benefits
        // entry; its price sits at index level - 1.
        int level = (this.cyclistsBenefits.ContainsKey(cyclistItem.label) ? Convert.ToInt32(this.cyclistsBenefits[cyclistItem.label].CardLevel) : 0) + 1;

        Price price = this.TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][level - 1].TrainingPrice;
        return PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
    }

    public bool CanSpeedUpCyclist(CyclistStaticData cyclistData)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);

        // Takes the price of the first running training for this card; with none, null goes to the
        // inventory check.
        Price price = null;

        if (trainings != null)
        {
            foreach (TrainingState state in trainings)
            {
                if (state.CyclistItemId == cyclistItem.label)
                {
                    price = state.GetCurrentSpeedUpPrice();
                    break;
                }
            }
        }

        return PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
    }

    public void TrainCyclist(CyclistStaticData cyclistData, int slot, Action callback, Action<Exception> errorCallback = null)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);

        // The parameters tell the TrainingStateMachine which card, league, slot and target level
        // to train, and at which price.
        AppliedState state = new AppliedState();
        state.profile_id = PlayerProfile.Instance.GetProfile().id;
        state.state_machine_type = "TrainingStateMachine";

        // Uses the same next-level rule as CanTrainCyclist, and slot is sent 1-based.
        int targetLevel = (this.cyclistsBenefits.ContainsKey(cyclistItem.label) ? Convert.ToInt32(this.cyclistsBenefits[cyclistItem.label].CardLevel) : 0) + 1;

        state.parameters = new Dictionary<string, object>
        {
            { "target_level", targetLevel },
            { "application_id", PlayerProfile.Instance.GetProfile().application_id },
            { "card_id", cyclistItem.label },           
            { "training_price", this.TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].TrainingPrice },
            { "card_type", (int)cyclistData.LeagueLevel },
            { "slot", slot+1 }
        };

        BelviniaManager.Instance.StartTraining(state, (Belvinia.Entities.State data) =>
        {
            // Soft currency is deducted locally by the configured price instead of being reloaded.
            int price = this.TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].SoftCurrencyPrice;
            PlayerInventory.Instance.SoftCurrencyAmount = PlayerInventory.Instance.SoftCurrencyAmount - price;

            // Refreshes the running trainings so the new one appears; that handler also
            // reschedules the notification.
            this.GetRunningTrainings(callback, errorCallback);
            this.RescheduleTrainingLocalNotification();

            // Design events record XP, season and league, tagged with the trained card's league
            // level.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":XP", GameDataManager.Instance.PlayerStateData.XP);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":CareerSeason", PlayerProfile.Instance.GetSeasonNumber());
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":League:" + (BelviniaManager.Instance.GetPlayerLeague() != null ? BelviniaManager.Instance.GetPlayerLeague().name : "None"));
            // Currency names drop the underscore for analytics, so C_SOFT is sent as CSOFT. A
            // second AfterIAP sink event follows when LastIAPMade30MinsAgoIngame returns true.
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), price, "Training", "BuyTraining");
            if (IAPManager.Instance.LastIAPMade30MinsAgoIngame()) { GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), price, "AfterIAP", "Training"); }

        }, errorCallback);
    }

    public void FinishTraining(int cyclistId, Action callback, Action<Exception> errorCallback = null)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);

        string trainingId = null;

        if (trainings != null)
        {
            // With no break, the last running training for the card supplies the id; null is sent
            // when none matches.
            foreach (TrainingState state in trainings)
            {
                if (state.CyclistItemId == cyclistItem.label)
                {
                    trainingId = state.TrainingId;
                }
            }
        }

        AppliedState state1 = new AppliedState();
        state1.profile_id = PlayerProfile.Instance.GetProfile().id;
        state1.state_machine_type = "TrainingStateMachine";
        state1.parameters = new Dictionary<string, object>
        {
            { "training_id", trainingId },
            { "application_id", PlayerProfile.Instance.GetProfile().application_id },
            { "account_id", PlayerProfile.Instance.GetProfile().account_id }
        };

        int cachedCyclistId = cyclistId;

        BelviniaManager.Instance.FinishTraining(state1,
            (Belvinia.Entities.State data) =>
            {
                GameDataManager.Instance.PlayerStateData.TotalTrainingsDone++;

                // The morale influence uses the cyclist id captured before the request.
                BelviniaManager.Instance.GetCyclistMoraleData(cachedCyclistId).ApplyInfluence(MoraleInfluenceType.FINISHED_PHYSICAL_TRAINING, true);

                ShouldRefreshUI = true;
                // Benefits reload before running trainings, so the card's new level is in place
                // when callback runs.
                this.GetTrainingBenefits(() =>
                {
                    this.GetRunningTrainings(() =>
                    {
                        callback();

                        ShouldRefreshUI = true;
                    }, errorCallback);
                }, errorCallback);

                this.RescheduleTrainingLocalNotification();
            },
            (Exception ex) =>
            {
                // On failure errorCallback runs first, then the lists still reload and callback is
                // invoked as well, so callers see both.
                Debug.LogError("Training finish error");
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
                ShouldRefreshUI = true;
                this.GetTrainingBenefits(() =>
                {
                    this.GetRunningTrainings(() =>
                    {
                        callback();

                        ShouldRefreshUI = true;
                    }, errorCallback);
                }, errorCallback);
            }
        );
    }

    private void RescheduleTrainingLocalNotification()
    {
        // Check that we have any trainings at all
        if (trainings != null && trainings.Count > 0)
        {
            // Only trainings with time left count; when none remain, or there are no trainings at
            // all, pending notifications are cleared and cancelled.
            List<TrainingState> remainingTimedTrainings = trainings.FindAll(t => t.RemainingTimeInSeconds > 0);
            // Check that we have any trainings still running
            if (remainingTimedTrainings != null && remainingTimedTrainings.Count > 0)
            {
                // Get the Training closest to finish
                TrainingState firstTrainingToFinish = remainingTimedTrainings.OrderBy(t => t.RemainingTimeInSeconds).ToList()[0];

                // Splits the seconds into days, hours, minutes and seconds: 90061 gives 1, 1, 1,
                // 1.
                TimeSpan ts = new TimeSpan(firstTrainingToFinish.RemainingTimeInSeconds / 86400, firstTrainingToFinish.RemainingTimeInSeconds / 3600 % 24, firstTrainingToFinish.RemainingTimeInSeconds / 60 % 60, firstTrainingToFinish.RemainingTimeInSeconds % 60);

                // The localized text has {1} replaced with this cyclist's name, and the cyclist id
                // is passed along with it.
                CyclistStaticData cyclistsStaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == firstTrainingToFinish.CyclistId);

                // Schedule a local notification
                LocalNotificationManager.ScheduleLocalNotification(LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_LOCAL_NOTIFICATION").Replace("{1}", cyclistsStaticData.Name), cyclistsStaticData.CyclistId, ts);
            }
            else
            {
                LocalNotificationManager.ClearLocalNotifications();
                LocalNotificationManager.CancelLocalNotifications();
            }
        }
        else
        {
            LocalNotificationManager.ClearLocalNotifications();
            LocalNotificationManager.CancelLocalNotifications();
        }
    }

    public void SpeedUpTraining(int cyclistId, Action callback, Action<Exception> errorCallback)
    {
        CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);

        string trainingId = null;
        Price speedupPrice = null;
        int speedupHardCurrencyPrice = 0;

        TrainingState trainingState = null;

        if (trainings != null)
        {
            // Takes the first matching training and keeps both the Price sent to the server and
            // the hard-currency amount deducted locally.
            foreach (TrainingState state in trainings)
            {
                if (state.CyclistItemId == cyclistItem.label)
                {
                    trainingId = state.TrainingId;
                    speedupPrice = state.GetCurrentSpeedUpPrice();
                    speedupHardCurrencyPrice = state.CurrentSpeedUpPrice;
                    trainingState = state;
                    break;
                }
            }
        }

        // Carries only the training id and the Price captured above.
        Belvinia.Entities.AppliedState state1 = new Belvinia.Entities.AppliedState();
        state1.profile_id = PlayerProfile.Instance.GetProfile().id;
        state1.state_machine_type = "TrainingStateMachine";
        state1.parameters = new Dictionary<string, object>
        {
            { "training_id", trainingId },
            { "speedup_price", speedupPrice }
        };

        // With 2 seconds or less left, the server call is skipped and only the running list is
        // refreshed. A card with no running training still goes to the server.
        bool noNeedToSpeedup = trainingState != null && trainingState.RemainingTimeInSeconds <= 2;

        if (!noNeedToSpeedup)
        {
            BelviniaManager.Instance.SpeedUpTraining(state1,
            (Belvinia.Entities.State data) =>
            {
                // Hard currency is deducted locally by the captured amount, not reloaded.
                PlayerInventory.Instance.HardCurrencyAmount = PlayerInventory.Instance.HardCurrencyAmount - speedupHardCurrencyPrice;
                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), speedupHardCurrencyPrice, "Training", "SpeedUpTraining");
                if (IAPManager.Instance.LastIAPMade30MinsAgoIngame()) { GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), speedupHardCurrencyPrice, "AfterIAP", "Training"); }
                ShouldRefreshUI = true;
                this.GetRunningTrainings(() =>
                {
                    callback();
                    ShouldRefreshUI = true;
                }, errorCallback);
                this.RescheduleTrainingLocalNotification();
            },
            (Exception ex) =>
            {
                Debug.LogError("Training speed up error");
                // As in FinishTraining, the error path reports the exception and then still
                // refreshes and calls callback.
                errorCallback(ex);
                ShouldRefreshUI = true;
                this.GetRunningTrainings(() =>
                {
                    callback();
                    ShouldRefreshUI = true;
                }, errorCallback);
            } );
        }
        else
        {
            ShouldRefreshUI = true;
            this.GetRunningTrainings(() =>
            {
                callback();
                ShouldRefreshUI = true;
            }, errorCallback);
        }
    }

    public void GetTrainingBenefits(Action callback, Action<Exception> errorCallback = null)
    {
        BelviniaManager.Instance.GetTrainingBenefits((string response)
      =>
        {
            this.OnGetTrainingBenefits(response, callback);
        },
      (Exception ex)
      =>
        {
            // A 404 status counts as success with nothing to parse: callback runs and
            // cyclistsBenefits stays as it was. Other errors go to errorCallback when one is
            // given; otherwise neither callback runs.
            Belvinia.BaseException ex1 = ex as Belvinia.BaseException;
            if (ex1 != null && ex1.Status == 404)
            {
                callback();
            }
            else if (errorCallback != null)
            {
                errorCallback(ex);

            }
        } );
    }

    /// <summary>
    /// Returns the internal dictionary itself, so changes made by callers affect this manager.
    /// </summary>
    public Dictionary<string, TrainingBenefits> GetCyclistsBenefits()
    {
        return cyclistsBenefits;
    }

    public TrainingBenefits GetCurrentBenefitsForCyclist(int id)
    {
        // Returns null for a cyclist the player does not own.
        CyclistItem cyclistItem = PlayerInventory.Instance.GetOwnedCyclist(id);

        if (cyclistItem == null)
        {
            return null;
        }

        // An owned card without an entry gets a level-0 one stored here. CanTrainCyclist and
        // TrainCyclist then treat it the same as a missing entry.
        if (cyclistsBenefits.ContainsKey(cyclistItem.label) == false)
        {
            TrainingBenefits newBenefits= new TrainingBenefits(cyclistItem.label, 0, null);
            cyclistsBenefits.Add(cyclistItem.label, newBenefits);
        }

        return cyclistsBenefits[cyclistItem.label];
    }

    public TrainingBenefits GetNextLevelBenefitsForCyclist(int id)
    {
        CyclistItem cyclistItem = PlayerInventory.Instance.GetOwnedCyclist(id);

        if (cyclistItem == null)
        {
            return null;
        }

        // CardLevel + 1 becomes index CardLevel after the decrement in GetBenefitsForCyclistCard,
        // which is the row above the current level; CardLevel 2 reads row 2.
        if (this.cyclistsBenefits.ContainsKey(cyclistItem.label))
        {
            return this.GetBenefitsForCyclistCard(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, this.cyclistsBenefits[cyclistItem.label].CardLevel + 1);
        }
        else
        {
            return this.GetBenefitsForCyclistCard(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, 0);
        }
    }

    #region Callbacks

    private void OnGetRunningTrainings(string data, Action callback)
    {
        // Parses the response into states and rebuilds trainings from scratch.
        Belvinia.Entities.State[] states = EntityFactory<Belvinia.Entities.State>.CreateArray(data);

        trainings.Clear();

        foreach (State state in states)
        {
            // Stays -1 when the state has no card_id or ItemDatabase does not know the card;
            // start_time and end_time must be present in properties.
            int cyclistId = -1;
            if (state.parameters.ContainsKey("card_id"))
            {
                CyclistItem cyclistItem = ItemDatabase.Instance.GetCyclistItemByItemName(state.parameters["card_id"] as string);
                if (cyclistItem != null)
                    cyclistId = cyclistItem.CyclistId;
            }

            TrainingState newTrainingState = new TrainingState(state.id, cyclistId, state.parameters, Helpers.DateTimeParseFromString(state.properties["start_time"] as string), Helpers.DateTimeParseFromString(state.properties["end_time"] as string));
            trainings.Add(newTrainingState);
        }

        // Exactly five running at once sets the flag, and it is not cleared here.
        if (trainings.Count == 5)
        {
            GameDataManager.Instance.PlayerStateData.EverTrained5CyclistsAtOnce = true;
        }

        // callback runs before the notification is rescheduled.
        if (callback != null)
        {
            callback();
        }

        this.RescheduleTrainingLocalNotification();
    }

    private void OnGetTrainingBenefits(string response, Action callback)
    {
        GenericRelationElement[] benefits = Belvinia.Entities.EntityFactory<Belvinia.Entities.GenericRelationElement>.CreateArray(response);

        // Exactly one relation is expected; otherwise it logs, leaves the stored benefits
        // unchanged and still calls callback.
        if (benefits.Length != 1)
        {
            Debug.LogError("OnGetTrainingBenefits: Got more than one relation instead of one!");
        }
        else
        {
            foreach (KeyValuePair<string, object> pair in benefits[0].properties)
            {
                Dictionary<string, object> data = pair.Value as Dictionary<string, object>;
                // Each property key is a card label. Its trainings count becomes CardLevel and is
                // removed, so only benefit values reach TrainingBenefits.
                int level = Convert.ToInt32(data["trainings"]);
                data.Remove("trainings");

                TrainingBenefits cyclistBenefits = new TrainingBenefits(pair.Key, level, data);

                if (cyclistsBenefits.ContainsKey(pair.Key))
                {
                    cyclistsBenefits[pair.Key] = cyclistBenefits;
                }
                else
                {
                    cyclistsBenefits.Add(pair.Key, cyclistBenefits);
                }
            }
        }
        if (callback != null)
        {
            callback();
        }
    }

    private void OnLoadBenefitsStaticData(CustomResource[] elements, Action callback)
    {
        foreach (CustomResource resource in elements)
        {
            Dictionary<string, object> data = resource.content as Dictionary<string, object>;

            // The second label part is the training count and the third part minus 1 is the pool
            // index: parts 3 and 2 give CardLevel 3 in pool 1.
            string[] labelSplit = resource.label.Split('_');

            int trainings = Convert.ToInt32(labelSplit[1]);
            int level = Convert.ToInt32(labelSplit[2]) - 1;

            TrainingBenefits benefits = new TrainingBenefits(null, trainings, data);

            // Pools are created up to the index, so skipped indices become empty lists.
            while (TrainingBenefitsStaticDataList.Count <= level)
            {
                TrainingBenefitsStaticDataList.Add(new List<TrainingBenefits>());
            }

            TrainingBenefitsStaticDataList[level].Add(benefits);
        }

        // The maximum lists are recreated, so their counts match the number of pools.
        MaxFlatTrainingEffect = new List<float>();
        MaxMountainTrainingEffect = new List<float>();
        MaxCooperationTrainingEffect = new List<float>();
        MaxDeterminationTrainingEffect = new List<float>();
        MaxFinishingTrainingEffect = new List<float>();

        // Order dictionaries by training count       
        foreach (List<TrainingBenefits> pool in TrainingBenefitsStaticDataList)
        {
            // Sorting puts pool entries in ascending CardLevel, which GetBenefitsForCyclistCard
            // relies on when it indexes by level - 1.
            pool.Sort(delegate(TrainingBenefits x, TrainingBenefits y)
            {
                return x.CardLevel.CompareTo(y.CardLevel);
            });
        }

        // Each maximum is the sum over all levels of a pool: flat benefits 1, 2 and 3 give 6.
        for (int i = 0; i < TrainingBenefitsStaticDataList.Count; i++)
        {
            MaxFlatTrainingEffect.Add(0.0f);
            MaxMountainTrainingEffect.Add(0.0f);
            MaxCooperationTrainingEffect.Add(0.0f);
            MaxDeterminationTrainingEffect.Add(0.0f);
            MaxFinishingTrainingEffect.Add(0.0f);
            for (int j = 0; j < TrainingBenefitsStaticDataList[i].Count; j++)
            {                
                MaxFlatTrainingEffect[i] += TrainingBenefitsStaticDataList[i][j].FlatBenefit;
                MaxMountainTrainingEffect[i] += TrainingBenefitsStaticDataList[i][j].MountainBenefit;
                MaxCooperationTrainingEffect[i] += TrainingBenefitsStaticDataList[i][j].CooperationBenefit;
                MaxDeterminationTrainingEffect[i] += TrainingBenefitsStaticDataList[i][j].DeterminationBenefit;
                MaxFinishingTrainingEffect[i] += TrainingBenefitsStaticDataList[i][j].FinishingBenefit;
            }

        }

        if (callback != null)
        {
            callback();
        }
    }

    private void OnLoadTrainingStaticData(string data, Action callback)
    {
        CustomResource[] resources = EntityFactory<CustomResource>.CreateArray(data);

        // Unlike the benefit tables, this list is cleared only once the response has arrived.
        TrainingStaticDataList.Clear();

        foreach (CustomResource resource in resources)
        {
            TrainingStaticData item = new TrainingStaticData();

            Dictionary<string, object> properties = resource.content as Dictionary<string, object>;

            // After the prefix is removed, the first part is TrainingLevel and the second is the
            // 1-based league: TrainingConfiguration_2_3 goes to list 2 with TrainingLevel 2.
            string[] parsedLabel = resource.label.Replace("TrainingConfiguration_", string.Empty).Split('_');

            item.TrainingLevel = Convert.ToInt32(parsedLabel[0]);
            int leagueLevel = Convert.ToInt32(parsedLabel[1]) - 1;

            // Without content the item is still added, with default duration and prices.
            if (properties != null)
            {
                item.DurationInSeconds = Convert.ToInt32(properties["duration"]);

                Dictionary<string, object> priceDictionary = properties["price"] as Dictionary<string, object>;

                if (priceDictionary != null)
                {
                    // SoftCurrencyPrice is what TrainCyclist deducts locally, while TrainingPrice
                    // is what gets sent and checked against the inventory.
                    item.SoftCurrencyPrice = Convert.ToInt32(priceDictionary["C_SOFT"]);
                    item.TrainingPrice = Price.ConvertToPrice(priceDictionary);
                }

                priceDictionary = properties["speedup_price"] as Dictionary<string, object>;
                if (priceDictionary != null)
                {
                    item.SpeedUpFullHardCurrencyPrice = Convert.ToInt32(priceDictionary["C_HARD"]);
                    item.SpeedupPrice = Price.ConvertToPrice(priceDictionary);
                }
            }

            while (leagueLevel >= TrainingStaticDataList.Count)
            {
                TrainingStaticDataList.Add(new List<TrainingStaticData>());
            }

            TrainingStaticDataList[leagueLevel].Add(item);

        }

        // Order dictionaries by training count
        foreach (List<TrainingStaticData> dict in TrainingStaticDataList)
        {
            // Sorted so position level - 1 matches TrainingLevel when levels start at 1 without
            // gaps.
            dict.Sort(delegate(TrainingStaticData x, TrainingStaticData y)
            {
                return x.TrainingLevel.CompareTo(y.TrainingLevel);
            });
        }

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Only logs; it is the default error handler for both static-data loads.
    /// </summary>
    private void OnLoadTrainingStaticDataFail(Exception obj)
    {
        Debug.LogError("[OnLoadTrainingStaticDataFail]: " + obj.Message);
    }

    #endregion

    /// <summary>
    /// Factors left unset stay 0, and a repeated label keeps its last value; TrainingState receives
    /// all three at once.
    /// </summary>
    private void SetTrainingSettings(Setting[] settings)
    {
        float factorA = 0;
        float factorB = 0;
        float factorC = 0;

        foreach (Setting setting in settings)
        {
            if (setting.label == "TrainingSpeedupFactor_A")
            {
                factorA = Convert.ToSingle(setting.DisplayableData);
            }
            else if (setting.label == "TrainingSpeedupFactor_B")
            {
                factorB = Convert.ToSingle(setting.DisplayableData);
            }
            else if (setting.label == "TrainingSpeedupFactor_C")
            {
                factorC = Convert.ToSingle(setting.DisplayableData);
            }
        }

        TrainingState.SetSpeedUpFactors(factorA, factorB, factorC);
    }
}
