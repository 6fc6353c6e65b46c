/// <summary>
/// Pairs a leaderboard entry's user and rank with that entry's score data, storing all three
/// exactly as passed to the constructor.
/// </summary>
public class BelviniaLeaderboardValue
{
    public BelviniaUser User;

    public long Rank;

    public BelviniaLeaderboardValueData Data;

    public BelviniaLeaderboardValue(BelviniaUser _user, long _rank, BelviniaLeaderboardValueData _data)
    {
        this.User = _user;
        this.Rank = _rank;
        this.Data = _data;
    }
}
