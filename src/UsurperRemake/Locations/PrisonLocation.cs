namespace UsurperRemake.Locations;

/// <summary>The royal prison.</summary>
public class PrisonLocation : BaseLocation
{
    public PrisonLocation() : base(GameLocation.Prison, "Prison", "")
    {
    }
}
