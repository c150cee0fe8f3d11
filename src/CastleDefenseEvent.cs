/// <summary>A challenger at the castle gates, and whether the player has been told and answered.</summary>
public class CastleDefenseEvent
{
    public string ChallengerName { get; set; } = "";
    public int ChallengerLevel { get; set; }
    public bool PlayerNotified { get; set; }
    public bool PlayerResponded { get; set; }
}
