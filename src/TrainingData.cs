/*
 * Describes training in three parts: what a card's stats bring to training, the fixed costs of a
 * training level, and a running training whose timing is measured against server time. Card and
 * training values are read from loose string-keyed dictionaries, and a missing key falls back to a
 * default. The speed-up price scales with the seconds left and uses factors shared by every
 * training, so SetSpeedUpFactors must run before any price is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Belvinia.Entities;
using Belvinia.Protocol;
using Belvinia.Entities.Inventory;
using Belvinia.Protocol.Inventory;
using Belvinia.Unity.Platform;
using FenvaLin.Player;

public class TrainingBenefits
{
	public string ItemId { get; private set; }
	public int CardLevel { get; private set; }
	public Dictionary<string, object> Stats { get; private set; }
	/// <summary>
	/// Integer division, so level 12 gives 2 stars and levels 0 to 4 give none.
	/// </summary>
	public int Stars { get { return CardLevel / 5; } }
	
	public float FlatBenefit { get { if (Stats.ContainsKey("train_effect1")) return Convert.ToSingle(Stats["train_effect1"]); else return 0; } }
	public float MountainBenefit { get { if (Stats.ContainsKey("train_effect2")) return Convert.ToSingle(Stats["train_effect2"]); else return 0; } }
	/// <summary>
	/// Averages both effects, so 4 and 6 give 5; it is zero unless both keys are present.
	/// </summary>
	public float DeterminationBenefit { get { if (Stats.ContainsKey("train_effect1") && Stats.ContainsKey("train_effect2")) return (Convert.ToSingle(Stats["train_effect1"]) + Convert.ToSingle(Stats["train_effect2"])) / 2; else return 0; } }
	public float CooperationBenefit { get { if (Stats.ContainsKey("train_effect1") && Stats.ContainsKey("train_effect2")) return (Convert.ToSingle(Stats["train_effect1"]) + Convert.ToSingle(Stats["train_effect2"])) / 2; else return 0; } }
	public float FinishingBenefit { get { if (Stats.ContainsKey("train_effect1") && Stats.ContainsKey("train_effect2")) return (Convert.ToSingle(Stats["train_effect1"]) + Convert.ToSingle(Stats["train_effect2"])) / 2; else return 0; } }
	
	public TrainingBenefits(string cardId, int cardLevel, Dictionary<string, object> stats)
	{
		ItemId = cardId;
		CardLevel = cardLevel;
		Stats = stats;
		// A null stats dictionary is swapped for an empty one, so every benefit then reads 0.
		if (Stats == null)
			Stats = new Dictionary<string, object>();
	}
}

public class TrainingStaticData
{
	public int								TrainingLevel;

	public int								DurationInSeconds;

	public int								SoftCurrencyPrice;

	public int								SpeedUpFullHardCurrencyPrice;


	public Price							TrainingPrice;

	public Price							SpeedupPrice;
}

public class TrainingState
{
	public Dictionary<string, object> Parameters { get; private set; }
	public string TrainingId { get; private set; }
	public int CyclistId { get; private set; }
	public string CyclistItemId { get { if (Parameters.ContainsKey("card_id")) return Parameters["card_id"] as string; else return null; } }
	/// <summary>
	/// The stored slot is 1-based and is returned 0-based, so 3 gives 2; without a slot the value
	/// is -1.
	/// </summary>
	public int Slot { get { if (Parameters.ContainsKey("slot")) return Convert.ToInt32(Parameters["slot"]) - 1; else return -1; } }
	public DateTime StartTime { get; private set; }
	public DateTime EndTime { get; private set; }
	public int TotalTimeInSeconds { get { return (int) (EndTime.Subtract(StartTime).TotalSeconds); } }
	/// <summary>
	/// Clamped at 0 once server time passes EndTime.
	/// </summary>
	public int RemainingTimeInSeconds { get {  return Math.Max( (int) (EndTime.Subtract(ServerTime.Now).TotalSeconds), 0); } }
	public int TargetLevel { get { if (Parameters.ContainsKey("target_level")) return Convert.ToInt32(Parameters["target_level"]); else return 0; } }
	
	private int fullSpeedUpPrice;
	
	private static float					speedUpFactorA;
	
	private static float					speedUpFactorB;
	
	private static float					speedUpFactorC;

	public static void SetSpeedUpFactors(float A, float B, float C) { speedUpFactorA = A; speedUpFactorB = B; speedUpFactorC = C; }
	
	public int CurrentSpeedUpPrice 
	{ 
		get  
		{
			int current = RemainingTimeInSeconds;
			if (current == 0)
				return 0;

			// With A=2, B=0.5, C=1 and 100 seconds left: 2*10+1 gives 21. Before the factors are
			// set, every price is 0.
			return Mathf.FloorToInt(speedUpFactorA * Mathf.Pow(current, speedUpFactorB) + speedUpFactorC); 
		} 
	}
	
	public TrainingState(string trainingId, int cyclistId, Dictionary<string, object> parameters, DateTime startDate, DateTime endDate)
	{
		TrainingId = trainingId;
		CyclistId = cyclistId;
		Parameters = parameters;
		StartTime = startDate;
		EndTime = endDate;
		// The caller's dictionary is changed here. Add throws if either key is already present,
		// and a null dictionary fails at this point.
		Parameters.Add("start_time", startDate);
		Parameters.Add("end_time", endDate);
		fullSpeedUpPrice = -1;
	}

	public Price GetCurrentSpeedUpPrice()
	{
		// The price is paid in hard currency only.
		return new Price { { "C_HARD", (uint) CurrentSpeedUpPrice } };
    }
}
