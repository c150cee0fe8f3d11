namespace UsurperRemake.Systems;

/// <summary>The seven seals of the old story, and the floors where those not yet taken lie.</summary>
public class SevenSealsSystem
{
    public static SevenSealsSystem Instance { get; } = new();

    private static readonly SealData[] Seals =
    {
        new(SealType.Creation, 0), new(SealType.FirstWar, 15), new(SealType.Corruption, 30), new(SealType.Imprisonment, 45),
        new(SealType.Prophecy, 60), new(SealType.Regret, 80), new(SealType.Truth, 99),
    };

    public List<SealData> GetAllSeals() => Seals.ToList();

    public SealData? GetSeal(SealType type) => Seals.FirstOrDefault(s => s.Type == type);

    /// <summary>The seal still lying on a floor, or null when there is none or it was taken.</summary>
    public SealType? GetSealForFloor(int floor)
        => Seals.FirstOrDefault(s => s.DungeonFloor == floor && floor > 0 && !StoryProgressionSystem.Instance.CollectedSeals.Contains(s.Type))?.Type;
}
