/*
 * Advances a tournament type through a fixed cycle: STANDARD, BRONZE_ONLY, SILVER_ONLY, GOLD_ONLY,
 * then back to STANDARD. Any other value yields BRONZE_ONLY.
 */
using UnityEngine;

public static class TournamentTypeHelpers
{
    public static TournamentType GetNext(this TournamentType type)
    {
        switch (type)
        {
            case TournamentType.STANDARD:
                return TournamentType.BRONZE_ONLY;
            case TournamentType.BRONZE_ONLY:
                return TournamentType.SILVER_ONLY;
            case TournamentType.SILVER_ONLY:
                return TournamentType.GOLD_ONLY;
            case TournamentType.GOLD_ONLY:
                return TournamentType.STANDARD;
        }
        return TournamentType.BRONZE_ONLY;
    }

}
