/*
 * Tracks one racing cyclist's energy, heartbeat and refreshment stock during a race, and offers
 * static helpers that spend a team's energy points on cyclist data outside the race. Reset loads
 * starting energy from CyclistData and restores the stock, then Update, called per frame, runs the
 * refreshment timers before draining or restoring energy from the force the cyclist applies. Every
 * timer and energy change scales frame time by the fast-forward speed. The static helpers convert
 * between energy and points with CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT and never raise energy above
 * CYCLIST_MAX_ENERGY.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclistConditionHandler
{
  private Cyclist cyclist;
  public float VirtualEnergy;
  public float Heartbeat;
  public float WaterSupply = 1f;
  public int WaterBottleCount = 1;
  public int ConsumableGelCount = 1;
  public float WaterBottleDrinkingTimer = -1f;
  public float ConsumableGelEatingTimer = -1f;
  public float WaterBottleRequestCooldownTimer = -1f;
  public float ConsumableGelRequestCooldownTimer = -1f;
  private float consumedEnergyLastUpdate;

  private int mapLenghtInTilesCache;

  public CyclistConditionHandler(Cyclist _cyclist)
  {
    this.cyclist = _cyclist;
  }

  public float MaxPossibleForce
  {
    get { return 1f; }
  }

  public bool PassedRestockZone
  {
    get; private set;
  }

  /******* METHODS *******/
  public void Setup()
  {

  }

  /// <summary>
  /// A null data leaves every value from the previous race untouched, including the cached map
  /// length.
  /// </summary>
  public void Reset(CyclistData data)
  {
    if (data != null)
    {
      VirtualEnergy = GameplayController.Instance.IsTutorial ? Globals.CYCLIST_MAX_ENERGY : data.Energy;
      // Daily challenges override both the tutorial and saved energy with a random 12% to 35% of
      // the maximum.
      if (GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
      {
        VirtualEnergy = Globals.CYCLIST_MAX_ENERGY * UnityEngine.Random.Range(0.12f, 0.35f);
      }

      Heartbeat = 60f;

      WaterBottleCount = 1;
      ConsumableGelCount = 1;
      WaterBottleDrinkingTimer = -1f;
      ConsumableGelEatingTimer = -1f;
      WaterBottleRequestCooldownTimer = -1f;
      ConsumableGelRequestCooldownTimer = -1f;

      this.PassedRestockZone = false;

      mapLenghtInTilesCache = GameplayController.Instance.Map.LengthInTiles;
    }
  }

  public void Update()
  {
    UpdateDrinkingAndEating();
    UpdateHeartbeatAndEnergyConsumption();
  }

  private void UpdateDrinkingAndEating()
  {
    // Only non-player cyclists request refreshments here, and they request again on every frame
    // their condition still holds.
    if (!cyclist.IsPlayerCyclist)
    {
      if (Heartbeat > 110f)
      {
        DrinkWater();
      }

      if (this.VirtualEnergy < 8500f)
      {
        EatConsumableGel();
      }
    }

    // These two timers have no floor, so after reaching zero they keep going further negative each
    // frame.
    WaterBottleDrinkingTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
    ConsumableGelEatingTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

    // A request cooldown only runs while positive; on expiry one bottle is restocked, and any
    // bottle in stock sets the timer to -1, which stops the countdown.
    if (WaterBottleRequestCooldownTimer > 0f)
    {
      WaterBottleRequestCooldownTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
      if (WaterBottleRequestCooldownTimer <= 0f)
      {
        this.WaterBottleCount = 1;
      }

      if (WaterBottleCount > 0)
      {
        WaterBottleRequestCooldownTimer = -1f;
      }
    }

    if (ConsumableGelRequestCooldownTimer > 0f)
    {
      ConsumableGelRequestCooldownTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
      if (ConsumableGelRequestCooldownTimer <= 0f)
      {
        this.ConsumableGelCount = 1;
      }

      if (ConsumableGelCount > 0)
      {
        ConsumableGelRequestCooldownTimer = -1f;
      }
    }
  }

  private void UpdateHeartbeatAndEnergyConsumption()
  {
    float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
    float energyModificator = Helpers.GetCorrectSkillSetEnergyModificator(cyclist);
    // Force above 200 drains energy and force below it restores energy. With force 400, scaled
    // deltaTime 0.1 and modificator 1, consumption is 200 * 0.1 * 0.5 / 2 = 5.
    float consumedEnergy = (this.cyclist.ForceCurrentlyBeingApplied - 200f) * deltaTime * 0.5f * energyModificator / 2f;
    // Recovery runs at half rate, so force 100 under the same inputs gives -2.5 halved to -1.25.
    if (consumedEnergy < 0f)
      consumedEnergy /= 2f;

    // Energy is clamped to the range 0 to CYCLIST_MAX_ENERGY.
    VirtualEnergy = Mathf.Max(0f, Mathf.Min(Globals.CYCLIST_MAX_ENERGY, VirtualEnergy - consumedEnergy));

    // Moves the stored value a fraction deltaTime * 5 of the way toward this frame's consumption,
    // so a 0.02 second frame closes 10% of the gap.
    consumedEnergyLastUpdate = consumedEnergyLastUpdate - (consumedEnergyLastUpdate - consumedEnergy) * deltaTime * 5;
  }

  public float GetConsumedEnergyLastUpdate()
  {
    return consumedEnergyLastUpdate;
  }

  public bool DrinkWater()
  {
    return false;
  }

  public bool EatConsumableGel()
  {
    return false;
  }

  /// <summary>
  /// Only the first call after Reset has any effect. In individual time trials, though not team
  /// ones, passing the zone also triggers an immediate drink and gel.
  /// </summary>
  public void OnPassedRestockZone()
  {
    if (!PassedRestockZone)
    {
      this.PassedRestockZone = true;

      this.WaterBottleCount = 1;
      this.ConsumableGelCount = 1;

      if (GameplayController.Instance.IsTimeTrial && !GameplayController.Instance.IsTeamTimeTrial)
      {
        DrinkWater();
        EatConsumableGel();
      }
    }
  }

  /******* STATIC METHODS *******/
  public static List<int> GetListOfEnergyPointsForEachCyclist(TeamData teamData, CompetitionStateData competition)
  {
    List<int> ret = new List<int>();
    for (int i = 0; i < teamData.Cyclists.Count; ++i)
    {
      // Points needed to fill each cyclist, rounded up, so 2500 missing energy at 1000 per point
      // needs 3 points.
      ret.Add(Mathf.CeilToInt((Globals.CYCLIST_MAX_ENERGY - teamData.Cyclists[i].Energy) / Globals.CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT));
    }
    int sumOfEnergyPointsNeeded = ret.Sum();
    int energyPointsAvailable = competition.EnergyPointsAvailable;
    int index = 0;
    // While demand exceeds the available points, one point is removed from each cyclist in turn
    // from the first onward; needs of 3, 1 and 2 with 4 available become 2, 0 and 2.
    while (energyPointsAvailable < sumOfEnergyPointsNeeded)
    {
      ret[index] -= 1;
      --sumOfEnergyPointsNeeded;
      ++index;
      index = index >= teamData.Cyclists.Count ? 0 : index;
    }

    return ret;
  }

  /// <summary>
  /// Gives one point at a time to the teammate the helper selects until it finds none or the points
  /// run out, and returns the points left over.
  /// </summary>
  public static int AutoAssignCyclistEnergy(TeamData teamData, EtapeData etapeData, int energyPoints)
  {
    CyclistData cyclistDataToHaveEnergy = null;
    do
    {
      cyclistDataToHaveEnergy = GetTeammateWithLowestAndNotFullEnergy(teamData, etapeData);
      energyPoints = AddEnergyForCyclist(cyclistDataToHaveEnergy, energyPoints);
    } while (cyclistDataToHaveEnergy != null && energyPoints > 0);

    return energyPoints;
  }

  private static CyclistData GetTeammateWithLowestAndNotFullEnergy(TeamData teamData, EtapeData etapeData)
  {
    // The AI's strategy executor for this stage's objective is served first while it is below full
    // energy.
    CyclistData candidate = AIManager.SelectStrategyExecutor(AIManager.SelectObjectiveForTeam(teamData, etapeData), teamData.Cyclists);
    if (candidate.Energy < Globals.CYCLIST_MAX_ENERGY)
    { // 10 bars of energy
      return candidate;
    }
    else
    {
      List<CyclistData> cyclistsWithoutFullEnergy = teamData.Cyclists.FindAll(c => { return c.Energy < Globals.CYCLIST_MAX_ENERGY; }).ToList();

      if (cyclistsWithoutFullEnergy != null && cyclistsWithoutFullEnergy.Count > 0)
      {
        // Selects by earliest arrival time favoring the specialty ahead - its presumably the order to go in the feed
        List<CyclistData> resultList = null;

        if (etapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN)
        { // Mountain, use the cyclist with more mountain points
          // Lowest TotalTime wins, with every 1000 specialty points counting as one unit less
          // time, so 100 with 2000 points (98) sorts ahead of 99 with none.
          resultList = cyclistsWithoutFullEnergy.OrderBy(c => { return c.TotalTime - c.MountainPoints / 1000f; }).ToList();
        }
        else
        { // sprint, use the use with more sprint points
          resultList = cyclistsWithoutFullEnergy.OrderBy(c => { return c.TotalTime - c.SprintPoints / 1000f; }).ToList();
        }

        if (resultList != null && resultList.Count > 0)
        {
          return resultList[0];
        }
      }
    }

    return null;
  }

  public static bool AddEnergyForCyclist(CyclistData cyclistData, CompetitionStateData competition)
  {
    // A full point is spent even when less than one point's worth of energy is missing, because
    // the result is only capped.
    if (competition.EnergyPointsAvailable > 0 && cyclistData != null && cyclistData.Energy != Globals.CYCLIST_MAX_ENERGY)
    {
      cyclistData.Energy = Mathf.Min(cyclistData.Energy + Globals.CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT, Globals.CYCLIST_MAX_ENERGY);
      --competition.EnergyPointsAvailable;
      return true;
    }
    return false;
  }

  /// <summary>
  /// Same rule as the competition overload, but it returns the remaining count instead of a success
  /// flag.
  /// </summary>
  public static int AddEnergyForCyclist(CyclistData cyclistData, int energyPoints)
  {
    if (energyPoints > 0 && cyclistData != null && cyclistData.Energy != Globals.CYCLIST_MAX_ENERGY)
    {
      cyclistData.Energy = Mathf.Min(cyclistData.Energy + Globals.CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT, Globals.CYCLIST_MAX_ENERGY);
      --energyPoints;
    }

    return energyPoints;
  }
}
