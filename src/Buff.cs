/// <summary>A passing effect on a stat, from a named source (a drink, a blessing), until a turn.</summary>
public sealed record Buff(string Source, StatKind Stat, int Amount, long ExpiresAtTurn);
