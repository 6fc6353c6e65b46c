/*
 * Defines the four morale item types, maps each to its label key and picks one at random.
 */
using System;

public enum MoraleItemType
{
    ATTENTION_FROM_DIRECTOR,
    SPONSOR,
    SPA,
    PRESS_CONFERENCE,
};


public static class MoraleItemTypeHelper
{
    public static String GetMoraleItemLabel(MoraleItemType itemType)
    {
        switch (itemType)
        {
            case MoraleItemType.ATTENTION_FROM_DIRECTOR: return "Morale_DirectorAttention";
            case MoraleItemType.SPONSOR: return "Morale_Sponsor";
            case MoraleItemType.SPA: return "Morale_Spa";
            case MoraleItemType.PRESS_CONFERENCE: return "Morale_PressConference";
            // Any value outside the four, such as a cast int, gets the director label.
            default: return "Morale_DirectorAttention";
        }
    }

	public static MoraleItemType SelectRandomItem()
	{
		// The integer Range excludes its upper bound, so results are 0 to 3 with equal chance, and
		// the default case is not reached.
		int result = UnityEngine.Random.Range(0, 4);

		switch (result)
		{
			case 0:
				return MoraleItemType.ATTENTION_FROM_DIRECTOR;

			case 1:
				return MoraleItemType.SPONSOR;

			case 2:
				return MoraleItemType.SPA;

			case 3:
				return MoraleItemType.PRESS_CONFERENCE;

			default:
				return MoraleItemType.ATTENTION_FROM_DIRECTOR;
		}
	}
};
