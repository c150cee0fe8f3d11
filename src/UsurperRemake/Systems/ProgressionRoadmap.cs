namespace UsurperRemake.Systems;

/// <summary>What a character's class unlocks, level by level.</summary>
public static class ProgressionRoadmap
{
    public sealed record Unlock(int Level, string Name, bool IsSpell);

    public static List<Unlock> GetAllUnlocks(Character c)
        => ClassAbilitySystem.ForClass(c.Class).Select(a => new Unlock(a.Level, a.DisplayName, a.IsSpell)).ToList();

    /// <summary>The next unlocks above the character's level, soonest first.</summary>
    public static List<Unlock> GetNextUnlocks(Character c, int count)
        => GetAllUnlocks(c).Where(u => u.Level > c.Level).Take(count).ToList();
}
