using System.Collections.Generic;
using UsurperRemake.Systems;

/// <summary>The ruler of the town: the court, the guard, and which establishments stand open.</summary>
public class King
{
    public string Name { get; set; } = "";
    public CharacterSex Sex { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>Establishment id -> open. One missing counts as open.</summary>
    public Dictionary<string, bool> EstablishmentStatus { get; set; } = new();
    public CastleDefenseEvent? ActiveDefenseEvent { get; set; }
    public List<RoyalGuard> Guards { get; set; } = new();

    public string GetTitle() => Loc.Get(Sex == CharacterSex.Female ? "castle.queen" : "castle.king");
}
