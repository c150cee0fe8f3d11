/*
 * Keeps running counters and high-water marks for one character. Each Record method updates one of
 * them, so callers report events and values as they happen and the class never reads game state
 * itself.
 */
using System;
using System.Collections.Generic;

/// <summary>Counts of what a character has done, for the status screen and achievements.</summary>
public class PlayerStatistics
{
    /// <summary>
    /// Holds each distinct location name once, so a repeat visit adds nothing here.
    /// </summary>
    public HashSet<string> LocationsVisited { get; set; } = new();
    public int LocationVisits { get; set; }
    public int Conversations { get; set; }
    public int NPCInteractions { get; set; }

    /// <summary>
    /// Counts every visit and notes the distinct name: visiting the inn twice leaves LocationVisits
    /// at 2 and the set with one entry.
    /// </summary>
    public void RecordLocationVisit(string location)
    {
        LocationVisits++;
        LocationsVisited.Add(location);
    }

    public int DeepestDungeonLevel { get; set; }
    public int SecretsFound { get; set; }
    public int ChestsOpened { get; set; }
    /// <summary>The most gold held at once.</summary>
    public long MostGold { get; set; }
    public long GoldSpent { get; set; }
    public int Purchases { get; set; }

    public void RecordConversation() => Conversations++;
    /// <summary>
    /// Keeps the deepest level reported so far, so reporting 3 after 7 leaves 7.
    /// </summary>
    public void RecordDungeonLevel(int level) => DeepestDungeonLevel = Math.Max(DeepestDungeonLevel, level);
    public void RecordSecretFound() => SecretsFound++;
    public void RecordChestOpened() => ChestsOpened++;
    /// <summary>
    /// Only ever rises, as the largest holding reported, not a sum of changes.
    /// </summary>
    public void RecordGoldChange(long goldNow) => MostGold = Math.Max(MostGold, goldNow);
    public void RecordGoldSpent(long amount) => GoldSpent += amount;
    public void RecordPurchase(long price) => Purchases++;
    public void RecordNPCInteraction() => NPCInteractions++;
}
