/*
 * Reports whether a morale influence comes from an item card: true for the four listed types,
 * false for every other.
 */
using System;


public static class MoraleInfluenceTypeHelper
{
    public static Boolean IsInfluenceFromItemCard(MoraleInfluenceType type)
    {
        switch (type)
        {
            case MoraleInfluenceType.ATTENTION_FROM_DIRECTOR:
            case MoraleInfluenceType.SPONSOR:
            case MoraleInfluenceType.SPA:
            case MoraleInfluenceType.PRESS_CONFERENCE:
                return true;
        }

        return false;
    }
}
