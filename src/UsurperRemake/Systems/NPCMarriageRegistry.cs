/*
 * Keeps an in-memory record of which NPCs are married to each other and of affair progress between
 * a married NPC and another NPC. Each marriage is stored as two entries, one per partner, so a
 * spouse lookup works from either side. Affairs are keyed by the married NPC's id and the
 * seducer's id joined with a colon. The GetAll methods produce lists for saving, the Restore
 * methods replace the current contents with loaded lists, and Reset empties both stores.
 */
using System.Collections.Concurrent;

namespace UsurperRemake.Systems;

/// <summary>
/// Result of an NPC-NPC affair attempt
/// </summary>
public class AffairResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = "";
    public AffairMilestone Milestone { get; set; }
    public bool SpouseNoticed { get; set; }
}

/// <summary>
/// Result of a divorce assessment
/// </summary>
public class DivorceResult
{
    public bool WillDivorce { get; set; }
    public string Reason { get; set; } = "";
}

/// <summary>
/// Tracks an ongoing affair between two NPCs
/// </summary>
public class AffairState
{
    public string MarriedNpcId { get; set; } = "";
    public string SeducerId { get; set; } = "";
    public int AffairProgress { get; set; }
    public int SecretMeetings { get; set; }
    public int SpouseSuspicion { get; set; }
    public DateTime LastInteraction { get; set; } = DateTime.Now;
    public bool IsActive { get; set; }
}

/// <summary>
/// Singleton tracking NPC-NPC marriages and active affairs.
/// </summary>
public class NPCMarriageRegistry
{
    private static NPCMarriageRegistry? _instance;
    /// <summary>
    /// The single instance is created on first access and kept for the process lifetime.
    /// </summary>
    public static NPCMarriageRegistry Instance => _instance ??= new NPCMarriageRegistry();

    private readonly ConcurrentDictionary<string, string> marriages = new();
    private readonly ConcurrentDictionary<string, AffairState> affairs = new();

    public void RegisterMarriage(string npc1Id, string npc2Id, string npc1Name, string npc2Name)
    {
        // Only the two ids are stored; the names are not used. Either id's existing entry is
        // overwritten.
        marriages[npc1Id] = npc2Id;
        marriages[npc2Id] = npc1Id;
    }

    public void EndMarriage(string npcId)
    {
        // Removing the caller's entry yields the partner id, which is then removed too, clearing
        // both directions. An unmarried id does nothing.
        if (marriages.TryRemove(npcId, out var spouse))
            marriages.TryRemove(spouse, out _);
    }

    public string? GetSpouseId(string npcId) =>
        marriages.TryGetValue(npcId, out var spouse) ? spouse : null;

    public bool IsMarriedToNPC(string npcId) =>
        marriages.ContainsKey(npcId);

    public AffairState GetOrCreateAffair(string marriedNpcId, string seducerId)
    {
        // Order matters: ("A","B") and ("B","A") are separate affairs.
        var key = $"{marriedNpcId}:{seducerId}";
        // An existing state is returned unchanged. A new one starts with zero counters, IsActive
        // false and LastInteraction set to now.
        return affairs.GetOrAdd(key, _ => new AffairState
        {
            MarriedNpcId = marriedNpcId,
            SeducerId = seducerId,
        });
    }

    public AffairState? GetAffair(string marriedNpcId, string seducerId)
    {
        var key = $"{marriedNpcId}:{seducerId}";
        return affairs.TryGetValue(key, out var state) ? state : null;
    }

    public void ClearAffair(string marriedNpcId, string seducerId)
    {
        var key = $"{marriedNpcId}:{seducerId}";
        affairs.TryRemove(key, out _);
    }

    /// <summary>
    /// Clear all affair entries involving a permanently-dead NPC.
    /// Called at the moment of true death so no phantom affair state remains.
    /// </summary>
    public void OnNPCPermadied(string npcId)
    {
        if (string.IsNullOrEmpty(npcId)) return;
        try
        {
            // Affair state is keyed "marriedNpcId:seducerId" — prune any key
            // that mentions this NPC on either side.
            int removed = 0;
            // The matching keys are copied with ToList before removal so the loop does not
            // enumerate keys while deleting them. An id containing a colon splits into more than
            // two parts, so such keys are never matched.
            foreach (var key in affairs.Keys.Where(k =>
            {
                var parts = k.Split(':');
                return parts.Length == 2 && (parts[0] == npcId || parts[1] == npcId);
            }).ToList())
            {
                if (affairs.TryRemove(key, out _)) removed++;
            }

            if (removed > 0)
            {
                DebugLogger.Instance.LogInfo("ROMANCE",
                    $"NPCMarriageRegistry.OnNPCPermadied: cleared {removed} affair record(s) for {npcId}");
            }
        }
        catch (Exception ex)
        {
            DebugLogger.Instance.LogWarning("ROMANCE",
                $"NPCMarriageRegistry.OnNPCPermadied failed for {npcId}: {ex.Message}");
        }
    }

    public List<NPCMarriageData> GetAllMarriages()
    {
        var result = new List<NPCMarriageData>();
        var seen = new HashSet<string>();
        foreach (var kvp in marriages)
        {
            // Both directions of a pair appear while iterating. With entries A→B and B→A, the
            // first adds (A,B) and marks both ids seen, so the second is skipped.
            if (!seen.Contains(kvp.Key) && !seen.Contains(kvp.Value))
            {
                result.Add(new NPCMarriageData { Npc1Id = kvp.Key, Npc2Id = kvp.Value });
                seen.Add(kvp.Key);
                seen.Add(kvp.Value);
            }
        }
        return result;
    }

    public List<AffairState> GetAllAffairs()
    {
        // Cap at 50 most-recently-active to prevent unbounded save file growth
        var all = affairs.Values;
        // At 50 or fewer, all are returned in dictionary order. Above 50, active affairs sort
        // first, then the most recent interactions.
        if (all.Count <= 50)
            return all.ToList();

        return all.OrderByDescending(a => a.IsActive)
                  .ThenByDescending(a => a.LastInteraction)
                  .Take(50)
                  .ToList();
    }

    public void RestoreMarriages(List<NPCMarriageData> data)
    {
        // Clearing happens before the null check, so null data leaves the registry empty.
        marriages.Clear();
        if (data == null) return;
        foreach (var entry in data)
        {
            marriages[entry.Npc1Id] = entry.Npc2Id;
            marriages[entry.Npc2Id] = entry.Npc1Id;
        }
    }

    public void RestoreAffairs(List<AffairState> data)
    {
        affairs.Clear();
        if (data == null) return;
        foreach (var entry in data)
        {
            // The key is rebuilt from the entry's own ids; a later entry with the same pair
            // overwrites an earlier one.
            var key = $"{entry.MarriedNpcId}:{entry.SeducerId}";
            affairs[key] = entry;
        }
    }

    public void Reset()
    {
        marriages.Clear();
        affairs.Clear();
    }
}

public class NPCMarriageData
{
    public string Npc1Id { get; set; } = "";
    public string Npc2Id { get; set; } = "";
}
