namespace UsurperRemake.Systems;

/// <summary>Where a memorable townsperson may seek the player out, and how many chapters their story has.</summary>
public sealed record TownNPCEncounter(string Location, int MinLevel, int Stages);
