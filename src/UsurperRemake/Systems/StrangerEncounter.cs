namespace UsurperRemake.Systems;

/// <summary>A meeting with the stranger: the guise they wear, what they say, and the answers on offer.</summary>
public class StrangerEncounter
{
    public StrangerDisguise Disguise { get; set; }
    public string Dialogue { get; set; } = "";
    public List<StrangerResponseOption> ResponseOptions { get; set; } = new();
    /// <summary>The story meeting this is, or null for a chance meeting.</summary>
    public ScriptedEncounterType? Scripted { get; set; }
}
