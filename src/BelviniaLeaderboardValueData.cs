/*
 * Holds one leaderboard entry's score, team value, jersey, nationality, five cyclist ids and five
 * bike levels, and converts them to text and back. SaveToString writes fourteen values, one per
 * line, in a fixed order. LoadFromString reads them back purely by position, so the two methods
 * must keep the same order. Clone builds a new instance from the same values.
 */
using System;
using System.Text;

public class BelviniaLeaderboardValueData
{
    public int Score;

    public float TeamValue;

    public int JerseyId;

    public int NationalityId;

    /// <summary>
    /// SaveToString reads indexes 0 to 4, so this array needs at least five entries. Any entries
    /// past index 4 are not saved.
    /// </summary>
    public int[] TeamCyclistsIds;

    /// <summary>
    /// Same five-entry rule as TeamCyclistsIds, since indexes 0 to 4 are written.
    /// </summary>
    public int[] BikeLevels;

    public BelviniaLeaderboardValueData(int _score, float _teamValue, int _jerseyId, int _nationalityId, int[] _teamCyclistsIds, int[] _bikeLevels)
    {
        this.Score = _score;
        this.TeamValue = _teamValue;
        this.JerseyId = _jerseyId;
        this.NationalityId = _nationalityId;
        this.TeamCyclistsIds = _teamCyclistsIds;
        this.BikeLevels = _bikeLevels;
    }

    public string SaveToString()
    {
        StringBuilder stringBuilder = new StringBuilder(100);
        stringBuilder.AppendLine(this.Score.ToString());
        stringBuilder.AppendLine(this.TeamValue.ToString());
        stringBuilder.AppendLine(this.JerseyId.ToString());
        stringBuilder.AppendLine(this.NationalityId.ToString());
        // An array shorter than five throws IndexOutOfRangeException here, before any text is
        // returned.
        stringBuilder.AppendLine(this.TeamCyclistsIds[0].ToString());
        stringBuilder.AppendLine(this.TeamCyclistsIds[1].ToString());
        stringBuilder.AppendLine(this.TeamCyclistsIds[2].ToString());
        stringBuilder.AppendLine(this.TeamCyclistsIds[3].ToString());
        stringBuilder.AppendLine(this.TeamCyclistsIds[4].ToString());
        stringBuilder.AppendLine(this.BikeLevels[0].ToString());
        stringBuilder.AppendLine(this.BikeLevels[1].ToString());
        stringBuilder.AppendLine(this.BikeLevels[2].ToString());
        stringBuilder.AppendLine(this.BikeLevels[3].ToString());
        stringBuilder.AppendLine(this.BikeLevels[4].ToString());
        return stringBuilder.ToString();
    }

    public static BelviniaLeaderboardValueData LoadFromString(string value)
    {
        // Splits on either "\r\n" or "\n", so text written on any platform reads back. Every line ends
        // with a newline, so the split leaves a trailing empty string at index 14 that is never
        // read.
        string[] lines = value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
        int score = int.Parse(lines[0]);
        float teamValue = Helpers.StringToFloat(lines[1]);
        int jerseyId = int.Parse(lines[2]);
        int nationalityId = int.Parse(lines[3]);
        int[] teamCyclistsIds = new int[] { int.Parse(lines[4]), int.Parse(lines[5]), int.Parse(lines[6]), int.Parse(lines[7]), int.Parse(lines[8]) };
        int[] bikeLevels = new int[] { int.Parse(lines[9]), int.Parse(lines[10]), int.Parse(lines[11]), int.Parse(lines[12]), int.Parse(lines[13]) };
        return new BelviniaLeaderboardValueData(score, teamValue, jerseyId, nationalityId, teamCyclistsIds, bikeLevels);
    }

    public BelviniaLeaderboardValueData Clone()
    {
        // The two arrays are passed by reference, so the clone shares TeamCyclistsIds and
        // BikeLevels with the original. Changing an element in either one shows in both.
        return new BelviniaLeaderboardValueData(this.Score, this.TeamValue, this.JerseyId, this.NationalityId, this.TeamCyclistsIds, this.BikeLevels);
    }
}
