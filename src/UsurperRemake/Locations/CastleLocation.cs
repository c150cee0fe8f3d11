namespace UsurperRemake.Locations;

/// <summary>The castle: the seat of the court. This program has no castle screen; the court is read from here.</summary>
public class CastleLocation
{
    /// <summary>The court as it stands; null while the throne is empty.</summary>
    public static King? Court { get; set; }

    public static King? GetCurrentKing() => Court;

    /// <summary>Applies a change to the court; false when there is no court or the change was refused.</summary>
    public static Task<bool> CourtChangeAsync(Func<King, bool> change)
        => Task.FromResult(Court != null && change(Court));
}
