namespace UsurperRemake.Systems;

/// <summary>A bounty on a player's head: who, how much, and who put it up.</summary>
public sealed record BountyInfo(long Id, string TargetPlayer, long Amount, string PlacedBy);
