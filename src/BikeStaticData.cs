/*
 * Works out bicycle upgrade figures from the five part lists of the ItemDatabase singleton:
 * frames, handlebars, pedals, shifters and wheels. In each list, position i holds the part for
 * level i+1. Effect totals are computed on first read and cached in fields. The totals over every
 * item are cached per instance, while the totals of each list's first item are static and shared
 * by all instances. Level and upgrade queries walk the BikePartType enum, map each value to its
 * list through GetBikeParts, and compare list sizes and prices with the current levels in a
 * BikeData and with PlayerInventory's hard currency.
 */
using System.Collections.Generic;
using System;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using UnityEngine;

public class BikeStaticData
{
    /// <summary>
    /// Per-instance caches, -1 until first computed. The getters treat any value of zero or below
    /// as not cached, so a catalogue whose total is zero or negative is summed again on every read.
    /// </summary>
    private int _maximumFlatEffect = -1;
    private int _maximumMountainEffect = -1;
    private int _maximumFinishingEffect = -1;
    private int _maximumAerodynamicsEffect = -1;

    /// <summary>
    /// Static, so the first instance to read one of these fills it for every other instance, and it
    /// keeps that value for as long as the static field lives.
    /// </summary>
    private static int _basicBikeFlatEffect = -1;
    private static int _basicBikeMountainEffect = -1;
    private static int _basicBikeFinishingEffect = -1;
    private static int _basicBikeAerodynamicsEffect = -1;

    /// <summary>
    /// Adds FlatEffectInfluence over every item of all five lists, not just one part per type. For
    /// example, frames of 2, 3 and 5 with every other item at 0 give 10.
    /// </summary>
    public int MaximumFlatEffect
    {
        get
        {
            if (_maximumFlatEffect > 0)
            {
                return _maximumFlatEffect;
            }
            // Starts from zero instead of the -1 sentinel; without this reset every total would
            // come out one short.
            _maximumFlatEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
            {
                _maximumFlatEffect += ItemDatabase.Instance.I_Frames[i].FlatEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
            {
                _maximumFlatEffect += ItemDatabase.Instance.I_Handlebars[i].FlatEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
            {
                _maximumFlatEffect += ItemDatabase.Instance.I_Pedals[i].FlatEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
            {
                _maximumFlatEffect += ItemDatabase.Instance.I_Shifters[i].FlatEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
            {
                _maximumFlatEffect += ItemDatabase.Instance.I_Wheels[i].FlatEffectInfluence;
            }
            return _maximumFlatEffect;
        }
    }
    /// <summary>
    /// Same scheme as MaximumFlatEffect, summing MountainEffectInfluence over the whole catalogue.
    /// </summary>
    public int MaximumMountainEffect
    {
        get
        {
            if (_maximumMountainEffect > 0)
            {
                return _maximumMountainEffect;
            }
            _maximumMountainEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
            {
                _maximumMountainEffect += ItemDatabase.Instance.I_Frames[i].MountainEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
            {
                _maximumMountainEffect += ItemDatabase.Instance.I_Handlebars[i].MountainEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
            {
                _maximumMountainEffect += ItemDatabase.Instance.I_Pedals[i].MountainEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
            {
                _maximumMountainEffect += ItemDatabase.Instance.I_Shifters[i].MountainEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
            {
                _maximumMountainEffect += ItemDatabase.Instance.I_Wheels[i].MountainEffectInfluence;
            }
            return _maximumMountainEffect;
        }
    }
    /// <summary>
    /// Same scheme, summing FinishingEffectInfluence over every item of the five lists.
    /// </summary>
    public int MaximumFinishingEffect
    {
        get
        {
            if (_maximumFinishingEffect > 0)
            {
                return _maximumFinishingEffect;
            }
            _maximumFinishingEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
            {
                _maximumFinishingEffect += ItemDatabase.Instance.I_Frames[i].FinishingEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
            {
                _maximumFinishingEffect += ItemDatabase.Instance.I_Handlebars[i].FinishingEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
            {
                _maximumFinishingEffect += ItemDatabase.Instance.I_Pedals[i].FinishingEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
            {
                _maximumFinishingEffect += ItemDatabase.Instance.I_Shifters[i].FinishingEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
            {
                _maximumFinishingEffect += ItemDatabase.Instance.I_Wheels[i].FinishingEffectInfluence;
            }
            return _maximumFinishingEffect;
        }
    }
    /// <summary>
    /// Same scheme, summing AerodynamicsEffectInfluence over every item of the five lists.
    /// </summary>
    public int MaximumAerodynamicsEffect
    {
        get
        {
            if (_maximumAerodynamicsEffect > 0)
            {
                return _maximumAerodynamicsEffect;
            }
            _maximumAerodynamicsEffect = 0;
            for (int i = 0; i < ItemDatabase.Instance.I_Frames.Count; i++)
            {
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Frames[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Handlebars.Count; i++)
            {
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Handlebars[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Pedals.Count; i++)
            {
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Pedals[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Shifters.Count; i++)
            {
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Shifters[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < ItemDatabase.Instance.I_Wheels.Count; i++)
            {
                _maximumAerodynamicsEffect += ItemDatabase.Instance.I_Wheels[i].AerodynamicsEffectInfluence;
            }
            return _maximumAerodynamicsEffect;
        }
    }
    /// <summary>
    /// Adds FlatEffectInfluence of element 0 of each list, which is the level-1 part of each type.
    /// Every list must have at least one item, or indexing throws.
    /// </summary>
    public int BasicBikeFlatEffect
    {
        get
        {
            if (_basicBikeFlatEffect > 0)
            {
                return _basicBikeFlatEffect;
            }
            _basicBikeFlatEffect = ItemDatabase.Instance.I_Frames[0].FlatEffectInfluence + ItemDatabase.Instance.I_Handlebars[0].FlatEffectInfluence + ItemDatabase.Instance.I_Pedals[0].FlatEffectInfluence + ItemDatabase.Instance.I_Shifters[0].FlatEffectInfluence + ItemDatabase.Instance.I_Wheels[0].FlatEffectInfluence;
            return _basicBikeFlatEffect;
        }
    }
    /// <summary>
    /// Level-1 sum of MountainEffectInfluence, cached in the shared static field.
    /// </summary>
    public int BasicBikeMountainEffect
    {
        get
        {
            if (_basicBikeMountainEffect > 0)
            {
                return _basicBikeMountainEffect;
            }
            _basicBikeMountainEffect = ItemDatabase.Instance.I_Frames[0].MountainEffectInfluence + ItemDatabase.Instance.I_Handlebars[0].MountainEffectInfluence + ItemDatabase.Instance.I_Pedals[0].MountainEffectInfluence + ItemDatabase.Instance.I_Shifters[0].MountainEffectInfluence + ItemDatabase.Instance.I_Wheels[0].MountainEffectInfluence;
            return _basicBikeMountainEffect;
        }
    }
    /// <summary>
    /// Level-1 sum of FinishingEffectInfluence, cached in the shared static field.
    /// </summary>
    public int BasicBikeFinishingEffect
    {
        get
        {
            if (_basicBikeFinishingEffect > 0)
            {
                return _basicBikeFinishingEffect;
            }
            _basicBikeFinishingEffect = ItemDatabase.Instance.I_Frames[0].FinishingEffectInfluence + ItemDatabase.Instance.I_Handlebars[0].FinishingEffectInfluence + ItemDatabase.Instance.I_Pedals[0].FinishingEffectInfluence + ItemDatabase.Instance.I_Shifters[0].FinishingEffectInfluence + ItemDatabase.Instance.I_Wheels[0].FinishingEffectInfluence;
            return _basicBikeFinishingEffect;
        }
    }
    /// <summary>
    /// Level-1 sum of AerodynamicsEffectInfluence, cached in the shared static field.
    /// </summary>
    public int BasicBikeAerodynamicsEffect
    {
        get
        {
            if (_basicBikeAerodynamicsEffect > 0)
            {
                return _basicBikeAerodynamicsEffect;
            }
            _basicBikeAerodynamicsEffect = ItemDatabase.Instance.I_Frames[0].AerodynamicsEffectInfluence + ItemDatabase.Instance.I_Handlebars[0].AerodynamicsEffectInfluence + ItemDatabase.Instance.I_Pedals[0].AerodynamicsEffectInfluence + ItemDatabase.Instance.I_Shifters[0].AerodynamicsEffectInfluence + ItemDatabase.Instance.I_Wheels[0].AerodynamicsEffectInfluence;
            return _basicBikeAerodynamicsEffect;
        }
    }
    /// <summary>
    /// Returns the part one level above currentLevel, clamped to the last part. With 5 frames,
    /// currentLevel 2 gives index 2, the level-3 frame. currentLevel 5 fails the bound check and
    /// gives index 4, the level-5 frame again.
    /// </summary>
    public BikePartItem GetNextPart(BikePartType part, int currentLevel)
    {
        // Works out to currentLevel itself, because level L sits at index L-1, so the next level
        // L+1 sits at index L.
        int index = (currentLevel + 1) - 1;
        if (index < GetMaximumLevel(part))
        {
            return GetBikeParts(part)[index];
        }
        return GetBikeParts(part)[index - 1];
    }
    /// <summary>
    /// Asking for the next part after level-1 yields index level-1, which is the part for that
    /// exact level; level 3 reads index 2.
    /// </summary>
    public BikePartItem GetPart(BikePartType part, int level)
    {
        return GetNextPart(part, level - 1);
    }
    /// <summary>
    /// The highest level equals the number of items in the list, since levels run from 1 up to
    /// Count.
    /// </summary>
    public int GetMaximumLevel(BikePartType part)
    {
        return GetBikeParts(part).Count;
    }
    /// <summary>
    /// Adds the list sizes over every BikePartType value, giving the number of level-ups across the
    /// whole bike.
    /// </summary>
    public int GetTotalMaximumLevel()
    {
        int maximumLevel = 0;
        foreach (BikePartType value in Enum.GetValues(typeof(BikePartType)))
        {
            maximumLevel += GetBikeParts(value).Count;
        }
        return maximumLevel;
    }
    /// <summary>
    /// Adds, for each part type, how many levels remain above the bike's current one.
    /// </summary>
    public int GetNumberOfRemainingParts(BikeData bikeData)
    {
        int remainingParts = 0;

        foreach (BikePartType value in Enum.GetValues(typeof(BikePartType)))
        {
            var maxLevel = GetMaximumLevel(value);
            var currLevel = bikeData.GetCurrentLevel(value);
            // With 5 frames and the frame at level 3, this adds 2. A level above the list size
            // would subtract.
            remainingParts += maxLevel - currLevel;
        }

        return remainingParts;
    }
    /// <summary>
    /// The single mapping from enum value to list that every level method depends on. An enum value
    /// without a case here gets null.
    /// </summary>
    private List<BikePartItem> GetBikeParts(BikePartType type)
    {
        switch (type)
        {
            case BikePartType.FRAME:
                return ItemDatabase.Instance.I_Frames;
            case BikePartType.HANDLEBAR:
                return ItemDatabase.Instance.I_Handlebars;
            case BikePartType.PEDAL:
                return ItemDatabase.Instance.I_Pedals;
            case BikePartType.SHIFTER:
                return ItemDatabase.Instance.I_Shifters;
            case BikePartType.WHEEL:
                return ItemDatabase.Instance.I_Wheels;

            default: return null;
        }
    }
    /// <summary>
    /// Checks part types in a fixed order and returns at the first one the player can buy. It is
    /// false only when none of the five can be bought.
    /// </summary>
    public bool CanBeUpgraded(BikeData bikeData)
    {
        if (IsPartPurchasable(BikePartType.FRAME, bikeData))
        {
            return true;
        }
        if (IsPartPurchasable(BikePartType.HANDLEBAR, bikeData))
        {
            return true;
        }
        if (IsPartPurchasable(BikePartType.PEDAL, bikeData))
        {
            return true;
        }
        if (IsPartPurchasable(BikePartType.SHIFTER, bikeData))
        {
            return true;
        }
        if (IsPartPurchasable(BikePartType.WHEEL, bikeData))
        {
            return true;
        }
        return false;
    }
    public bool IsPartPurchasable(BikePartType part, BikeData bikeData)
    {
        // The level check comes first, so a maxed-out part never has its price read. Otherwise the
        // next part's Price must not exceed the current hard currency amount.
        return ((bikeData.GetCurrentLevel(part) < GetMaximumLevel(part)) && GetNextPart(part, bikeData.GetCurrentLevel(part)).Price <= PlayerInventory.Instance.HardCurrencyAmount);
    }
    /// <summary>
    /// Adds the current level of every part type; five parts at level 2 give 10.
    /// </summary>
    public int GetBikeLevel(BikeData bikeData)
    {
        int level = 0;
        foreach (BikePartType part in Enum.GetValues(typeof(BikePartType)))
        {
            level += bikeData.GetCurrentLevel(part);
        }
        return level;
    }
    /// <summary>
    /// Returns the lowest current level over all part types; levels 3, 1, 4, 2, 2 give 1.
    /// </summary>
    public int GetMinimumLevelOfAllParts(BikeData bikeData)
    {
        // Seeded with int.MaxValue so that the first part's level always replaces it.
        int level = int.MaxValue;
        foreach (BikePartType part in Enum.GetValues(typeof(BikePartType)))
        {
            if (bikeData.GetCurrentLevel(part) < level)
            {
                level = bikeData.GetCurrentLevel(part);
            }
        }
        return level;
    }
    /// <summary>
    /// Returns the highest current level over all part types, seeded with int.MinValue for the same
    /// reason.
    /// </summary>
    public int GetMaximumLevelOfAllParts(BikeData bikeData)
    {
        var level = int.MinValue;
        foreach (BikePartType part in Enum.GetValues(typeof(BikePartType)))
        {
            if (bikeData.GetCurrentLevel(part) > level)
            {
                level = bikeData.GetCurrentLevel(part);
            }
        }
        return level;
    }
    /// <summary>
    /// Adds the current levels of all part types, the same sum as GetBikeLevel.
    /// </summary>
    public int GetSumOfAllLevels(BikeData bikeData)
    {
        int level = 0;
        foreach (BikePartType part in Enum.GetValues(typeof(BikePartType)))
        {
            level += bikeData.GetCurrentLevel(part);
        }
        return level;
    }
    /// <summary>
    /// Works out the bike's progress flags from each part's current level in a single pass over the
    /// part types.
    /// </summary>
    public void CheckBikeRelatedChallenges(BikeData bikeData)
    {
        bool maxedOut = true;
        bool eachPartIsAtLeastLevel1 = true;
        bool eachPartIsAtLeastLevel2 = true;
        bool eachPartIsAtLeastLevel3 = true;
        bool eachPartIsAtLeastLevel4 = true;
        bool eachPartIsAtLeastLevel5 = true;
        bool eachPartIsAtLeastLevel6 = true;
        bool eachPartIsAtLeastLevel7 = true;
        bool eachPartIsAtLeastLevel8 = true;
        bool eachPartIsAtLeastLevel9 = true;
        bool eachPartIsAtLeastLevel10 = true;
        bool onePartIsLevel2 = false;
        bool onePartIsLevel3 = false;
        bool onePartIsLevel4 = false;
        bool onePartIsLevel5 = false;
        bool onePartIsLevel6 = false;
        bool onePartIsLevel7 = false;
        bool onePartIsLevel8 = false;
        bool onePartIsLevel9 = false;
        bool onePartIsLevel10 = false;
        foreach (BikePartType part in Enum.GetValues(typeof(BikePartType)))
        {
            var level = bikeData.GetCurrentLevel(part);
            // maxedOut stays true only when every part's level equals its list size.
            if (level != GetMaximumLevel(part))
            {
                maxedOut = false;
            }

            if (level <= 1)
            {
                eachPartIsAtLeastLevel1 = false;
            }

            // Each "at least" flag starts true and is cleared by any part below its threshold, so
            // after the loop it reflects the lowest part level. With levels 3, 5, 2, 4, 4, level 2
            // stays true and level 3 turns false.
            if (level < 2)
            {
                eachPartIsAtLeastLevel2 = false;
            }

            if (level < 3)
            {
                eachPartIsAtLeastLevel3 = false;
            }

            if (level < 4)
            {
                eachPartIsAtLeastLevel4 = false;
            }

            if (level < 5)
            {
                eachPartIsAtLeastLevel5 = false;
            }

            if (level < 6)
            {
                eachPartIsAtLeastLevel6 = false;
            }

            if (level < 7)
            {
                eachPartIsAtLeastLevel7 = false;
            }
            if (level < 8)
            {
                eachPartIsAtLeastLevel8 = false;
            }

            if (level < 9)
            {
                eachPartIsAtLeastLevel9 = false;
            }

            if (level < 10)
            {
                eachPartIsAtLeastLevel10 = false;
            }
            
            // Each "one part" flag starts false and is set by any part at or above its level, so
            // it reflects the highest part level. With levels 3, 5, 2, 4, 4, level 5 is set and
            // level 6 is not.
            if (level >= 2)
            {
                onePartIsLevel2 = true;
            }

            if (level >= 3)
            {
                onePartIsLevel3 = true;
            }

            if (level >= 4)
            {
                onePartIsLevel4 = true;
            }

            if (level >= 5)
            {
                onePartIsLevel5 = true;
            }

            if (level >= 6)
            {
                onePartIsLevel6 = true;
            }

            if (level >= 7)
            {
                onePartIsLevel7 = true;
            }

            if (level >= 8)
            {
                onePartIsLevel8 = true;
            }

            if (level >= 9)
            {
                onePartIsLevel9 = true;
            }

            if (level >= 10)
            {
                onePartIsLevel10 = true;
            }
        }
    }
}
