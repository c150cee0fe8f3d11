namespace UsurperRemake.Systems;

/// <summary>Characters for fights that no player watches over.</summary>
public static class HeadlessCombatResolver
{
    public static Character CreateGuardCharacter(string guardType, int hp, int level, Random rng) => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");
}
