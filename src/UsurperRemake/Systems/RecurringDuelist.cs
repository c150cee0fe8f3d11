namespace UsurperRemake.Systems;

/// <summary>A rival duelist who meets the player again and again in the dungeon, remembering every bout.</summary>
public class RecurringDuelist
{
    public string Name { get; set; } = "";
    /// <summary>The weapon, as a text key.</summary>
    public string Weapon { get; set; } = "";
    public int Level { get; set; }
    public int TimesEncountered { get; set; }
    public int PlayerWins { get; set; }
    public int PlayerLosses { get; set; }
    public bool WasInsulted { get; set; }
    public bool IsDead { get; set; }

    /// <summary>The cry that opens a bout: angrier after an insult, bitter after defeats.</summary>
    public string GetBattleCry() => Loc.Get(WasInsulted ? "duelist.cry_insulted" : PlayerWins > PlayerLosses ? "duelist.cry_revenge" : "duelist.cry_default", Name);
}
