/*
 * Static helpers shared across the game: converting distances and parsing strings into ints,
 * floats, bools, dates and colours, MD5 hex digests, localization keys for days, months,
 * nationalities and cyclist types, rank suffixes, jersey choice and sprite loading, file-size
 * formatting, item-collection merging, and the per-cyclist speed and energy modifiers used in
 * races. The class keeps no fields, so calls need no set order. The localization helpers all read
 * the current language singleton. The two modifier methods both pick a skill set through
 * GetCorrectSkillSetData, then rescale its value with the same normalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;
using Belvinia.Entities.Main;
using Belvinia.Entities.Inventory;

public static class Helpers
{
    /// <summary>
    /// Returns true only when the current language is English. KilometersInMilesIfNecessary uses
    /// this check to decide whether to convert.
    /// </summary>
    public static bool ShouldDisplayMilesNotKilometers()
    {
        return LocalizationManager.Instance.CurrentLanguage == Language.ENGLISH;
    }

    public static float KilometersInMilesIfNecessary(float value)
    {
        if (ShouldDisplayMilesNotKilometers())
        {
            // 1.61 is the kilometre-to-mile factor, so 100 km becomes about 62.1 miles. Any other
            // language gets the value back unchanged.
            return value / 1.61f;
        }

        return value;
    }

    /// <summary>
    /// Expects comma-separated integers, so "3,10,42" gives [3, 10, 42]. Convert.ToInt32 throws a
    /// FormatException on an empty or non-numeric piece, so an empty string or a trailing comma
    /// fails rather than yielding zero. A null text throws on Split.
    /// </summary>
    public static int[] ParseStringToIntArray(string text)
    {
        var strings = text.Split(',');
        var ints = new int[strings.Length];

        for (int i = 0; i < strings.Length; i++)
        {
            ints[i] = Convert.ToInt32(strings[i]);
        }
        return ints;
    }

    /// <summary>
    /// Reads an RRGGBB string with no leading symbol and ignores any characters after the sixth.
    /// The input is upper-cased because HexToInt only recognises upper-case letters. Shorter
    /// strings are left-padded with zeros, so "FF" becomes "0000FF", which is pure blue. Alpha is
    /// always 1.
    /// </summary>
    public static Color GetColorFromHex(string hexColor)
    {
        hexColor = hexColor.ToUpper();

        while (hexColor.Length < 6)
        {
            hexColor = "0" + hexColor;
        }

        // Each channel is the high digit times 16 plus the low digit, divided by 255 to give 0..1.
        // For "80" that is (0 + 8*16) / 255, about 0.502.
        var rNum = (HexToInt(hexColor[1]) + (HexToInt(hexColor[0]) * 16.00f)) / 255.00f;
        var gNum = (HexToInt(hexColor[3]) + (HexToInt(hexColor[2]) * 16.00f)) / 255.00f;
        var bNum = (HexToInt(hexColor[5]) + (HexToInt(hexColor[4]) * 16.00f)) / 255.00f;
        var color = new Color();
        color.r = rNum;
        color.g = gNum;
        color.b = bNum;
        color.a = 1f;
        return color;
    }

    /// <summary>
    /// Maps 0-9 and upper-case A-F to 0..15. Any other character, lower-case letters included,
    /// returns -1.
    /// </summary>
    private static int HexToInt(char hexChar)
    {
        switch (hexChar)
        {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'B':
                return 11;
            case 'C':
                return 12;
            case 'D':
                return 13;
            case 'E':
                return 14;
            case 'F':
                return 15;
            default:
                break;
        }

        return -1;
    }

    /// <summary>
    /// Returns the MD5 digest of the input's UTF-8 bytes as 32 lower-case hex characters.
    /// </summary>
    public static string Md5Sum(string strToEncrypt)
    {
        var ue = new System.Text.UTF8Encoding();
        var bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        var md5 = new MD5CryptoServiceProvider();
        var hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        var hashString = string.Empty;

        for (var i = 0; i < hashBytes.Length; i++)
        {
            // Convert.ToString with base 16 drops leading zeros, so byte 0x0A would come out as
            // "a". Padding each byte to two characters keeps the output at exactly two per byte.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    /// <summary>
    /// Helper call for debug log messages.
    /// </summary>
    /// <param name="message">Message to log.</param>
    /// <param name="type">Log message type.</param>
    [System.Diagnostics.Conditional("FENVALIN_DEBUG")]
    public static void DebugLog(string message, DebugType type = DebugType.GENERIC)
    {
    }

    /// <summary>
    /// Logs a Unity warning only when the condition is false. Execution continues either way, so
    /// nothing is thrown.
    /// </summary>
    public static void AssertWarning(bool condition, string message)
    {
        if (!condition)
        {
            Debug.LogWarning(message);
        }
    }

    /// <summary>
    /// Same pattern as AssertWarning but logs at error level. It never throws or stops execution.
    /// </summary>
    public static void AssertError(bool condition, string message)
    {
        if (!condition)
        {
            Debug.LogError(message);
        }
    }

    public static void DefaultBelviniaErrorHandling(string methodName, Exception error, FacebookManager.ErrorCallback errorCallback = null)
    {
        // A null exception or a null message both produce the fixed generic text, so the callback
        // always receives a non-null string.
        var message = error != null && error.Message != null ? error.Message.ToString() : "Server generic error";

        // Without a callback the message is built and then dropped.
        if (errorCallback != null)
        {
            errorCallback(message);
        }
    }

    public static string GetLocalizedNationality(string nationality)
    {
        // Upper-cases the code so lower-case and mixed-case input map to the same localization
        // key.
        return LocalizationManager.Instance.GetLocalizedString(nationality.ToUpper());
    }

    public static string GetLocalizedCyclistType(CyclistType type)
    {
        // The key is "ID_" plus the enum member name, so renaming a CyclistType member changes
        // which localized string is found. GetLocalizedCyclistCategory builds its keys the same
        // way.
        return LocalizationManager.Instance.GetLocalizedString("ID_" + type.ToString());
    }

    public static string GetLocalizedCyclistCategory(LeagueCategory league)
    {
        return LocalizationManager.Instance.GetLocalizedString("ID_" + league.ToString());
    }

    public static string ReadAllText(string path)
    {
        // The using block disposes the reader even if reading throws.
        using (var streamReader = new StreamReader(path))
        {
            return streamReader.ReadToEnd();
        }
    }

    public static float StringToFloat(string value)
    {
        // Parses with the invariant culture, so a dot is always the decimal separator. "1.5" gives
        // 1.5 even on a device whose locale uses a comma.
        return (float)Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static bool StringToBool(string value)
    {
        // Expects integer text: "0" gives false, and any other integer, such as "1" or "-2", gives
        // true. Text like "true" makes int.Parse throw a FormatException.
        return Convert.ToBoolean(int.Parse(value));
    }

    /// <summary>
    /// Values 1 to 6 match System.DayOfWeek, Monday to Saturday, but Sunday is case 7 rather than
    /// DayOfWeek.Sunday's 0. Any unmatched value, 0 included, keeps the initial key and returns
    /// Monday.
    /// </summary>
    public static string GetLocalizedDayOfWeek(int day)
    {
        var localizationID = "ID_MONDAY";

        switch (day)
        {
            case (int)DayOfWeek.Monday:
                localizationID = "ID_MONDAY";
                break;
            case (int)DayOfWeek.Tuesday:
                localizationID = "ID_TUESDAY";
                break;
            case (int)DayOfWeek.Wednesday:
                localizationID = "ID_WEDNESDAY";
                break;
            case (int)DayOfWeek.Thursday:
                localizationID = "ID_THURSDAY";
                break;
            case (int)DayOfWeek.Friday:
                localizationID = "ID_FRIDAY";
                break;
            case (int)DayOfWeek.Saturday:
                localizationID = "ID_SATURDAY";
                break;
            case 7:
                localizationID = "ID_SUNDAY";
                break;
        }

        return LocalizationManager.Instance.GetLocalizedString(localizationID);
    }

    /// <summary>
    /// Months are numbered 1 to 12. The DayOfWeek casts in the first six cases matter only for
    /// their integer values, Monday being 1 through Saturday being 6. The default branch shares the
    /// January case, so 0, negative and out-of-range values all give January.
    /// </summary>
    public static string GetLocalizedMonth(int month)
    {
        var localizationID = "ID_MONDAY";

        switch (month)
        {
            case (int)System.DayOfWeek.Monday:
            default:
                localizationID = "ID_JANUARY";
                break;
            case (int)System.DayOfWeek.Tuesday:
                localizationID = "ID_FEBRUARY";
                break;
            case (int)System.DayOfWeek.Wednesday:
                localizationID = "ID_MARCH";
                break;
            case (int)System.DayOfWeek.Thursday:
                localizationID = "ID_APRIL";
                break;
            case (int)System.DayOfWeek.Friday:
                localizationID = "ID_MAY";
                break;
            case (int)System.DayOfWeek.Saturday:
                localizationID = "ID_JUNE";
                break;
            case 7:
                localizationID = "ID_JULY";
                break;
            case 8:
                localizationID = "ID_AUGUST";
                break;
            case 9:
                localizationID = "ID_SEPTEMBER";
                break;
            case 10:
                localizationID = "ID_OCTOBER";
                break;
            case 11:
                localizationID = "ID_NOVEMBER";
                break;
            case 12:
                localizationID = "ID_DECEMBER";
                break;
        }

        return LocalizationManager.Instance.GetLocalizedString(localizationID);
    }

    /// <summary>
    /// Copies the first five cyclist ids in list order and ignores any further entries. A list with
    /// fewer than five entries throws ArgumentOutOfRangeException.
    /// </summary>
    public static int[] GetCyclistsIdsTable(List<CyclistData> cyclists)
    {
        return new int[]
            {
                cyclists[0].StaticData.CyclistId,
                cyclists[1].StaticData.CyclistId,
                cyclists[2].StaticData.CyclistId,
                cyclists[3].StaticData.CyclistId,
                cyclists[4].StaticData.CyclistId
            };
    }

    /// <summary>
    /// When the flag is false, the result is only a new list copied from the array. When true, each
    /// non-player team has CalculateValuesForInactives called before its InactiveCyclists are read
    /// and appended after the array's cyclists. The player's team adds nothing in either case.
    /// </summary>
    public static List<Cyclist> GetAllCyclists(bool shouldOptimizePerformance, Cyclist[] cyclists, List<Team> teams)
    {
        if (!shouldOptimizePerformance)
        {
            // ToList gives a new list, so callers can add to it without changing the array.
            return cyclists.ToList();
        }

        var allCyclists = new List<Cyclist>(cyclists);
        foreach (var t in teams)
        {
            if (!t.Data.IsPlayerTeam)
            {
                t.CalculateValuesForInactives();
                foreach (var c in t.InactiveCyclists)
                {
                    allCyclists.Add(c);
                }
            }
        }
        return allCyclists;
    }

    /// <summary>
    /// The int's four bytes, in BitConverter's machine byte order, become the Guid's first four
    /// bytes and the other twelve stay zero. On a little-endian device, 1 gives
    /// 00000001-0000-0000-0000-000000000000.
    /// </summary>
    public static Guid IntToGuid(int value)
    {
        var bytes = new byte[16];
        BitConverter.GetBytes(value).CopyTo(bytes, 0);
        return new Guid(bytes);
    }

    public static string GetRankText(int rank)
    {
        return rank.ToString() + GetRankSuffix(rank);
    }

    /// <summary>
    /// The suffix depends on the last digit, but a last two digits of 11, 12 or 13 override it. So
    /// 1, 21 and 101 get "st", while 11, 111 and 211 get "th"; 2/12 and 3/13 follow the same
    /// pattern. Negative ranks fall through to "th".
    /// </summary>
    public static string GetRankSuffix(int rank)
    {
        var rankSuffix = string.Empty;

        var lastDigit = rank % 10;
        var lastTwoDigits = rank % 100;
        if ((rank == 1 || lastDigit == 1) && lastTwoDigits != 11)
        {
            rankSuffix = "st";
        }
        else if ((rank == 2 || lastDigit == 2) && lastTwoDigits != 12)
        {
            rankSuffix = "nd";
        }
        else if ((rank == 3 || lastDigit == 3) && lastTwoDigits != 13)
        {
            rankSuffix = "rd";
        }
        else
        {
            rankSuffix = "th";
        }

        return rankSuffix;
    }

    /// <summary>
    /// When a rider holds several jerseys, one is chosen in priority order: time, sprint, mountain,
    /// additional. A rider holding both sprint and mountain shows mountain on a normal mountain
    /// stage and sprint on every other stage type. A rider holding none gets UNKNOWN_JERSEY.
    /// </summary>
    public static JerseyType GetWearingJersey(CyclistData cyclistData, EtapeSubType etapeSubType)
    {
        var isNormalMountainStage = etapeSubType == EtapeSubType.NORMAL_MOUNTAIN;

        if (cyclistData.IsTimeRankingJerseyWearer)
        {
            return JerseyType.TIME_RANKING_JERSEY;
        }
        if (cyclistData.IsSprintRankingJerseyWearer)
        {
            if (isNormalMountainStage && cyclistData.IsMountainRankingJerseyWearer)
            {
                return JerseyType.MOUNTAIN_RANKING_JERSEY;
            }
            return JerseyType.SPRINT_RANKING_JERSEY;
        }
        if (cyclistData.IsMountainRankingJerseyWearer)
        {
            return JerseyType.MOUNTAIN_RANKING_JERSEY;
        }
        if (cyclistData.IsAdditionalRankingJerseyWearer)
        {
            return JerseyType.ADDITIONAL_RANKING_JERSEY;
        }
        return JerseyType.UNKNOWN_JERSEY;
    }

    #region [Jerseys Sprites]
    //ingame-jerseys-fenvalin

    public static void SetCorrectIngameJersey(Image jerseyImage, CompetitionType competitionType, JerseyType jerseyType, bool disableImageIfNeeded = false)
    {
        // Turns the jersey type into the sprite name inside the prefix's sprite set.
        // UNKNOWN_JERSEY and any other unlisted type leave it null.
        var jerseyName = (string)null;

        if (jerseyType == JerseyType.TIME_RANKING_JERSEY)
        {
            jerseyName = "time";
        }
        else if (jerseyType == JerseyType.SPRINT_RANKING_JERSEY)
        {
            jerseyName = "sprint";
        }
        else if (jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY)
        {
            jerseyName = "mountain";
        }
        else if (jerseyType == JerseyType.ADDITIONAL_RANKING_JERSEY)
        {
            jerseyName = "additional";
        }

        var prefix = (string)null;

        // Only these two competition types have a sprite set. Any other type leaves the prefix
        // null, so no sprite is loaded.
        switch (competitionType)
        {
            case CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION:
                {
                    prefix = "ingame-jerseys-fenvalin";
                    break;
                }
            case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION:
                {
                    prefix = "ingame-jerseys-lv";
                    break;
                }
        }

        // A sprite is loaded only when both names are known. With disableImageIfNeeded, the image
        // object is shown before loading and hidden otherwise. Without it, the image's active
        // state and current sprite are left as they were.
        if (jerseyName != null && prefix != null)
        {
            if (disableImageIfNeeded)
            {
                jerseyImage.gameObject.SetActive(true);
            }

            SpriteLoader.LoadSprite(jerseyImage, prefix, jerseyName);
        }
        else
        {
            if (disableImageIfNeeded)
            {
                jerseyImage.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Types other than the three listed, additional and unknown included, fall back to "time".
    /// </summary>
    public static string GetJerseyImageName(JerseyType type)
    {
        switch (type)
        {
            case JerseyType.TIME_RANKING_JERSEY:
                return "time";
            case JerseyType.SPRINT_RANKING_JERSEY:
                return "sprint";
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return "mountain";
            default:
                return "time";
        }
    }

    /// <summary>
    /// Same mapping as GetJerseyImageName but to the multi-rank sprite names. Unlisted types fall
    /// back to "yellowRanks".
    /// </summary>
    public static string GetMultiJerseyImageName(JerseyType type)
    {
        switch (type)
        {
            case JerseyType.TIME_RANKING_JERSEY:
                return "yellowRanks";
            case JerseyType.SPRINT_RANKING_JERSEY:
                return "greenRanks";
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                return "polkaRanks";
            default:
                return "yellowRanks";
        }
    }
    #endregion

    /// <summary>
    /// Integer division picks the largest unit the size fills at least once and truncates the
    /// result. So 1023 gives "1023 B", 1536 gives "1 KB", and 5 MB plus one byte gives "5 MB".
    /// Negative sizes always land in the byte branch, and there is no unit above GB.
    /// </summary>
    public static string FormatFileSize(long size)
    {
        if (size / 1024 < 1)
        {
            return size + " B";
        }
        else if (size / (1024 * 1024) < 1)
        {
            return size / 1024 + " KB";
        }
        else if (size / (1024 * 1024 * 1024) < 1)
        {
            return size / (1024 * 1024) + " MB";
        }
        else
        {
            return size / (1024 * 1024 * 1024) + " GB";
        }
    }

    /// <summary>
    /// Uses the same thresholds and truncation as the string overload, but returns the number and
    /// the unit separately so callers can format them.
    /// </summary>
    public static long FormatFileSize(long size, out string unit)
    {
        if (size / 1024 < 1)
        {
            unit = "B";
            return size;
        }
        else if (size / (1024 * 1024) < 1)
        {
            unit = "KB";
            return size / 1024;
        }
        else if (size / (1024 * 1024 * 1024) < 1)
        {
            unit = "MB";
            return size / (1024 * 1024);
        }
        else
        {
            unit = "GB";
            return size / (1024 * 1024 * 1024);
        }
    }

    /// <summary>
    /// A null source does nothing; the target must already exist. A key already present has the
    /// value added onto it, and a new key is inserted. So a target {A:2} merged with {A:3, B:1}
    /// becomes {A:5, B:1}.
    /// </summary>
    public static void AddItemsToItemCollection (ref ItemsCollection outItemCollection, ItemsCollection items)
    {
        if (items == null)
        {
            return;
        }

        foreach (var item in items)
        {
            if (outItemCollection.ContainsKey(item.Key))
            {
                outItemCollection[item.Key] += item.Value;
            }
            else
            {
                outItemCollection.Add(item.Key, item.Value);
            }
        }
    }

    /// <summary>
    /// Without a matching skill set the result is the neutral 1. Otherwise the trained energy value
    /// for the current road is rescaled so that higher skill gives a lower result.
    /// </summary>
    public static float GetCorrectSkillSetEnergyModificator(Cyclist cyclist)
    {
        var skillSet = GetCorrectSkillSetData(cyclist);
        var roadType = cyclist.GetCurrentRoadType();
        if (skillSet != null)
        {
            var energyModificator = 0f;

            var equipmentEffect = 0f;
            // The equipment bonus follows the road type, except that OFFENSIVE_GIVE_ALL_YOU_HAVE
            // always uses the finishing bonus on any road.
            if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
            {
                if (roadType == MapRoadType.FLAT)
                {
                    equipmentEffect = cyclist.BikeFlatEffectInfluenceCache;
                }
                else
                {
                    equipmentEffect = cyclist.BikeMountainEffectInfluenceCache;
                }
            }
            else
            {
                equipmentEffect = cyclist.BikeFinishingEffectInfluenceCache;
            }

            if (roadType == MapRoadType.FLAT)
            {
                energyModificator = skillSet.GetEnergyModificatorOnFlatWithTraining(equipmentEffect);
            }
            else
            {
                energyModificator = skillSet.GetEnergyModificatorOnMountainWithTraining(equipmentEffect);
            }
            // With x = (value - min) / normalization, the next steps give 2 - (x + 0.5) = 1.5 - x,
            // then (1 - x) * 1.2 + 0.4 = 1.6 - 1.2x. So x = 0 gives 1.6, x = 0.5 gives 1.0 and x =
            // 1 gives 0.4.
            energyModificator = (energyModificator - skillSet.StaticData.EnergyModificatorMin) / skillSet.StaticData.GetEnergyNormalizationValue();
            energyModificator += 0.5f;
            energyModificator = 2f - energyModificator;
            energyModificator = (energyModificator - 0.5f) * 1.2f + 0.4f;
            return energyModificator;
        }
        return 1f;
    }

    /// <summary>
    /// Starts at 1 so a cyclist with no matching skill set still moves at neutral speed, and the
    /// morale booster below can still apply.
    /// </summary>
    public static float GetCorrectSkillSetSpeedModificator(Cyclist cyclist)
    {
        var skillSet = GetCorrectSkillSetData(cyclist);
        var roadType = cyclist.GetCurrentRoadType();
        var speedModificator = 1.0f;

        if (skillSet != null)
        {
            var equipmentEffect = 0f;
            // Chooses the equipment bonus by the same rule as the energy modifier.
            if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
            {
                if (roadType == MapRoadType.FLAT)
                {
                    equipmentEffect = cyclist.BikeFlatEffectInfluenceCache;
                }
                else
                {
                    equipmentEffect = cyclist.BikeMountainEffectInfluenceCache;
                }
            }
            else
            {
                equipmentEffect = cyclist.BikeFinishingEffectInfluenceCache;
            }

            if (roadType == MapRoadType.FLAT)
            {
                speedModificator = skillSet.GetSpeedModificatorOnFlatWithTraining(equipmentEffect);
            }
            else
            {
                speedModificator = skillSet.GetSpeedModificatorOnMountainWithTraining(equipmentEffect);
            }
            // With x = (value - min) / normalization, the steps reduce to (x + 0.5 - 0.5) * 1.2 +
            // 0.4 = 1.2x + 0.4. So x = 0 gives 0.4, x = 0.5 gives 1.0 and x = 1 gives 1.6, the
            // mirror of the energy curve.
            speedModificator = (speedModificator - skillSet.StaticData.SpeedModificatorMin) / skillSet.StaticData.GetSpeedNormalizationValue();
            speedModificator += 0.5f;
            speedModificator = (speedModificator - 0.5f) * 1.2f + 0.4f;
        }

        // The booster doubles the value and caps it at 2.5. So 1.0 becomes 2.0, and 1.6 would be
        // 3.2 but is capped at 2.5.
        if (cyclist.IsUsingMoraleBooster())
        {
            speedModificator *= 2;
            if (speedModificator > 2.5f)
            {
                speedModificator = 2.5f;
            }
        }
        return speedModificator;
    }

    /// <summary>
    /// Maps the cyclist's current action to the trained skill set for it, with several actions
    /// sharing one set. Any unlisted action returns null, which both modifier methods treat as the
    /// neutral case.
    /// </summary>
    public static CyclistSkillsSetData GetCorrectSkillSetData(Cyclist cyclist)
    {
        var cyclistSkillSet = (CyclistSkillsSetData)null;
        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                {
                    cyclistSkillSet = cyclist.Data.EscapingSkillWithTraining;
                    break;
                }
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                {
                    cyclistSkillSet = cyclist.Data.FollowingEscapeSkillWithTraining;
                    break;
                }
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                {
                    cyclistSkillSet = cyclist.Data.FollowingEscapeWithTeamSkillWithTraining;
                    break;
                }
            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                {
                    cyclistSkillSet = cyclist.Data.RegroupingSkillWithTraining;
                    break;
                }
            case CyclistActionType.GROUP_SHARE_EFFORT:
                {
                    cyclistSkillSet = cyclist.Data.SharingEffortSkillWithTraining;
                    break;
                }
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                {
                    cyclistSkillSet = cyclist.Data.GivingAllSkillWithTraining;
                    break;
                }
        }
        return cyclistSkillSet;
    }
    #region [BELVINIA]
    public static string AddAntiCacheParameter()
    {
        // Builds a query fragment from "?t=", the current local tick count and a random
        // seven-digit number (Range excludes 8000000). It begins with '?', so it only forms a
        // valid query on a URL that has none yet.
        return "?t=" + DateTime.Now.Ticks.ToString() + UnityEngine.Random.Range(1000000, 8000000).ToString();
    }
    /// <summary>
    /// Rewrites '_' to ':' and '-' to '/', so text shaped like yyyy-MM-dd HH_mm_ss becomes
    /// yyyy/MM/dd HH:mm:ss. Convert.ToDateTime then parses it in the current culture. The parsed
    /// time is taken as local time and converted to UTC.
    /// </summary>
    public static DateTime DateTimeParseFromString(string value)
    {
        value = value.Replace('_', ':');
        value = value.Replace('-', '/');
        var newDate = Convert.ToDateTime(value);
        newDate = newDate.ToUniversalTime();
        return newDate;
    }
    public static void ShowWaitingPopup(bool show = true)
    {
        BelviniaManager.Instance.ShowWaitingPopup(show);
    }
    public static string GetTimeLeftString(TimeSpan time)
    {
        // Adds a days prefix only when days are nonzero. Hours are unpadded, while minutes and
        // seconds always have two digits: 1 day 2 h 5 min 7 s gives "1D 2:05:07", and 45 seconds
        // gives "0:00:45".
        return (time.Days > 0 ? time.Days.ToString() + "D " : string.Empty) + string.Format("{0}:{1}:{2}", time.Hours, time.Minutes.ToString("00"), time.Seconds.ToString("00"));
    }
    #endregion

    public static void RestartLoadingWithoughSkippingCachedFiles()
    {
        // Writes "0" under the download-check preference key and sets the matching global to true.
        // Both happen before the start scene is requested, so the new scene load starts with these
        // values.
        PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY", "0");
        Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
        SceneRedirector.LoadScene("StartScene", null);
    }

    /// <summary>
    /// Uses JNI to ask Android for the free bytes on the data directory's partition. It gets the
    /// directory path, reads the SDK level, and queries a StatFs built for that path.
    /// AndroidJavaClass needs the Android Java runtime, so this only works on an Android device.
    /// </summary>
    public static ulong GetAvailableDiskSpace()
    {
		var clazz = new AndroidJavaClass("android.os.Environment");
		var statfs = clazz.CallStatic<AndroidJavaObject>("getDataDirectory");
		var path = statfs.Call<string>("getAbsolutePath");

		var build = new AndroidJavaClass("android.os.Build$VERSION");
		var sdkInt = build.GetStatic<int>("SDK_INT");

		var helper = new AndroidJavaObject("android.os.StatFs", path);

		long diskSize = 0;

		// Before API level 18 only the int-returning block methods exist, so their results are
		// widened to long before multiplying. For example, 1,000,000 blocks of 4096 bytes is
		// 4,096,000,000, which overflows an int but fits a long. From level 18 on, the long
		// variants are used directly.
		if (sdkInt < 18)
		{
			long count = helper.Call<int>("getAvailableBlocks");
			long valueBlockSize = helper.Call<int>("getBlockSize");

			diskSize = count * valueBlockSize;
		}
		else
		{
			var count = helper.Call<long>("getAvailableBlocksLong");
			var valueBlockSize = helper.Call<long>("getBlockSizeLong");

			diskSize = count * valueBlockSize;
		}

		return (ulong)diskSize;
    }
}
