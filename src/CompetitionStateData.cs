/*
 * Keeps the live, saveable state of one competition in a career: its static definition, one
 * EtapeData per stage, the participating teams and a progress record that most properties read and
 * write through. Init fills the stage and team lists from static data and resets the counters.
 * InitializeWithTeam starts a run with a copy of the player's team. UnlockNextEtapeIfNeeded moves
 * the current stage forward and calls Finish after the last one. SaveDynamicData writes the teams
 * into the progress record and hands it to the player profile, while LoadDynamicData swaps in the
 * stored record and rebuilds the teams from it. Finish and LeaveCompetition both move the season
 * pointer to the next competition, and the season number goes up when that pointer wraps to an
 * earlier career step.
 */
using UnityEngine;
using System.Collections.Generic;


using FenvaLin.Player;





using System;



//**********************************************

/// <summary>

/// In progress competition state data.

/// </summary>

[Serializable]

public class CompetitionStateData

{  

    /// <summary>
    /// Fixed definition of the competition: stages, rest days, participating team ids, replacement
    /// limit and variant. It is set by the constructor.
    /// </summary>
    public CompetitionStaticData StaticData;

    /// <summary>
    /// Needed to reach the career step id for saving, for IsInProgress and for comparing season
    /// order, so it must be assigned before those members are used.
    /// </summary>
    public CareerStepPageStateData PageReference;



    /// <summary>
    /// Backing store for the mutable counters. LoadDynamicData replaces the whole object, so values
    /// set on the previous record before loading are not carried over.
    /// </summary>
    private LVL3ProgressData progressData;



    /// <summary>

    /// List of teams that participate in the tour

    /// </summary>

    public List<TeamData> TourTeams;

    /// <summary>
    /// One entry per static stage, in static order. A stage's position plus one is its stage
    /// number, as used by CurrentEtapeNumber and UnlockNextEtapeIfNeeded.
    /// </summary>
    public List<EtapeData> EtapesDataList;    



    /// <summary>

    /// Player team

    /// </summary>

    public TeamData PlayerTeam { get; private set; }



    /// <summary>

    /// Returns a list of all cyclists

    /// </summary>

    public List<CyclistData> TourCyclists

    {

        // Built lazily by joining each team's cyclists in TourTeams order. It does not refresh by
        // itself, so Reset, LoadDynamicData and ReplaceCyclist set the cache to null to force a
        // rebuild.
        get

        {

            if (_tourCyclists == null)

            {

                _tourCyclists = new List<CyclistData>();

                foreach (TeamData team in TourTeams)

                {

                    _tourCyclists.AddRange(team.Cyclists);

                }

            }



            return _tourCyclists;

        }

    }

    public List<CyclistData> _tourCyclists = null;



    /// <summary>

    /// SelectedEtapeId is used by Karriere Etappe to preview different stages without changing the CurrentEtapeId

    /// </summary>

    public long SelectedEtapeId;



    /// <summary>
    /// Read through progressData, so after LoadDynamicData this returns the loaded record's
    /// objectives, not the object created in the constructor.
    /// </summary>
    public CompetitionObjectivesData Objectives { 

        get 

        {

            return this.progressData.ObjectivesData;

        }

    }



    /// <summary>
    /// Share of stages finished before the current one. For example, with 5 stages and the third
    /// one current, (3 - 1) / 5 = 0.4.
    /// </summary>
    public float Progress { get { return (float)(CurrentEtapeNumber - 1) / (float)AmountOfStages; } }

    public int AmountOfStages { get { return this.EtapesDataList.Count; } }

    /// <summary>
    /// A stored id of zero counts as unset. The getter then writes the first stage's id, or -1 when
    /// there are no stages, through the setter, so reading the value can change the record.
    /// </summary>
    public long CurrentEtapeId { 

        get{ 

            if (this.progressData.CurrentEtapeId == 0) {

                this.CurrentEtapeId = this.EtapesDataList.Count > 0 ? this.EtapesDataList[0].StaticData.EtapeId : -1;

            }

            return progressData.CurrentEtapeId;

        } 



        set

        {

            progressData.CurrentEtapeId = value;

        }

    }    

    /// <summary>
    /// One-based position of the current stage. FindIndex returns -1 when no stage matches, which
    /// gives 0. If the current id is at index 2, the result is 3.
    /// </summary>
    public int CurrentEtapeNumber { get { return this.EtapesDataList.FindIndex( (e) => (e.StaticData.EtapeId == this.CurrentEtapeId)) + 1; } }

    /// <summary>
    /// Asks the career step's record whether this competition is running. Returns false when the
    /// page reference, its static data or that record is missing.
    /// </summary>
    public bool IsInProgress { 

        get 

        {

            if (this.PageReference != null && this.PageReference.StaticData != null) {

                LVL2ProgressData lvl2Data = Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL2ProgressData(this.PageReference.StaticData.CareerStepId);

                if(lvl2Data != null) {

                    return lvl2Data.IsCompetitionInProgress(this.StaticData.CompetitionId);

                }

            }



            return false;        

        } 

    }



    /// <summary>
    /// Requires a finished run and no run in progress. After InitializeWithTeam sets Started, this
    /// stays false until the next Finish.
    /// </summary>
    public bool IsCompleted { 

        get { 

            return FinishedAtLeastOnce && progressData.Started == false; 

        }

    }



    public bool FinishedAtLeastOnce { get { return this.progressData.FinishedAtLeastOnce; } }

    

    public bool RestDayEnabled

    {

        get { return progressData.RestDayEnabled; }

        set { progressData.RestDayEnabled = value; }

    }



    public int EnergyPointsAvailable

    {         

        get { return progressData.EnergyPointsAvailable; }

        set { progressData.EnergyPointsAvailable = value; }

    }



    /// <summary>
    /// Reset sets this counter to MaxReplacementsAllowed, and each new-cyclist replacement lowers
    /// it by one.
    /// </summary>
    public int ReplacementsLeft

    {

        get { return progressData.ReplacementsCounter; }

        set { progressData.ReplacementsCounter = value; }

    }



    /// <summary>
    /// A team counts as created only when it has at least five cyclists.
    /// </summary>
    public bool TeamCreated

    {

        get { return this.PlayerTeam != null && this.PlayerTeam.Cyclists != null && this.PlayerTeam.Cyclists.Count >= 5; }

    }

    /// <summary>
    /// Starts with empty stage and team lists and a fresh record keyed by the competition id. The
    /// objectives receive this instance. The lists stay empty until Init or InitializeWithTeam
    /// runs.
    /// </summary>
    public CompetitionStateData(CompetitionStaticData _data)

    {        

		this.StaticData = _data;        

        this.EtapesDataList = new List<EtapeData>();

        this.progressData = new LVL3ProgressData(_data.CompetitionId);

        this.progressData.ObjectivesData = new CompetitionObjectivesData(this);

        this.TourTeams = new List<TeamData>();

    }



    /// <summary>
    /// For example, career step 3, page 2 and competition 17 give
    /// "SAVE_CAREER_STEP_3_PAGE_2_COMPETITION_17".
    /// </summary>
    public string GetSaveTag()

    {

        return "SAVE_CAREER_STEP_" + this.PageReference.StaticData.CareerStepId + "_PAGE_" + this.PageReference.StaticData.PageId + "_COMPETITION_" + this.StaticData.CompetitionId;

    }



    /// <summary>
    /// Writes only when the record's ShouldBeSaved flag is set. Reset clears that flag when called
    /// from Init.
    /// </summary>
    public void SaveProgressIfNeeded() {

        if(this.progressData.ShouldBeSaved) {

            this.SaveDynamicData();

        }

    }



    /// <summary>
    /// While the mandatory tutorial runs, nothing is written, but the callback still runs at once
    /// so callers can chain on it.
    /// </summary>
    public void SaveDynamicData(Action callback = null)

    {

        if (TutorialController.IsMandatoryTutorialInProgress ()) {

			if (callback != null) {

				callback();

			}

			return;

		}



        //save tour teams

        progressData.TourTeamsJson.Clear();

        // The JSON list is rebuilt on every save so that it matches TourTeams in order.
        // LoadDynamicData depends on that order when it restores the teams.
        for(int i = 0; i < this.TourTeams.Count; ++i) {

            progressData.TourTeamsJson.Add(this.TourTeams[i].SaveToJson());

        }



        //save everything

        Singleton<PlayerProfile>.Instance.PlayerProgress.SaveLVL3ProgressData(progressData, this.PageReference.StaticData.CareerStepId, this.StaticData.CompetitionId, 
            () =>

            {
                // The callback runs only after the profile reports the save as done.
                Debug.Log("Yay, saved!");

                if (callback != null)
                {
                    callback();
                }
            });

    }



    /// <summary>
    /// The load completes through a delegate, so every effect, including the callback, happens
    /// inside it.
    /// </summary>
    public void LoadDynamicData(Action callback)

    {

        Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL3ProgressData(this.StaticData.CompetitionId, delegate( LVL3ProgressData data )
            {                

                this.progressData = data;



                //load tour teams                
                if(progressData.TourTeamsJson.Count > 0) {

                    // Stored teams replace the current ones. Each team is created empty and then
                    // filled from the JSON string at the same index.
                    this.TourTeams.Clear();

                    for(int i = 0; i < progressData.TourTeamsJson.Count; ++i) {

                        this.TourTeams.Add(new TeamData(null, true, false));

                        TourTeams[i].LoadFromJson(progressData.TourTeamsJson[i], -1);

                    }

                } else {

                    // With no stored teams, the list is built from the static team ids.
                    // InitTourTeams adds teams only when TourTeams is empty.
                    InitTourTeams();

                }



                //load player team

                PlayerTeam = TourTeams.Find( t => t.IsPlayerTeam );



                //clear the tour cyclists buffer

                if(_tourCyclists != null)

                    _tourCyclists.Clear();

                // The team list was rebuilt, so the joined cyclist list is dropped.
                _tourCyclists = null;



                if (callback != null)

                {

                    callback();

                }

            });

    }





    /// <summary>
    /// Fills stages and teams if they are empty. Reset then runs with fromInit set, so it resets
    /// every stage and team but skips releasing variant-1 cyclists and clears ShouldBeSaved, which
    /// keeps SaveProgressIfNeeded from writing this fresh state.
    /// </summary>
    public void Init()

    {

        InitIfNeeded(true);

        Reset(false, true);
    }



    /// <summary>
    /// Marks the run as finished and no longer started, and rewinds to the first stage so the next
    /// run starts there. This assumes at least one stage exists. Ends by saving.
    /// </summary>
    public void Finish()

    {

        progressData.FinishedAtLeastOnce = true;

        progressData.Started = false;



        // Variant 1 marks the player's cyclists busy in InitializeWithTeam, and this releases
        // them.
        if (this.StaticData.Variant == 1) //mirror mode

        {

            Singleton<GameDataManager>.Instance.PlayerStateData.SetCyclistsBusy(PlayerTeam.Cyclists, false);

        }



        CurrentEtapeId = EtapesDataList[0].StaticData.EtapeId;



		// The season pointer is moved before saving.
		SeasonSwitchToNextCompetition ();





        SaveDynamicData();

    }



    /// <summary>
    /// Reset with default arguments resets stages and teams and releases variant-1 cyclists. After
    /// the season pointer moves, the record is passed to the career step's data through Update
    /// rather than through SaveDynamicData.
    /// </summary>
    public void LeaveCompetition()

    {

        Reset();    
        
        SeasonSwitchToNextCompetition();



        LVL2ProgressData lvl2Data = Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL2ProgressData(this.PageReference.StaticData.CareerStepId);

        if(lvl2Data != null) {

            lvl2Data.Update(this.StaticData.CompetitionId, this.progressData);

        }

    }



	/// <summary>
	/// Makes the competition that follows this one the season's current competition. If the next
	/// competition's career step order is lower than this one's, the career has wrapped: for
	/// example, order 5 followed by order 1 raises the season number and flags the season-end
	/// popup.
	/// </summary>
	private void SeasonSwitchToNextCompetition() {

		CompetitionStateData nextCompetitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.FindNextCompetition(StaticData.CompetitionId);

		Singleton<PlayerProfile>.Instance.SetSeasonCurrentCompetitionId(nextCompetitionStateData.StaticData.CompetitionId);



		bool newSeasonStarted = PageReference.CareerStepReference.StaticData.Order > nextCompetitionStateData.PageReference.CareerStepReference.StaticData.Order;

		if (newSeasonStarted) {

			Singleton<PlayerProfile>.Instance.SetSeasonNumber(Singleton<PlayerProfile>.Instance.GetSeasonNumber() + 1);

            Singleton<PlayerProfile>.Instance.ShowSeasonEndPopup = true;

		}

	}



    /// <summary>
    /// Rewinds the run: not started, current and selected stage set to the first one (or -1), rest
    /// day off, zero energy points, replacements back to the maximum and replaced ids cleared.
    /// </summary>
    public void Reset(bool dontResetChildrenElements = false, bool fromInit = false)

    {

        progressData.Started = false;

        CurrentEtapeId = this.EtapesDataList.Count > 0 ? this.EtapesDataList[0].StaticData.EtapeId : -1;

        // Keeping the selected stage equal to the current one lets the check in
        // UnlockNextEtapeIfNeeded pass on the next run.
        SelectedEtapeId = CurrentEtapeId;

        progressData.RestDayEnabled = false;

        progressData.EnergyPointsAvailable = 0;

        progressData.ReplacementsCounter = this.StaticData.MaxReplacementsAllowed;

        progressData.ClearReplacedCyclistsIds();



        if (!dontResetChildrenElements)

        {        

            // Releasing variant-1 cyclists is skipped during Init and when no player team exists
            // yet.
            if (!fromInit && PlayerTeam != null)

            {

                if (this.StaticData.Variant == 1) //mirror mode

                {

                    Singleton<GameDataManager>.Instance.PlayerStateData.SetCyclistsBusy(PlayerTeam.Cyclists, false);

                }

            }



            for (int i = 0; i < this.EtapesDataList.Count; i++)

            {

                this.EtapesDataList[i].Reset();

            }



            for (int i = 0; i < this.TourTeams.Count; i++)

            {

                this.TourTeams[i].Reset();

            }

        }



        //clear the tour cyclists buffer

        if(_tourCyclists != null)

            _tourCyclists.Clear();

        // Teams may have changed, so the joined cyclist list is dropped.
        _tourCyclists = null;



        TeamData teamData = PlayerTeam;

        if (teamData == null) {

            teamData = TourTeams.Find (t => t.IsPlayerTeam);

        }

        

        // After Init, the state counts as unchanged for SaveProgressIfNeeded.
        if (fromInit) {

            progressData.ShouldBeSaved = false;

        }

    }



    /// <summary>
    /// Stages are created only when the list is empty, so repeated Init calls do not add
    /// duplicates.
    /// </summary>
    private void InitIfNeeded(bool dontResetChildrenElements = false)

    {        

        if (this.EtapesDataList.Count <= 0)

        {

            for (int i = 0; i < this.StaticData.EtapeStaticDataList.Count; i++)

            {

                this.EtapesDataList.Add(new EtapeData(this.StaticData.EtapeStaticDataList[i]));

            }

        }



        InitTourTeams();

    }



    /// <summary>
    /// Runs only while TourTeams is empty. Each id is looked up in the global static team list, ids
    /// with no match are skipped, so the result can hold fewer teams than ids. None of these teams
    /// is flagged as the player's.
    /// </summary>
    public void InitTourTeams()

    {

		if (TourTeams.Count <= 0)

		{

			var teamsIds = this.GetParticipatingTeams();



			for (int i = 0; i < teamsIds.Count; i++)

			{

                var teamData = Singleton<GameDataManager>.Instance.TeamsStaticDataList.Find(t => t.TeamId == teamsIds[i]);
                
                if (teamData != null)
                {

                    TourTeams.Add(new TeamData(teamData, false, false));

                }

			}

		}

    }



    /// <summary>
    /// Starts a new run. Reset first releases variant-1 cyclists of any previous player team. All
    /// teams are then discarded, the player team is added first and the static teams follow, so the
    /// player's cyclists come first in TourCyclists.
    /// </summary>
    public void InitializeWithTeam(TeamData teamData, bool saveData = true)

    {

        this.Reset();



        TourTeams.Clear();



        // A clone is used, so changes made during the competition do not touch the passed team.
        // Without a team, an empty player team is created.
        PlayerTeam = teamData != null ? teamData.Clone() : new TeamData(null, true, false);



		TourTeams.Add(PlayerTeam);



        // These cyclists are released again by Finish, Reset and ReplaceCyclist.
        if (this.StaticData.Variant == 1) //mirror mode

        {

            Singleton<GameDataManager>.Instance.PlayerStateData.SetCyclistsBusy(PlayerTeam.Cyclists, true);

        }



        var teamsIds = this.GetParticipatingTeams();



        for (int i = 0; i < teamsIds.Count; i++)

        {

            var teamData2 = Singleton<GameDataManager>.Instance.TeamsStaticDataList.Find(t => t.TeamId == teamsIds[i]);



            if (teamData2 != null)

            {

                TourTeams.Add(new TeamData(teamData2, false, false));

            }

        }



        // Recording the competition as played makes IsNew return false from now on.
        progressData.Started = true;

		Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL1ProgressData().AddPlayedCompetition(StaticData.CompetitionId);

        Singleton<GameDataManager>.Instance.PlayerStateData.LastPlayedCompetitionId = StaticData.CompetitionId;



        // Passing false lets the caller write later, for example through SaveDynamicData with a
        // callback.
        if (saveData)

        {

            this.SaveDynamicData();

        }

    }



    public int GetNumberOfEtapes()

    {

        return this.StaticData.NumberOfEtapes;

    }



    /// <summary>
    /// Returns null when no stage matches, for example when SelectedEtapeId is -1 after a Reset
    /// with no stages.
    /// </summary>
    public EtapeData GetSelectedEtapeData()

    {

        return this.EtapesDataList.Find(e => e.StaticData.EtapeId == this.SelectedEtapeId);

    }



    /// <summary>
    /// Returns false when the static rest day list is null.
    /// </summary>
    public bool IsRestDayAfterEtape(int etapeNumber)

    {

        return this.StaticData.RestDaysList != null && this.StaticData.RestDaysList.Contains(etapeNumber);

    }



    public List<int> GetRestDays()

    {

        return this.StaticData.RestDaysList;

    }



    public List<int> GetParticipatingTeams()

    {

        return this.StaticData.ParticipatingTeamsIdList;

    }



    public int GetNumberOfParticipatingTeams()

    {

        return this.StaticData.ParticipatingTeamsIdList.Count;

    }




    /// <summary>
    /// Only the rest day flag is checked. The replacement counter is checked separately in
    /// ReplaceCyclist.
    /// </summary>
    public bool CanReplaceCyclists()

    {

        return progressData.RestDayEnabled;

    }



    /// <summary>
    /// Returns true at the first cyclist below Globals.CYCLIST_MAX_ENERGY, and false for an empty
    /// team.
    /// </summary>
    public bool IsAnyCyclistNotFullEnergy()

    {

        for (int i = 0; i < PlayerTeam.Cyclists.Count; ++i)

        {

            if (PlayerTeam.Cyclists[i].Energy < Globals.CYCLIST_MAX_ENERGY)

            {

                return true;

            }

        }



        return false;

    }



    public int HowManyCyclistsCanBeReplaced()

    {

        return progressData.ReplacementsCounter;
    }



    public int[] GetReplacedCyclistsIds()

    {

        return progressData.GetReplacedCyclistsIds();

    }



    /// <summary>
    /// Works only on a rest day and with a new cyclist the player has bought. A cyclist already in
    /// the team swaps places with the selected one without using a replacement. Otherwise, when
    /// replacements remain, the new cyclist takes the selected slot and inherits its standings.
    /// Returns false in every other case.
    /// </summary>
    public bool ReplaceCyclist(int currentSelectedID, CyclistData newCyclist)

    {

        bool canREplaceCyclist = progressData.RestDayEnabled;



        if (canREplaceCyclist)

        {

            // currentSelectedID is an index into the player team's cyclist list.
            Helpers.AssertError (currentSelectedID >= 0 && currentSelectedID < PlayerTeam.Cyclists.Count, "CompetitionStateData::ReplaceCyclist - wrong selected ID: " + currentSelectedID + ", cyclists count in the team: " + PlayerTeam.Cyclists);



            CyclistData cyclistToReplace = PlayerTeam.Cyclists [currentSelectedID];



            if (newCyclist != null && Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains (newCyclist.StaticData.CyclistId))

            {

                CyclistData searchedNewCyclist = PlayerTeam.Cyclists.Find (c => c.StaticData.CyclistId == newCyclist.StaticData.CyclistId);

                if (searchedNewCyclist != null)

                {

                    //swap the two cyclists

                    int idOfNew = PlayerTeam.Cyclists.IndexOf( searchedNewCyclist);

                    // For example, with team [A, B, C, D, E], selected index 1 (B) and new cyclist
                    // D at index 3, the result is [A, D, C, B, E].
                    int idOfOld = PlayerTeam.Cyclists.IndexOf(cyclistToReplace);



                    PlayerTeam.Cyclists[idOfNew] = cyclistToReplace;



                    PlayerTeam.Cyclists[idOfOld] = searchedNewCyclist;



                    return true;

                }



                //not found cyclist in the team, get the new one

                if (progressData.ReplacementsCounter > 0)

                {
                    //replace

                    int idOfOld = PlayerTeam.Cyclists.IndexOf(cyclistToReplace);
                    // Remove followed by Insert at the old index keeps the slot order of the other
                    // cyclists.
                    PlayerTeam.Cyclists.Remove(cyclistToReplace);



                    newCyclist.TeamData = PlayerTeam;

                    PlayerTeam.Cyclists.Insert(idOfOld, newCyclist);



                    // Time, points and jersey flags move over, so the rankings continue with the
                    // new rider.
                    newCyclist.Energy = cyclistToReplace.Energy;

                    newCyclist.TotalTime = cyclistToReplace.TotalTime;

                    newCyclist.SprintPoints = cyclistToReplace.SprintPoints;

                    newCyclist.MountainPoints = cyclistToReplace.MountainPoints;

                    newCyclist.CombinedRankingPoints = cyclistToReplace.CombinedRankingPoints;



                    newCyclist.JerseyType = cyclistToReplace.JerseyType;

                    newCyclist.IsTimeRankingJerseyWearer = cyclistToReplace.IsTimeRankingJerseyWearer;

                    newCyclist.IsSprintRankingJerseyWearer = cyclistToReplace.IsSprintRankingJerseyWearer;

                    newCyclist.IsMountainRankingJerseyWearer = cyclistToReplace.IsMountainRankingJerseyWearer;

                    newCyclist.IsAdditionalRankingJerseyWearer = cyclistToReplace.IsAdditionalRankingJerseyWearer;



                    // The id is recorded so GetReplacedCyclistsIds can report who was swapped out.
                    // Reset clears that list.
                    progressData.ReplacementsCounter--;
                    progressData.AddReplacedCyclistId(cyclistToReplace.StaticData.CyclistId);

                    // Both the joined cyclist list and the team's own cache must be rebuilt after
                    // the list changed.
                    _tourCyclists = null;

                    PlayerTeam.ResetCache();

                    

                    // In variant 1, the outgoing cyclist is freed and the incoming one is marked
                    // busy.
                    if(this.StaticData.Variant == 1) //mirror

                    {

                        Singleton<GameDataManager>.Instance.PlayerStateData.SetCyclistBusy(cyclistToReplace.StaticData.CyclistId, false);

                        Singleton<GameDataManager>.Instance.PlayerStateData.SetCyclistBusy(newCyclist.StaticData.CyclistId, true);

                    }



                    return true;

                }

            }

        }



        return false;

    }



    /// <summary>
    /// Returns true until InitializeWithTeam adds this competition to the played list.
    /// </summary>
    public bool IsNew()

    {

        return Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL1ProgressData().CompetitionsPlayedAtLeastOnce.Contains(StaticData.CompetitionId) == false;

    }



    /// <summary>
    /// Acts only when the stage just run is the current one and no other stage is being previewed.
    /// Because CurrentEtapeNumber is one-based, using it as an index gives the next stage: with 4
    /// stages and stage 2 current, index 2 is stage 3. When stage 4 of 4 is current, Finish is
    /// called.
    /// </summary>
    public void UnlockNextEtapeIfNeeded(long etapeId, int etapeNumber)

    {

        if (etapeId == this.CurrentEtapeId && SelectedEtapeId == CurrentEtapeId) //if selected etape has the same id and etape are in progress

        {

            if (this.IsRestDayAfterEtape(etapeNumber))

            {

                this.RestDayEnabled = true;

            }



            if (this.EtapesDataList.Count > this.CurrentEtapeNumber)

            {

                this.CurrentEtapeId = this.EtapesDataList[this.CurrentEtapeNumber].StaticData.EtapeId;

            }

            else

            {

                Finish();

            }

        }

    }



    /// <summary>
    /// The next competition is looked up only to put its name into the popup text in place of
    /// "{0}". Nothing happens when the screen manager or its confirm modal is missing.
    /// </summary>
    public static void SkipToNextCompetition(int _UILevel, Action refreshCurrentScreenCallback)

    {

        CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.FindNextCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());



        if (ScreenManager.Instance != null && ScreenManager.Instance.ConfirmModal != null)

        {

            ScreenManager.Instance.ConfirmModal.Setup(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SKIP_COMPETITION_POPUP_TITLE"),

                Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SKIP_COMPETITION_POPUP_DESCRIPTION").Replace("{0}", competitionData.StaticData.Name),

                Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SKIP_COMPETITION_POPUP_BUTTON_CONFIRM"),

                Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SKIP_COMPETITION_POPUP_BUTTON_CANCEL"),

                (bool answer) =>

                {

                    LeaveCompetitionConfirmed(answer, _UILevel, refreshCurrentScreenCallback);

                });

        }

    }



    /// <summary>
    /// A cancelled popup changes nothing. The season number and career step id are read before
    /// LeaveCompetition moves the season pointer, so they can be compared with the values
    /// afterwards.
    /// </summary>
    private static void LeaveCompetitionConfirmed(bool confirmed, int _UILevel, Action refreshCurrentScreenCallback)

    {

        if (confirmed)

        {

			var careerStateData = Singleton<GameDataManager>.Instance.CareerStateData;

			var currentCompetitionId =  Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId();

			var currentCompetitionData = careerStateData.FindCompetition(currentCompetitionId);

			int currentSeason = Singleton<PlayerProfile>.Instance.GetSeasonNumber();



			int oldCareerStepId = currentCompetitionData.PageReference.CareerStepReference.StaticData.CareerStepId;

            currentCompetitionData.LeaveCompetition();

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Skipped:CareerStep_" + currentCompetitionData.PageReference.CareerStepReference.StaticData.CareerStepId + ":Competition_" + currentCompetitionData.StaticData.NameLocalizationId);



			int newSeason = Singleton<PlayerProfile>.Instance.GetSeasonNumber();

			int newCareerStepId =  Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId()).PageReference.CareerStepReference.StaticData.CareerStepId;



			// A changed season or a pending season-end popup shows the season-over modal first. A
			// changed career step sets focus and navigates with 1. Otherwise it navigates with 2.
			if (currentSeason != newSeason || Singleton<PlayerProfile>.Instance.ShowSeasonEndPopup) {

				if (ScreenManager.Instance != null && ScreenManager.Instance.SeasonOverModal != null) {

					ScreenManager.Instance.SeasonOverModal.Setup(() => {

						NewSeasonPopupConfirmed(_UILevel, refreshCurrentScreenCallback);

					});

				}

			} else if (newCareerStepId != oldCareerStepId) {

				ScreenManager.Instance.FocusOnCurrentCareerStep = true;

				ScreenManager.Instance.GoToUILevel(_UILevel, 1, refreshCurrentScreenCallback);

			} else 

			{

				ScreenManager.Instance.GoToUILevel(_UILevel, 2, refreshCurrentScreenCallback);

			}



        }

    }



	/// <summary>
	/// Runs after the season-over modal is confirmed. It navigates with 1 and turns off focus on
	/// the current career step.
	/// </summary>
	private static void NewSeasonPopupConfirmed (int _UILevel, Action refreshCurrentScreenCallback)

	{

		ScreenManager.Instance.FocusOnCurrentCareerStep = false;

		ScreenManager.Instance.GoToUILevel (_UILevel, 1, refreshCurrentScreenCallback);

	}

}
