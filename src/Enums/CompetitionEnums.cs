/// <summary>
/// Kind of multiplayer tournament. Saved by name (MultiEventData) and by number
/// (PlayerStateData.LastPlayedMultiEventType); TournamentTypeHelpers.GetNext cycles them in this order.
/// </summary>
public enum TournamentType
{
    STANDARD,
    BRONZE_ONLY,
    SILVER_ONLY,
    GOLD_ONLY
}

/// <summary>
/// Rules a competition is run under; read as the int "type" of the spreadsheets. Value 0 is the
/// Tour rules ("fenvalin" sprites and leaderboards), 1 the Vuelta rules ("lv").
/// </summary>
public enum CompetitionType
{
    TOUR_DE_FRANCE_RULES_COMPETITION = 0,
    VUELTA_A_ESPANA_RULES_COMPETITION = 1
}

/// <summary>
/// State of a competition card in the career screens; one view of CompetitionCardView per value.
/// </summary>
public enum CompetitionStateType
{
    LOCKED,
    NEW,
    IN_PROGRESS,
    COMPLETED
}

/// <summary>
/// Known values of the int column "variant" of the competitions sheet
/// (CompetitionStaticData.Variant).
/// </summary>
public static class CompetitionVariant
{
    /// <summary>Agenda competition, run in mirror mode (the value 1 the code tests directly).</summary>
    public const int AGENDA = 1;

    /// <summary>Team time trial; the AI teams pick a random objective (AIManager tests 2).</summary>
    public const int TEAM_TIME_TRIAL = 2;
}

/// <summary>
/// League of a cyclist, a jersey or a reward; read as the int "league" of the spreadsheets.
/// The real leagues start at 1 (TrainingManager indexes by value - 1).
/// </summary>
public enum LeagueCategory
{
    ANY = 0,
    BRONZE = 1,
    SILVER = 2,
    GOLD = 3
}

/// <summary>
/// The two ticket kinds of the tickets sheet.
/// </summary>
public enum TicketType
{
    PlayPass,
    TourTicket
}

/// <summary>
/// Objectives of a competition (CompetitionObjectivesData) and of the tutorial.
/// </summary>
public enum CareerObjectiveType
{
    OBJECTIVE_TUTORIAL_1,
    OBJECTIVE_TUTORIAL_2,
    OBJECTIVE_TUTORIAL_3,
    BE_TOP_1_STAGE_RANKING,
    BE_TOP_X_STAGE_RANKING,
    SPRINT_POINTS,
    MOUNTAIN_POINTS,
    BE_TOP_X_TIME_RANKING,
    DEFEND_TIME_RANKING_JERSEY,
    BE_TOP_X_SPRINT_RANKING,
    DEFEND_SPRINT_RANKING_JERSEY,
    BE_TOP_X_MOUNTAIN_RANKING,
    DEFEND_MOUNTAIN_RANKING_JERSEY
}
