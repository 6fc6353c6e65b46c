/*
 * Parses one of a cyclist's strategy skill sets from a comma-separated line. It keeps the speed
 * and energy ranges ordered so that Min never exceeds Max, and it works out the width of each
 * range once so later reads are cheap.
 */
using UnityEngine;
using System.Globalization;

/// <summary>
/// Holds the data related to a CyclistSkillSet.
/// </summary>
public class CyclistSkillsSetStaticData
{
    public float SpeedModificatorMin;
    public float SpeedModificatorMax;
    public float EnergyModificatorMin;
    public float EnergyModificatorMax;
    public float FlatMainEffect;
    public float MountainMainEffect;

    private float energyNormalizerValue;
    private float speedNormalizerValue;

    /// <summary>
    /// Parses "speedMin,speedMax,energyMin,energyMax,flat,mountain". Fewer than six fields throws.
    /// The values are read with a decimal point whatever the device culture; a decimal comma would
    /// break the split.
    /// </summary>
    public CyclistSkillsSetStaticData(string data)
    {
        var results = data.Split(',');
        var speedMod_Min = float.Parse(results[0], CultureInfo.InvariantCulture);
        var speedMod_Max = float.Parse(results[1], CultureInfo.InvariantCulture);
        var energyMod_Min = float.Parse(results[2], CultureInfo.InvariantCulture);
        var energyMod_Max = float.Parse(results[3], CultureInfo.InvariantCulture);
        
        // Reversed bounds are swapped; "1.2,0.8" for speed gives Min 0.8 and Max 1.2.
        SpeedModificatorMin = speedMod_Min < speedMod_Max ? speedMod_Min : speedMod_Max;
        SpeedModificatorMax = speedMod_Max > speedMod_Min ? speedMod_Max : speedMod_Min;
        EnergyModificatorMin = energyMod_Min < energyMod_Max ? energyMod_Min : energyMod_Max;
        EnergyModificatorMax = energyMod_Max > energyMod_Min ? energyMod_Max : energyMod_Min;

        FlatMainEffect = float.Parse(results[4], CultureInfo.InvariantCulture);
        MountainMainEffect = float.Parse(results[5], CultureInfo.InvariantCulture);

        // The range widths, never negative because the bounds were ordered first; speed 0.8 to 1.2
        // gives 0.4. Equal bounds give 0.
        energyNormalizerValue = EnergyModificatorMax - EnergyModificatorMin;
        speedNormalizerValue = SpeedModificatorMax - SpeedModificatorMin;
    }

    /// <summary>
    /// Returns the energy range width worked out in the constructor. It is 0 when both bounds are
    /// equal.
    /// </summary>
    public float GetEnergyNormalizationValue()
    {
        return energyNormalizerValue;
    }

    public float GetSpeedNormalizationValue()
    {
        return speedNormalizerValue;
    }
}
