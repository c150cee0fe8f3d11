namespace UsurperRemake.Systems;

/// <summary>One of the seven seals: where it lies (floor 0 for the town) and the hint to find it; text under seal.{type}.</summary>
public sealed record SealData(SealType Type, int DungeonFloor)
{
    private string Key => $"seal.{Type.ToString().ToLowerInvariant()}";
    public string Name => Loc.Get(Key + ".name");
    public string Title => Loc.Get(Key + ".title");
    public string LocationHint => Loc.Get(Key + ".hint");
}
