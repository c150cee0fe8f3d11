namespace UsurperRemake.Systems;

/// <summary>The artifacts of the old gods, and which the player holds (kept by the story).</summary>
public class ArtifactSystem
{
    public static ArtifactSystem Instance { get; } = new();

    public List<Artifact> GetAllArtifacts() => Enum.GetValues<ArtifactType>().Select(t => new Artifact(t)).ToList();

    public bool HasArtifact(ArtifactType type) => StoryProgressionSystem.Instance.CollectedArtifacts.Contains(type);

    /// <summary>Takes an artifact; false when it was held already.</summary>
    public bool Collect(ArtifactType type) => StoryProgressionSystem.Instance.CollectedArtifacts.Add(type);
}
