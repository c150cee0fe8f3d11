/*
 * Tests each milestone against the character and records new ones in both Achievements and
 * PendingAchievements; the pending list is printed and cleared later. CheckAchievements must run
 * before ShowPendingNotifications for a notice to appear.
 */
namespace UsurperRemake.Systems;

/// <summary>Milestones a character reaches, each announced once on the next location entry.</summary>
public static class AchievementSystem
{
    /// <summary>
    /// Each entry pairs an id with its test; the id also forms the achievement.{id} text key used
    /// in the notice.
    /// </summary>
    private static readonly (string Id, Func<Character, bool> Reached)[] Achievements =
    {
        ("explorer", c => c.Statistics.LocationsVisited.Count >= 3),
        ("level_5", c => c.Level >= 5),
        ("level_10", c => c.Level >= 10),
        ("wealthy", c => c.Gold >= 1000),
        ("sociable", c => c.Statistics.Conversations >= 5),
    };

    /// <summary>Marks every milestone newly reached and queues its notice.</summary>
    public static void CheckAchievements(Character player)
    {
        // Ids already earned are skipped before the test runs, so each one is recorded and
        // announced at most once.
        foreach (var (id, reached) in Achievements)
            if (!player.Achievements.Contains(id) && reached(player))
            {
                player.Achievements.Add(id);
                player.PendingAchievements.Add(id);
            }
    }

    public static async Task ShowPendingNotifications(TerminalEmulator terminal, Character player)
    {
        if (player.PendingAchievements.Count == 0) return;
        terminal.WriteLine("");
        foreach (var id in player.PendingAchievements)
            terminal.WriteLine("  " + Loc.Get("achievement.unlocked", Loc.Get($"achievement.{id}")), "bright_yellow");
        // Cleared after printing so the same notices do not repeat on a later call.
        player.PendingAchievements.Clear();
        await terminal.PressAnyKey();
    }
}
