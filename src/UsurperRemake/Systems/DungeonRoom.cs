using System;
using System.Collections.Generic;
using System.Linq;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// A generated dungeon floor: its rooms, the key room ids, and per-floor progress counters.
    /// </summary>
    public class DungeonFloor
    {
        /// <summary>
        /// Floor depth number. EncounterRules.Dungeon takes the same kind of value as realFloor.
        /// </summary>
        public int Level { get; set; }
        public DungeonTheme Theme { get; set; }
        public int DangerLevel { get; set; }

        // Rooms and key locations
        public List<DungeonRoom> Rooms { get; set; } = new();
        public string EntranceRoomId { get; set; } = "";
        public string CurrentRoomId { get; set; } = "";
        public string BossRoomId { get; set; } = "";
        public string TreasureRoomId { get; set; } = "";
        public string StairsDownRoomId { get; set; } = "";

        // Progress tracking
        public bool BossDefeated { get; set; }
        public int MonstersKilled { get; set; }
        public int TreasuresFound { get; set; }
        /// <summary>
        /// Set in local time when the object is constructed, not when the player walks in.
        /// </summary>
        public DateTime EnteredAt { get; set; } = DateTime.Now;

        // Secret boss
        public bool HasSecretBoss { get; set; }
        public string SecretBossRoomId { get; set; } = "";
        public bool SecretBossDefeated { get; set; }

        // Puzzles, riddles, secrets and lore
        public int PuzzlesSolved { get; set; }
        public int RiddlesAnswered { get; set; }
        public int SecretsFound { get; set; }
        public List<string> RevealedSecretRooms { get; set; } = new();
        public int LoreFragmentsCollected { get; set; }

        // Seals
        public bool HasUncollectedSeal { get; set; }
        public SealType? SealType { get; set; }
        public string SealRoomId { get; set; } = "";
        public bool SealCollected { get; set; }

        /// <summary>
        /// Linear scan. Returns null when CurrentRoomId matches no room, including while it is
        /// still the empty default.
        /// </summary>
        public DungeonRoom GetCurrentRoom() => Rooms.FirstOrDefault(r => r.Id == CurrentRoomId);

        /// <summary>
        /// The first room with a matching id wins, so a duplicate id hides any later room that has
        /// it.
        /// </summary>
        public DungeonRoom GetRoom(string id) => Rooms.FirstOrDefault(r => r.Id == id);

        /// <summary>
        /// Exits of the current room, leaving out hidden exits that have not been revealed.
        /// </summary>
        public Dictionary<Direction, RoomExit> GetVisibleExits()
        {
            var room = GetCurrentRoom();
            // With no current room, callers get an empty map rather than null and can iterate
            // without a check.
            if (room == null) return new Dictionary<Direction, RoomExit>();
            // This builds a new dictionary on each call. The RoomExit values are the room's own
            // objects, so changing one changes the room, but adding or removing entries does not.
            return room.Exits
                .Where(e => !e.Value.IsHidden || e.Value.IsRevealed)
                .ToDictionary(e => e.Key, e => e.Value);
        }

        /// <summary>
        /// Reveals a hidden exit. Returns true only if the exit was hidden and not yet revealed.
        /// </summary>
        public bool RevealHiddenExit(string roomId, Direction direction)
        {
            var room = GetRoom(roomId);
            // An unknown room, or no exit in that direction, returns false and leaves SecretsFound
            // unchanged.
            if (room == null || !room.Exits.TryGetValue(direction, out var exit)) return false;
            if (exit.IsHidden && !exit.IsRevealed)
            {
                exit.IsRevealed = true;
                // Counted only on the first reveal. Calling again for the same exit returns false
                // and does not count it twice.
                SecretsFound++;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A room in a dungeon floor.
    /// </summary>
    public class DungeonRoom
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string AtmosphereText { get; set; } = "";

        // Structure
        public RoomType Type { get; set; } = RoomType.Chamber;
        public DungeonTheme Theme { get; set; } = DungeonTheme.Catacombs;
        public Dictionary<Direction, RoomExit> Exits { get; set; } = new();

        // State tracking
        public bool IsExplored { get; set; } = false;
        public bool IsCleared { get; set; } = false;

        // Content flags
        public bool HasMonsters { get; set; } = false;
        public bool HasTreasure { get; set; } = false;
        public bool HasEvent { get; set; } = false;
        public bool HasTrap { get; set; } = false;
        public bool HasStairsDown { get; set; } = false;
        public bool IsBossRoom { get; set; } = false;

        // Event type if applicable
        public DungeonEventType EventType { get; set; } = DungeonEventType.None;

        // Trap state
        public bool TrapTriggered { get; set; } = false;
        public bool TreasureLooted { get; set; } = false;
        public bool EventCompleted { get; set; } = false;
        public int TrapsDisarmed { get; set; } = 0;

        // Secret room flag
        public bool IsSecretRoom { get; set; } = false;

        // Puzzle/riddle gating
        public bool RequiresPuzzle { get; set; } = false;
        public bool PuzzleSolved { get; set; } = false;
        public PuzzleType? AssignedPuzzle { get; set; }
        public bool RequiresRiddle { get; set; } = false;
        public bool RiddleAnswered { get; set; } = false;
        public int? AssignedRiddleId { get; set; }

        // Lore room flags
        public bool ContainsLore { get; set; } = false;
        public LoreFragmentType? LoreFragmentType { get; set; }
        public bool LoreCollected { get; set; } = false;

        // Insight flags
        public bool GrantsInsight { get; set; } = false;
        public bool InsightGranted { get; set; } = false;

        // ===== ARENA SUPPORT =====
        public bool IsArena { get; set; } = false;

        // ===== MEMORY TRIGGERS =====
        public bool TriggersMemory { get; set; } = false;
        public int MemoryFragmentLevel { get; set; } = 0;  // Which memory level this triggers
        public bool MemoryTriggered { get; set; } = false;

        // ===== SECRET BOSS =====
        public bool HasSecretBoss { get; set; } = false;
        public SecretBossType? SecretBossType { get; set; }
        public bool SecretBossDefeated { get; set; } = false;

        // Multiple monster support
        public List<Monster> Monsters { get; set; } = new();

        // Room-specific feature tracking
        public List<RoomFeature> Features { get; set; } = new();

        // Generation parameters
        public int DangerRating { get; set; } = 1;
        public int PuzzleDifficulty { get; set; } = 1;
        public int RiddleDifficulty { get; set; } = 1;
        public int MonsterCount { get; set; } = 1;
        public int TrapCount { get; set; } = 1;
        public TreasureQuality TreasureQuality { get; set; } = TreasureQuality.Normal;

        /// <summary>
        /// True when this room has an unresolved puzzle or riddle gate.
        /// </summary>
        public bool IsBlocked => (RequiresPuzzle && !PuzzleSolved) || (RequiresRiddle && !RiddleAnswered);

        /// <summary>
        /// True when this room has any unresolved content that justifies revisiting
        /// (monsters to fight, treasure to grab, traps to check, gates to solve,
        /// lore, memories or a secret boss).
        /// </summary>
        public bool HasUnresolvedContent =>
            (HasMonsters && !IsCleared) ||
            (HasTreasure && !TreasureLooted) ||
            (HasEvent && !EventCompleted) ||
            (HasTrap && !TrapTriggered) ||
            (RequiresPuzzle && !PuzzleSolved) ||
            (RequiresRiddle && !RiddleAnswered) ||
            (ContainsLore && !LoreCollected) ||
            (TriggersMemory && !MemoryTriggered) ||
            (HasSecretBoss && !SecretBossDefeated);
    }

    /// <summary>
    /// Represents an exit from a room
    /// </summary>
    public class RoomExit
    {
        public string TargetRoomId { get; set; }
        public string Description { get; set; }
        public bool IsLocked { get; set; } = false;

        // Secret passages
        public bool IsHidden { get; set; } = false;
        /// <summary>
        /// Defaults to true, so an exit with only IsHidden set is still listed by GetVisibleExits.
        /// A secret exit needs IsHidden = true and IsRevealed = false.
        /// </summary>
        public bool IsRevealed { get; set; } = true;

        public RoomExit(string targetId, string desc)
        {
            TargetRoomId = targetId;
            Description = desc;
        }
    }

    /// <summary>
    /// Features that can be examined within rooms
    /// </summary>
    public class RoomFeature
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public FeatureInteraction Interaction { get; set; }
        public bool IsInteracted { get; set; } = false;

        /// <summary>
        /// Optional discovery key for this feature; empty when it has none.
        /// </summary>
        public string DiscoveryId { get; set; } = "";

        public RoomFeature(string name, string desc, FeatureInteraction interaction)
        {
            Name = name;
            Description = desc;
            Interaction = interaction;
        }
    }

    /// <summary>
    /// Persistent state for a dungeon floor - survives visiting other floors.
    /// A floor that is not permanently cleared respawns once RESPAWN_HOURS have
    /// passed since it was last visited.
    /// </summary>
    public class DungeonFloorState
    {
        /// <summary>
        /// How long a floor takes to repopulate after the last visit.
        /// </summary>
        public const int RESPAWN_HOURS = 1;

        public int FloorLevel { get; set; }

        public bool EverCleared { get; set; } = false;

        /// <summary>
        /// DateTime.MinValue until a clear time is set.
        /// </summary>
        public DateTime LastClearedAt { get; set; } = DateTime.MinValue;

        /// <summary>
        /// When this floor was last visited. Drives respawn.
        /// </summary>
        public DateTime LastVisitedAt { get; set; } = DateTime.MinValue;

        public string CurrentRoomId { get; set; } = "";

        /// <summary>
        /// The floor is done and never repopulates.
        /// </summary>
        public bool IsPermanentlyClear { get; set; } = false;

        public bool BossDefeated { get; set; } = false;

        /// <summary>
        /// Completion bonuses were already awarded for this floor.
        /// </summary>
        public bool CompletionBonusAwarded { get; set; } = false;

        /// <summary>
        /// The player has rested on this floor.
        /// </summary>
        public bool RestedOnThisFloor { get; set; } = false;

        /// <summary>
        /// True when this floor is not permanently clear, has been visited,
        /// and RESPAWN_HOURS have passed since the last visit.
        /// </summary>
        public bool ShouldRespawn()
        {
            // A permanently clear floor never respawns, however long ago it was visited.
            if (IsPermanentlyClear) return false;
            if (LastVisitedAt == DateTime.MinValue) return false;
            // LastVisitedAt must be local time like DateTime.Now, or the gap is off by the UTC
            // offset. For example, a visit at 10:00 gives exactly 1.0 hours at 11:00, which is due
            // because the test is >=.
            return (DateTime.Now - LastVisitedAt).TotalHours >= RESPAWN_HOURS;
        }

        /// <summary>
        /// Time remaining before this floor respawns; zero when it is permanently
        /// clear, never visited, or already due.
        /// </summary>
        public TimeSpan TimeUntilRespawn()
        {
            if (IsPermanentlyClear || LastVisitedAt == DateTime.MinValue) return TimeSpan.Zero;
            // For example, a visit at 10:00 checked at 10:45 leaves 15 minutes. At 11:20 the raw
            // value is -20 minutes, which is clamped to zero.
            var remaining = LastVisitedAt.AddHours(RESPAWN_HOURS) - DateTime.Now;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }

        /// <summary>
        /// Keyed by room id. Empty until entries are added.
        /// </summary>
        public Dictionary<string, DungeonRoomState> RoomStates { get; set; } = new();
    }

    /// <summary>
    /// Persistent state for individual rooms.
    /// </summary>
    public class DungeonRoomState
    {
        public string RoomId { get; set; } = "";
        public bool IsExplored { get; set; } = false;
        public bool IsCleared { get; set; } = false;
        public bool TreasureLooted { get; set; } = false;
        public bool TrapTriggered { get; set; } = false;
        public bool EventCompleted { get; set; } = false;
        public bool PuzzleSolved { get; set; } = false;
        public bool RiddleAnswered { get; set; } = false;
        public bool LoreCollected { get; set; } = false;  // Lore fragment collected from this room
        public bool InsightGranted { get; set; } = false;  // Insight granted from this room
        public bool MemoryTriggered { get; set; } = false;
        public bool SecretBossDefeated { get; set; } = false;
    }
}
