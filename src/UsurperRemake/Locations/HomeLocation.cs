namespace UsurperRemake.Locations;

/// <summary>The player's home. Its herb garden is reachable from anywhere with /herb.</summary>
public class HomeLocation
{
    public static Task UseHerbMenu(Character player, TerminalEmulator terminal)
        => throw new NotImplementedException("Player screens and the global commands");
}
