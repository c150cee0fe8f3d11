namespace UsurperRemake.Locations;

/// <summary>The clothing shop: an establishment the King can close by decree. It has no screen in this program.</summary>
public class ClothingShopLocation
{
}
