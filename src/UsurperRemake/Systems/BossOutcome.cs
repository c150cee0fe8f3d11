namespace UsurperRemake.Systems;

/// <summary>How an encounter with an old god ended.</summary>
public enum BossOutcome
{
    NotFought,
    Victory,
    Saved,
    Allied,
    Fled,
    PlayerDefeated,
}
