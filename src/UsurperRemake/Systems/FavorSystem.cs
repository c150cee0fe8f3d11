namespace UsurperRemake.Systems;

/// <summary>Favor a character holds with the god it worships.</summary>
public static class FavorSystem
{
    /// <summary>The favor with the current god; none without a god.</summary>
    public static int GetFavor(Character c, GodSystem? gods = null)
        => GodRegistry.GetWorshippedGod(c, gods) == null ? 0 : Math.Max(0, c.GodFavor);
}
