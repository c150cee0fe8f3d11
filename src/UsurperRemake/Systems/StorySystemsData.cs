namespace UsurperRemake.Systems;

/// <summary>The story's state as a save keeps it: the companions, the stranger, the old gods, the ocean's fragments and the memories.</summary>
public class StorySystemsData
{
    public List<Companion> Companions { get; set; } = new();
    public HashSet<CompanionId> DepartedCompanions { get; set; } = new();
    public StrangerEncounterSystem Stranger { get; set; } = new();
    public StoryProgressionSystem Story { get; set; } = new();
    public OceanPhilosophySystem Ocean { get; set; } = new();
    public AmnesiaSystem Amnesia { get; set; } = new();
}
