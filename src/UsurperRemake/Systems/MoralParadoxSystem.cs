namespace UsurperRemake.Systems;

/// <summary>
/// The hard choices of the deep, each offered once on its floor: a child possessed by a war
/// spirit (floor 25), the price of the Loom that could mend Veloura (floor 65), and the light
/// that would burn away all darkness (floor 95). The answer is kept as a story flag and moves
/// the player's alignment.
/// </summary>
public class MoralParadoxSystem
{
    public static MoralParadoxSystem Instance { get; } = new();

    /// <summary>Alignment moved by either answer.</summary>
    public const int AlignmentShift = 50;

    /// <summary>A paradox: its floor, the flag each answer leaves, and whether the first answer is the good one.</summary>
    private sealed record Paradox(int Floor, string FirstFlag, string SecondFlag, bool FirstIsGood);

    private static readonly Dictionary<string, Paradox> Paradoxes = new()
    {
        ["possessed_child"] = new(25, "possessed_child_exorcised", "possessed_child_spared", false),
        ["velouras_cure"] = new(65, "velouras_cure_taken", "velouras_cure_refused", false),
        ["destroy_darkness"] = new(95, "darkness_destroyed", "darkness_spared", true),
    };

    /// <summary>
    /// On its floor and not yet answered. Veloura's cure is offered only while she waits,
    /// spared, for the Soulweaver's Loom the player does not hold.
    /// </summary>
    public bool IsParadoxAvailable(string id, Character player)
    {
        var story = StoryProgressionSystem.Instance;
        if (!Paradoxes.TryGetValue(id, out var p) || player.LastDungeonFloor != p.Floor
            || story.HasStoryFlag(p.FirstFlag) || story.HasStoryFlag(p.SecondFlag)) return false;
        return id != "velouras_cure"
            || (story.OldGodStates.TryGetValue(OldGodType.Veloura, out var veloura) && veloura.Status == GodStatus.Awakened
                && !ArtifactSystem.Instance.HasArtifact(ArtifactType.SoulweaversLoom));
    }

    /// <summary>
    /// Sets the choice before the player. A blank answer walks away undecided. Taking the Loom
    /// spends a soul but gives the Loom; refusing it lets Veloura fade for good.
    /// </summary>
    public async Task PresentParadox(string id, Character player, TerminalEmulator terminal)
    {
        if (!Paradoxes.TryGetValue(id, out var p)) return;
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get($"paradox.{id}.setup"), "bright_magenta");
        terminal.WriteLine("  1) " + Loc.Get($"paradox.{id}.choice_1"), "white");
        terminal.WriteLine("  2) " + Loc.Get($"paradox.{id}.choice_2"), "white");
        string answer = await terminal.GetValidChoice(Loc.Get("paradox.prompt"), new[] { "1", "2" });
        if (answer == "") return;

        bool first = answer == "1";
        var story = StoryProgressionSystem.Instance;
        story.SetStoryFlag(first ? p.FirstFlag : p.SecondFlag, true);
        AlignmentSystem.Instance.ChangeAlignment(player, AlignmentShift, first == p.FirstIsGood, $"paradox {id} {answer}");
        if (id == "velouras_cure")
        {
            if (first) ArtifactSystem.Instance.Collect(ArtifactType.SoulweaversLoom);
            else story.OldGodStates[OldGodType.Veloura].Status = GodStatus.Consumed;
        }
        terminal.WriteLine(Loc.Get($"paradox.{id}.result_{answer}"), first == p.FirstIsGood ? "bright_cyan" : "red");
        await terminal.PressAnyKey();
    }
}
