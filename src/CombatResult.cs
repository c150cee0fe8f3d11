/// <summary>The end of a fight: how it went and what follows.</summary>
public class CombatResult
{
    public CombatOutcome Outcome { get; set; }
    public bool Victory => Outcome == CombatOutcome.Victory;
    /// <summary>The player was beaten and wakes at the Temple.</summary>
    public bool ShouldReturnToTemple { get; set; }
    /// <summary>The player's mind gave way before the fight began.</summary>
    public bool MentalCollapseNotFought { get; set; }
}
