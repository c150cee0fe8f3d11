namespace UsurperRemake.Items;

/// <summary>Item names as shown to the player.</summary>
public static class ItemNames
{
    public static string Display(Item item) => item.Name;

    public static string Display(string name) => name;

    /// <summary>A name in a language, with its gear family when it has one ("Ironwood Sword").</summary>
    public static string DisplayIn(string lang, string name, string? family = null)
        => string.IsNullOrEmpty(family) || name.StartsWith(family) ? name : family + " " + name;
}
