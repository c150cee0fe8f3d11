namespace UsurperRemake.Systems;

/// <summary>The story's state as a save keeps it: the companions, the stranger and the old gods.</summary>
public class StorySystemsData
{
    public List<Companion> Companions { get; set; } = new();
    public HashSet<CompanionId> DepartedCompanions { get; set; } = new();
    public StrangerEncounterSystem Stranger { get; set; } = new();
    public StoryProgressionSystem Story { get; set; } = new();
}
