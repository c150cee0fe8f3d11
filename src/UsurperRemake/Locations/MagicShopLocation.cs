namespace UsurperRemake.Locations;

/// <summary>The magic shop: an establishment the King can close by decree. It has no screen in this program.</summary>
public class MagicShopLocation
{
}
