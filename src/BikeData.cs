/*
 * Computes a bike's four stat totals (flat, mountain, finishing, aerodynamics) by adding up
 * per-level influence entries from the item database for five parts, using either the player
 * inventory's current part levels or a stored override array. RecalculateParams resets and
 * rebuilds the totals; it runs on construction, after a successful upgrade, and whenever override
 * levels are assigned. Upgrades go through the inventory with success and failure callbacks, and
 * the caller's callback runs in both cases. When this instance is the player's own bike data,
 * bike-related challenges are checked after an upgrade or override recompute.
 */
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using UnityEngine;

// The Bike Data represents the current values of a player's bike stats.
public class BikeData {
    // The way the bike's calculated is by adding up the effects from individual parts.
    private int[] overridenBikeUpgradeLevels;

    public BikeData() {
        RecalculateParams();
    }

    public int FlatEffect { get; private set; }
    public int MountainEffect { get; private set; }
    public int FinishingEffect { get; private set; }
    public int AerodynamicsEffect { get; private set; }

    /// <summary>
    /// Any part type outside these five cases yields null, and GetCurrentLevel would then throw
    /// when reading Level.
    /// </summary>
    public BikePartItem GetPart(BikePartType part) {
        switch (part) {
            case BikePartType.FRAME:
                return PlayerInventory.Instance.currentFrame;

            case BikePartType.HANDLEBAR:
                return PlayerInventory.Instance.currentHandlebar;

            case BikePartType.PEDAL:
                return PlayerInventory.Instance.currentPedal;

            case BikePartType.SHIFTER:
                return PlayerInventory.Instance.currentShifter;

            case BikePartType.WHEEL:
                return PlayerInventory.Instance.currentWheel;
        }

        return null;
    }

    public int GetCurrentLevel(BikePartType part) {
        return GetPart(part).Level;
    }

    public void IncreaseLevel(BikePartType type, System.Action callback = null) {
        // On success the totals are rebuilt before the caller's callback runs, so the callback
        // already sees the new values; the challenge check comes after the callback.
        PlayerInventory.Instance.UpgradeBikePart(type, () => {
                RecalculateParams();
                if (callback != null) callback();

                // Only check bike related challenges for the player's own bike.
                if (Singleton<GameDataManager>.Instance.PlayerStateData.BikeData == this) {
                    Singleton<GameDataManager>.Instance.BikeStaticData.CheckBikeRelatedChallenges(this);
                }
            },
            (ex) => {
                // On failure the exception is dropped and only the callback runs, so the totals
                // keep their previous values.
                if (callback != null) callback();
            });
    }

    public void RecalculateParams() {
        FlatEffect = 0;
        MountainEffect = 0;
        FinishingEffect = 0;
        AerodynamicsEffect = 0;
        // If the inventory, the current frame, the database or its frame list is missing, all four
        // totals stay at zero.
        if (PlayerInventory.Instance != null && PlayerInventory.Instance.currentFrame != null && ItemDatabase.Instance != null && ItemDatabase.Instance.I_Frames != null) {
            // The override wins over inventory levels, so upgrades do not change the totals while
            // an override is set.
            int[] levels = overridenBikeUpgradeLevels;
            if (levels == null) {
                levels = new[]
                          {
                              PlayerInventory.Instance.currentFrame.Level,
                              PlayerInventory.Instance.currentHandlebar.Level,
                              PlayerInventory.Instance.currentPedal.Level,
                              PlayerInventory.Instance.currentShifter.Level,
                              PlayerInventory.Instance.currentWheel.Level
                          };
            }
            // Level N adds the first N entries of the part's list, so levels are cumulative; e.g.
            // frame level 3 with flat influences 2, 3, 5 adds 10. A level of 0 adds nothing, and a
            // level above the list count adds the whole list.
            for (int i = 0; i < levels[0] && i < ItemDatabase.Instance.I_Frames.Count; i++) {
                FlatEffect       += ItemDatabase.Instance.I_Frames[i].FlatEffectInfluence;
                MountainEffect   += ItemDatabase.Instance.I_Frames[i].MountainEffectInfluence;
                FinishingEffect  += ItemDatabase.Instance.I_Frames[i].FinishingEffectInfluence;
                AerodynamicsEffect += ItemDatabase.Instance.I_Frames[i].AerodynamicsEffectInfluence;
            }

            for (int i = 0; i < levels[1] && i < ItemDatabase.Instance.I_Handlebars.Count; i++) {
                FlatEffect       += ItemDatabase.Instance.I_Handlebars[i].FlatEffectInfluence;
                MountainEffect   += ItemDatabase.Instance.I_Handlebars[i].MountainEffectInfluence;
                FinishingEffect  += ItemDatabase.Instance.I_Handlebars[i].FinishingEffectInfluence;
                AerodynamicsEffect += ItemDatabase.Instance.I_Handlebars[i].AerodynamicsEffectInfluence;
            }

            for (int i = 0; i < levels[2] && i < ItemDatabase.Instance.I_Pedals.Count; i++) {
                FlatEffect       += ItemDatabase.Instance.I_Pedals[i].FlatEffectInfluence;
                MountainEffect   += ItemDatabase.Instance.I_Pedals[i].MountainEffectInfluence;
                FinishingEffect  += ItemDatabase.Instance.I_Pedals[i].FinishingEffectInfluence;
                AerodynamicsEffect += ItemDatabase.Instance.I_Pedals[i].AerodynamicsEffectInfluence;
            }

            for (int i = 0; i < levels[3] && i < ItemDatabase.Instance.I_Shifters.Count; i++) {
                FlatEffect       += ItemDatabase.Instance.I_Shifters[i].FlatEffectInfluence;
                MountainEffect   += ItemDatabase.Instance.I_Shifters[i].MountainEffectInfluence;
                FinishingEffect  += ItemDatabase.Instance.I_Shifters[i].FinishingEffectInfluence;
                AerodynamicsEffect += ItemDatabase.Instance.I_Shifters[i].AerodynamicsEffectInfluence;
            }

            for (int i = 0; i < levels[4] && i < ItemDatabase.Instance.I_Wheels.Count; i++) {
                FlatEffect       += ItemDatabase.Instance.I_Wheels[i].FlatEffectInfluence;
                MountainEffect   += ItemDatabase.Instance.I_Wheels[i].MountainEffectInfluence;
                FinishingEffect  += ItemDatabase.Instance.I_Wheels[i].FinishingEffectInfluence;
                AerodynamicsEffect += ItemDatabase.Instance.I_Wheels[i].AerodynamicsEffectInfluence;
            }
        }
    }

    /// <summary>
    /// The array reference is kept rather than copied, so later changes to it take effect on the
    /// next recalculation. Passing null returns to inventory levels.
    /// </summary>
    public void AssignDifferentLevels(int[] levels) {
        overridenBikeUpgradeLevels = levels;
        RecalculateParams();

        // Only check bike related challenges for the player's own bike.
        if (Singleton<GameDataManager>.Instance.PlayerStateData.BikeData == this) {
            Singleton<GameDataManager>.Instance.BikeStaticData.CheckBikeRelatedChallenges(this);
        }
    }

    /// <summary>
    /// Applies one level to all five parts; e.g. 2 becomes {2, 2, 2, 2, 2}.
    /// </summary>
    public void AssignDifferentLevels(int allLevelsUpgradeValue) {
        AssignDifferentLevels(new[] {
            allLevelsUpgradeValue,
            allLevelsUpgradeValue,
            allLevelsUpgradeValue,
            allLevelsUpgradeValue,
            allLevelsUpgradeValue
        });
    }
}
