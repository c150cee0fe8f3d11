namespace UsurperRemake.Procedural;

/// <summary>Loot found in fights and treasure.</summary>
public static class LootGenerator
{
    public static string GetUnidentifiedName(Item item) => throw new NotImplementedException("Player screens and the global commands");
}
