namespace UsurperRemake.Systems;

/// <summary>An artifact of the old gods; its name is under artifact.{type}.</summary>
public sealed record Artifact(ArtifactType Type)
{
    public string LocName() => Loc.Get($"artifact.{Type.ToString().ToLowerInvariant()}");
}
