namespace UsurperRemake.Systems;

/// <summary>The game's calendar: the current game day, and the world week shared online.</summary>
public class DailySystemManager
{
    public static DailySystemManager Instance { get; } = new();

    /// <summary>The game day, counted from 1.</summary>
    public int CurrentDay { get; set; } = 1;

    /// <summary>Weeks since Monday 5 January 1970, UTC: the same number for every online player.</summary>
    public static int WorldWeekAt(DateTime utc) => (int)((utc - new DateTime(1970, 1, 5, 0, 0, 0, DateTimeKind.Utc)).TotalDays / 7);
}
