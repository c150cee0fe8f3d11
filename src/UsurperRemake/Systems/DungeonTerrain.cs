namespace UsurperRemake.Systems;

/// <summary>The ground a dungeon floor is carved from.</summary>
public enum DungeonTerrain
{
    Underground,
    Mountains,
    Desert,
    Forest,
    Caves,
}
