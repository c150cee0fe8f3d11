namespace UsurperRemake.Systems;

/// <summary>One chapter of a townsperson's story; its text is under TextKey.</summary>
public sealed record TownNPCStage(int Index, string TextKey);
