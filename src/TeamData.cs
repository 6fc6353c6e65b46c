/*
 * Runtime team with five CyclistData. Name, nationality and jersey come from player state, static
 * data or multiplayer opponent values. The constructor stores the flags and the static reference,
 * resolves a forced opponent jersey, then calls Reset, which rebuilds the cyclists through
 * InitIfNeeded. LoadFromJson restores the flags and the static data by id and lets each
 * CyclistData load its own part. GetValue caches its rating until ResetCache runs, and an
 * overridden value bypasses the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeamData
{
	#region Properties
	public bool					IsPlayerTeam;

	public bool					IsMultiplayer;

	public TeamStaticData		StaticData;

	public List<CyclistData>	Cyclists = new List<CyclistData>();

	/// <summary>
	/// The player name wins, then the static name; without static data the opponent name is
	/// returned whether or not the team is multiplayer.
	/// </summary>
	public string				Name
	{
		get {
			if(IsPlayerTeam)
			{
				return GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamName;
			}
			else if(StaticData != null)
			{
				return StaticData.Name;
			}
			else if(IsMultiplayer)
			{
				return MultiplayerOpponentName;
			}
			else
			{
				return MultiplayerOpponentName;
			}
		}
	}

	/// <summary>
	/// Unlike Name, the multiplayer check comes before static data here; when none of the three
	/// applies, FRANCE is returned.
	/// </summary>
	public string				Nationality
	{
		get
		{		if(IsPlayerTeam)
			{
				return GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality;
			}
			else if(IsMultiplayer)
			{
				return MultiplayerOpponentTeamNationality;
			}
			else 			if(StaticData != null)
			{
				return StaticData.Nationality;
			}
			else
			{
				return "FRANCE";
			}
		}
	}

	/// <summary>
	/// Same order as Nationality; returns null for a non-player, non-multiplayer team without
	/// static data.
	/// </summary>
	public JerseyStaticData		Jersey
	{
		get
		{
			if(IsPlayerTeam)
				return GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey;
			else if(IsMultiplayer)
				return MultiplayerOpponentTeamJersey;
			else if(StaticData != null)
				return StaticData.JerseyStaticDataReference;
			else
				return null;
		}
	}

	public string				MultiplayerOpponentName = "Error";

	public string				MultiplayerOpponentTeamNationality = "FRANCE";
	#endregion




	public TeamData(TeamStaticData data, bool isPlayerTeam, bool isMultiplayerTeam, int[] cyclistIds = null, int _multiForcedJerseyId = -1)
	{
		StaticData				= data;

		IsPlayerTeam			= isPlayerTeam;

		IsMultiplayer			= isMultiplayerTeam;

		multiForcedJerseyId		= _multiForcedJerseyId;

		// Only multiplayer teams with a positive id get a jersey here. A multiplayer team left at
		// null makes Jersey return null rather than the static jersey.
		MultiplayerOpponentTeamJersey 	= IsMultiplayer && multiForcedJerseyId > 0 ? GameDataManager.Instance.JerseysStaticDataList.Find( j => j.JerseyDataId == multiForcedJerseyId) : null;

		// Must follow the assignments above, since InitIfNeeded picks its cyclist source from
		// StaticData and IsPlayerTeam.
		Reset(cyclistIds); //Makes sense to call it here as refs are set up
	}



	public string SaveToJson()
	{
		Hashtable hash = new Hashtable();

		if(IsPlayerTeam)
			hash["IsPlayer"] = IsPlayerTeam.ToString();
		if(IsMultiplayer)
			hash["IsMulti"] = IsMultiplayer.ToString();
		if(StaticData != null)
			hash["Data"] = StaticData.TeamId.ToString();

		// Always writes C_0 to C_4, with null for slots beyond Cyclists.Count, so LoadFromJson's
		// key loop sees five keys.
		for (int i = 0; i < 5; ++i)
		{
			string key = "C_" + i;
			if (i < Cyclists.Count)
				hash[key] = Cyclists[i].SaveToJson();
			else
				hash[key] = null;
		}

		// Error is the Reset default and marks an unset name, so it is not saved.
		if( MultiplayerOpponentName != "Error") hash["MultiName"] = MultiplayerOpponentName.ToString();

		//Adding Player Nationality if existent
		if( GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality != null && GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality != string.Empty)
			hash["MultiNationality"] = GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality;

		if( MultiplayerOpponentTeamJersey != null) hash["MultiJersey"] = MultiplayerOpponentTeamJersey.JerseyDataId.ToString();

		return MiniJSON.JsonEncode(hash);
	}

	public void LoadFromJson(string json, int forcedJerseyId = -1)
	{
		// A null json skips parsing but still runs the forced-jersey fallback at the end.
		if (json != null)
		{
			Hashtable hash = (Hashtable) MiniJSON.JsonDecode(json);
			if (hash == null)
				return;

			if(hash.ContainsKey("IsPlayer"))
				IsPlayerTeam = Boolean.Parse( (string) hash["IsPlayer"] );
			else
				IsPlayerTeam = false;

			if(hash.ContainsKey("IsMulti"))
				IsMultiplayer = Boolean.Parse( (string) hash["IsMulti"] );
			else
				IsMultiplayer = false;

			int idOfStaticData = 0;
			if(hash.ContainsKey("Data"))
				idOfStaticData = Int32.Parse( (string) hash["Data"] );

			if(IsPlayerTeam == false)
			{
				List<TeamStaticData> data = GameDataManager.Instance.TeamsStaticDataList;
				// Data is treated as a 1-based position in TeamsStaticDataList, not searched by
				// TeamId: id 3 reads element 2, and 0 or an id past the end gives null.
				StaticData = idOfStaticData > 0 && idOfStaticData <= data.Count ? data[idOfStaticData - 1] : null;
			}
			else
			{
				StaticData = null;
			}

			// Reads consecutive C_ keys until one is missing and grows Cyclists with empty
			// CyclistData as needed; entries beyond the saved count are kept.
			for (int i = 0; hash.ContainsKey("C_" + i); ++i)
			{
				while (Cyclists.Count <= i)
					Cyclists.Add(new CyclistData(null, this));

				Cyclists[i].LoadFromJson( (string) hash["C_" + i]);
			}


			//Multiplayer Opponent
			if(hash.ContainsKey("MultiName"))
				MultiplayerOpponentName = (string) hash["MultiName"];
			else
				MultiplayerOpponentName = "Error";

			//Multiplayer Opponent Nationality
			if(hash.ContainsKey("MultiNationality"))
				MultiplayerOpponentTeamNationality = (string) hash["MultiNationality"];
			else
				MultiplayerOpponentTeamNationality = null;

			//Multiplayer Opponent Jersey
			if(hash.ContainsKey("MultiJersey"))
				MultiplayerOpponentTeamJersey = GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == Int32.Parse( (string) hash["MultiJersey"]));
		}

		// A negative argument falls back to the id given to the constructor. The forced jersey
		// applies only to multiplayer teams whose jersey is still null after any saved
		// MultiJersey.
		if(forcedJerseyId < 0)
		{
			forcedJerseyId = multiForcedJerseyId;
		}

		if(MultiplayerOpponentTeamJersey == null)
		{
			MultiplayerOpponentTeamJersey 	= IsMultiplayer && forcedJerseyId > 0 ? GameDataManager.Instance.JerseysStaticDataList.Find( j => j.JerseyDataId == forcedJerseyId) : null;
		}
	}

	/// <summary>
	/// Restores the opponent defaults, clears both overrides and rebuilds the five cyclists;
	/// teamValueCache is left untouched, and only ResetCache clears it.
	/// </summary>
	public void Reset(int[] cyclistIds = null)
	{
		MultiplayerOpponentName					= "Error";
		MultiplayerOpponentTeamNationality		= "FRANCE";
		overridenOpponentTeamValue				= -1;
		overridenOpponentBikeLevels				= null;
		InitIfNeeded(cyclistIds);
	}

	/**
	 * Initializes the cyclists for the team
	 */
	private void InitIfNeeded(int[] cyclistIds = null)
	{
		// Sources in priority order: the static roster, then the given ids (unknown ids are logged
		// and skipped), then the player's bought cyclists sorted by LeagueLevel descending, so the
		// highest leagues come first.
		List<CyclistStaticData> staticDataCyclists = new List<CyclistStaticData>();

		//If we should create a normal team, not with given ids, this means we should have a static data container reference
		if(StaticData != null)
		{
			staticDataCyclists = StaticData.CyclistsStaticDataReferencesList;
		}
		//If we have given id's, we should use them...
		else if(cyclistIds != null)
		{
			Helpers.AssertError( cyclistIds.Length == 5, "TeamData::InitIfNeeded error - wrong lenght of cyclistIds array!");

			for(int i = 0; i < cyclistIds.Length; ++i)
			{
				CyclistStaticData cyclistData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistIds[i]);

				if(cyclistData != null)
				{
					staticDataCyclists.Add(cyclistData);
				}
				else
				{
					Debug.LogError("Cyclist with ID " + cyclistIds[i] + " dosnt exist!");
				}
			}
		}
		//Player - best league from all cyclists...
		else if(IsPlayerTeam)
		{
			Helpers.AssertError(Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Count >= 5, "TeamData::InitIfNeeded error - wrong count of bought cyclists: " + Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Count);

			staticDataCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => Singleton<FenvaLin.Player.PlayerInventory>.Instance.BoughtCyclistsIds.Contains(c.CyclistId)).OrderByDescending(c => c.LeagueLevel).ToList();
		}

		Helpers.AssertError(staticDataCyclists.Count >= 5, "TeamData::InitIfNeeded - not enough cyclists! - " + staticDataCyclists.Count);

		// Pads from the global static list at the same indices: with three cyclists found, entries
		// 3 and 4 of CyclistsStaticDataList are added.
		for(int j = staticDataCyclists.Count; j < 5; ++j)
		{
			//This is first fallback - put additional cyclists from the full list
			staticDataCyclists.Add(GameDataManager.Instance.CyclistsStaticDataList[j]);
		}

		Helpers.AssertError(staticDataCyclists.Count >= 5, "TeamData::InitIfNeeded - wrong amount of cyclist for the team, IsPlayerTeam: " + IsPlayerTeam + ", IsMultiplayer:" + IsMultiplayer);

		Cyclists.Clear();
		// Exactly five CyclistData are created; sources with more than five contribute only their
		// first five.
		for(int i = 0; i < 5; ++i)
		{
			Cyclists.Add(new CyclistData(staticDataCyclists[i], this));
		}
	}

	/// <summary>
	/// Only static data, the flags and up to five cyclist ids carry over. Slots without a cyclist
	/// get id 0, and the ids are ignored when StaticData is set. Opponent name, nationality, jersey
	/// and overrides come back at their defaults.
	/// </summary>
	public TeamData Clone()
	{
		int[] cyclistIds = null;
		if (Cyclists != null && Cyclists.Count > 0)
		{
			cyclistIds = new int[5];
			for (int i = 0; i < cyclistIds.Length && i < Cyclists.Count; ++i)
			{
				cyclistIds[i] = Cyclists[i].StaticData.CyclistId;
			}
		}

		TeamData clone = new TeamData(StaticData, IsPlayerTeam, IsMultiplayer, cyclistIds);
		return clone;
	}

	#region Overriden team value
	private float					overridenOpponentTeamValue = -1;

	public void						SetOverridenTeamValue(float value) { overridenOpponentTeamValue = value; }
	#endregion

	#region Team value caching
	private float					teamValueCache = -1;

	public JerseyStaticData			MultiplayerOpponentTeamJersey;

	/// <summary>
	/// A non-negative override wins. Otherwise the five training-adjusted stats of every cyclist
	/// are summed once and divided by 25: five cyclists whose stats each sum to 3 give 15 / 25 =
	/// 0.6.
	/// </summary>
	public float GetValue()
	{
		if(overridenOpponentTeamValue >= 0)
		{
			return overridenOpponentTeamValue;
		}
		else
		{
			if (teamValueCache < 0)
			{
				teamValueCache = 0;
				for (int i = 0; i < Cyclists.Count; ++i)
				{
					teamValueCache += Cyclists[i].StatFlatEaseWithTraining;
					teamValueCache += Cyclists[i].StatMountainEaseWithTraining;
					teamValueCache += Cyclists[i].StatDeterminationWithTraining;
					teamValueCache += Cyclists[i].StatCooperationWithTraining;
					teamValueCache += Cyclists[i].StatFinishingWithTraining;
				}
				teamValueCache = teamValueCache / 25f;
			}
			return teamValueCache;
		}
	}

	public void ResetCache()
	{
		teamValueCache = -1;
	}
	#endregion

	public float TotalTime()
	{
		float totalTime = 0;
		foreach (CyclistData cyclist in Cyclists)
		{
			totalTime += cyclist.TotalTime;
		}
		return totalTime;
	}

	#region Multiplayer 
	
	public void 				SetOverridenBikeUpgradeLevels(int bikeLevel)
	{
		// Splits a total level across five parts by integer division: 23 gives 4 for each part and
		// drops the remainder.
		overridenOpponentBikeLevels = new int[]{ bikeLevel / 5, bikeLevel / 5, bikeLevel / 5, bikeLevel / 5, bikeLevel / 5 };
	}

	public void 				SetOverridenBikeUpgradeLevels(int[] bikeLevels)
	{
		overridenOpponentBikeLevels = bikeLevels;
	}
	

	public int[] 				GetMultiplayerBikeUpgradeLevels() { return overridenOpponentBikeLevels; }

	private int[] 				overridenOpponentBikeLevels = null;

	private int					multiForcedJerseyId = -1;

	#endregion

	/// <summary>
	/// A missing cyclist or missing static data falls back to id 1, so the array always has five
	/// entries.
	/// </summary>
	public int[] GetCyclistIdsArray()
	{
		int[] idsArray = new int[5];
		idsArray[0] = (Cyclists.Count > 0 && Cyclists[0].StaticData != null) ? Cyclists[0].StaticData.CyclistId : 1;
		idsArray[1] = (Cyclists.Count > 1 && Cyclists[1].StaticData != null) ? Cyclists[1].StaticData.CyclistId : 1;
		idsArray[2] = (Cyclists.Count > 2 && Cyclists[2].StaticData != null) ? Cyclists[2].StaticData.CyclistId : 1;
		idsArray[3] = (Cyclists.Count > 3 && Cyclists[3].StaticData != null) ? Cyclists[3].StaticData.CyclistId : 1;
		idsArray[4] = (Cyclists.Count > 4 && Cyclists[4].StaticData != null) ? Cyclists[4].StaticData.CyclistId : 1;
		return idsArray;
	}
}
