namespace UsurperRemake.Locations;

/// <summary>The dungeon below the town. Its floors are not in the build yet.</summary>
public partial class DungeonLocation : BaseLocation
{
    public DungeonLocation() : base(GameLocation.Dungeons, "Dungeons", "")
    {
    }
}
