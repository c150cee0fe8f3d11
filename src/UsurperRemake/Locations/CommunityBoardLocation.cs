namespace UsurperRemake.Locations;

/// <summary>The community board: an establishment the King can close by decree. It has no screen in this program.</summary>
public class CommunityBoardLocation
{
}
