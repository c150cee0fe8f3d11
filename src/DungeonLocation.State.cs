using System.Threading.Channels;
using Spectre.Console;
using UsurperRemake.BBS;
using UsurperRemake.Utils;
using UsurperRemake.Systems;
using UsurperRemake.Server;
using UsurperRemake.UI;

namespace UsurperRemake.Locations;

/// <summary>
/// Dungeon location: procedurally generated floors, encounters, merchants and party management.
/// </summary>
public partial class DungeonLocation : BaseLocation
{
    /// <summary>Shared RNG instance for dungeon procedural generation.</summary>
    private Random dungeonRandom = new();
    /// <summary>
    /// Null until a floor is generated or restored. DescendDeeper replaces it together with
    /// currentDungeonLevel.
    /// </summary>
    private DungeonFloor? currentFloor;
    private bool hasCampedThisFloor = false; // Limit one camp per floor
    /// <summary>
    /// May hold null or waiting entries. Both teammate filters copy it under a lock on this list.
    /// </summary>
    internal List<Character> teammates = new();
    /// <summary>
    /// Floor 1 is the top. Ascending from it leaves the dungeon.
    /// </summary>
    private int currentDungeonLevel = 1;

    // Maximum dungeon level scales with the game's maximum player level:
    // base 100 (the last floor, reached at the level cap) + (MaxLevel-100)*0.3. Live reads only; no save field.
    private int maxDungeonLevel => GameConfig.MaxDungeonLevel + Math.Max(0, LevelMasterLocation.MaxLevel - 100) * 3 / 10;
}
