using UsurperRemake.UI;

namespace UsurperRemake.Systems;

/// <summary>A crafting material found on the dungeon floors between two depths; its text is under material.{Id}.</summary>
public sealed record CraftingMaterial(string Id, string Color, int FromFloor, int ToFloor)
{
    public string LocName => Loc.Get($"material.{Id}");

    /// <summary>The description in quotes, wrapped, each row after the prefix.</summary>
    public IEnumerable<string> QuotedDescriptionRows(string prefix)
        => UIHelper.WordWrap("\"" + Loc.Get($"material.{Id}_desc") + "\"", 76 - prefix.Length, 1).Select(r => prefix + "  " + r);
}
