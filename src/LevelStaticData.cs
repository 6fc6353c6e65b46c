/*
 * Builds lookup tables from spreadsheet rows of player levels: experience needed per level, the
 * player level that unlocks each training and team slot, and item rewards per level. The
 * constructor fills every table in one pass over the rows. The getters then read those tables, and
 * the currency getters also read prices from the ItemDatabase singleton.
 */
using System.Collections.Generic;
using FenvaLin.ResourcesManagement;
using Belvinia.Entities.Inventory;

public class LevelStaticData
{
	private int[] expRequiredForNextLevel;
	private int[] levelRequiredForTrainingSlots;
	private int[] levelRequiredForTeamSlots;
	private ItemsCollection[] rewardsForLevels;

	public LevelStaticData(List<object> levelsSpreadsheet)
	{
		// The arrays are indexed by level minus one, so every "level" value must lie between 1 and
		// the row count.
		expRequiredForNextLevel = new int[levelsSpreadsheet.Count];
		levelRequiredForTrainingSlots = new int[5];
		levelRequiredForTeamSlots = new int[5];
		rewardsForLevels = new ItemsCollection[levelsSpreadsheet.Count];

		// Slot 0 of each slot table stays 0, which means it needs no level. Flagged rows fill
		// slots 1 to 4 in row order, and any further flagged rows are ignored.
		int trainingSlotCounter = 1;
		int teamSlotCounter = 1;

		foreach (Dictionary<string, object> spreadsheetEntry in levelsSpreadsheet)
		{
			int currLevel = int.Parse(spreadsheetEntry["level"].ToString()) - 1;
			expRequiredForNextLevel[currLevel] = int.Parse(spreadsheetEntry["points_req"].ToString());

			// If rows for levels 3 and 7 carry this flag, in that order, the training table
			// becomes [0, 3, 7, 0, 0].
			if (spreadsheetEntry.ContainsKey("training_slot_reward") && int.Parse(spreadsheetEntry["training_slot_reward"].ToString()) == 1 && trainingSlotCounter < 5)
			{
				levelRequiredForTrainingSlots[trainingSlotCounter] = currLevel + 1;
				trainingSlotCounter++;
			}
			if (spreadsheetEntry.ContainsKey("team_slot_reward") && int.Parse(spreadsheetEntry["team_slot_reward"].ToString()) == 1 && teamSlotCounter < 5)
			{
				levelRequiredForTeamSlots[teamSlotCounter] = currLevel + 1;
				teamSlotCounter++;
			}

			ItemsCollection rewards = new ItemsCollection();
			string rewardsJson = spreadsheetEntry["belvinia_items"].ToString();
			// The cell holds key/amount pairs without their enclosing braces, so braces are added
			// to make a JSON object. Each key is an item type, and each amount is parsed as uint.
			rewardsJson = "{" + rewardsJson + "}";
			Dictionary<string, object> reward = Belvinia.JSONConverter.ToObject(rewardsJson) as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> typeAmount in reward)
			{
				rewards.Add(typeAmount.Key, uint.Parse(typeAmount.Value.ToString()));
			}
			rewardsForLevels[currLevel] = rewards;
		}
	}

	public int[] ExpRequiredForNextLevel { get { return expRequiredForNextLevel; } }
	public int[] LevelsRequiredForTrainingSlots { get { return levelRequiredForTrainingSlots; } }
	public int[] LevelsRequiredForTeamSlots { get { return levelRequiredForTeamSlots; } }
	public ItemsCollection[] RewardsForLevels { get { return rewardsForLevels; } }

	/// <summary>
	/// Takes a 1-based slot count: with [0, 3, 7, 0, 0], an argument of 2 reads index 1 and returns
	/// level 3.
	/// </summary>
	public int GetLevelRequiredForTrainingSlots(int trainingSlotsNum)
	{
		return levelRequiredForTrainingSlots[trainingSlotsNum - 1];
	}

	/// <summary>
	/// Takes a 0-based index and returns 0 for an index outside 0 to 4.
	/// </summary>
	public int GetPlayerLevelNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		if (teamSlotIndex < 0 || teamSlotIndex >= levelRequiredForTeamSlots.Length)
		{
			return 0;
		}

		return levelRequiredForTeamSlots[teamSlotIndex];
	}

	public int GetSoftCurrencyNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		var teamSlots = Singleton<ItemDatabase>.Instance.GetTeamSlotsList();
		// The range check uses the five-entry level table; when the index is out of range, the
		// method returns 0 without reading the list.
		if (teamSlotIndex < 0 || teamSlotIndex >= levelRequiredForTeamSlots.Length)
		{
			return 0;
		}

		return teamSlots[teamSlotIndex].GetSoftCurrencyPrice();
	}

	public int GetHardCurrencyNeededToUnlockTeamSlot(int teamSlotIndex)
	{
		var teamSlots = Singleton<ItemDatabase>.Instance.GetTeamSlotsList();
		if (teamSlotIndex < 0 || teamSlotIndex >= levelRequiredForTeamSlots.Length)
		{
			return 0;
		}

		return teamSlots[teamSlotIndex].GetHardCurrencyPrice();
	}
}
