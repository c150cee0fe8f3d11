namespace UsurperRemake.Systems;

/// <summary>Monster names as shown to the player.</summary>
public static class MonsterNames
{
    public static string Display(Monster monster, string? lang = null) => monster.Name;

    public static string DisplayIn(string lang, Monster monster) => monster.Name;

    /// <summary>The name for a count, which the callers write before it: "Goblin" or "Goblins", with the caller's plural rule.</summary>
    public static string Count(int count, Monster sample, Func<string, string> plural)
        => count == 1 ? sample.Name : plural(sample.Name);

    public static string Family(string familyName) => familyName;

    /// <summary>A name kept as text under a key ("base.royal_guard").</summary>
    public static string FromKey(string key, params object[] args) => Loc.Get(key, args);
}
