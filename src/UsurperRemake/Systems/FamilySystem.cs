namespace UsurperRemake.Systems;

/// <summary>Parents, children and the grudges families hold.</summary>
public class FamilySystem
{
    public static FamilySystem Instance { get; } = new();

    /// <summary>The NPC is a grown child of the player.</summary>
    public bool IsAdultChildOf(NPC npc, Character parent)
        => npc.Parents.Contains(parent.Name2, StringComparer.OrdinalIgnoreCase);

    /// <summary>"(your son)", "(your daughter)".</summary>
    public string GetChildTagFor(NPC npc, Character parent)
        => Loc.Get(npc.Sex == CharacterSex.Female ? "family.tag_daughter" : "family.tag_son");

    /// <summary>The NPC's family was wronged by the character, and it will not talk to them.</summary>
    public static bool HasGrudgeAgainst(NPC npc, Character c)
        => npc.FamilyGrudges.Contains(c.Name2, StringComparer.OrdinalIgnoreCase);
}
