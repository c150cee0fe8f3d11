namespace UsurperRemake.Systems;

/// <summary>Dreams that come while resting: each once, when the dreamer has reached its level.</summary>
public class DreamSystem
{
    public static DreamSystem Instance { get; } = new();

    /// <summary>Chance in percent that a rest brings a dream, when one is due.</summary>
    public const int DreamChance = 30;

    internal Random Random { get; set; } = new();

    private static readonly Dream[] Dreams =
    {
        new(DreamSequence.Drowning, 1), new(DreamSequence.TheMirror, 3), new(DreamSequence.TheGarden, 6),
        new(DreamSequence.TheWar, 10), new(DreamSequence.TheDormitory, 15), new(DreamSequence.TheOcean, 20),
    };

    /// <summary>The first dream due to the dreamer, if the rest brings one.</summary>
    public Dream? GetDreamForRest(Character player, int restQuality)
    {
        var due = Dreams.FirstOrDefault(d => d.MinLevel <= player.Level && !player.DreamsExperienced.Contains(d.Id));
        return due != null && Random.Next(100) < DreamChance + restQuality ? due : null;
    }

    /// <summary>Records a dream as had by the current player.</summary>
    public void ExperienceDream(DreamSequence id) => GameEngine.Instance.CurrentPlayer?.DreamsExperienced.Add(id);
}
