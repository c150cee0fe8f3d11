namespace UsurperRemake.Systems;

/// <summary>
/// Townspeople in need who seek the player out, and last words the dying left for them.
/// </summary>
public class NPCPetitionSystem
{
    public static NPCPetitionSystem Instance { get; } = new();

    /// <summary>Chance in percent that someone here asks for help on arrival.</summary>
    public const int PetitionChance = 3;

    internal Random Random { get; set; } = new();

    /// <summary>Last words by the dead NPC's name: (for whom, text).</summary>
    public static Dictionary<string, List<(string For, string Text)>> DyingMessages { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Someone here asks for a little gold; giving it wins their friendship.</summary>
    public async Task CheckForPetition(Character player, GameLocation location, TerminalEmulator terminal)
    {
        var here = NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.IsAlive && !n.IsDead && !n.IsSpecialNPC
            && n.CurrentLocation == player.CurrentLocation).ToList();
        if (here.Count == 0 || Random.Next(100) >= PetitionChance) return;
        var npc = here[Random.Next(here.Count)];
        long amount = 5 + npc.Level * 5;
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get("petition.asks", npc.Name2, amount), "cyan");
        if (player.Gold >= amount && await terminal.AskYesNoAsync("  " + Loc.Get("petition.give")))
        {
            player.Gold -= amount;
            RelationshipSystem.UpdateRelationship(npc, player, 1, 15);
            RelationshipSystem.UpdateRelationship(player, npc, 1, 5);
            AlignmentSystem.Instance.ChangeAlignment(player, 10, true, "petition");
            terminal.WriteLine("  " + Loc.Get("petition.thanks", npc.Name2), "bright_green");
        }
        else
            terminal.WriteLine("  " + Loc.Get("petition.refused", npc.Name2), "gray");
        await terminal.PressAnyKey();
    }

    /// <summary>Hands over what the dead left with this NPC for the player; true when there was something.</summary>
    public static bool DeliverDyingMessages(Character player, NPC courier, TerminalEmulator terminal)
    {
        bool delivered = false;
        foreach (var (dead, messages) in DyingMessages)
        {
            foreach (var m in messages.Where(m => m.For.Equals(player.Name2, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                terminal.WriteLine("  " + Loc.Get("petition.dying_message", courier.Name2, dead, m.Text), "magenta");
                messages.Remove(m);
                delivered = true;
            }
        }
        return delivered;
    }
}
