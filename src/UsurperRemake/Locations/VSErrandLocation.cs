namespace UsurperRemake.Locations;

/// <summary>The errand office: an establishment the King can close by decree. It has no screen in this program.</summary>
public class VSErrandLocation
{
}
