namespace UsurperRemake.Systems;

/// <summary>A player asleep in a rented room, and the guards watching over them.</summary>
public sealed record SleepingPlayer(string Username, string SleepLocation, bool IsDead, string GuardsJson, bool InnDefenseBoost);
