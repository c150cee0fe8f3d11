using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>
/// The places this program has, how they connect, and the walk between them: the player
/// enters a location and stays until it names the next one.
/// </summary>
public class LocationManager
{
    public static LocationManager Instance { get; private set; } = new();

    /// <summary>Fresh locations for a world loaded or begun anew.</summary>
    internal static void Reset() => Instance = new();

    public static LocationManager? Existing => Instance;

    private GameLocation current = GameLocation.NoWhere;

    /// <summary>The location being played.</summary>
    public GameLocation GetCurrentLocation() => current;

    private readonly Dictionary<GameLocation, BaseLocation> locations = new();

    public LocationManager()
    {
        foreach (var location in new BaseLocation[] { new MainStreetLocation(), new InnLocation(), new LevelMasterLocation(),
            new TempleLocation(), new PrisonLocation(), new PrisonWalkLocation(), new DungeonLocation() })
            locations[location.LocationId] = location;
    }

    public BaseLocation? GetLocation(GameLocation id) => locations.GetValueOrDefault(id);

    /// <summary>
    /// A direct move: to an exit of the location, or to a place on Main Street from a location
    /// that opens onto it.
    /// </summary>
    public bool CanNavigateTo(GameLocation from, GameLocation to)
    {
        var exits = GetLocation(from)?.PossibleExits ?? new List<GameLocation>();
        return exits.Contains(to)
            || (exits.Contains(GameLocation.MainStreet) && (GetLocation(GameLocation.MainStreet)?.PossibleExits.Contains(to) ?? false));
    }

    /// <summary>
    /// Enters locations one after another until NoWhere. A destination with no screen here
    /// falls back to Main Street; leaving a location without naming the next goes back to
    /// Main Street, or ends play from Main Street itself. One who leaves a location beaten
    /// wakes at the Temple.
    /// </summary>
    public async Task PlayAsync(Character player, TerminalEmulator terminal, GameLocation start)
    {
        var next = start;
        while (next != GameLocation.NoWhere && !GameEngine.Instance.IsPermadeath)
        {
            var location = GetLocation(next) ?? locations[GameLocation.MainStreet];
            current = location.LocationId;
            // Arriving somewhere new is worth a save.
            SaveSystem.Instance.ResetAutoSaveThrottle();
            try
            {
                await location.EnterLocation(player, terminal);
                next = !player.IsAlive ? GameLocation.Temple
                    : location.LocationId == GameLocation.MainStreet ? GameLocation.NoWhere : GameLocation.MainStreet;
            }
            catch (LocationExitException exit)
            {
                next = exit.Destination;
            }
        }
    }
}
