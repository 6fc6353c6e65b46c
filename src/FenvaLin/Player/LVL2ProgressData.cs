/*
 * Tracks progress inside one career step: performance and completed stage count per competition,
 * plus which competitions are in progress. Update takes a competition's LVL3ProgressData together
 * with that competition's live state, and also marks it finished in the career-wide list, which
 * this class does not own but reaches through PlayerProfile's LVL1ProgressData. SaveToJSON stores
 * every value as a string in a MiniJSON Hashtable, and LoadFromJSON reads back only the
 * competitions that the step's static data lists, so StepNum must be valid for that data.
 */
using System.Collections;
using System.Collections.Generic;

namespace FenvaLin.Player
{
    /// <summary>
    /// Décrit la progression dans un palier
    /// </summary>
    public class LVL2ProgressData : ISavedData
    {
        /// <summary>
        /// The tag carries the step number, as in LVL2_STEP_3, so each step is saved under its own
        /// key.
        /// </summary>
        public LVL2ProgressData(int stepNum)
        {
            PerformanceInCompetitions = new Dictionary<int, int>();
            StagesCompletedInCompetitions = new Dictionary<int, int>();
            CompetitionsInProgress = new List<int>();

            StepNum = stepNum;
            Tag = "LVL2_STEP_" + stepNum;
            Timestamp = null;
        }

        public int StepNum { get; private set; }

        public Dictionary<int, int> PerformanceInCompetitions; //CAREER_COMPETITION_ID/PERFORMANCE
        public Dictionary<int, int> StagesCompletedInCompetitions; //CAREER_COMPETITION_ID/ETAPE_NUM_COMPLETED
        public List<int> CompetitionsInProgress;

        /// <summary>
        /// Recomputed on every read as the sum of all stored performances; LVL1ProgressData.Update
        /// divides it by the step's total.
        /// </summary>
        public int TotalPerformance
        {
            get
            {
                int tmp = 0;
                foreach (var perf in PerformanceInCompetitions)
                    tmp += perf.Value;
                return tmp;
            }
        }

        /// <summary>
        /// These three properties return the LVL1 collections themselves, so changes made through
        /// them, as in Update, change career-wide state.
        /// </summary>
        public List<int> CompetitionsFinishedAtLeastOnce
        {
            get { return PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData().CompetitionsFinishedAtLeastOnce; }
        }

        public List<int> CompetitionsUnlocked
        {
            get { return PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData().CompetitionsUnlocked; }
        }

        public Dictionary<int, int> LVL1Performance
        {
            get { return PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData().PerformanceInCompetitions; }
        }

        /// <summary>
        /// Values come out in the dictionary's enumeration order, without their competition ids.
        /// </summary>
        public int[] GetPerformanceInCompetitions()
        {
            var performances = new int[PerformanceInCompetitions.Count];
            PerformanceInCompetitions.Values.CopyTo(performances, 0);
            return performances;
        }


        #region ISavedData implementation

        public string Tag { get; set; }

        public string Timestamp { get; set; }

        #endregion

        /// <summary>
        /// Entries are added rather than set, so the dictionaries are expected to be empty, as
        /// after construction. Keys are looked up per competition id from the static data of step
        /// StepNum, indexed at StepNum - 1; saved entries for other ids are ignored.
        /// </summary>
        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                var deserialized = (Hashtable)MiniJSON.JsonDecode(json);
                if (deserialized == null)
                    return;

                int currId = 0;
                if (deserialized.ContainsKey("CurrentCompetition"))
                    currId = int.Parse((string)deserialized["CurrentCompetition"]);

                foreach (var page in Singleton<GameDataManager>.Instance.CareerStaticData.CareerSteps[StepNum - 1].Pages)
                {
                    foreach (var comp in page.Competitions)
                    {
                        var compId = comp.CompetitionId;
                        if (deserialized.ContainsKey(compId + "_Performance"))
                            PerformanceInCompetitions.Add(compId, System.Convert.ToInt32(deserialized[compId + "_Performance"]));
                        if (deserialized.ContainsKey(compId + "_StagesCompleted"))
                            StagesCompletedInCompetitions.Add(compId, System.Convert.ToInt32(deserialized[compId + "_StagesCompleted"]));
                    }
                }
                // InProgress_0, InProgress_1 and so on are read until the first missing index.
                for (int i = 0; deserialized.ContainsKey("InProgress_" + i); i++)
                    CompetitionsInProgress.Add(System.Convert.ToInt32(deserialized["InProgress_" + i]));
            }
        }

        /// <summary>
        /// Numbers are saved as strings, which LoadFromJSON converts back with Convert.ToInt32.
        /// </summary>
        public string SaveToJSON()
        {
            var toSerialize = new Hashtable();
            foreach (var perf in PerformanceInCompetitions)
            {
                toSerialize[perf.Key + "_Performance"] = perf.Value.ToString();
            }
            foreach (var stageCount in StagesCompletedInCompetitions)
            {
                toSerialize[stageCount.Key + "_StagesCompleted"] = stageCount.Value.ToString();
            }
            for (int i = 0; i < CompetitionsInProgress.Count; i++)
                toSerialize["InProgress_" + i] = CompetitionsInProgress[i].ToString();

            string jsonTxt = MiniJSON.JsonEncode(toSerialize);
            return jsonTxt;
        }

        /// <summary>
        /// FindCompetition must return a competition for the id, because its current etape number
        /// is read below. Performance is replaced by the latest value, not kept as the best.
        /// </summary>
        public void Update(int competitionId, LVL3ProgressData progressData)
        {
            var comp = GameDataManager.Instance.CareerStateData.FindCompetition(competitionId);

            if (PerformanceInCompetitions.ContainsKey(competitionId))
                PerformanceInCompetitions[competitionId] = progressData.ObjectivesData.Performance;
            else
                PerformanceInCompetitions.Add(competitionId, progressData.ObjectivesData.Performance);
            // The current etape number counts the stage still being played, so completed stages
            // are one fewer: etape 3 records 2.
            if (StagesCompletedInCompetitions.ContainsKey(competitionId))
                StagesCompletedInCompetitions[competitionId] = comp.CurrentEtapeNumber - 1;
            else
                StagesCompletedInCompetitions.Add(competitionId, comp.CurrentEtapeNumber - 1);

            // Goes through the property to the career-wide list, so this records the finish in
            // LVL1ProgressData.
            if (progressData.FinishedAtLeastOnce && !CompetitionsFinishedAtLeastOnce.Contains(competitionId))
                CompetitionsFinishedAtLeastOnce.Add(competitionId);

            // Keeps the in-progress list in line with Started, holding each id at most once.
            if (progressData.Started && !CompetitionsInProgress.Contains(competitionId))
                CompetitionsInProgress.Add(competitionId);
            else if (!progressData.Started && CompetitionsInProgress.Contains(competitionId))
                CompetitionsInProgress.Remove(competitionId);
        }

        /// <summary>
        /// Answers from the career-wide finished list rather than from this step's own
        /// dictionaries.
        /// </summary>
        public bool IsCompetitionCompleted(int competitionId)
        {
            return CompetitionsFinishedAtLeastOnce.Contains(competitionId);
        }

        public bool IsCompetitionInProgress(int competitionId)
        {
            return CompetitionsInProgress.Contains(competitionId);
        }

        /// <summary>
        /// An id with no recorded performance reports 0.
        /// </summary>
        public int GetPerformanceInCompetition(int competitionId)
        {
            if (PerformanceInCompetitions.ContainsKey(competitionId))
                return PerformanceInCompetitions[competitionId];
            return 0;
        }
    }
}
