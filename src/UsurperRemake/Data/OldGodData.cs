using UsurperRemake.Systems;

namespace UsurperRemake.Data;

/// <summary>An old god: the floor of its prison and the artifact it leaves when it falls.</summary>
public sealed record OldGodData(OldGodType Type, int DungeonFloor, int Level, ArtifactType ArtifactDropped);
