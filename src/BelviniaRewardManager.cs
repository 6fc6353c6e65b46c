/// <summary>
/// Two plain data holders: one ties a league's internal name to soft and hard currency amounts for
/// levelling up, the other ties a rank to such amounts; the constructors only copy arguments into
/// public fields.
/// </summary>
public class BelviniaLeagueLevelUpReward
{
	public string LeagueInternalName;
	public int SoftCurrencyReward;
	public int HardCurrencyReward;
	
	public BelviniaLeagueLevelUpReward(string leagueInternalName, int softCurrencyReward, int hardCurrencyReward)
	{
		LeagueInternalName = leagueInternalName;
		SoftCurrencyReward = softCurrencyReward;
		HardCurrencyReward = hardCurrencyReward;
	}
}

public class BelviniaLeagueReward
{
	/// <summary>
	/// Kept as given with no range check, so zero or negative ranks are stored unchanged.
	/// </summary>
	public int Rank;
	public int SoftCurrencyReward;
	public int HardCurrencyReward;
	
	public BelviniaLeagueReward(int rank, int softCurrencyReward, int hardCurrencyReward)
	{
		Rank = rank;
		SoftCurrencyReward = softCurrencyReward;
		HardCurrencyReward = hardCurrencyReward;
	}
}
