namespace UsurperRemake.Systems;

/// <summary>Characters for fights that no player of theirs watches over, such as a sleeper's hired guards.</summary>
public static class HeadlessCombatResolver
{
    /// <summary>A guard of the given type at the level of the one it protects, with the hit points it has left.</summary>
    public static Character CreateGuardCharacter(string guardType, int hp, int level, Random rng)
    {
        // strength and defence per level, by how formidable the guard is
        var (str, def) = guardType switch
        {
            "rookie" => (2, 1), "veteran" => (3, 2), "elite" => (4, 3), "hound" => (3, 1), "troll" => (5, 3), "drake" => (6, 4), _ => (3, 2),
        };
        var guard = new Character
        {
            Name1 = guardType, Name2 = guardType, Level = level, BaseMaxHP = Math.Max(hp, 1),
            BaseStrength = 5 + level * str + rng.Next(level + 1), BaseDefence = 3 + level * def,
            BaseDexterity = 5 + level, BaseAgility = 5 + level, AI = CharacterAI.Computer,
        };
        guard.RecalculateStats();
        guard.HP = hp;
        return guard;
    }
}
