namespace UsurperRemake.Systems;

/// <summary>A fragment of the ocean's story; its text is under wave.{fragment}.</summary>
public sealed record WaveFragmentData(WaveFragment Fragment)
{
    public string Title => Loc.Get($"wave.{Fragment.ToString().ToLowerInvariant()}");
}
