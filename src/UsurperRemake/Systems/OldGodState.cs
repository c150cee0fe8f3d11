namespace UsurperRemake.Systems;

/// <summary>Where an old god stands in the story.</summary>
public class OldGodState
{
    public GodStatus Status { get; set; }
}
