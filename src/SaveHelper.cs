/*
 * Turns downloaded spreadsheet rows into the game's static data objects, and wraps ES2 key-value
 * storage for saved values. Most loaders follow one pattern: fetch the named sheet from
 * DownloadedSpreadsheetData as a list of row dictionaries, remove it from that store, then read
 * each row's cells by column name into a new object. Some loaders depend on others.
 * LoadStaticTeamsData needs the cyclist and jersey lists already built, and LoadStaticCareerData
 * links steps, pages, competitions and etapes in a fixed order. Etape gates and commentary
 * messages are parsed separately from a map XML file. The profile-scoped save helpers append the
 * current profile id to their keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Linq;
using System.Globalization;

using UnityEngine;

using FenvaLin;
using FenvaLin.ResourcesManagement;
using Belvinia.Entities.Inventory;

public static class SaveHelper
{
	#region Static Spreadsheets Names

	/// <summary>
	/// Sheet names used as keys into DownloadedSpreadsheetData. LoadStaticCareerData consumes the
	/// career steps, career pages, competitions and etapes sheets. The weekly, bronze, silver and
	/// gold event sheets have no dedicated loader here, because LoadEventsStaticData takes the
	/// sheet name as a parameter.
	/// </summary>
	public const string JERSEYS_SPREADSHEET_NAME = "fenvalin2016_static_jerseys";
	public const string TEAMS_SPREADSHEET_NAME = "fenvalin2016_static_teams";
	public const string CYCLISTS_SPREADSHEET_NAME = "fenvalin2016_static_cyclists";
	public const string CAREER_SPREADSHEET_NAME = "fenvalin2016_static_careerSteps";
	public const string CAREER_STEPS_PAGES_SPREADSHEET_NAME = "fenvalin2016_static_careerStepsPages";
	public const string COMPETITIONS_SPREADSHEET_NAME = "fenvalin2016_static_competitions";
	public const string ETAPES_SPREADSHEET_NAME = "fenvalin2016_static_etapes";
	public const string ETAPE_GATE_TYPES_SPREADSHEET_NAME = "fenvalin2016_static_etape_gate_types";
	public const string LEVELS_SPREADSHEET_NAME = "fenvalin2016_static_leveldata";
	public const string TICKETS_SPREADSHEET_NAME = "fenvalin2016_static_tickets";
	public const string WEEKLY_EVENTS_SPREADSHEET_NAME = "fenvalin2016_static_weekly_events";
	public const string BRONZE_EVENTS_SPREADSHEET_NAME = "fenvalin2016_static_bronze_events";
	public const string SILVER_EVENTS_SPREADSHEET_NAME = "fenvalin2016_static_silver_events";
	public const string GOLD_EVENTS_SPREADSHEET_NAME = "fenvalin2016_static_gold_events";
	public const string DAILY_CHALLENGES_SPREADSHEET_NAME = "fenvalin2016_static_daily_challenges";
	public const string MULTIPLAYER_FAKE_PLAYERS_SPREADSHEET_NAME = "fenvalin2016_static_multiplayer_additional_players";
	public const string ENVIRONMENTS_SPREADSHEET_NAME = "fenvalin2016_static_environments";
	public const string LEAGUES_LEVEL_UP_REWARDS_SPREADSHEET_NAME = "fenvalin2016_static_leaguesLevelUpRewards";
	public const string FLAGS_NAMES_SPREADSHEET_NAME = "fenvalin2016_static_flags";
	public const string MORALE_INFLUENCES_SPREADSHEET_NAME = "fenvalin2016_static_morale_influences";
	public const string MORALE_ITEMS_COST_SPREADSHEET_NAME = "fenvalin2016_static_morale_items_cost";
	public const string MORALE_MAX_SPREADSHEET_NAME = "fenvalin2016_static_morale_max";

	#endregion Static Spreadsheets Names

	/// <summary>
	/// Suffix added after the profile id. A timestamp for key "settings" and profile id 7 lives at
	/// "settings_7.timestamp", next to the value at "settings_7".
	/// </summary>
	public const string TIMESTAMP_NAME = ".timestamp";

	#region Data Versioning
	//this saves the data version
	public static void SaveDataVersion(string version)
	{
		// The version is stored under a fixed key with no profile id appended, so all profiles
		// share it.
		string dataKey = "DataVersion";

		ES2.Save<string>(version, dataKey);
	}

	//this returns the saved data version (or an empty string if there is none)
	public static string LoadDataVersion()
	{
		string dataKey = "DataVersion";

		// Exists is checked before Load so that ES2.Load is never called on a key that was never
		// written.
		return ES2.Exists(dataKey) ? ES2.Load<string>(dataKey) : string.Empty;
	}
	#endregion

    #region Save and Load Data

    //this saves the client's data
    public static void SaveData(string key)
    {
		// Stores the literal string "true" under the key exactly as passed, without the profile-id
		// suffix that the other save helpers add. Code that reads this flag must therefore use the
		// unsuffixed key.
		ES2.Save<string>("true", key);
    }

	public static void SaveData(string key, string value)
	{
        // Scopes the key to the current profile: key "settings" with profile id 42 becomes
        // "settings_42". GetProfile() is called on every save, so the profile singleton must be
        // available before any of these helpers run.
        key += "_" + Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id;

        ES2.Save<string>(value, key);
	}

	public static void SaveTimestamp(string key, string value)
	{
        key += "_" + Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id;

		// Writes to the suffixed key plus TIMESTAMP_NAME, so the timestamp sits beside the value
		// that SaveData stores for the same key and does not overwrite it.
		ES2.Save<string>(value, key + TIMESTAMP_NAME);
	}

	//this returns true if there is saved data at the key specified by 'key'
	public static bool HasSavedData(string key)
	{
        // Builds the key in the same key + "_" + profile id form as SaveData(key, value), so it
        // reports only values saved for the current profile.
        key += "_" + Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id;

        return ES2.Exists(key);
	}

	//this returns the client's saved data (or null if there is none)
	public static string LoadData(string key)
	{
        // Rebuilds the profile-scoped key the same way SaveData does. A missing entry returns
        // null, so callers must handle null where HasSavedData would return false.
        key += "_" + Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id;

		return ES2.Exists(key) ? ES2.Load<string>(key) : null;
	}

	public static string LoadTimestamp(string key)
	{
        // Builds key_profileId.timestamp in the same order as SaveTimestamp, so both methods use
        // one key. Changing the suffix order in only one of them would make every timestamp
        // unreadable.
        key += "_" + Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id + TIMESTAMP_NAME;

		return ES2.Exists(key) ? ES2.Load<string>(key) : null;
	}

	public static void DeleteData(string key)
	{
		// Deletes the key exactly as passed. To remove a value written by SaveData(key, value),
		// the caller must pass the already suffixed key, such as "settings_42".
		ES2.Delete(key);
	}
    #endregion
		
	#region Static Spreadsheets Parsing

	public static Dictionary<int, EtapeGateTypeStaticData> LoadStaticEtapeGateTypesData()
	{
		// Builds one entry per gate-type row, keyed by the integer in the "type" column.
		// Dictionary.Add throws ArgumentException if two rows share a type, and a missing column
		// makes the indexer throw KeyNotFoundException.
		Dictionary<int, EtapeGateTypeStaticData> result = new Dictionary<int, EtapeGateTypeStaticData>();
		
		// The rows are held in a local list before RemoveSpreadsheet runs, and all parsing below
		// works only on that list. Every loader in this class repeats this take-then-remove step
		// for its own sheet.
		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.ETAPE_GATE_TYPES_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.ETAPE_GATE_TYPES_SPREADSHEET_NAME);
		
		for(int i = 0; i < abilityItemsResults.Count; i++)
		{
			// Each row is a dictionary from column name to cell value. A row of any other type
			// makes the as-cast return null, and the next indexer access then throws
			// NullReferenceException.
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;

			EtapeGateTypeStaticData gateTypeStaticData = new EtapeGateTypeStaticData();
			int competitionType = int.Parse(currDescription["type"].ToString());
			gateTypeStaticData.CompetitionTypeId = (CompetitionType)competitionType;
			// Only a cell that parses to exactly 1 gives true. Any other integer gives false, and
			// a non-integer cell makes int.Parse throw FormatException.
			gateTypeStaticData.ShouldPointsBeDoubledForMountainGatesOnFinishLine = (int.Parse(currDescription["mountain_finish_double"].ToString()) == 1);
			gateTypeStaticData.SprintFinishFlat = Helpers.ParseStringToIntArray(currDescription["sprint_finish_flat"].ToString());
			gateTypeStaticData.SprintFinishMediumMountains = Helpers.ParseStringToIntArray(currDescription["sprint_finish_medium"].ToString());
			gateTypeStaticData.SprintFinishHardMountains = Helpers.ParseStringToIntArray(currDescription["sprint_finish_hard"].ToString());
			gateTypeStaticData.SprintFinishTimeTrial = Helpers.ParseStringToIntArray(currDescription["sprint_finish_time_trial"].ToString());
			gateTypeStaticData.SprintIntermediate = Helpers.ParseStringToIntArray(currDescription["sprint_intermediate"].ToString());
			gateTypeStaticData.MountainHC = Helpers.ParseStringToIntArray(currDescription["mountain_hc"].ToString());
			gateTypeStaticData.MountainCAT1 = Helpers.ParseStringToIntArray(currDescription["mountain_1"].ToString());
			gateTypeStaticData.MountainCAT2 = Helpers.ParseStringToIntArray(currDescription["mountain_2"].ToString());
			gateTypeStaticData.MountainCAT3 = Helpers.ParseStringToIntArray(currDescription["mountain_3"].ToString());
			gateTypeStaticData.MountainCAT4 = Helpers.ParseStringToIntArray(currDescription["mountain_4"].ToString());
			gateTypeStaticData.BonusTimeOnArrival = Helpers.ParseStringToIntArray(currDescription["bonus_time"].ToString());
			
			// The same integer serves as the dictionary key and as the CompetitionTypeId enum
			// value, so the key for a type is (int)CompetitionTypeId.
			result.Add(competitionType, gateTypeStaticData);
		}

		return result;
	}

	public static List<JerseyStaticData> LoadStaticJerseysData()
	{
		List<JerseyStaticData> result = new List<JerseyStaticData>();

		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.JERSEYS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.JERSEYS_SPREADSHEET_NAME);

		for(int i = 0; i < abilityItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;

			JerseyStaticData jerseyStaticData = new JerseyStaticData();
			jerseyStaticData.JerseyDataId = int.Parse(currDescription["id"].ToString());
			// The "#" is stripped before GetColorFromHex, so cells with or without a leading "#"
			// are both accepted. The three colours are appended in column order: color1, color2,
			// color3.
			jerseyStaticData.JerseyColors.Add(Helpers.GetColorFromHex(currDescription["color1"].ToString().Replace("#", string.Empty)));
			jerseyStaticData.JerseyColors.Add(Helpers.GetColorFromHex(currDescription["color2"].ToString().Replace("#", string.Empty)));
			jerseyStaticData.JerseyColors.Add(Helpers.GetColorFromHex(currDescription["color3"].ToString().Replace("#", string.Empty)));
			jerseyStaticData.JerseyPatternId = int.Parse(currDescription["pattern_id"].ToString());

			jerseyStaticData.Cost = int.Parse(currDescription["cost"].ToString());

			jerseyStaticData.Name = currDescription["name"].ToString();

			// The league cell is cast straight to LeagueCategory with no range check. An integer
			// outside the enum still loads, as an unnamed value.
			jerseyStaticData.League = (LeagueCategory)int.Parse(currDescription["league"].ToString());

			result.Add(jerseyStaticData);
		}

		return result;
	}

	public static List<TeamStaticData> LoadStaticTeamsData(List<CyclistStaticData> cyclistsStaticDataList, List<JerseyStaticData> jerseyStaticDataList)
	{
		// Both lists must already be built, cyclists by LoadStaticCyclistsData and jerseys by
		// LoadStaticJerseysData. This method also changes those cyclist objects, writing their
		// team back-reference and leader flag.
		List<TeamStaticData> result = new List<TeamStaticData>();

		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.TEAMS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.TEAMS_SPREADSHEET_NAME);

		for(int i = 0; i < abilityItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;

			TeamStaticData teamStaticData = new TeamStaticData();
			teamStaticData.TeamId = int.Parse(currDescription["id"].ToString());
			teamStaticData.Name = currDescription["name"].ToString();
			teamStaticData.Nationality = currDescription["nationality"].ToString();

			// Parse team composition, by searching for the right cyclist Ids
			int debugCyclist1Id = int.Parse(currDescription["rider1"].ToString());
			// The five rider ids are compared with every cyclist in a single pass below. Ids
			// missing from the cyclist list are skipped without error, which leaves the team with
			// fewer than five members.
			int debugCyclist2Id = int.Parse(currDescription["rider2"].ToString());
			int debugCyclist3Id = int.Parse(currDescription["rider3"].ToString());
			int debugCyclist4Id = int.Parse(currDescription["rider4"].ToString());
			int debugCyclist5Id = int.Parse(currDescription["rider5"].ToString());
			teamStaticData.CyclistsStaticDataReferencesList = new List<CyclistStaticData>();
			// Members are added in the order of cyclistsStaticDataList, not in rider1 to rider5
			// order. With riders 30 and 10 and a list ordered 10, 20, 30, the team list starts
			// with cyclist 10. If several teams name the same cyclist, its TeamStaticDataReference
			// ends up pointing at the team parsed last.
			for(int j = 0; j < cyclistsStaticDataList.Count; j++)
			{
				CyclistStaticData currCyclistStaticData = cyclistsStaticDataList[j];
				if((currCyclistStaticData.CyclistId == debugCyclist1Id) || (currCyclistStaticData.CyclistId == debugCyclist2Id) || 
				   (currCyclistStaticData.CyclistId == debugCyclist3Id) || (currCyclistStaticData.CyclistId == debugCyclist4Id) ||
				   (currCyclistStaticData.CyclistId == debugCyclist5Id))
				{
					teamStaticData.CyclistsStaticDataReferencesList.Add(currCyclistStaticData);
					currCyclistStaticData.TeamStaticDataReference = teamStaticData;
				}
				// Rider1 is the leader. This check is separate from the membership test above, so
				// the leader is both added to the list and flagged. This method only sets IsLeader
				// to true and never resets it.
				if (currCyclistStaticData.CyclistId == debugCyclist1Id)
				{
					teamStaticData.LeaderCyclistStaticDataRefrence = currCyclistStaticData;
					currCyclistStaticData.IsLeader = true;
				}
			}
			
			// Parse team Jersey, by searching for the right Jersey id
			int jerseyId = int.Parse(currDescription["jersey_id"].ToString());
			// Find returns null when no jersey has the id. The team is still added, with a null
			// jersey reference.
			teamStaticData.JerseyStaticDataReference = jerseyStaticDataList.Find(j => j.JerseyDataId == jerseyId);
			result.Add(teamStaticData);
		}
		
		return result;
	}
	
	public static List<CyclistStaticData> LoadStaticCyclistsData()
	{
		List<CyclistStaticData> result = new List<CyclistStaticData>();

		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.CYCLISTS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.CYCLISTS_SPREADSHEET_NAME);

		for(int i = 0; i < abilityItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;

			CyclistStaticData cyclistStaticData = new CyclistStaticData();
			cyclistStaticData.CyclistId = int.Parse(currDescription["cyclist_id"].ToString());
			cyclistStaticData.Name = currDescription["name"].ToString();
			cyclistStaticData.Age = int.Parse(currDescription["age"].ToString());
			// Weight is parsed with InvariantCulture, so "68.5" reads as 68.5 whatever the device
			// locale. Age, height and cost use int.Parse, which rejects a decimal cell such as
			// "180.5".
			cyclistStaticData.Weight = float.Parse(currDescription["weight"].ToString(), CultureInfo.InvariantCulture);
			cyclistStaticData.Height = int.Parse(currDescription["height"].ToString());
			cyclistStaticData.Nationality = currDescription["nationality"].ToString();
			cyclistStaticData.Portrait = currDescription["portrait"].ToString();
			cyclistStaticData.AvailableInShop = Helpers.StringToBool(currDescription["shop_visible"].ToString());
			cyclistStaticData.Cost = int.Parse(currDescription["cost"].ToString());
			cyclistStaticData.Type = (CyclistType)int.Parse(currDescription["speciality"].ToString());
			cyclistStaticData.LeagueLevel = (LeagueCategory)int.Parse(currDescription["league"].ToString());
			// The team back-reference and the leader flag start empty here. Only
			// LoadStaticTeamsData fills them in, which is why cyclists must be loaded before
			// teams.
			cyclistStaticData.TeamStaticDataReference = null;
			cyclistStaticData.IsLeader = false;
			
			// Each of the seven skill cells is passed as a raw string to the
			// CyclistSkillsSetStaticData constructor, which does its own parsing.
			cyclistStaticData.EscapingSkill = new CyclistSkillsSetStaticData(currDescription["skill1"].ToString());
			cyclistStaticData.FollowingEscapeSkill = new CyclistSkillsSetStaticData(currDescription["skill2"].ToString());
			cyclistStaticData.FollowingEscapeWithTeamSkill = new CyclistSkillsSetStaticData(currDescription["skill3"].ToString());
			cyclistStaticData.RegroupingSkill= new CyclistSkillsSetStaticData(currDescription["skill4"].ToString());
			cyclistStaticData.PreparationSkill = new CyclistSkillsSetStaticData(currDescription["skill5"].ToString());
			cyclistStaticData.SharingEffortSkill = new CyclistSkillsSetStaticData(currDescription["skill6"].ToString());
			cyclistStaticData.GivingAllSkill = new CyclistSkillsSetStaticData(currDescription["skill7"].ToString());
			result.Add(cyclistStaticData);
		}
		
		return result;
	}
	
	public static CareerStaticData LoadStaticCareerData()
	{
		// Builds the career tree in four passes, each reading its own sheet. Steps come first,
		// then pages attached to steps by CareerStepId, then competitions attached to pages by
		// PageId, then etapes attached to competitions by CompetitionId. Each pass searches only
		// what earlier passes built, so reordering the passes would leave children with no parent
		// to attach to.
		CareerStaticData result = new CareerStaticData();
		
		List<System.Object> careerStepsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.CAREER_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.CAREER_SPREADSHEET_NAME);
		
		result.CareerSteps = new List<CareerStepStaticData>();
		for(int i = 0; i < careerStepsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = careerStepsResults[i] as Dictionary<string, System.Object>;
			
			CareerStepStaticData currCareerStaticData = new CareerStepStaticData();
			currCareerStaticData.CareerStepId = int.Parse(currDescription["id"].ToString());
			currCareerStaticData.Order = int.Parse(currDescription["order"].ToString());
			// The step is active only when the cell is exactly 1.
			currCareerStaticData.IsActive = (int.Parse(currDescription["active"].ToString()) == 1);
			currCareerStaticData.NameLocalizationId = currDescription["name"].ToString();
			// box_img is optional, and BoxImageName keeps its default when the column is absent.
			// The logo1 and logo2 columns below are required and throw KeyNotFoundException if
			// missing.
			if (currDescription.ContainsKey("box_img"))
			{
				currCareerStaticData.BoxImageName = currDescription["box_img"].ToString();
			}
			currCareerStaticData.Logo1CompetitionId = int.Parse(currDescription["logo1"].ToString());
			currCareerStaticData.Logo2CompetitionId = int.Parse(currDescription["logo2"].ToString());
			// Pages starts as an empty list so that the next pass can add pages to it.
			currCareerStaticData.Pages = new List<CareerStepPageStaticData>();
            result.CareerSteps.Add(currCareerStaticData);
		}
		
		List<System.Object> careerStepsPagesResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.CAREER_STEPS_PAGES_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.CAREER_STEPS_PAGES_SPREADSHEET_NAME);
		
		for(int i = 0; i < careerStepsPagesResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = careerStepsPagesResults[i] as Dictionary<string, System.Object>;
			
			CareerStepPageStaticData careerStepPageStaticData = new CareerStepPageStaticData();
			careerStepPageStaticData.CareerStepId =  int.Parse(currDescription["career_id"].ToString());
			careerStepPageStaticData.PageId = int.Parse(currDescription["id"].ToString());
			careerStepPageStaticData.Variant = int.Parse(currDescription["variant"].ToString());
			careerStepPageStaticData.NameLocalizationId = currDescription["name"].ToString();
			
			careerStepPageStaticData.AllowedRiders = new List<LeagueCategory>();
			// The highest league number present decides the set, and the lower leagues are
			// included with it. "1,3" gives gold, silver and bronze, "2" gives silver and bronze,
			// and a cell without 1, 2 or 3 leaves AllowedRiders empty. Pieces are compared as
			// exact strings, so " 3" with a space does not match.
			string riders = currDescription["allowed_riders"].ToString();
			string[] ridersArray = riders.Split(new char[]{','});
			if(ridersArray.Contains("3"))
			{
				careerStepPageStaticData.AllowedRiders.Add(LeagueCategory.GOLD);
				careerStepPageStaticData.AllowedRiders.Add(LeagueCategory.SILVER);
				careerStepPageStaticData.AllowedRiders.Add(LeagueCategory.BRONZE);
			}
			else if(ridersArray.Contains("2"))
			{
				careerStepPageStaticData.AllowedRiders.Add(LeagueCategory.SILVER);
				careerStepPageStaticData.AllowedRiders.Add(LeagueCategory.BRONZE);
			}
			else if(ridersArray.Contains("1"))
			{
				careerStepPageStaticData.AllowedRiders.Add(LeagueCategory.BRONZE);
			}
			
			
			careerStepPageStaticData.Competitions = new List<CompetitionStaticData>();
			
			// A page whose career_id matches no step is built but attached nowhere, so it does not
			// appear in the result.
			CareerStepStaticData parentCareerStepStaticData = result.CareerSteps.Find(cs => cs.CareerStepId == careerStepPageStaticData.CareerStepId);
			if (parentCareerStepStaticData != null)
			{
				parentCareerStepStaticData.Pages.Add(careerStepPageStaticData);
			}

		}
		
		List<System.Object> competitionItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.COMPETITIONS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.COMPETITIONS_SPREADSHEET_NAME);
		
		for(int i = 0; i < competitionItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = competitionItemsResults[i] as Dictionary<string, System.Object>;
			
			CompetitionStaticData competitionStaticData = new CompetitionStaticData();
			competitionStaticData.CareerStepPageId = int.Parse(currDescription["page_id"].ToString());
			competitionStaticData.CompetitionId = int.Parse(currDescription["id"].ToString());
			competitionStaticData.Variant = int.Parse(currDescription["variant"].ToString());
			competitionStaticData.NameLocalizationId = currDescription["name"].ToString();
			// logo and lo_bu are optional columns, as are image and i_bundle below. An absent
			// column leaves its field at the default value.
			if (currDescription.ContainsKey("logo"))
			{
				competitionStaticData.LogoImageName = currDescription["logo"].ToString();
			}
			if (currDescription.ContainsKey("lo_bu"))
			{
				competitionStaticData.LogoImageAssetBundle = currDescription["lo_bu"].ToString();
			}
			
			// TypeRawValue keeps the sheet integer as read, while Type is chosen by the switch. A
			// value of 1 picks the second rule set; 0 and any other value fall to the default
			// case.
			competitionStaticData.TypeRawValue = int.Parse(currDescription["type"].ToString());
			switch(competitionStaticData.TypeRawValue)
			{
				case 0:
				default:
					competitionStaticData.Type = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
					break;
				case 1:
					competitionStaticData.Type = CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION;
					break;
			}
			competitionStaticData.ParticipatingTeamsIdList = new List<int>();
			// The teams cell is a comma list of team ids. An empty cell splits into one empty
			// piece and int.Parse throws, so each competition row needs at least one team id.
			string teams = currDescription["teams"].ToString();
			string[] teamsArray = teams.Split(new char[]{','});
			for(int j = 0; j < teamsArray.Length; j++)
			{
				competitionStaticData.ParticipatingTeamsIdList.Add(int.Parse(teamsArray[j]));
			}
			// Every competition loaded here allows strategy changes during the stage; no column
			// controls this.
			competitionStaticData.ParticipatingTeamsCanChangeStrategyThroughoutTheStage = true;
			
			competitionStaticData.ParticipatingTeamsBikeUpgradeLevelList = new List<int>();
			// Bike levels are parsed separately from the team ids, and their count is not checked
			// against the team list. Code that pairs the two lists by index depends on the sheet
			// giving them matching lengths.
			string bikesLevel = currDescription["teams_bikes"].ToString();
			string[] bikesLevelArray = bikesLevel.Split(new char[]{','});
			for(int j = 0; j < bikesLevelArray.Length; j++)
			{
				competitionStaticData.ParticipatingTeamsBikeUpgradeLevelList.Add(int.Parse(bikesLevelArray[j]));
			}
			
			competitionStaticData.RecommendedBikeLevel = int.Parse(currDescription["recom_bike"].ToString());
			// recom_team is read as a float in invariant culture and then truncated toward zero,
			// so "72.9" becomes 72.
			competitionStaticData.RecommendedTeamRating = (int)(float.Parse(currDescription["recom_team"].ToString(), CultureInfo.InvariantCulture));
			
			if (currDescription.ContainsKey("image"))
			{
				competitionStaticData.ImageName = currDescription["image"].ToString();
			}

			if (currDescription.ContainsKey("i_bundle"))
			{
				competitionStaticData.ImageBundleName = currDescription["i_bundle"].ToString();
			}
						
			// RestDaysList stays null unless at least one positive value is present. "0" leaves it
			// null, while "5,0,12" gives [5, 12], so readers must handle null rather than an empty
			// list.
			competitionStaticData.RestDaysList = null;
			string daysArray = currDescription["rest_days"].ToString();
			string[] daysStringArray = daysArray.Split(new char[]{','});
			for(int j = 0; j < daysStringArray.Length; j++)
			{
				int restDayValue = int.Parse(daysStringArray[j]);
				if (restDayValue > 0)
				{
					if (competitionStaticData.RestDaysList == null)
					{
						competitionStaticData.RestDaysList = new List<int>();
					}
					competitionStaticData.RestDaysList.Add(restDayValue);
				}
			}
			
			competitionStaticData.MaxReplacementsAllowed = int.Parse(currDescription["replace_max"].ToString());
			
			// Each objective field is a comma list of integers parsed by GetListFromString. A
			// missing column throws KeyNotFoundException, and an empty cell throws
			// FormatException.
			competitionStaticData.ObjectivesStaticData = new CompetitionObjectivesStaticData();
			competitionStaticData.ObjectivesStaticData.RewardSoftCurrency = GetListFromString(currDescription["o_reward_soft"].ToString());
			competitionStaticData.ObjectivesStaticData.RewardHardCurrency = GetListFromString(currDescription["o_reward_hard"].ToString());
			competitionStaticData.ObjectivesStaticData.RewardPlayerExperience = GetListFromString(currDescription["o_reward_xp"].ToString());
			
			competitionStaticData.ObjectivesStaticData.BeTop1Amount = GetListFromString(currDescription["o_top1_amount"].ToString());
			competitionStaticData.ObjectivesStaticData.BeTopX = GetListFromString(currDescription["o_topx"].ToString());
			competitionStaticData.ObjectivesStaticData.BeTopXAmount = GetListFromString(currDescription["o_topx_amount"].ToString());
			competitionStaticData.ObjectivesStaticData.SprintPointsToGather = GetListFromString(currDescription["o_sprint_points"].ToString());
			competitionStaticData.ObjectivesStaticData.MountainPointsToGather = GetListFromString(currDescription["o_mount_points"].ToString());
			
			competitionStaticData.ObjectivesStaticData.BeTopXTimeRanking = GetListFromString(currDescription["o_topx_time"].ToString());
			competitionStaticData.ObjectivesStaticData.DefendTimeRankingJerseyXTimes = GetListFromString(currDescription["o_time_defend"].ToString());
			
			competitionStaticData.ObjectivesStaticData.BeTopXSprintRanking = GetListFromString(currDescription["o_topx_sprint"].ToString());
			competitionStaticData.ObjectivesStaticData.BeTopXSprintRankingAmount = GetListFromString(currDescription["o_topx_sprint_amount"].ToString());
			competitionStaticData.ObjectivesStaticData.DefendSprintRankingJerseyXTimes = GetListFromString(currDescription["o_sprint_defend"].ToString());
			
			competitionStaticData.ObjectivesStaticData.BeTopXMountainRanking = GetListFromString(currDescription["o_topx_mount"].ToString());
			competitionStaticData.ObjectivesStaticData.BeTopXMountainRankingAmount = GetListFromString(currDescription["o_topx_mount_amount"].ToString());
			competitionStaticData.ObjectivesStaticData.DefendMountainRankingJerseyXTimes = GetListFromString(currDescription["o_mount_defend"].ToString());
			
			competitionStaticData.EtapeStaticDataList = new List<EtapeStaticData>();
			
			#region ADD COMPETITION TO CORRECT CONTAINERS
			// Attaches the competition to the first page, searching across all steps, whose PageId
			// equals page_id. If no page matches, the competition does not appear in the result.
			bool competitionCareerStepFound = false;
			for(int j = 0; j < result.CareerSteps.Count; j++)
			{
				CareerStepStaticData currCS = result.CareerSteps[j];
				// The search ignores which step a page belongs to. Page ids must therefore be
				// unique across the whole sheet for a competition to reach the intended page.
				CareerStepPageStaticData parentCareerStepPageStaticData = currCS.Pages.Find(p => p.PageId == competitionStaticData.CareerStepPageId);
				if (parentCareerStepPageStaticData != null)
				{
					parentCareerStepPageStaticData.Competitions.Add(competitionStaticData);
					competitionCareerStepFound = true;
					break;
				}
			}
			#endregion
		}
		
		List<System.Object> etapeItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.ETAPES_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.ETAPES_SPREADSHEET_NAME);
		
		for(int i = 0; i < etapeItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = etapeItemsResults[i] as Dictionary<string, System.Object>;
			
			EtapeStaticData etapeStaticData = new EtapeStaticData();
			etapeStaticData.CompetitionId = int.Parse(currDescription["c_id"].ToString());
            etapeStaticData.EtapeNumber = int.Parse(currDescription["num"].ToString()); // The number within the competition
			etapeStaticData.EtapeId = long.Parse(currDescription["id"].ToString()); // The global id accross all competitions and etapes
			etapeStaticData.NameLocalizationId = currDescription["name"].ToString();
			etapeStaticData.NameLocalizationParam = currDescription["name_p"].ToString();
			etapeStaticData.DayOfTheWeek = int.Parse(currDescription["weekday"].ToString());
			etapeStaticData.DayOfTheMonth = int.Parse(currDescription["day"].ToString());
			etapeStaticData.Month = int.Parse(currDescription["month"].ToString());
			etapeStaticData.Year = int.Parse(currDescription["year"].ToString());
			etapeStaticData.StartCity = currDescription["s_city"].ToString();
			etapeStaticData.EndCity = currDescription["e_city"].ToString();
			// dist is read as an invariant-culture float and truncated, so "152.7" gives 152.
			etapeStaticData.DistanceKM = (int)(float.Parse (currDescription["dist"].ToString(), CultureInfo.InvariantCulture));
			etapeStaticData.Type = (EtapeType)int.Parse(currDescription["mode"].ToString());
			etapeStaticData.BestTimeTrialTime = Helpers.StringToFloat(currDescription["b_tt"].ToString());
			etapeStaticData.WorstTimeTrialTime = Helpers.StringToFloat(currDescription["w_tt"].ToString());
			etapeStaticData.MapFileName = currDescription["map"].ToString();
			etapeStaticData.EnvironmentTypeName = currDescription["env"].ToString();
			etapeStaticData.FinishType = (EtapeFinishType)int.Parse(currDescription["finish"].ToString());
			etapeStaticData.TimeSpaceContinuumCurvatureParam = Helpers.StringToFloat(currDescription["time_s"].ToString());
			etapeStaticData.TimeFakingMultiplicator = Helpers.StringToFloat(currDescription["time_m"].ToString());
			etapeStaticData.TerrainType = (EtapeTerrainType)int.Parse(currDescription["terrain"].ToString());
			etapeStaticData.SubType = (EtapeSubType)int.Parse(currDescription["sub_t"].ToString());
			// The etape is mythical only when the cell is exactly 1.
			etapeStaticData.IsMythical = (int.Parse(currDescription["is_myth"].ToString()) == 1);
			etapeStaticData.Country = currDescription["cntr"].ToString();

            #region ADD ETAPE TO CORRECT CONTAINERS
            // The etape goes to the first competition whose CompetitionId equals c_id, scanning
            // steps and then pages in list order. The inner break leaves the page loop, and the
            // competitionFound check leaves the step loop. An etape with no matching competition
            // is not attached anywhere.
            int parentStepId = 1;
			bool competitionFound = false;
			for(int j = 0; j < result.CareerSteps.Count; j++)
			{
				CareerStepStaticData currCS = result.CareerSteps[j];
				for(int k = 0; k < currCS.Pages.Count; k++)
				{
					CareerStepPageStaticData crCSPage = currCS.Pages[k];
					CompetitionStaticData parentCompetitionStaticData = crCSPage.Competitions.Find(c => c.CompetitionId == etapeStaticData.CompetitionId);
					if (parentCompetitionStaticData != null)
					{
						parentCompetitionStaticData.EtapeStaticDataList.Add(etapeStaticData);
						parentStepId = currCS.CareerStepId;
						competitionFound = true;
						break;
					}
				}
				if (competitionFound)
				{
					break;
				}
			}
			#endregion
		}
		
		return result;
	}
	
	// DataParser internally used methods
	private static List<int> GetListFromString(string values)
	{
		// Splits on commas and parses each piece, so "10,20,30" gives [10, 20, 30]. An empty
		// string or a trailing comma produces an empty piece that makes int.Parse throw
		// FormatException, so every cell read this way needs at least one number.
		List<int> result = new List<int>();
		
		string[] valuesArray = values.Split(new char[]{','});
		for(int i = 0; i < valuesArray.Length; i++)
		{
			int value = int.Parse(valuesArray[i]);
			result.Add(value);
		}
		return result;
	}

	public static void LoadStaticEtapeGatesAndMessages(EtapeStaticData etapeData)
	{
		// Loads the map named by MapFileName from Unity Resources under Data/Maps and passes its
		// text to the overload below. Resources.Load returns null for a missing asset, and the
		// cast followed by .text then throws NullReferenceException.
		LoadStaticEtapeGatesAndMessages(etapeData, ((TextAsset)UnityEngine.Resources.Load("Data/Maps/" + etapeData.MapFileName)).text);
	}
	
	public static void LoadStaticEtapeGatesAndMessages(EtapeStaticData etapeData, string mapFileText)
	{
		// Parses the map XML in one forward pass. A data element supplies the road profile, which
		// becomes altitudes, and the gate row. Each object inside an objectgroup then either adds
		// properties to the gate at its tile or becomes a commentary message. Objects are matched
		// only against gates already parsed, so data must come before objectgroup in the file;
		// otherwise every object becomes a message.
		List<EtapeGateStaticData> parsedGatesList = new List<EtapeGateStaticData>();
		List<EtapeMessageStaticData> parsedMessagesList = new List<EtapeMessageStaticData>();
		StringReader stringReader = new StringReader(mapFileText);
		using (XmlReader xmlReader = XmlReader.Create(stringReader))
		{
			while (xmlReader.Read())
			{
				if (xmlReader.IsStartElement())
				{
					switch(xmlReader.Name)
					{
						case "data":
							{
								xmlReader.Read(); // move to CDATA of encoding element
								StringReader csvReader = new StringReader(xmlReader.Value);
								csvReader.ReadLine(); // Read first line, useless
								// The second CSV line holds one road-hardness code per map column,
								// kept as strings for MapRoadType_TMXMapping to interpret.
								string[] decodedRoadHardnessArrayOrigin = csvReader.ReadLine().Split(new char[] { ',' });
								// Read data, each value 2 times over
								string[] decodedRoadHardnessArray = new string[decodedRoadHardnessArrayOrigin.Length * 2];
								// Each column is repeated so that one map column covers two road
								// positions, and ["a","b"] becomes ["a","a","b","b"]. Gate tile
								// positions below are multiplied by 2 for the same reason.
								for (int i = 0; i < decodedRoadHardnessArray.Length; i++) { decodedRoadHardnessArray[i] = decodedRoadHardnessArrayOrigin[i / 2]; }
								int[] decodedAltitudeArray = new int[decodedRoadHardnessArray.Length];
								int currAltitudeStringIndex = 1;
								int currLastAltitudeValue = 0;
								decodedAltitudeArray[0] = currLastAltitudeValue;

								// Altitude starts at 0, and entry i+1 is the running sum after
								// applying the type of entry i. A light ascent adds 1, a hard
								// ascent adds 2, a light descent subtracts 1, a hard descent
								// subtracts 2, and other types add 0. Entries light, light, hard,
								// hard give altitudes 0, 1, 2, 4. The last entry's type is never
								// applied, because the loop stops one short.
								for (int i = 0; i < decodedRoadHardnessArray.Length - 1; i++)
								{
									string hardness = decodedRoadHardnessArray[i];
									MapRoadType type = MapRoadType_TMXMapping.GetMapRoadType(hardness);
									if (type == MapRoadType.LIGHT_ASC)
									{
										currLastAltitudeValue++;
									}
									else if (type == MapRoadType.HARD_ASC)
									{
										currLastAltitudeValue+=2;
									}
									else if (type == MapRoadType.LIGHT_DESC)
									{
										currLastAltitudeValue--;
									}
									else if (type == MapRoadType.HARD_DESC)
									{
										currLastAltitudeValue-=2;
									}

									decodedAltitudeArray[currAltitudeStringIndex] = currLastAltitudeValue;

									currAltitudeStringIndex++;
								}
								// RawData holds one altitude per doubled road entry, so its length
								// is twice the number of pieces in the hardness line.
								etapeData.RawData = decodedAltitudeArray;
							
							// The third line is the gate row, with one code per map column. The
							// loop stops before the last piece, which the code treats as the empty
							// piece after a trailing comma.
							string[] dataArray = csvReader.ReadLine().Split(new char[] { ',' });
							for (int i = 0; i < dataArray.Length - 1; i++)
							{
								EtapeGateType gateType = EtapeGateType.NONE;
								// Convert.ToInt32 throws on a non-numeric piece. A number not
								// listed in the switch leaves gateType at NONE, so no gate is made
								// for that column.
								int currDataValue = Convert.ToInt32(dataArray[i]);
								switch(currDataValue)
								{
									case 21:
										gateType = EtapeGateType.GATE_TYPE_RESTOCK;
										break;
										
									case 20:
										gateType = EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT;
										break;
									
									case 33:
										gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_HC;
										break;
									case 34:
										gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_1;
										break;
									case 35:
										gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_2;
										break;
									case 36:
										gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_3;
										break;
									case 37:
										gateType = EtapeGateType.GATE_TYPE_MOUNTAIN_4;
										break;
								}
								
								if (gateType != EtapeGateType.NONE)
								{
									EtapeGateStaticData currGateData = new EtapeGateStaticData();
									currGateData.Type = gateType;
									currGateData.TilePosition = i * 2; // x2 because they match the transformed road
									parsedGatesList.Add(currGateData);
								}

								if (i == dataArray.Length - 2) // 1 because we need to remove the last ',' of the Csv
								{
									// FinishLine or Arriv
									EtapeGateStaticData existingGate = parsedGatesList.Find(g => g.TilePosition == i * 2);
									if (existingGate != null)
									{
										existingGate.IsFinishLine = true;
										etapeData.LastGateStaticData = existingGate;
									}
									else
									{
										existingGate = new EtapeGateStaticData();
										existingGate.Type = EtapeGateType.GATE_TYPE_FINISH_LINE;
										existingGate.Name = etapeData.EndCity;
										existingGate.TilePosition = i * 2; // x2 because they match the transformed road
										existingGate.IsFinishLine = true;
										parsedGatesList.Add(existingGate);
										etapeData.LastGateStaticData = existingGate;
									}			
								}
								// The start gate is added after any gate found at column 0, so a
								// gate code in the first column produces two gates at tile 0. When
								// the row has only one real column, the finish gate is created
								// first and the start gate is then added at the same tile.
								if (i == 0) // Depart
								{
									EtapeGateStaticData currGateData = new EtapeGateStaticData();
									currGateData.Type = EtapeGateType.GATE_TYPE_START_LINE;
									currGateData.Name = etapeData.StartCity;
									currGateData.TilePosition = i * 2; // x2 because they match the transformed road
									currGateData.IsFinishLine = false;
									parsedGatesList.Add(currGateData);
								}
							}
							}
							break;
						
						case "objectgroup":
							{
								// Reads until the reader reaches a node named objectgroup again,
								// meaning the group's end tag, or the end of the document. End
								// elements are skipped so that closing object tags are not treated
								// as new objects.
								while(xmlReader.Read() && xmlReader.Name != "objectgroup")
								{
									if (xmlReader.NodeType != XmlNodeType.EndElement)
									{
										if (xmlReader.Name == "object")
										{
											xmlReader.MoveToAttribute("x");
											// The x attribute is parsed with the current culture,
											// divided by 32 and truncated to a map column, then
											// doubled into a road position. x = 100 gives 3.125,
											// which truncates to 3, so tile 6.
											int elementTilePosition = (int)(Convert.ToDecimal(xmlReader.Value) / 32) * 2 ; // /32 => position relaive to tile then x2 because they match the transformed road

											bool foundExistingGate = false;
											// Every gate in the list is compared, and for each
											// gate at this tile the properties are read into that
											// gate.
											foreach(EtapeGateStaticData currGate in parsedGatesList)
											{
												if (currGate.TilePosition == elementTilePosition)
												{
													foundExistingGate = true;
													// Parse extra data on gate
													xmlReader.ReadToFollowing("properties");
													// The loop ends on the closing properties tag, whose
													// Name is also "properties". Only name, summitlength
													// and summitpercent are copied; other property names
													// are ignored.
													while(xmlReader.Read() && xmlReader.Name != "properties")
													{
														if (xmlReader.Name == "property")
														{
															xmlReader.MoveToAttribute("name");
															switch (xmlReader.Value)
															{
																case "name":
																	xmlReader.MoveToAttribute("value");
																	currGate.Name = xmlReader.Value;
																	break;
																case "summitlength":
																	xmlReader.MoveToAttribute("value");
																	// Commas are turned into dots before StringToFloat,
																	// so "7,5" and "7.5" give the same value.
																	currGate.SummitLength = Helpers.StringToFloat(xmlReader.Value.Replace(",", "."));
																	break;
																case "summitpercent":
																	xmlReader.MoveToAttribute("value");
																	currGate.SummitPercentage = Helpers.StringToFloat(xmlReader.Value.Replace(",", "."));
																	break;
															}
														}
													}
												}
											}
											// An object with no gate at its tile becomes a
											// commentary message that keeps the tile, its name and
											// its speech localization tag.
											if (!foundExistingGate)
											{
												EtapeMessageStaticData currCommentaryData = new EtapeMessageStaticData();
												currCommentaryData.TilePosition = elementTilePosition;
												xmlReader.ReadToFollowing("properties");
												while(xmlReader.Read() && xmlReader.Name != "properties")
												{
													if (xmlReader.Name == "property")
													{
														xmlReader.MoveToAttribute("name");
														switch (xmlReader.Value)
														{
															case "name":
																xmlReader.MoveToAttribute("value");
																currCommentaryData.Name = xmlReader.Value;
																break;
															case "speech":
																xmlReader.MoveToAttribute("value");
																currCommentaryData.LocalizationTag = xmlReader.Value;
																break;
														}
													}
												}
												parsedMessagesList.Add(currCommentaryData);
											}
										}
									}
								}
							}
							break;
					}
				}
			}
			xmlReader.Close();
		}
		
		// Gates are stored in the order they were added, which follows the column scan, with any
		// extra finish gate appended at the last column. Messages keep their document order.
		etapeData.EtapeGatesStaticData = parsedGatesList.ToArray();
		etapeData.EtapeMessagesStaticData = parsedMessagesList.ToArray();
		
		// Only gates receive a back-reference to their etape; messages do not.
		foreach(EtapeGateStaticData currEtapeGateStaticData in parsedGatesList)
		{
			currEtapeGateStaticData.EtapeStaticDataReference = etapeData;
		}
	}
	
	
	
	public static List<string> LoadStaticAvailableEnvironmentsNames()
	{
		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.ENVIRONMENTS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.ENVIRONMENTS_SPREADSHEET_NAME);
		
		List<string> result = new List<string>();
		
		for(int i = 0; i < abilityItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;
			
			// An environment is listed only when its done cell is exactly "1". "0", "true" or an
			// empty cell leaves it out.
			if (currDescription["done"].ToString() == "1")
			{
				result.Add(currDescription["environment_name"].ToString());
			}
		}
		
		return result;
	}
	
	
	public static List<MultiplayerPlayerStaticData> LoadStaticTournamentsFakePlayersData()
	{
		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.MULTIPLAYER_FAKE_PLAYERS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.MULTIPLAYER_FAKE_PLAYERS_SPREADSHEET_NAME);
		
		List<MultiplayerPlayerStaticData> result = new List<MultiplayerPlayerStaticData>();
		
		for(int i = 0; i < abilityItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;
			
			// Only the id, name and cyclist ids come from the sheet. Every fake player gets
			// training level 0 for all five cyclists and upgrade level 1 for all five bike parts.
			MultiplayerPlayerStaticData fakePlayerStaticData = new MultiplayerPlayerStaticData();
			fakePlayerStaticData.Id = int.Parse(currDescription["id"].ToString());
			fakePlayerStaticData.Name = currDescription["name"].ToString();
			fakePlayerStaticData.Cyclist1Id = int.Parse(currDescription["c1_id"].ToString());
			fakePlayerStaticData.Cyclist2Id = int.Parse(currDescription["c2_id"].ToString());
			fakePlayerStaticData.Cyclist3Id = int.Parse(currDescription["c3_id"].ToString());
			fakePlayerStaticData.Cyclist4Id = int.Parse(currDescription["c4_id"].ToString());
			fakePlayerStaticData.Cyclist5Id = int.Parse(currDescription["c5_id"].ToString());
			fakePlayerStaticData.Cyclist1TrainingLevel = 0;
			fakePlayerStaticData.Cyclist2TrainingLevel = 0;
			fakePlayerStaticData.Cyclist3TrainingLevel = 0;
			fakePlayerStaticData.Cyclist4TrainingLevel = 0;
			fakePlayerStaticData.Cyclist5TrainingLevel = 0;
			fakePlayerStaticData.BikePart1UpgradeLevel = 1;
			fakePlayerStaticData.BikePart2UpgradeLevel = 1;
			fakePlayerStaticData.BikePart3UpgradeLevel = 1;
			fakePlayerStaticData.BikePart4UpgradeLevel = 1;
			fakePlayerStaticData.BikePart5UpgradeLevel = 1;
			
			result.Add(fakePlayerStaticData);
		}
		
		return result;
	}

    public static List<MultiEventStaticData> LoadEventsStaticData(string spreadsheetName)
    {
        // Unlike the other loaders, this one takes the sheet name as a parameter, so one parser
        // serves any event sheet with these columns.
        List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(spreadsheetName);
        DownloadedSpreadsheetData.RemoveSpreadsheet(spreadsheetName);

        List<MultiEventStaticData> result = new List<MultiEventStaticData>();

        for (int i = 0; i < abilityItemsResults.Count; i++)
        {
            Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;

            MultiEventStaticData eventStaticData = new MultiEventStaticData();
            eventStaticData.EventID = currDescription["event_id"].ToString();
            // type and short_name are optional columns. A missing type gives the same default
            // competition type the career loader uses for raw type 0, and a missing short_name
            // gives "ID_MULTIPLAYER". A present type is cast directly with no switch, so an
            // unmapped integer stays an unnamed enum value.
            eventStaticData.Type = currDescription.ContainsKey("type") ? (CompetitionType)int.Parse(currDescription["type"].ToString()) : CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
            // Convert.ToDateTime parses with the current thread culture, so the date cells must be
            // in a format that culture accepts.
            eventStaticData.StartTime = Convert.ToDateTime(currDescription["date_begin"].ToString());
            eventStaticData.EndTime = Convert.ToDateTime(currDescription["date_end"].ToString());
            eventStaticData.EventName = currDescription["event_name"].ToString();
            eventStaticData.EventNameShort = currDescription.ContainsKey("short_name") ? currDescription["short_name"].ToString() : "ID_MULTIPLAYER";
            eventStaticData.LeftStageEtapeId = long.Parse(currDescription["stage1_etapeId"].ToString());
            eventStaticData.LeftStageImage = currDescription["stage1_image"].ToString();
            eventStaticData.MaxLeftStageParticipations = int.Parse(currDescription["stage1_max_participations"].ToString());
            eventStaticData.RightStageEtapeId = long.Parse(currDescription["stage2_etapeId"].ToString());
            eventStaticData.RightStageImage = currDescription["stage2_image"].ToString();
            eventStaticData.MaxRightStageParticipations = int.Parse(currDescription["stage2_max_participations"].ToString());

            // Each reward table has exactly three tiers. The loop fills index j - 1 for j = 1 to 3
            // and reads columns such as "p2_req" or "yellow_tier2_start_pos" when j is 2.
            eventStaticData.ParticipationRewards = new ParticipationReward[3];
            eventStaticData.YellowJerseyRewards = new PrizeReward[3];
            eventStaticData.GreenJerseyRewards = new PrizeReward[3];
            eventStaticData.PolkaDotJerseyRewards = new PrizeReward[3];

            for (int j = 1; j < 4; j++)
            {
                int requiredPoints = int.Parse(currDescription["p" + j + "_req"].ToString());
                ItemsCollection reward = new ItemsCollection();
                // Each participation tier holds one item: the type name from p{j}_reward_type with
                // the amount from p{j}_reward. uint.Parse throws OverflowException for a negative
                // amount.
                reward.Add(currDescription["p" + j + "_reward_type"].ToString(), uint.Parse(currDescription["p" + j + "_reward"].ToString()));
                eventStaticData.ParticipationRewards[j - 1] = new ParticipationReward(requiredPoints, reward);

                int startPosition = int.Parse(currDescription["yellow_tier" + j + "_start_pos"].ToString());
                int endPosition = int.Parse(currDescription["yellow_tier" + j + "_end_pos"].ToString());
                reward = new ItemsCollection();
                reward.Add(currDescription["yellow_tier" + j + "_reward_type"].ToString(), uint.Parse(currDescription["yellow_tier" + j + "_reward"].ToString()));
                // A second item is added only when the win-chance type column exists. The matching
                // amount column must then exist as well, or the indexer throws.
                if (currDescription.ContainsKey("yellow_tier" + j + "_reward_c_win_chance_type"))
                {
                    reward.Add(currDescription["yellow_tier" + j + "_reward_c_win_chance_type"].ToString(), uint.Parse(currDescription["yellow_tier" + j + "_reward_c_win_chance"].ToString()));
                }
                // PrizeReward takes the end position before the start position; keep that argument
                // order when adding tiers.
                eventStaticData.YellowJerseyRewards[j - 1] = new PrizeReward(endPosition, startPosition, reward);

                startPosition = int.Parse(currDescription["green_tier" + j + "_start_pos"].ToString());
                endPosition = int.Parse(currDescription["green_tier" + j + "_end_pos"].ToString());
                reward = new ItemsCollection();
                reward.Add(currDescription["green_tier" + j + "_reward_type"].ToString(), uint.Parse(currDescription["green_tier" + j + "_reward"].ToString()));
                if (currDescription.ContainsKey("green_tier" + j + "_reward_c_win_chance_type"))
                {
                    reward.Add(currDescription["green_tier" + j + "_reward_c_win_chance_type"].ToString(), uint.Parse(currDescription["green_tier" + j + "_reward_c_win_chance"].ToString()));
                }
                eventStaticData.GreenJerseyRewards[j - 1] = new PrizeReward(endPosition, startPosition, reward);

                startPosition = int.Parse(currDescription["polka_tier" + j + "_start_pos"].ToString());
                endPosition = int.Parse(currDescription["polka_tier" + j + "_end_pos"].ToString());
                reward = new ItemsCollection();
                reward.Add(currDescription["polka_tier" + j + "_reward_type"].ToString(), uint.Parse(currDescription["polka_tier" + j + "_reward"].ToString()));
                if (currDescription.ContainsKey("polka_tier" + j + "_reward_c_win_chance_type"))
                {
                    reward.Add(currDescription["polka_tier" + j + "_reward_c_win_chance_type"].ToString(), uint.Parse(currDescription["polka_tier" + j + "_reward_c_win_chance"].ToString()));
                }
                eventStaticData.PolkaDotJerseyRewards[j - 1] = new PrizeReward(endPosition, startPosition, reward);
            }

            result.Add(eventStaticData);
        }

        return result;
    }

	public static List<DailyChallengeStaticData> LoadDailyChallengesStaticData()
	{
		List<System.Object> abilityItemsResults = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.DAILY_CHALLENGES_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.DAILY_CHALLENGES_SPREADSHEET_NAME);

		List<DailyChallengeStaticData> result = new List<DailyChallengeStaticData>();

		for (int i = 0; i < abilityItemsResults.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = abilityItemsResults[i] as Dictionary<string, System.Object>;

			DailyChallengeStaticData challengeStaticData = new DailyChallengeStaticData();
			challengeStaticData.ChallengeID = currDescription["id"].ToString();
			challengeStaticData.StartTime = Convert.ToDateTime(currDescription["date_begin"].ToString());
			challengeStaticData.EndTime = Convert.ToDateTime(currDescription["date_end"].ToString());
			challengeStaticData.ChallengeName = currDescription["event_name"].ToString();
            challengeStaticData.EtapeId = long.Parse(currDescription["etape_id"].ToString());
			challengeStaticData.OpponentCount = int.Parse(currDescription["opponent_teams"].ToString());

			// The comparisons below use string.Equals, which is ordinal and case-sensitive, so
			// "Escape" falls through to FOCUS_ON_POINTS.
			string opStrategy = currDescription["opponents_strat"].ToString();
			// Any strategy other than final_sprint or escape becomes FOCUS_ON_POINTS.
			challengeStaticData.OpponentStrategy = opStrategy.Equals("final_sprint") ? CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT : opStrategy.Equals("escape") ? CyclistAIObjectiveType.WIN_BY_ESCAPE : CyclistAIObjectiveType.FOCUS_ON_POINTS;

			// The jersey value is also matched case-sensitively, so "Sprint" gives the
			// time-ranking jersey.
			string jrType = currDescription["jersey"].ToString();
			// Any jersey value other than sprint, mountain or team becomes the time-ranking jersey.
			challengeStaticData.JerseyType = jrType.Equals("sprint") ? JerseyType.SPRINT_RANKING_JERSEY : jrType.Equals("mountain") ? JerseyType.MOUNTAIN_RANKING_JERSEY : jrType.Equals("team") ? JerseyType.TEAM_JERSEY : JerseyType.TIME_RANKING_JERSEY;

			challengeStaticData.ParticipationPlaypassCost = int.Parse(currDescription["playpass_cost"].ToString());
			challengeStaticData.MaxParticipations = int.Parse(currDescription["max_participations"].ToString());
			
			challengeStaticData.ParticipationRewards = new ParticipationReward[3];
			challengeStaticData.Rewards = new PrizeReward[3];

			// Uses the same three-tier layout as the event loader, but with a single prize table
			// read from tier{j}_start_pos, tier{j}_end_pos, tier{j}_reward_type and
			// tier{j}_reward, and with no optional second item.
			for (int j = 1; j < 4; j++)
			{
				int requiredPoints = int.Parse(currDescription["p" + j + "_req"].ToString());
				ItemsCollection reward = new ItemsCollection();
				reward.Add(currDescription["p" + j + "_reward_type"].ToString(), uint.Parse(currDescription["p" + j + "_reward"].ToString()));
				challengeStaticData.ParticipationRewards[j - 1] = new ParticipationReward(requiredPoints, reward);

				int startPosition = int.Parse(currDescription["tier" + j + "_start_pos"].ToString());
				int endPosition = int.Parse(currDescription["tier" + j + "_end_pos"].ToString());
				reward = new ItemsCollection();
				reward.Add(currDescription["tier" + j + "_reward_type"].ToString(), uint.Parse(currDescription["tier" + j + "_reward"].ToString()));
				challengeStaticData.Rewards[j - 1] = new PrizeReward(endPosition, startPosition, reward);
			}
			result.Add(challengeStaticData);
		}
		return result;
	}

	public static List<CyclistAIObjectiveStaticData> LoadCyclistAIObjectiveStaticDataList()
	{
		List<CyclistAIObjectiveStaticData> result = new List<CyclistAIObjectiveStaticData>();
		
		// Tries every value of CyclistAIObjectiveType. Its base file name gets four suffixes, and
		// the objective is kept only if all four networks load.
		foreach (CyclistAIObjectiveType currVal in Enum.GetValues(typeof(CyclistAIObjectiveType)))
		{
			string pelotonBeginningFileName = CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFileName(currVal) + "_begining_peloton";
			string escapeBeginningFileName = CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFileName(currVal) + "_begining_echapee";
			string pelotonEndingFileName = CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFileName(currVal) + "_ending_peloton";
			string escapeEndingFileName = CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFileName(currVal) + "_ending_echapee";
			
			// Each network is removed from DownloadedEncogData immediately after loading, even
			// when another of the four is null. The networks of a skipped objective are therefore
			// removed as well.
			BasicNetworkContainer pelotonBeginningNetworkContainer = DownloadedEncogData.LoadNeuralNetwork(pelotonBeginningFileName);
			DownloadedEncogData.RemoveNeuralNetwork(pelotonBeginningFileName);
			
			BasicNetworkContainer escapeBeginningNetworkContainer = DownloadedEncogData.LoadNeuralNetwork(escapeBeginningFileName);
			DownloadedEncogData.RemoveNeuralNetwork(escapeBeginningFileName);
			
			BasicNetworkContainer pelotonEndingNetworkContainer = DownloadedEncogData.LoadNeuralNetwork(pelotonEndingFileName);
			DownloadedEncogData.RemoveNeuralNetwork(pelotonEndingFileName);
			
			BasicNetworkContainer escapeEndingNetworkContainer = DownloadedEncogData.LoadNeuralNetwork(escapeEndingFileName);
			DownloadedEncogData.RemoveNeuralNetwork(escapeEndingFileName);
			
			if (pelotonBeginningNetworkContainer != null &&
				escapeBeginningNetworkContainer != null && 
				pelotonEndingNetworkContainer != null && 
				escapeEndingNetworkContainer != null)
			{
				// The second argument is fixed at 0. AIManager.CreatePreConditions runs on the new
				// object before it is added, so every objective in the result has been through it.
				CyclistAIObjectiveStaticData currResult = new CyclistAIObjectiveStaticData(currVal, 0, 
				                                                                           pelotonBeginningNetworkContainer, 
				                                                                           escapeBeginningNetworkContainer,
				                                                                           pelotonEndingNetworkContainer,
				                                                                           escapeEndingNetworkContainer);
				AIManager.CreatePreConditions(currResult);
				result.Add(currResult);
			}
		}

		return result;
	}
	
	public static LevelStaticData LoadLevelStaticData()
	{
		List<System.Object> levelDescriptions = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.LEVELS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.LEVELS_SPREADSHEET_NAME);
		
		// The rows are passed unparsed to the LevelStaticData constructor, which interprets the
		// columns itself.
		LevelStaticData result = new LevelStaticData(levelDescriptions);
		
		return result;
	}

	public static List<BelviniaLeagueLevelUpReward> LoadLeagueLevelUpRewardsList()
	{
		List<System.Object> rewardsDescriptions = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.LEAGUES_LEVEL_UP_REWARDS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.LEAGUES_LEVEL_UP_REWARDS_SPREADSHEET_NAME);

		List<BelviniaLeagueLevelUpReward> result = new List<BelviniaLeagueLevelUpReward>();

		for(int i = 0; i < rewardsDescriptions.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = rewardsDescriptions[i] as Dictionary<string, System.Object>;
			// The league cell is passed as a string rather than cast to LeagueCategory as in other
			// loaders. The two reward cells must be integers.
			BelviniaLeagueLevelUpReward rewardsList = new BelviniaLeagueLevelUpReward(
			                                                                          currDescription["league"].ToString(),
			                                                                          int.Parse(currDescription["soft_reward"].ToString()),
			                                                                          int.Parse(currDescription["hard_reward"].ToString()));
			result.Add(rewardsList);
		}

		return result;
	}

	public static List<string> LoadFlagsStaticDataList()
	{
		List<System.Object> flagsDescriptions = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.FLAGS_NAMES_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.FLAGS_NAMES_SPREADSHEET_NAME);
		
		List<string> result = new List<string>();
		
		for(int i = 0; i < flagsDescriptions.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = flagsDescriptions[i] as Dictionary<string, System.Object>;
			// Produces one flag string per row, in sheet order.
			result.Add(currDescription["flag"].ToString());
		}

		return result;
	}

	public static Dictionary<MoraleInfluenceType, int> LoadMoraleInfluencesStaticDataDictionary()
	{
		List<System.Object> moraleInfluencesArray = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.MORALE_INFLUENCES_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.MORALE_INFLUENCES_SPREADSHEET_NAME);
		
		Dictionary<MoraleInfluenceType, int> result = new Dictionary<MoraleInfluenceType, int>();
		
		for(int i = 0; i < moraleInfluencesArray.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = moraleInfluencesArray[i] as Dictionary<string, System.Object>;
			// Dictionary.Add throws ArgumentException when two rows share an influence_id, so each
			// influence may appear only once.
			result.Add((MoraleInfluenceType)(int.Parse(currDescription["influence_id"].ToString())), 
			           int.Parse(currDescription["influence_value"].ToString()));
		}
		return result;
	}
	
	public static Dictionary<MoraleItemType, int> LoadMoraleItemsCostStaticDataDictionary()
	{
		List<System.Object> moraleItemsCostArray = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.MORALE_ITEMS_COST_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.MORALE_ITEMS_COST_SPREADSHEET_NAME);
		
		Dictionary<MoraleItemType, int> result = new Dictionary<MoraleItemType, int>();
		
		for(int i = 0; i < moraleItemsCostArray.Count; i++)
		{
            // type is reset to PRESS_CONFERENCE for each row, and an influence outside the three
            // handled cases keeps that value. A second row mapping to an item type already in the
            // dictionary makes Dictionary.Add throw ArgumentException.
            MoraleItemType type = MoraleItemType.PRESS_CONFERENCE;
			Dictionary<string, System.Object> currDescription = moraleItemsCostArray[i] as Dictionary<string, System.Object>;
			MoraleInfluenceType influence = (MoraleInfluenceType)(int.Parse(currDescription["influence_id"].ToString()));
			switch (influence)
			{
				case MoraleInfluenceType.PRESS_CONFERENCE:
					type = MoraleItemType.PRESS_CONFERENCE;
					break;
				
				case MoraleInfluenceType.SPA:
					type = MoraleItemType.SPA;
					break;
				
				case MoraleInfluenceType.SPONSOR:
					type = MoraleItemType.SPONSOR;
					break;
			}
			result.Add(type, int.Parse(currDescription["item_cost"].ToString()));
		}
		return result;
	}
	
	public static Dictionary<LeagueCategory, int> LoadMoraleMaxValueStaticDataDictionary()
	{
		List<System.Object> moraleMaxArray = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.MORALE_MAX_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.MORALE_MAX_SPREADSHEET_NAME);
		
		Dictionary<LeagueCategory, int> result = new Dictionary<LeagueCategory, int>();
		
		for(int i = 0; i < moraleMaxArray.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = moraleMaxArray[i] as Dictionary<string, System.Object>;
			// Keyed by league, so a repeated league makes Add throw ArgumentException.
			result.Add((LeagueCategory)(int.Parse(currDescription["league"].ToString())), 
			           int.Parse(currDescription["max"].ToString()));
		}
		return result;
	}

	public static void ResetAllSavedData()
	{
		// Deletes each name that ES2.GetFiles returns for an empty path. Unlike DeleteData, it
		// needs no key or profile id from the caller.
		string[] files = ES2.GetFiles(string.Empty);
		foreach(string currFile in files)
		{
			ES2.Delete(currFile);
		}
	}

	public static List<TicketsStaticData> LoadTicketsStaticData()
	{
		List<System.Object> ticketsResult = DownloadedSpreadsheetData.LoadSpreadsheet(SaveHelper.TICKETS_SPREADSHEET_NAME);
		DownloadedSpreadsheetData.RemoveSpreadsheet(SaveHelper.TICKETS_SPREADSHEET_NAME);
		
		List<TicketsStaticData> result = new List<TicketsStaticData>();
		
		for(int i = 0; i < ticketsResult.Count; i++)
		{
			Dictionary<string, System.Object> currDescription = ticketsResult[i] as Dictionary<string, System.Object>;
			
			TicketsStaticData plpTicket = new TicketsStaticData();
			// Only the exact name "playpass" gives a playpass ticket; any other name is treated as
			// a tour ticket.
			plpTicket.TicketType = currDescription["name"].ToString() == "playpass" ? TicketType.PlayPass : TicketType.TourTicket;
			// MaxTickets and MinutesToRefill are ints, while RefillPrice is a uint, so a negative
			// price cell makes uint.Parse throw OverflowException.
			plpTicket.MaxTickets = int.Parse(currDescription["max_num"].ToString());
			plpTicket.MinutesToRefill = int.Parse(currDescription["refill_time"].ToString());
			plpTicket.RefillPrice = uint.Parse(currDescription["refill_price"].ToString());
			
			result.Add(plpTicket);
		}
		
		return result;
	}
	#endregion
}
