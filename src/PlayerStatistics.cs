using System.Collections.Generic;

/// <summary>Counts of what a character has done, for the status screen and achievements.</summary>
public class PlayerStatistics
{
    public HashSet<string> LocationsVisited { get; set; } = new();
    public int LocationVisits { get; set; }
    public int Conversations { get; set; }
    public int NPCInteractions { get; set; }

    public void RecordLocationVisit(string location)
    {
        LocationVisits++;
        LocationsVisited.Add(location);
    }

    public void RecordConversation() => Conversations++;
    public void RecordNPCInteraction() => NPCInteractions++;
}
