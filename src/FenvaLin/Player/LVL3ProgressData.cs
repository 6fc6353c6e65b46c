/*
 * Holds one competition's saved progress and round-trips it through a flat JSON object whose
 * values are all strings. Each property setter marks the record dirty through ShouldBeSaved, while
 * LoadFromJSON writes the backing fields directly, so loading does not mark it dirty. SaveToJSON
 * leaves out false flags and zero energy, and LoadFromJSON resets those fields to their defaults
 * when the keys are absent, so the two methods must keep the same key names. List-valued data is
 * stored as a count key or as a run of numbered keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace FenvaLin.Player
{
	public class LVL3ProgressData : ISavedData
	{
		public string Tag { get; set; }
		public string Timestamp { get; set; }

		/// <summary>
		/// Set by the constructor and overwritten by LoadFromJSON when the saved data has the key.
		/// </summary>
		public int CompetitionId { get; private set; }
		
		private bool _started;
		public bool Started 
		{
			get { return _started; }
			set { _started = value; ShouldBeSaved = true; }
		}
		
		private bool _finishedAtLeastOnce;
		public bool FinishedAtLeastOnce 
		{
			get { return _finishedAtLeastOnce; }
			set { _finishedAtLeastOnce = value; ShouldBeSaved = true; }
		}
		
		private long _currentEtapeId;
		public long CurrentEtapeId 
		{
			get { return _currentEtapeId; }
			set { _currentEtapeId = value; ShouldBeSaved = true; }
		}

		private bool _restDayEnabled;
		public bool RestDayEnabled
		{
			get { return _restDayEnabled; }
			set { _restDayEnabled = value; ShouldBeSaved = true; }
		}
		
		private int _energyPointsAvailable;
		public int EnergyPointsAvailable
		{
			get { return _energyPointsAvailable; }
			set { _energyPointsAvailable = value; ShouldBeSaved = true; }
		}
		
		private int _replacementsCounter;
		public int ReplacementsCounter
		{
			get { return _replacementsCounter; }
			set { _replacementsCounter = value; ShouldBeSaved = true; }
		}
		/// <summary>
		/// Only reachable through the three methods at the end of the class; GetReplacedCyclistsIds
		/// hands out an array copy.
		/// </summary>
		private List<int> ReplacedCyclistsIds;
		
		/// <summary>
		/// Each entry is an already-encoded string, stored as-is under "TeamInfo_&lt;index&gt;".
		/// </summary>
		public List<string> TourTeamsJson;
		
		public CompetitionObjectivesData ObjectivesData;
		
		private bool _shouldBeSaved;
		/// <summary>
		/// Dirty flag for the saver; nothing in this class clears it back to false.
		/// </summary>
		public bool ShouldBeSaved
		{
			get  { return _shouldBeSaved;}
			set { _shouldBeSaved = value; }
		}
		
		public LVL3ProgressData (int competitionId) 
		{
			CompetitionId = competitionId;
			// With competition 4 this yields the tag "LVL3_4".
			Tag = "LVL3_" + competitionId;
			Timestamp = null;
			_started = false;
			_finishedAtLeastOnce = false;
			_restDayEnabled = false;
			_shouldBeSaved = false;
			ReplacedCyclistsIds = new List<int>();
			
			TourTeamsJson = new List<string>();
			
			// Gets null competition data when the GameDataManager singleton or its career state is
			// not available yet.
			ObjectivesData = new CompetitionObjectivesData(Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.CareerStateData != null
		                                               ? Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(competitionId)
		                                               : null);
		}
			
		/// <summary>
		/// A null json, or text that does not decode to a Hashtable, leaves every field as it was.
		/// </summary>
		public void LoadFromJSON(string json)
		{
			if (json != null) {
				Hashtable jsonHash = (Hashtable)MiniJSON.JsonDecode(json);
				if(jsonHash == null)
					return;
				
				if (jsonHash.ContainsKey("CompetitionId"))
				{
					CompetitionId = int.Parse((string) jsonHash["CompetitionId"]);
				}
				
				if (jsonHash.ContainsKey("ObjectivesData"))
				{
					ObjectivesData.LoadFromJson((string) jsonHash["ObjectivesData"]);
				}
				
				// SaveToJSON writes this key only when the value is true, so a missing key means
				// false.
				if(jsonHash.ContainsKey("Started"))
				{
					_started = bool.Parse((string)jsonHash["Started"]);
				}
				else
				{
					_started = false;
				}
				
				if(jsonHash.ContainsKey("FinishedAtLeastOnce"))
				{
					_finishedAtLeastOnce = bool.Parse((string)jsonHash["FinishedAtLeastOnce"]);
				}
				else
				{
					_finishedAtLeastOnce = false;
				}
				
				// Unlike the flags, a missing id keeps the current value; SaveToJSON always writes
				// it.
				if(jsonHash.ContainsKey("CurrentEtapeId"))
				{
					_currentEtapeId = long.Parse((string) jsonHash["CurrentEtapeId"]);
				}
				
				if (jsonHash.ContainsKey("RestDayEnabled"))
				{
					_restDayEnabled = bool.Parse((string)jsonHash["RestDayEnabled"]);
				}
				else
				{
					_restDayEnabled = false;
				}
				
				if (jsonHash.ContainsKey("EnergyPointsAvailable"))
				{
					_energyPointsAvailable = int.Parse((string) jsonHash["EnergyPointsAvailable"]);
				}
				else
				{
					_energyPointsAvailable = 0;
				}
				
				if (jsonHash.ContainsKey("ReplacementsCounter"))
				{
					_replacementsCounter = int.Parse((string) jsonHash["ReplacementsCounter"]);
				}
				
				
				// Reads the count first, then the keys "ReplacedCyclistsIds0" through
				// "ReplacedCyclistsIds<count-1>", skipping any missing index. For example, a count
				// of "2" with keys for 0 and 1 adds both ids.
				if (jsonHash.ContainsKey("ReplacedCyclistsIdsCount"))
				{
					int ReplacedCyclistsIdsCount = int.Parse((string)jsonHash["ReplacedCyclistsIdsCount"]);
					for (int i = 0; i < ReplacedCyclistsIdsCount; i++)
					{
						if (jsonHash.ContainsKey("ReplacedCyclistsIds" + i))
						{
							ReplacedCyclistsIds.Add(int.Parse((string)jsonHash["ReplacedCyclistsIds" + i]));
						}
					}
				}
				
				// Reads "TeamInfo_0", "TeamInfo_1" and so on, and stops at the first missing
				// index, so the numbering has to be contiguous.
				TourTeamsJson.Clear();
				for(int i = 0; jsonHash.ContainsKey("TeamInfo_"+i); ++i)
				{
					TourTeamsJson.Add((string) jsonHash["TeamInfo_"+i]);
				}
			}
		}

		/// <summary>
		/// For CompetitionId 4 with replaced ids [7, 12], the output holds "CompetitionId":"4",
		/// "ReplacedCyclistsIdsCount":"2", "ReplacedCyclistsIds0":"7" and
		/// "ReplacedCyclistsIds1":"12", and every value is encoded as a string.
		/// </summary>
		public string SaveToJSON()
		{
			Hashtable resultHash = new Hashtable ();
			
			resultHash["CompetitionId"] = CompetitionId.ToString();
			
			resultHash["ObjectivesData"] = ObjectivesData.SaveToJson();

			resultHash["CurrentEtapeId"] = CurrentEtapeId.ToString();
			
			if (Started == true)
			{
				resultHash["Started"] = Started.ToString();
			}
			
			if (FinishedAtLeastOnce == true)
			{
				resultHash["FinishedAtLeastOnce"] = FinishedAtLeastOnce.ToString();
			}
			
			if (RestDayEnabled == true)
			{
				resultHash["RestDayEnabled"] = RestDayEnabled.ToString();
			}
			
			// Zero is left out because LoadFromJSON sets the energy to 0 when the key is absent.
			if (EnergyPointsAvailable != 0)
			{
				resultHash["EnergyPointsAvailable"] = EnergyPointsAvailable.ToString();
			}
			
			resultHash["ReplacementsCounter"] = ReplacementsCounter.ToString();

			resultHash["ReplacedCyclistsIdsCount"] = ReplacedCyclistsIds.Count.ToString();
			for (int i = 0; i < ReplacedCyclistsIds.Count; i++)
			{
				resultHash["ReplacedCyclistsIds" + i] = ReplacedCyclistsIds[i].ToString();
			}
			
			for(int i = 0; i < TourTeamsJson.Count; ++i)
			{
				resultHash["TeamInfo_"+i] = TourTeamsJson[i];
			}
			
			return MiniJSON.JsonEncode(resultHash);
		}

		public void AddReplacedCyclistId(int id)
		{
			ReplacedCyclistsIds.Add(id);
			ShouldBeSaved = true;
		}

		public void ClearReplacedCyclistsIds()
		{
			ReplacedCyclistsIds.Clear();
		}

		public int[] GetReplacedCyclistsIds()
		{
			return ReplacedCyclistsIds.ToArray();
		}
	}
}
