using System;
using System.Collections.Generic;
using Belvinia;
using Belvinia.Entities;
using UnityEngine;

/// <summary>
/// Caches per-cyclist morale locally and mirrors it to a single "CyclistsMorale" relation on the
/// player profile.
/// </summary>
public class BelviniaCyclistMoraleManager
{
    private Dictionary<int, CyclistMoraleData> moraleData = new Dictionary<int, CyclistMoraleData>();
	private bool dataLoaded = false;
	private GenericRelationElement relationElementReference = null;

    public BelviniaCyclistMoraleManager()
    {
    }

    public void LoadData()
    {
		// Loading runs at most once successfully; after a failed load dataLoaded stays false, so a
		// later call retries.
		if(!dataLoaded)
		{
			Criteria criteria = new Criteria();
			criteria.Filters.AddSimpleValueFilter("relation_type", "CyclistsMorale");
			criteria.Filters.AddSimpleValueFilter("element_id", Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id);

			Singleton<BelviniaManager>.Instance.GetRelationElements(criteria, DataLoadedCallback, DataLoadErrorCallback);
		}
    }

	private void DataLoadedCallback(Belvinia.Entities.GenericRelationElement[] elements)
	{
		// Any count other than one, including zero, leaves the cache untouched yet still marks
		// data as loaded.
		if(elements.Length != 1)
		{
			Debug.LogError("BelviniaCyclistMoraleManager::DataLoadedCallback - Got more than one relation instead of one!");
		}
		else
		{
			// Kept so later saves update this relation instead of creating a new one.
			relationElementReference = elements[0];

			foreach (var entry in relationElementReference.properties)
			{
				Dictionary<string, object> dict = entry.Value as Dictionary<string, object>;

				CyclistMoraleData data = CreateCyclistMoraleObject(dict);
				
				// Server entries overwrite cached values for the same cyclist; cyclists only in
				// the cache are kept.
				if(moraleData.ContainsKey(data.CyclistId))
					moraleData[data.CyclistId] = data;
				else
					moraleData.Add(data.CyclistId, data);
			}
		}

		dataLoaded = true;
	}

	private void DataLoadErrorCallback(Exception exception)
	{
		Debug.LogError("BelviniaCyclistMoraleManager::DataLoadErrorCallback - exception: " + exception.ToString());

		// Not found (404) means the player has no relation yet, so the first save creates it.
		if(exception is UndefinedObjectException)
			dataLoaded = true;
	}

    public void SendAllToServer()
	{
		if(moraleData != null && moraleData.Count > 0)
		{
			Dictionary<string, object> outsideProperties = new Dictionary<string, object>();

			foreach(var entry in moraleData)
			{
				CyclistMoraleData data = entry.Value;
				
				Dictionary<string, object> insideProperties = CreateInsideProperties(data);

				outsideProperties.Add("CyclistMorale_" + data.CyclistId, insideProperties);
			}

			SendRelationUpdate(outsideProperties);
		}
		else
		{
			Debug.LogError("BelviniaCyclistMoraleManager::UpdateDataOnServer - nothing to send");
		}

    }

	/// <summary>
	/// Sends the given entries as the relation's properties; the server merges them into the
	/// stored ones, so a single-cyclist update keeps the other cyclists.
	/// </summary>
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

		if(relationElementReference == null)
			relationElementReference = new GenericRelationElement();

		relationElementReference.properties = properties;

		// A null relation type means no relation exists on the server yet, so one is created with
		// the type and profile ID.
		if(relationElementReference.relation_type == null)
		{
			relationElementReference.relation_type = "CyclistsMorale";
			relationElementReference.element_id = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().id;

			Singleton<BelviniaManager>.Instance.CreateRelation(relationElementReference, delegate(GenericRelationElement relation) {

				// The created relation is kept with its id and the whole cache is sent: updates
				// made while it was being created had no relation id yet and were refused.
				relationElementReference = relation;
				SendAllToServer();
				
			}, null);
		}
		else
		{
			Singleton<BelviniaManager>.Instance.UpdateRelation(relationElementReference, null, null);
		}
	}

	/// <summary>
	/// Unknown cyclists get an empty record added to the cache, so this never returns null.
	/// </summary>
	public CyclistMoraleData GetCyclistMoraleData(int cyclistId)
	{
		if(!moraleData.ContainsKey(cyclistId))
			moraleData.Add(cyclistId, new CyclistMoraleData(cyclistId, null));
		
		return moraleData[cyclistId];
	}

	public void UpdateCyclistMoraleData(CyclistMoraleData data)
	{
		if(moraleData.ContainsKey(data.CyclistId))
			moraleData[data.CyclistId] = data;
		else
			moraleData.Add(data.CyclistId, data);

		Dictionary<string, object> outsideProperties = new Dictionary<string, object>();

		Dictionary<string, object> insideProperties = CreateInsideProperties(data);

		outsideProperties.Add("CyclistMorale_" + data.CyclistId, insideProperties);

		SendRelationUpdate(outsideProperties);
	}

	private Dictionary<string, object> CreateInsideProperties(CyclistMoraleData cyclistMorale)
	{
		Dictionary<string, object> insideProperties = new Dictionary<string, object>();
		// Values are stored as strings; every influence type gets a "morale_<int>" key, missing
		// ones as "0".
		insideProperties.Add("cyclistId", cyclistMorale.CyclistId.ToString());

		foreach(MoraleInfluenceType influenceType in Enum.GetValues(typeof(MoraleInfluenceType)))
		{
			string key = "morale_" + (int)influenceType;

			if(cyclistMorale.MoraleInfluences.ContainsKey(influenceType))
				insideProperties.Add(key, cyclistMorale.MoraleInfluences[influenceType].ToString());
			else
				insideProperties.Add(key, "0");
		}

		return insideProperties;
	}

	private CyclistMoraleData CreateCyclistMoraleObject(Dictionary<string, object> insideProperties)
	{
		// Throws if an entry lacks "cyclistId" or it is not an integer, which aborts the rest of
		// the load.
		int cyclistId = Convert.ToInt32(insideProperties["cyclistId"].ToString());

		Dictionary<MoraleInfluenceType, int> moraleInfluences = new Dictionary<MoraleInfluenceType, int>();

		foreach(MoraleInfluenceType influenceType in Enum.GetValues(typeof(MoraleInfluenceType)))
		{
			string key = "morale_" + (int)influenceType;

			if(insideProperties.ContainsKey(key))
				moraleInfluences.Add(influenceType, Convert.ToInt32(insideProperties[key]));
			else
				moraleInfluences.Add(influenceType, 0);
		}

		return new CyclistMoraleData(cyclistId, moraleInfluences);
	}
}
