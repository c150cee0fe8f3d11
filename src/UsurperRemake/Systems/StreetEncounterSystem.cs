namespace UsurperRemake.Systems;

/// <summary>
/// What can happen on arriving somewhere in town: someone with a grudge confronting the
/// player (a consequence of earlier deeds), or a small chance meeting on the street.
/// </summary>
public class StreetEncounterSystem
{
    public static StreetEncounterSystem Instance { get; } = new();

    /// <summary>Chance in percent of a chance meeting on arrival.</summary>
    public const int RandomEncounterChance = 5;

    internal Random Random { get; set; } = new();

    /// <summary>A townsperson here who hates the player confronts them.</summary>
    public async Task<StreetEncounterResult> CheckForConsequenceEncounter(Character player, GameLocation location, TerminalEmulator terminal)
    {
        var enemy = NPCSpawnSystem.Instance.ActiveNPCs.FirstOrDefault(n => n.IsAlive && !n.IsDead
            && n.CurrentLocation == player.CurrentLocation && RelationshipSystem.GetRelationshipStatus(n, player) <= -50);
        if (enemy == null || Random.Next(100) >= 25) return new(false);
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get("street_encounter.grudge", enemy.Name2), "red");
        await terminal.PressAnyKey();
        return new(true);
    }

    /// <summary>A chance meeting: a lost coin found, a pickpocket, or a beggar.</summary>
    public async Task<StreetEncounterResult> CheckForEncounter(Character player, GameLocation location, TerminalEmulator terminal)
    {
        if (Random.Next(100) >= RandomEncounterChance) return new(false);
        terminal.WriteLine("");
        switch (Random.Next(3))
        {
            case 0:
                long found = 1 + Random.Next(5 + player.Level * 5);
                player.Gold += found;
                terminal.WriteLine("  " + Loc.Get("street_encounter.found_gold", found), "bright_yellow");
                break;
            case 1:
                // A nimble character feels the hand in the purse in time.
                if (Random.Next(40) < player.Dexterity)
                    terminal.WriteLine("  " + Loc.Get("street_encounter.pickpocket_foiled"), "green");
                else
                {
                    long stolen = Math.Min(player.Gold, 1 + Random.Next(10 + player.Level * 5));
                    player.Gold -= stolen;
                    terminal.WriteLine("  " + Loc.Get("street_encounter.pickpocket", stolen), "red");
                }
                break;
            default:
                terminal.WriteLine("  " + Loc.Get("street_encounter.beggar"), "white");
                if (player.Gold > 0 && await terminal.AskYesNoAsync("  " + Loc.Get("street_encounter.beggar_give")))
                {
                    player.Gold--;
                    AlignmentSystem.Instance.ChangeAlignment(player, 5, true, "alms");
                    terminal.WriteLine("  " + Loc.Get("street_encounter.beggar_thanks"), "bright_green");
                }
                break;
        }
        await terminal.PressAnyKey();
        return new(true);
    }
}
