namespace UsurperRemake.Systems;

/// <summary>A dream that may come in sleep, once, from a level on; its text is under dream.{id}.</summary>
public sealed record Dream(DreamSequence Id, int MinLevel)
{
    private string Key => $"dream.{Id.ToString().ToLowerInvariant()}";
    public string PhilosophicalHint => Loc.Get(Key + ".hint");
    public string LocTitle() => Loc.Get(Key + ".title");
    public string[] LocContentLines() => Loc.Get(Key + ".content").Split('\n');
    public string LocHintText() => PhilosophicalHint;
}
