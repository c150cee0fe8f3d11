using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>
/// Master information record with alignment support
/// </summary>
public record MasterInfo(string Name, string Description, string Color, PlayerAlignment Alignment)
{
    /// <summary>
    /// Get localized description of this master
    /// </summary>
    public string LocDescription => Loc.Get($"level_master.desc_{Alignment.ToString().ToLowerInvariant()}");
}
