/// <summary>How a fight ended for the player.</summary>
public enum CombatOutcome
{
    Victory,
    PlayerDied,
    PlayerEscaped,
}
