/*
 * Holds career-wide progress: a completion ratio per step, the latest performance per competition,
 * lists of competitions played, finished and unlocked, and steps flagged with new content.
 * LoadFromJSON and SaveToJSON map this to a flat Hashtable encoded with MiniJSON, using numbered
 * keys such as Progress_1 or Played_0 that are read back until the first missing index. Update
 * folds in one step's LVL2ProgressData, copying its performances and recomputing that step's
 * ratio, while LVL2ProgressData reads and writes the finished and unlocked lists here directly.
 * The constructor calls Reset, so the collections exist right after construction.
 */
using System.Collections;
using System.Collections.Generic;

namespace FenvaLin.Player
{
    public class LVL1ProgressData : ISavedData
    {
        /// <seealso cref="PlayerProgress.GetLVL1ProgressData" />
        public LVL1ProgressData()
        {
            Reset();
        }

        /// <summary>
        /// Keyed by step number starting at 1; values are the ratios computed in Update, such as
        /// 0.75 for three quarters of a step's total.
        /// </summary>
        private Dictionary<int, float> StepsProgress { get; set; } //STEPID/CURRENT_PERFORMANCE
        public Dictionary<int, int> PerformanceInCompetitions; //CAREER_COMPETITION_ID/PERFORMANCE
        public List<int> CompetitionsPlayedAtLeastOnce;
        public List<int> CompetitionsFinishedAtLeastOnce;
        public List<int> CompetitionsUnlocked;
        public List<int> NewContentInSteps;
        /// <summary>
        /// Defaults to 1 and is saved as the string value of the CurrentStep key.
        /// </summary>
        public int LastStepId = 1;

        #region ISavedData implementation

        public string Tag { get; set; }

        public string Timestamp { get; set; }

        #endregion

        public string LVL2RelationId { get; set; }

        public string LVL3RelationId { get; set; }

        /// <summary>
        /// Besides its use in the constructor, calling this wipes all progress and restores Tag to
        /// the fixed save key of this level.
        /// </summary>
        public void Reset()
        {
            StepsProgress = new Dictionary<int, float>();
            PerformanceInCompetitions = new Dictionary<int, int>();
            CompetitionsPlayedAtLeastOnce = new List<int>();
            CompetitionsFinishedAtLeastOnce = new List<int>();
            CompetitionsUnlocked = new List<int>();
            NewContentInSteps = new List<int>();

            Tag = "LVL1_CAREER";
            Timestamp = null;
            LVL2RelationId = null;
            LVL3RelationId = null;
            LastStepId = 1;
        }

        /// <summary>
        /// Copies only the values, in the dictionary's own enumeration order with no sorting, so an
        /// index in the result is not a step number.
        /// </summary>
        public float[] GetStepsProgress()
        {
            var steps = new float[StepsProgress.Count];
            StepsProgress.Values.CopyTo(steps, 0);
            return steps;
        }

        /// <summary>
        /// A step with no recorded ratio reports 0 instead of throwing.
        /// </summary>
        public float GetStepProgress(int stepNum)
        {
            if (!StepsProgress.ContainsKey(stepNum))
                return 0;
            return StepsProgress[stepNum];
        }

        /// <summary>
        /// A null json, or one that doesn't decode to a Hashtable, leaves the object unchanged.
        /// Step ratios and performances are merged into the existing dictionaries, while the four
        /// id lists are cleared and rebuilt from the keys.
        /// </summary>
        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                var deserialized = (Hashtable)MiniJSON.JsonDecode(json);
                if (deserialized == null)
                    return;

                if (deserialized.ContainsKey("CurrentStep"))
                    LastStepId = int.Parse((string)deserialized["CurrentStep"]);

                if (deserialized.ContainsKey("Timestamp"))
                    Timestamp = (string)deserialized["Timestamp"];

                if (deserialized.ContainsKey("LVL2RelationId"))
                    LVL2RelationId = (string)deserialized["LVL2RelationId"];
                if (deserialized.ContainsKey("LVL3RelationId"))
                    LVL3RelationId = (string)deserialized["LVL3RelationId"];

                // Reads Progress_1, Progress_2 and so on and stops at the first gap, so with keys
                // 1, 2 and 4 only steps 1 and 2 are loaded.
                for (int i = 1; deserialized.ContainsKey("Progress_" + i); i++)
                {
                    if (StepsProgress.ContainsKey(i))
                        StepsProgress[i] = System.Convert.ToSingle(deserialized["Progress_" + i]);
                    else
                        StepsProgress.Add(i, System.Convert.ToSingle(deserialized["Progress_" + i]));
                }

                CompetitionsPlayedAtLeastOnce.Clear();
                // Ids are saved as numbers, and ToString followed by int.Parse converts whatever
                // numeric type the decoder yields. A Performance_ entry is restored only for ids
                // found in this Played_ run.
                for (int i = 0; deserialized.ContainsKey("Played_" + i); i++)
                {
                    int playedId = int.Parse(deserialized["Played_" + i].ToString());
                    if (!CompetitionsPlayedAtLeastOnce.Contains(playedId))
                        CompetitionsPlayedAtLeastOnce.Add(playedId);
                    if (deserialized.ContainsKey("Performance_" + playedId))
                    {
                        int performance = int.Parse(deserialized["Performance_" + playedId].ToString());
                        if (!PerformanceInCompetitions.ContainsKey(playedId))
                            PerformanceInCompetitions.Add(playedId, performance);
                        else
                            PerformanceInCompetitions[playedId] = performance;
                    }
                }

                CompetitionsFinishedAtLeastOnce.Clear();
                for (int i = 0; deserialized.ContainsKey("Finished_" + i); i++)
                {
                    int finishedId = int.Parse(deserialized["Finished_" + i].ToString());
                    if (!CompetitionsFinishedAtLeastOnce.Contains(finishedId))
                        CompetitionsFinishedAtLeastOnce.Add(finishedId);
                }

                CompetitionsUnlocked.Clear();
                for (int i = 0; deserialized.ContainsKey("Unlocked_" + i); i++)
                {
                    // Convert.ToInt32 accepts either a numeric or a string value here.
                    var unlockedId = System.Convert.ToInt32(deserialized["Unlocked_" + i]);
                    if (!CompetitionsUnlocked.Contains(unlockedId))
                        CompetitionsUnlocked.Add(unlockedId);
                }

                NewContentInSteps.Clear();
                for (int i = 0; deserialized.ContainsKey("New_" + i); i++)
                {
                    int newId = int.Parse(deserialized["New_" + i].ToString());
                    if (!NewContentInSteps.Contains(newId))
                        NewContentInSteps.Add(newId);
                }
            }
        }

        /// <summary>
        /// Writes the key layout that LoadFromJSON reads. Timestamp is written even when null,
        /// while the relation ids are left out when null.
        /// </summary>
        public string SaveToJSON()
        {
            var toSerialize = new Hashtable();
            toSerialize["CurrentStep"] = LastStepId.ToString();
            toSerialize["Timestamp"] = Timestamp;
            if (LVL2RelationId != null)
                toSerialize["LVL2RelationId"] = LVL2RelationId;
            if (LVL3RelationId != null)
                toSerialize["LVL3RelationId"] = LVL3RelationId;

            foreach (var step in StepsProgress)
            {
                // LoadFromJSON restores these only as an unbroken run from step 1, so step numbers
                // recorded with a gap are not all read back.
                toSerialize["Progress_" + step.Key] = step.Value;
            }

            foreach (var comp in PerformanceInCompetitions)
                toSerialize["Performance_" + comp.Key] = comp.Value;

            // List positions become the key suffixes starting at 0, matching the loops in
            // LoadFromJSON.
            for (int i = 0; i < CompetitionsPlayedAtLeastOnce.Count; i++)
                toSerialize["Played_" + i] = CompetitionsPlayedAtLeastOnce[i];

            for (int i = 0; i < CompetitionsFinishedAtLeastOnce.Count; i++)
                toSerialize["Finished_" + i] = CompetitionsFinishedAtLeastOnce[i];

            for (int i = 0; i < CompetitionsUnlocked.Count; i++)
                toSerialize["Unlocked_" + i] = CompetitionsUnlocked[i];

            for (int i = 0; i < NewContentInSteps.Count; i++)
                toSerialize["New_" + i] = NewContentInSteps[i];

            string jsonTxt = MiniJSON.JsonEncode(toSerialize);

            return jsonTxt;
        }

        /// <summary>
        /// Does nothing while the mandatory tutorial is in progress; otherwise each id is recorded
        /// once.
        /// </summary>
        public void AddPlayedCompetition(int competitionId)
        {
            if (TutorialController.IsMandatoryTutorialInProgress())
                return;

            if (!CompetitionsPlayedAtLeastOnce.Contains(competitionId))
            {
                var comp = GameDataManager.Instance.CareerStateData.FindCompetition(competitionId);
                int stepId = comp.PageReference.StaticData.CareerStepId;

                var lvl2Progress = PlayerProfile.Instance.PlayerProgress.GetLVL2ProgressData(stepId);

                CompetitionsPlayedAtLeastOnce.Add(competitionId);
            }
        }

        /// <summary>
        /// Step numbers start at 1, hence the index StepNum - 1. Each competition on the step's
        /// pages adds 5 to the total, so the ratio is TotalPerformance over 5 times the competition
        /// count: pages of 3 and 1 competitions give 20, and a TotalPerformance of 15 stores 0.75.
        /// </summary>
        public void Update(LVL2ProgressData progressData)
        {
            int totalInStep = 0;
            foreach (var page in Singleton<GameDataManager>.Instance.CareerStaticData.CareerSteps[progressData.StepNum - 1].Pages)
            {
                foreach (var compStaticData in page.Competitions)
                {
                    totalInStep += 5;
                }
            }

            // Performances from the step overwrite any earlier values for the same competition
            // ids.
            foreach (var perf in progressData.PerformanceInCompetitions)
            {
                if (PerformanceInCompetitions.ContainsKey(perf.Key))
                    PerformanceInCompetitions[perf.Key] = perf.Value;
                else
                    PerformanceInCompetitions.Add(perf.Key, perf.Value);
            }

            // A step with no competitions stores 0 instead of dividing by zero.
            float perc = totalInStep > 0 ? ((float)progressData.TotalPerformance / (float)totalInStep) : 0;
            if (StepsProgress.ContainsKey(progressData.StepNum))
                StepsProgress[progressData.StepNum] = perc;
            else
                StepsProgress.Add(progressData.StepNum, perc);
        }

        /// <summary>
        /// Before any competition has been played, every step reports new content; afterwards only
        /// steps in NewContentInSteps do.
        /// </summary>
        public bool IsNewContentAvailableForStep(int stepId)
        {
            if (CompetitionsPlayedAtLeastOnce.Count == 0)
                return true;
            if (NewContentInSteps.Contains(stepId))
                return true;
            return false;
        }
    }
}
