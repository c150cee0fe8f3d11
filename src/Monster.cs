using System.Collections.Generic;

/// <summary>A creature fought in the dungeon or on the street.</summary>
public class Monster
{
    public string Name { get; set; } = "";
    public int Level { get; set; } = 1;
    public long HP { get; set; }
    public long MaxHP { get; set; }
    public long Strength { get; set; }
    public long Defence { get; set; }
    public long WeapPow { get; set; }
    public long ArmPow { get; set; }
    public string WeaponName { get; set; } = "";
    public string ArmorName { get; set; } = "";
    public bool IsAlive => HP > 0;
    public bool IsUndead { get; set; }

    // Elite monsters carry affixes (EliteAffixes) and their per-fight state.
    public bool IsElite { get; set; }
    public List<string> EliteAffixes { get; set; } = new();
    public bool EliteFrenzyUsed { get; set; }
    public int EliteMendReadyRound { get; set; }
}
