using System;
using System.Globalization;
using Belvinia.Entities;
using Belvinia.Services;

/// <summary>
/// The game's clock, set from the Belvinia server's time so that timers (tickets, trainings,
/// events) do not follow a changed device clock. Now is the local time shifted by the difference
/// between the server's clock and this machine's clock, as last measured by Update.
/// </summary>
public static class ServerTime
{
    private static TimeSpan offset = TimeSpan.Zero;
    private static bool updating;

    /// <summary>True once the server's time has been read (and not invalidated since).</summary>
    public static bool IsUpdated { get; private set; }

    public static DateTime Now
    {
        get { return DateTime.Now + offset; }
    }

    /// <summary>
    /// Asks the server for its time; IsUpdated becomes true when it answers. A call made while a
    /// request is under way does nothing.
    /// </summary>
    public static void Update()
    {
        if (updating)
        {
            return;
        }
        updating = true;
        UtilsService.Instance.GetVersion((PlatformVersion version) =>
        {
            updating = false;
            object serverTime = version.server_time;
            DateTime serverUtc = serverTime is DateTime
                ? ((DateTime)serverTime).ToUniversalTime()
                : DateTime.Parse((string)serverTime, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            offset = serverUtc - DateTime.UtcNow;
            IsUpdated = true;
        },
        (Exception exc) =>
        {
            updating = false;
            Helpers.DebugLog("ServerTime.Update failed: " + exc.Message);
        });
    }

    /// <summary>
    /// Forgets the measured time (the game was paused: the clocks may have moved meanwhile).
    /// </summary>
    public static void InvalidateServerTime()
    {
        IsUpdated = false;
    }
}
