namespace UsurperRemake.Systems;

/// <summary>
/// Deeds the gods take note of: the god a character worships grants favor for the deeds of
/// its way and takes it away for those against it. Gods of immortals keep no such ledger.
/// </summary>
public static class GodDeedSystem
{
    public const int FavorGained = 2;
    public const int FavorLost = 3;

    private static readonly Dictionary<OldGodType, (GodAct[] Liked, GodAct[] Hated)> Ways = new()
    {
        [OldGodType.Maelketh] = (new[] { GodAct.StrongerFoeBeaten, GodAct.PvpWin, GodAct.StreetBrawl }, new[] { GodAct.Fled }),
        [OldGodType.Veloura] = (new[] { GodAct.Marriage, GodAct.FriendMade, GodAct.AllyHealed }, new[] { GodAct.Murder, GodAct.DeathWitnessed }),
        [OldGodType.Thorgrim] = (new[] { GodAct.ArrestOrdered, GodAct.BountyCollected, GodAct.Confession }, new[] { GodAct.Theft, GodAct.Murder, GodAct.Imprisoned }),
        [OldGodType.Noctura] = (new[] { GodAct.Theft, GodAct.StealthKill }, new[] { GodAct.Confession, GodAct.ArrestOrdered }),
        [OldGodType.Aurelion] = (new[] { GodAct.UndeadSlain, GodAct.AllyHealed }, new[] { GodAct.UndeadRaised, GodAct.Murder, GodAct.Desecration }),
        [OldGodType.Terravok] = (new[] { GodAct.HerbGathered, GodAct.WildernessExplored, GodAct.SettlementWork }, new[] { GodAct.Desecration }),
        [OldGodType.Manwe] = (new[] { GodAct.LibraryRead, GodAct.SpellLearned }, new[] { GodAct.Desecration, GodAct.Murder }),
    };

    /// <summary>Records a deed with the character's god, tells the player how it was taken, and returns the favor change.</summary>
    public static int Record(Character c, GodAct act, TerminalEmulator? terminal)
    {
        var canon = GodRegistry.CanonName(c.WorshippedGod);
        if (canon == null) return 0;
        var (liked, hated) = Ways[Enum.Parse<OldGodType>(canon)];
        int change = liked.Contains(act) ? FavorGained : hated.Contains(act) ? -FavorLost : 0;
        if (change == 0) return 0;
        c.GodFavor = Math.Max(0, c.GodFavor + change);
        terminal?.WriteLine("  " + Loc.Get(change > 0 ? "god.deed_pleased" : "god.deed_angered", canon), change > 0 ? "bright_cyan" : "dark_red");
        return change;
    }
}
