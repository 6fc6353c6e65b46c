using UnityEngine;
using System.Collections.Generic;

using Belvinia.Entities;


/// <summary>
/// Caches one backend relation per player that holds every cyclist's statistics, keyed
/// "CyclistStats_&lt;id&gt;" inside the relation's properties.
/// </summary>
public class BelviniaCyclistStatisticsManager
{
	#region constants
	private const string BELVINIA_RELATION_NAME = "CyclistsStatistics";
	private const string BELVINIA_RELATION_PROPERTIES_STATISTIC_KEY = "CyclistStats_";
	private const string BELVINIA_INSIDE_KEY_CYCLIST_ID = "cyclistId";
	private const string BELVINIA_INSIDE_KEY_VICTORIES = "victories";
	private const string BELVINIA_INSIDE_KEY_PODIUMS = "podiums";
	private const string BELVINIA_INSIDE_KEY_PARTICIPATIONS = "participations";
	private const string BELVINIA_INSIDE_KEY_RANKINGS = "bestRanks";
	private const string BELVINIA_DICTIONARY_STRING_KEY_VALUE_SEPARATOR = ":";
	private const string BELVINIA_DICTIONARY_STRING_SEPARATOR = ",";
	#endregion

	#region local variables
	private Dictionary<int, CyclistStatisticData> statisticData = new Dictionary<int, CyclistStatisticData>(); //cyclist id as key
	private bool dataLoaded = false;

	private Belvinia.Entities.GenericRelationElement relationElementReference;
	#endregion
	
	
	public BelviniaCyclistStatisticsManager()
	{
	}

    public void LoadData()
    {
	    // Loading runs only until one callback has completed; after that, further calls send no
	    // request.
	    if(!dataLoaded)
	    {
		    Belvinia.Criteria criteria = new Belvinia.Criteria();
		    criteria.Filters.AddSimpleValueFilter("relation_type", BELVINIA_RELATION_NAME);
		    criteria.Filters.AddSimpleValueFilter("element_id", FenvaLin.Player.PlayerProfile.Instance.GetProfile().id);
		    BelviniaManager.Instance.GetRelationElements(criteria, this.DataLoadedCallback, this.DataLoadErrorCallback);
	    }
    }

	private void DataLoadedCallback(Belvinia.Entities.GenericRelationElement[] elements)
	{
		// Zero elements also takes this branch, so a player with no relation yet leaves
		// relationElementReference null and the first send creates it.
		if(elements.Length != 1)
		{
			Debug.LogError("BelviniaCyclistStatisticsManager::DataLoadedCallback - Got more than one relation instead of one!");
		}
		else
		{
			relationElementReference = (Belvinia.Entities.GenericRelationElement)elements[0];
	
			foreach (KeyValuePair<string, object> entry in relationElementReference.properties)
			{
				Dictionary<string, object> statisticDictionary = entry.Value as Dictionary<string, object>;

				CyclistStatisticData data = CreateCyclistStatisticsObject(statisticDictionary);

				if(statisticData.ContainsKey(data.CyclistId))
				{
					statisticData[data.CyclistId] = data;
				}
				else
				{
					statisticData.Add(data.CyclistId, data);
				}
			}
		}

		// Set even when the element count was wrong, so a failed lookup is not retried by
		// LoadData.
		dataLoaded = true;
	}

	private void DataLoadErrorCallback(System.Exception exception)
	{
		Debug.LogError("BelviniaCyclistStatisticsManager::DataLoadErrorCallback - exception: " + exception.ToString());

		// Not found (404) means the player has no relation yet, so the first save creates it.
		if(exception is Belvinia.UndefinedObjectException)
			dataLoaded = true;
	}

	public void SendAllToServer()
	{
		// An empty cache sends nothing, so the server relation is never overwritten with empty
		// properties.
		if(statisticData != null && statisticData.Count>0)
		{
			Dictionary<string, object> relationProperties = new Dictionary<string, object>();

			foreach(KeyValuePair<int, CyclistStatisticData> entry in statisticData)
			{
				CyclistStatisticData data = entry.Value;

				Dictionary<string, object> insideProperties = CreateInsideProperties(data);

				relationProperties.Add(BELVINIA_RELATION_PROPERTIES_STATISTIC_KEY + data.CyclistId, insideProperties);
			}

			SendRelationUpdate(relationProperties);
		}
		else
		{
			Debug.LogError("BelviniaCyclistStatisticsManager::UpdateDataOnServer - nothing to send");
		}
	}

	private void SendRelationUpdate(Dictionary<string, object> properties)
	{
		// Until a load has answered, or told that no relation exists, a missing reference does not
		// mean that the server holds none: the change stays in the cache and the load is asked
		// for again.
		if(!dataLoaded)
		{
			LoadData();
			return;
		}

		// With no loaded relation a fresh element is built, and its null relation_type routes it
		// to creation below.
		if(relationElementReference == null)//create new one
		{
			relationElementReference = new Belvinia.Entities.GenericRelationElement();
		}

		// The sent object carries only the entries passed in; the server merges them into the
		// relation's properties.
		relationElementReference.properties = properties;

		if(relationElementReference.relation_type == null)//it's new relation and has to be created
		{
			relationElementReference.relation_type = BELVINIA_RELATION_NAME;
			relationElementReference.element_id = FenvaLin.Player.PlayerProfile.Instance.GetProfile().id;

			BelviniaManager.Instance.CreateRelation
			(
				relationElementReference,
				(Belvinia.Entities.GenericRelationElement relation) =>
				{
					// The created relation is kept with its id and the whole cache is sent: updates
					// made while it was being created had no relation id yet and were refused.
					relationElementReference = relation;
					SendAllToServer();
				},
				null
			);
		}
		else//there is already a relation, just need to update it
		{
			BelviniaManager.Instance.UpdateRelation(relationElementReference, null, null);
		}
	}

	#region getters & setters/singular
	/// <summary>
	/// Unknown ids get a zero record that is cached but not sent until updated.
	/// </summary>
	public CyclistStatisticData GetCyclistStatisticsData(int cyclistId)
	{
		if(!statisticData.ContainsKey(cyclistId))
		{
			statisticData.Add(cyclistId, new CyclistStatisticData(cyclistId, 0, 0, null, null));
		}

		return statisticData[cyclistId];
	}

	public void UpdateCyclistStatisticsData(CyclistStatisticData data)
	{
		if(statisticData.ContainsKey(data.CyclistId))
		{
			statisticData[data.CyclistId] = data;
		}
		else
		{
			statisticData.Add(data.CyclistId, data);
		}

		// Only this cyclist's entry is sent; the server merges it into the relation's properties.
		Dictionary<string, object> relationProperties = new Dictionary<string, object>();
		Dictionary<string, object> insideProperties = CreateInsideProperties(data);

		relationProperties.Add(BELVINIA_RELATION_PROPERTIES_STATISTIC_KEY + data.CyclistId.ToString(), insideProperties);

		SendRelationUpdate(relationProperties);
	}
	#endregion

	#region conversions
	private Dictionary<string, object> CreateInsideProperties(CyclistStatisticData cyclistStatistics)
	{
		// All values are stored as strings; counts are decimal text and the two per-race maps use
		// the "key:value," format.
		Dictionary<string, object> insideProperties = new Dictionary<string, object> //statistics by specific cyclist
		{//cyclistId - victories - podiums - participations - bestRanks
			{ BELVINIA_INSIDE_KEY_CYCLIST_ID, cyclistStatistics.CyclistId.ToString()},
			{ BELVINIA_INSIDE_KEY_VICTORIES, cyclistStatistics.VictoriesCount.ToString() },
			{ BELVINIA_INSIDE_KEY_PODIUMS, cyclistStatistics.PodiumsCount.ToString() },
			{ BELVINIA_INSIDE_KEY_PARTICIPATIONS, ConvertDictionaryToString(cyclistStatistics.CompetitionsParticipationCounts) },
			{ BELVINIA_INSIDE_KEY_RANKINGS, ConvertDictionaryToString(cyclistStatistics.BestCompetitionsRanks) }
		};

		return insideProperties;
	}

	private CyclistStatisticData CreateCyclistStatisticsObject(Dictionary<string, object> insideProperties)
	{
		// Every key must be present and numeric; a missing or malformed field throws and stops
		// loading the remaining entries.
		int cyclistId = System.Convert.ToInt32(insideProperties[BELVINIA_INSIDE_KEY_CYCLIST_ID].ToString());
		int victories = System.Convert.ToInt32(insideProperties[BELVINIA_INSIDE_KEY_VICTORIES].ToString());
		int podiums = System.Convert.ToInt32(insideProperties[BELVINIA_INSIDE_KEY_PODIUMS].ToString());
		Dictionary<int, int> participations = ConvertStringToDictionary(insideProperties[BELVINIA_INSIDE_KEY_PARTICIPATIONS].ToString());
		Dictionary<int, int> bestRanks = ConvertStringToDictionary(insideProperties[BELVINIA_INSIDE_KEY_RANKINGS].ToString());

		return new CyclistStatisticData(cyclistId, victories, podiums, participations, bestRanks);
	}

	private string ConvertDictionaryToString(Dictionary<int, int> valueDictionary)
	{
		string valueString = string.Empty;
		if(valueDictionary!=null)
		{
			foreach(KeyValuePair<int, int> entry in valueDictionary)//chaining to one string
			{
				// Each pair ends with a separator, so {3:1, 7:2} becomes "3:1,7:2," with a
				// trailing comma.
				valueString += entry.Key.ToString() + BELVINIA_DICTIONARY_STRING_KEY_VALUE_SEPARATOR + entry.Value.ToString() + BELVINIA_DICTIONARY_STRING_SEPARATOR;
			}
		}

		return valueString;
	}

	private Dictionary<int, int> ConvertStringToDictionary(string valueString)
	{
		// Null or empty input yields an empty dictionary, never null.
		Dictionary<int, int> dictionary = new Dictionary<int, int>();//empty if valueString is null or empty
		if(valueString!=null && valueString.Length>0)
		{
			// The trailing comma leaves an empty last element, which the length check skips.
			string[] entries = valueString.Split(new char[] { System.Convert.ToChar(BELVINIA_DICTIONARY_STRING_SEPARATOR) });//splitting to elements
			foreach(string e in entries)//i.e. each processing
			{
				// Elements of one character are skipped; a longer element without ":" throws on
				// index 1 and a non-numeric part throws in int.Parse.
				if(e.Length>1)//definitely has to create dictionary
				{
					//splitting by key/value separator
					string[] elementKeyValue = e.Split(new char[] { System.Convert.ToChar(BELVINIA_DICTIONARY_STRING_KEY_VALUE_SEPARATOR) });//0 - key, 1 - value

					int key = int.Parse(elementKeyValue[0]);
					int value = int.Parse(elementKeyValue[1]);

					// For duplicate keys the first value wins and later ones are only logged.
					if(!dictionary.ContainsKey(key))
					{
						dictionary.Add(key, value);//adding parsed value
					}
					else
					{
						Debug.Log("BelviniaCyclistStatisticsManager::ConvertStringToDictionary - key already in dictionary! key: " + key.ToString());
					}
				}
			}
		}

		return dictionary;//can be empty
	}
	#endregion
}
