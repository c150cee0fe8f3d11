/// <summary>
/// Plain data holder for a player's name, completed quest count, race and sex; PlayerName starts
/// empty rather than null.
/// </summary>
public class QuestRanking
{
    public string PlayerName { get; set; } = "";
    public int QuestsCompleted { get; set; }
    public CharacterRace Race { get; set; }
    public byte Sex { get; set; }
}
