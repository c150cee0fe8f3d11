namespace UsurperRemake.Systems;

/// <summary>
/// The ocean's teaching: the player's awakening to being a wave of one sea, measured by the
/// fragments of its story gathered.
/// </summary>
public class OceanPhilosophySystem
{
    public static OceanPhilosophySystem Instance { get; set; } = new();

    public static readonly Dictionary<WaveFragment, WaveFragmentData> FragmentData
        = Enum.GetValues<WaveFragment>().ToDictionary(f => f, f => new WaveFragmentData(f));

    public HashSet<WaveFragment> CollectedFragments { get; set; } = new();

    /// <summary>0 to 7: a level for every fragment gathered beyond the second, and more for the last ones.</summary>
    public int AwakeningLevel => Math.Min(7, CollectedFragments.Count * 7 / FragmentData.Count);

    public bool CollectFragment(WaveFragment fragment) => CollectedFragments.Add(fragment);
}
