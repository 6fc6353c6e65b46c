/// <summary>
/// Skill set of a cyclist with training taken into account.
/// </summary>
public class CyclistSkillsSetData
{	
	#region Field
	/// <summary>
	/// Selects which skill of the cyclist's static data this object stands for.
	/// </summary>
	SkillSetType skillSetType;
	/// <summary>
	/// Back reference used on every read, so results follow the cyclist's current StaticData and
	/// training benefits.
	/// </summary>
	CyclistData cyclistDataReference;
	#endregion
	
	#region Public Methods
	/// <summary>
    /// Constructor.
    /// </summary>
	public CyclistSkillsSetData(SkillSetType _skillType, CyclistData _cyclistDataReference)
	{
		skillSetType = _skillType;
		cyclistDataReference = _cyclistDataReference;
	}
	
	public CyclistSkillsSetStaticData StaticData
	{
		get
		{
			// An unlisted skill type yields null.
			switch(skillSetType)
			{
				case SkillSetType.ESCAPING:
				{
					return cyclistDataReference.StaticData.EscapingSkill;
				}
				case SkillSetType.FOLLOWING_ESCAPE:
				{
					return cyclistDataReference.StaticData.FollowingEscapeSkill;
				}
				case SkillSetType.FOLLOWING_ESCAPE_WITH_TEAM:
				{
					return cyclistDataReference.StaticData.FollowingEscapeWithTeamSkill;
				}
				case SkillSetType.REGROUPING:
				{
					return cyclistDataReference.StaticData.RegroupingSkill;
				}
				case SkillSetType.PREPARATION:
				{
					return cyclistDataReference.StaticData.PreparationSkill;
				}
				case SkillSetType.SHARING_EFFORT:
				{
					return cyclistDataReference.StaticData.SharingEffortSkill;
				}
				case SkillSetType.GIVING_ALL:
				{
					return cyclistDataReference.StaticData.GivingAllSkill;
				}
				default:
				{
					return null;
				}
			}
		}
	}
	
	public float FlatMainEffectWithTraining
	{
		get
		{
			float statEffect = StaticData.FlatMainEffect;
			
			// Training adds its flat benefit on top of the static effect; with no benefits the
			// static value is returned unchanged.
			if(cyclistDataReference.TrainingData != null)
			{
				statEffect += cyclistDataReference.TrainingData.FlatBenefit;
			}
			
			return statEffect;
		}
	}
	
	public float MountainMainEffectWithTraining
	{
		get
		{
			// The mountain effect gets the training mountain benefit in the same way.
			float statEffect = StaticData.MountainMainEffect;
			
			if(cyclistDataReference.TrainingData != null)
			{
				statEffect += cyclistDataReference.TrainingData.MountainBenefit;
			}
			
			return statEffect;
		}
	}
	
	/// <summary>
    /// Energy modificator on flat with training taken into account.
    /// </summary>
	public float GetEnergyModificatorOnFlatWithTraining(float bikeInfluence)
	{
		// The effect plus bike influence is read on a 0–100 scale. Below 50, EnergyModificatorMin
		// is scaled by twice the normalized value, so 25 gives 0.5 × min. Above 50,
		// EnergyModificatorMax is scaled by twice the distance past 0.5, so 75 gives 0.5 × max and
		// 100 gives the full max.
		float statNormalized = (FlatMainEffectWithTraining + bikeInfluence) / 100f;
		if(statNormalized < 0.5f)
		{
			// The minimum is used only when zero or negative and the maximum only when zero or
			// positive; otherwise, and at exactly 50, the result is 0.
			if(StaticData.EnergyModificatorMin <= 0.0f)
			{
				return (statNormalized * 2.0f) * (StaticData.EnergyModificatorMin);
			}
			
		}
		else if(statNormalized > 0.5f)
		{
			if(StaticData.EnergyModificatorMax >= 0.0f)
			{
				return ((statNormalized - 0.5f) * 2.0f) * (StaticData.EnergyModificatorMax);
			}
		}
		
		return 0.0f;
	}
	
	/// <summary>
    /// Speed modificator on flat with training taken into account.
    /// </summary>
	public float GetSpeedModificatorOnFlatWithTraining(float bikeInfluence)
	{
		// Same curve and sign rules as the energy version, applied to the speed modificator
		// limits.
		float statNormalized = (FlatMainEffectWithTraining + bikeInfluence) / 100;
		if(statNormalized < 0.5f)
		{
			if(StaticData.SpeedModificatorMin <= 0.0f)
			{
				return (statNormalized * 2.0f) * (StaticData.SpeedModificatorMin);
			}
			
		}
		else if(statNormalized > 0.5f)
		{
			if(StaticData.SpeedModificatorMax >= 0.0f)
			{
				return ((statNormalized - 0.5f) * 2.0f) * (StaticData.SpeedModificatorMax);
			}
		}
		
		return 0.0f;
	}
	
	/// <summary>
    /// Energy modificator on mountain with training taken into account.
    /// </summary>
	public float GetEnergyModificatorOnMountainWithTraining(float bikeInfluence)
	{
		// Mountain counterpart of the flat energy method, driven by the mountain effect with
		// training.
		float statNormalized = (MountainMainEffectWithTraining + bikeInfluence) / 100;
		if(statNormalized < 0.5f)
		{
			if(StaticData.EnergyModificatorMin <= 0.0f)
			{
				return (statNormalized * 2.0f) * (StaticData.EnergyModificatorMin);
			}
			
		}
		else if(statNormalized > 0.5f)
		{
			if(StaticData.EnergyModificatorMax >= 0.0f)
			{
				return ((statNormalized - 0.5f) * 2.0f) * (StaticData.EnergyModificatorMax);
			}
		}
		
		return 0.0f;
	}
	
	/// <summary>
    /// Speed modificator on mountain with training taken into account.
    /// </summary>
	public float GetSpeedModificatorOnMountainWithTraining(float bikeInfluence)
	{
		// Mountain counterpart of the flat speed method.
		float statNormalized = (MountainMainEffectWithTraining + bikeInfluence) / 100;
		if(statNormalized < 0.5f)
		{
			if(StaticData.SpeedModificatorMin <= 0.0f)
			{
				return (statNormalized * 2.0f) * (StaticData.SpeedModificatorMin);
			}
			
		}
		else if(statNormalized > 0.5f)
		{
			if(StaticData.SpeedModificatorMax >= 0.0f)
			{
				return ((statNormalized - 0.5f) * 2.0f) * (StaticData.SpeedModificatorMax);
			}
		}
		
		return 0.0f;
	}
	#endregion
}
