/*
 * Tracks one cyclist's morale as a running total per influence type. Each application adds the
 * globally configured percentage for that type and, by default, pushes the record to
 * BelviniaManager; total morale is the sum of all entries.
 */
using System;
using System.Collections.Generic;

public class CyclistMoraleData
{
	public int CyclistId;
	public Dictionary<MoraleInfluenceType, int> MoraleInfluences = new Dictionary<MoraleInfluenceType, int>();
	
	public CyclistMoraleData(int cyclistId, Dictionary<MoraleInfluenceType, int> moraleInfluences)
	{
		CyclistId = cyclistId;
		// A null dictionary is replaced by an empty one so later lookups and sums need no null
		// checks; a given dictionary is kept as the same instance.
		MoraleInfluences = moraleInfluences ?? new Dictionary<MoraleInfluenceType, int>();
	}
	
	public void ApplyInfluence(MoraleItemType itemType)
	{
		// Only the four listed item types change morale; any other item type falls through and
		// nothing happens.
		switch(itemType)
		{
		case MoraleItemType.ATTENTION_FROM_DIRECTOR:
			ApplyInfluence(MoraleInfluenceType.ATTENTION_FROM_DIRECTOR, true);
			break;
		case MoraleItemType.SPA:
			ApplyInfluence(MoraleInfluenceType.SPA, true);
			break;
		case MoraleItemType.SPONSOR:
			ApplyInfluence(MoraleInfluenceType.SPONSOR, true);
			break;
		case MoraleItemType.PRESS_CONFERENCE:
			ApplyInfluence(MoraleInfluenceType.PRESS_CONFERENCE, true);
			break;
		}
	}
	
	public void ApplyInfluence(MoraleInfluenceType type, bool save = true)
	{
		// An influence type missing from the global table adds 0 but still creates an entry.
		int percent = GameDataManager.Instance.MoraleInfluences.ContainsKey(type) ? GameDataManager.Instance.MoraleInfluences[type] : 0;
		
		if(MoraleInfluences.ContainsKey(type))
		{
			// Repeated applications accumulate, e.g. SPA at 10 applied twice gives 20.
			MoraleInfluences[type] = MoraleInfluences[type] + percent;
		}
		else
		{
			MoraleInfluences.Add(type, percent);	
		}
		
		if(save)
		{
			BelviniaManager.Instance.UpdateCyclistMoraleData(this);
		}
	}
	
	public void ClearAllInfluences()
	{
		MoraleInfluences.Clear();
		// Leaves exactly one zero entry per enum value, and the result is not pushed to
		// BelviniaManager.
		foreach(MoraleInfluenceType influenceType in Enum.GetValues(typeof(MoraleInfluenceType)))
		{
			MoraleInfluences.Add(influenceType, 0);
		}
	}
	
	public void UpdateMoraleDataAfterStage()
	{
		BelviniaManager.Instance.UpdateCyclistMoraleData(this);
	}
	
	public int GetMoraleTotalValue()
	{
		int value = 0;
		foreach(KeyValuePair<MoraleInfluenceType, int> influence in MoraleInfluences)
		{
			value += influence.Value;
		}
		
		return value;
	}
}
