namespace UsurperRemake.Systems;

/// <summary>Monster names as shown to the player.</summary>
public static class MonsterNames
{
    public static string FromKey(string key) => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");
}
