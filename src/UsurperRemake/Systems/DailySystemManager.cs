namespace UsurperRemake.Systems;

/// <summary>
/// The game's calendar and clock. Offline, every action moves the clock on; the world ticks
/// once an hour of game time, and a new day starts at midnight or when the player sleeps.
/// Online, the clock is the real one.
/// </summary>
public class DailySystemManager
{
    public static DailySystemManager Instance { get; } = new();

    public const int MinutesPerDay = 24 * 60;
    public const int MorningMinute = 6 * 60;

    /// <summary>The game day, counted from 1.</summary>
    public int CurrentDay { get; set; } = 1;

    /// <summary>Minutes since midnight of the current day.</summary>
    public int MinuteOfDay { get; set; } = 8 * 60;

    /// <summary>A new day began and its message has not been shown yet.</summary>
    public bool PendingDailyResetDisplay { get; set; }

    private string? lastPeriod;

    /// <summary>Weeks since Monday 5 January 1970, UTC: the same number for every online player.</summary>
    public static int WorldWeekAt(DateTime utc) => (int)((utc - new DateTime(1970, 1, 5, 0, 0, 0, DateTimeKind.Utc)).TotalDays / 7);

    /// <summary>The real clock, UTC; a test sets its own.</summary>
    internal static Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

    /// <summary>
    /// Online the calendar is the real clock's, the same for every online player: the day counted
    /// from the world week's first Monday (so its week is the world week), the hour UTC. When the
    /// day has turned since the one the save holds, the new day starts, once.
    /// </summary>
    public void FollowRealClock(Character player)
    {
        var since = UtcNow() - new DateTime(1970, 1, 5, 0, 0, 0, DateTimeKind.Utc);
        MinuteOfDay = since.Hours * 60 + since.Minutes;
        if (since.Days <= CurrentDay) return;
        CurrentDay = since.Days - 1;
        StartNewDay(player);
    }

    /// <summary>Morning, afternoon, evening or night, by the clock.</summary>
    public static string TimePeriod(int minuteOfDay) => (minuteOfDay / 60) switch
    {
        >= 6 and < 12 => "morning",
        >= 12 and < 18 => "afternoon",
        >= 18 and < 22 => "evening",
        _ => "night",
    };

    public static string GetTimePeriodColor(Character player) => TimePeriod(Instance.MinuteOfDay) switch
    {
        "morning" => "bright_yellow",
        "afternoon" => "yellow",
        "evening" => "magenta",
        _ => "blue",
    };

    /// <summary>A bed for the night is offered from eight in the evening until five in the morning.</summary>
    public static bool CanRestForNight(Character player) => Instance.MinuteOfDay >= 20 * 60 || Instance.MinuteOfDay < 5 * 60;

    /// <summary>Moves the clock on; returns how many full hours passed, one world tick each.</summary>
    public int AdvanceGameTime(Character player, int minutes)
    {
        int before = MinuteOfDay;
        MinuteOfDay += minutes;
        while (MinuteOfDay >= MinutesPerDay)
        {
            MinuteOfDay -= MinutesPerDay;
            StartNewDay(player);
        }
        return (before + minutes) / 60 - before / 60;
    }

    /// <summary>The line announcing a new part of the day, once, when it changes; null otherwise.</summary>
    public string? CheckTimeTransition(Character player, bool inDungeon)
    {
        string period = TimePeriod(MinuteOfDay);
        bool changed = lastPeriod != null && period != lastPeriod;
        lastPeriod = period;
        // Underground the sky cannot be seen, so the change passes unannounced.
        return changed && !inDungeon ? Loc.Get($"time.becomes_{period}") : null;
    }

    /// <summary>Sleeps until six in the morning of the next day.</summary>
    public Task RestAndAdvanceToMorning(Character player)
    {
        if (MinuteOfDay >= MorningMinute) StartNewDay(player);
        MinuteOfDay = MorningMinute;
        lastPeriod = "morning";
        if (player is Player p) p.PendingAwakening = true;
        return Task.CompletedTask;
    }

    private void StartNewDay(Character player)
    {
        CurrentDay++;
        PendingDailyResetDisplay = true;
        player.MentalSourcesToday = MentalDailySource.None;
        CompanionSystem.Instance.OnNewDay();
        FamilySystem.Instance.OnNewDay(player);
        SendSpouseLetter(player);
    }

    /// <summary>A spouse writes now and then, wherever the player is.</summary>
    private static void SendSpouseLetter(Character player)
    {
        // Letters come every third day.
        if (player.IsMarried && NPCSpawnSystem.Instance.GetNPCByName(player.SpouseName) is { IsDead: false } && Instance.CurrentDay % 3 == 0)
            player.PendingSpouseLetters.Add(Loc.Get($"mail.letter_{Instance.CurrentDay / 3 % 3}"));
    }

    public async Task DisplayDailyResetMessage()
    {
        var terminal = GameEngine.Instance.Terminal;
        if (terminal == null) return;
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get("daily.new_day", CurrentDay), "bright_yellow");
        await Pacing.Wait(1000);
    }
}
