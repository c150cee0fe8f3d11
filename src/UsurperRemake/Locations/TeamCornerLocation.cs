namespace UsurperRemake.Locations;

/// <summary>The team corner: an establishment the King can close by decree. It has no screen in this program.</summary>
public class TeamCornerLocation
{
}
