namespace UsurperRemake.Systems;

/// <summary>A class ability or spell, learned at a level; its text is under ability.{Id}.</summary>
public sealed record ClassAbility(string Id, CharacterClass Class, int Level, int Cost, bool IsSpell)
{
    public string DisplayName => Loc.Get($"ability.{Id}");
    public string Description => Loc.Get($"ability.{Id}_desc");
}
