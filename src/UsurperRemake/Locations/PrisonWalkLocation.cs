namespace UsurperRemake.Locations;

/// <summary>The prison yard.</summary>
public class PrisonWalkLocation : BaseLocation
{
    public PrisonWalkLocation() : base(GameLocation.PrisonWalk, "Prison Yard", "")
    {
    }
}
