using UsurperRemake;
using UsurperRemake.BBS;
using UsurperRemake.Server;
using UsurperRemake.Systems;
using UsurperRemake.Procedural;
using Spectre.Console;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace UsurperRemake.Locations;

/// <summary>
/// Procedural Dungeon Location implementation
/// Players navigate through generated dungeon floors
/// </summary>
public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Shares gold and XP from an examined room feature with the party,
    /// and tells the party what the examiner found.
    /// </summary>
    private void SplitFeatureOutcome(Character player, RoomFeature feature, FeatureOutcome outcome)
    {
        var present = PresentTeammates();
        // With nobody else present, nothing is split and no party broadcast is sent.
        if (present.Count == 0)
        {
            return;
        }

        if (outcome.GoldGained > 0 || outcome.ExperienceGained > 0)
        {
            var groupedPlayers = present.Where(t => t != null && t.IsAlive && t.IsGroupedPlayer).ToList();
            int shareCount = 1 + groupedPlayers.Count;
            // This is integer division. With no grouped players, shareCount is 1 and goldShare is
            // the whole amount, but it is then only read in the grouped-player messages, which are
            // not reached.
            long goldShare = outcome.GoldGained > 0 ? outcome.GoldGained / shareCount : 0;

            // Grouped players split the gold evenly with the examiner
            if (outcome.GoldGained > 0 && groupedPlayers.Count > 0)
            {
                // The examiner's balance is reduced by the part that goes to others, so the
                // examiner keeps one share of the gold they already hold. For example, 90 gold
                // with two grouped players gives a shareCount of 3 and a goldShare of 30. The
                // examiner gives up 60 and each grouped player gets 30.
                player.Gold -= outcome.GoldGained - goldShare;
                foreach (var member in groupedPlayers)
                {
                    member.Gold += goldShare;
                }
            }

            int highestLevel = Math.Max(player.Level, present.Max(t => t.Level));
            foreach (var member in present.Where(t => t != null && t.IsAlive))
            {
                if (member.IsGroupedPlayer)
                {
                    long xpShare = 0;
                    if (outcome.ExperienceGained > 0)
                    {
                        float xpMultiplier = GroupSystem.GetGroupXPMultiplier(member.Level, highestLevel);
                        // XP is not divided. Every grouped player gets the full amount, scaled by
                        // a multiplier based on their level against the highest level present (the
                        // examiner included).
                        xpShare = (long)(outcome.ExperienceGained * xpMultiplier);
                        member.Experience += xpShare;
                    }

                    var session = GroupSystem.GetSession(member.GroupPlayerUsername ?? "");
                    // A member without a session still gets XP. The text falls back to English,
                    // and the message is simply not queued.
                    string memberLang = session?.Context?.Language ?? "en";
                    var rewardParts = new List<string>();
                    if (goldShare > 0)
                    {
                        rewardParts.Add(Loc.GetIn(memberLang, "feature.reward_gold_plus", $"{goldShare:N0}"));
                    }
                    if (xpShare > 0)
                    {
                        rewardParts.Add(Loc.GetIn(memberLang, "feature.plus_xp", $"{xpShare:N0}"));
                    }
                    if (rewardParts.Count > 0)
                    {
                        session?.EnqueueMessage(
                            $"\u001b[1;32m  ═══ {Loc.GetIn(memberLang, "dungeon.feature_your_share", ResolveFeatureNameIn(feature, memberLang))} ═══\u001b[0m\n" +
                            $"\u001b[33m  {string.Join("  ", rewardParts)}\u001b[0m");
                    }
                }
                else if (member.IsCompanion && !member.IsEcho)
                {
                    if (outcome.ExperienceGained > 0)
                    {
                        // Companions get 75% through the companion system rather than on the
                        // Character itself. Echoes get nothing in any branch.
                        CompanionSystem.Instance?.AwardSpecificCompanionXP(member.DisplayName, (long)(outcome.ExperienceGained * 0.75), gms);
                    }
                }
                else if (!member.IsCompanion && !member.IsEcho && outcome.ExperienceGained > 0)
                {
                    member.Experience += (long)(outcome.ExperienceGained * 0.75);
                }
            }
        }

        string examiner = player?.Name2 ?? "";
        // The broadcast is built per language, so each listener gets it in their own.
        BroadcastDungeonEvent(lang => FeatureExamineBroadcast(lang, examiner, feature,
            outcome.LoreDiscovered, outcome.DamageTaken, outcome.OceanInsightGained));
    }

    /// <summary>
    /// Builds the party broadcast describing what happened when a feature was examined.
    /// </summary>
    internal static string FeatureExamineBroadcast(string lang, string examiner, RoomFeature feature, bool lore, long damage, bool insight)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"\u001b[96m  {Loc.GetIn(lang, "dungeon.examine_bc_examines", examiner, ResolveFeatureNameIn(feature, lang))}\u001b[0m");
        if (lore)
        {
            sb.AppendLine($"\u001b[35m  {Loc.GetIn(lang, "dungeon.examine_bc_lore")}\u001b[0m");
        }
        if (damage > 0)
        {
            sb.AppendLine($"\u001b[31m  {Loc.GetIn(lang, "dungeon.examine_bc_damage", examiner, damage)}\u001b[0m");
        }
        if (insight)
        {
            sb.AppendLine($"\u001b[36m  {Loc.GetIn(lang, "dungeon.examine_bc_insight")}\u001b[0m");
        }
        return sb.ToString();
    }

    /// <summary>
    /// OldGodFloors and the switch below must list the same floors. A floor missing from the switch
    /// yields null: IsFloorCleared then falls through to the seal and monster checks, and
    /// GetMaxAccessibleFloor treats it as unbeaten unless it is in ClearedSpecialFloors.
    /// </summary>
    private static bool IsOldGodFloor(int floorLevel) => OldGodFloors.Contains(floorLevel);

    private static OldGodType? GetOldGodForFloor(int floorLevel)
    {
        return floorLevel switch
        {
            25 => OldGodType.Maelketh,
            40 => OldGodType.Veloura,
            55 => OldGodType.Thorgrim,
            70 => OldGodType.Noctura,
            85 => OldGodType.Aurelion,
            95 => OldGodType.Terravok,
            100 => OldGodType.Manwe,
            _ => null
        };
    }

    private static void BroadcastDungeonRespawn()
    {
        lock (_respawnBroadcastLock)
        {
            // The 30-minute cooldown is shared by every instance through the static fields. The
            // timestamp is taken before posting, so a failed post still uses up the window.
            if ((DateTime.Now - _lastDungeonRespawnBroadcast).TotalMinutes < 30)
                return;
            _lastDungeonRespawnBroadcast = DateTime.Now;
        }
        // A random message key is picked. A news failure is only logged, so it does not interrupt
        // the descent.
        var news = Loc.Get(DungeonRespawnMessages[Random.Shared.Next(DungeonRespawnMessages.Length)]);
        try { NewsSystem.Instance?.Newsy(news); }
        catch (Exception ex) { DebugLogger.Instance.LogError("DUNGEON", $"[BroadcastDungeonRespawn] Failed to broadcast respawn message: {ex.Message}"); }
    }

    /// <summary>
    /// Marks that the player has rested on the current floor
    /// </summary>
    private void MarkRestedOnThisFloor(Character player)
    {
        hasCampedThisFloor = true;
        // The flag is also written to the saved floor state, so a rest survives leaving and
        // returning until a respawn clears it.
        if (player?.DungeonFloorStates != null && player.DungeonFloorStates.TryGetValue(currentDungeonLevel, out var floorState))
        {
            floorState.RestedOnThisFloor = true;
        }
    }

    // Result of floor generation/restoration
    private class FloorGenerationResult
    {
        public DungeonFloor Floor { get; set; } = null!;
        public bool WasRestored { get; set; }
        public bool DidRespawn { get; set; }
        /// <summary>
        /// Fresh floors leave this false.
        /// </summary>
        public bool RestedOnThisFloor { get; set; }
    }

    /// <summary>
    /// Gets or generates a floor, handling state restoration and respawn
    /// </summary>
    private FloorGenerationResult GenerateOrRestoreFloor(Character player, int floorLevel)
    {
        // Check if we have saved state for this floor
        if (player.DungeonFloorStates.TryGetValue(floorLevel, out var floorState))
        {
            // Try to restore from saved state
            var floor = DungeonGenerator.GenerateFloor(floorLevel); // Need base floor structure

            // Check respawn
            bool didRespawn = floorState.ShouldRespawn();
            // Permanently clear floors never report a respawn or lose their rest flag, even when
            // ShouldRespawn returns true.
            if (didRespawn && !floorState.IsPermanentlyClear)
            {
                floorState.RestedOnThisFloor = false; // Respawn kills the safe rest
            }

            // Apply saved room states
            foreach (var room in floor.Rooms)
            {
                // Saved states are matched by room Id, so a room only gets its state back when the
                // regenerated floor produces the same Id. Unmatched rooms keep their generator
                // defaults.
                if (floorState.RoomStates.TryGetValue(room.Id, out var roomState))
                {
                    room.IsExplored = roomState.IsExplored;
                    // If respawn occurred, reset monster rooms
                    if (didRespawn && !floorState.IsPermanentlyClear && room.HasMonsters)
                    {
                        // A respawn only reopens monster rooms. Treasure, traps, puzzles and lore
                        // stay as saved.
                        room.IsCleared = false;
                    }
                    else
                    {
                        room.IsCleared = roomState.IsCleared;
                    }
                    room.TreasureLooted = roomState.TreasureLooted;
                    room.TrapTriggered = roomState.TrapTriggered;
                    room.EventCompleted = roomState.EventCompleted;
                    room.PuzzleSolved = roomState.PuzzleSolved;
                    room.RiddleAnswered = roomState.RiddleAnswered;

                    // Restore lore/memory/insight state
                    room.LoreCollected = roomState.LoreCollected;
                    room.InsightGranted = roomState.InsightGranted;
                    room.MemoryTriggered = roomState.MemoryTriggered;
                    room.SecretBossDefeated = roomState.SecretBossDefeated;

                    // Ensure explored non-combat rooms are marked cleared
                    if (room.IsExplored && !room.IsCleared && !room.HasMonsters)
                    {
                        // This runs after the respawn reset, so a respawn never reopens a room
                        // without monsters.
                        room.IsCleared = true;
                    }
                }

                // Handle boss rooms based on type
                if (room.IsBossRoom)
                {
                    // The boss check runs after the restore and overrides it, including for rooms
                    // with no saved entry.
                    if (IsOldGodFloor(floorLevel))
                    {
                        // Old God floors: God boss room only cleared if god is defeated
                        // This prevents misleading messages like "STILL RISEN!" when player
                        // temporarily exits between miniboss and god boss fight
                        var oldGod = GetOldGodForFloor(floorLevel);
                        if (oldGod != null)
                        {
                            // Check if this floor's god is defeated
                            bool isGodDefeated = false;
                            if (StoryProgressionSystem.Instance.OldGodStates.TryGetValue(oldGod.Value, out var godState))
                            {
                                // These five statuses count as the god being dealt with. The same
                                // list appears in GetMaxAccessibleFloor and IsFloorCleared and
                                // must be kept in step.
                                isGodDefeated = godState.Status == GodStatus.Defeated
                                    || godState.Status == GodStatus.Saved
                                    || godState.Status == GodStatus.Allied
                                    || godState.Status == GodStatus.Awakened
                                    || godState.Status == GodStatus.Consumed;
                            }

                            // Only clear the boss room if this floor's god is actually defeated
                            if (!isGodDefeated)
                            {
                                room.IsCleared = false; // God still there to fight
                            }
                        }
                    }
                    else if (!floorState.BossDefeated)
                    {
                        // Other boss floors: boss room stays uncleared until the boss is defeated
                        room.IsCleared = false;
                    }
                }
            }

            // Restore current position
            if (!string.IsNullOrEmpty(floorState.CurrentRoomId))
            {
                floor.CurrentRoomId = floorState.CurrentRoomId;
            }

            floorState.LastVisitedAt = DateTime.Now;

            return new FloorGenerationResult
            {
                Floor = floor,
                WasRestored = true,
                DidRespawn = didRespawn && !floorState.IsPermanentlyClear,
                RestedOnThisFloor = floorState.RestedOnThisFloor
            };
        }
        else
        {
            // Generate fresh floor (new state will be saved when leaving)
            var floor = DungeonGenerator.GenerateFloor(floorLevel);

            // A fresh floor starts with no room states. CopyFloorState fills them in when the
            // floor is left or saved.
            player.DungeonFloorStates[floorLevel] = new DungeonFloorState
            {
                FloorLevel = floorLevel,
                LastVisitedAt = DateTime.Now,
                IsPermanentlyClear = false,
                RoomStates = new Dictionary<string, DungeonRoomState>()
            };

            return new FloorGenerationResult
            {
                Floor = floor,
                WasRestored = false,
                DidRespawn = false
            };
        }
    }

    /// <summary>
    /// Saves the current floor state before moving to a new floor
    /// </summary>
    private void SaveFloorState(Character player)
    {
        // The copy is made first, so RecordFloorClear works on the state just written.
        var floorState = CopyFloorState(player);
        if (floorState == null)
        {
            return;
        }

        RecordFloorClear(floorState, currentDungeonLevel);
    }

    internal static void FlushActiveFloorForSave(Character player)
    {
        try
        {
            if (player == null)
            {
                return;
            }

            var locationManager = LocationManager.Existing;
            // This only copies when the player is actually in the dungeon. Any failure is logged
            // as a warning and not rethrown, so the caller continues.
            if (locationManager == null || locationManager.GetCurrentLocation() != GameLocation.Dungeons)
            {
                return;
            }

            if (locationManager.GetLocation(GameLocation.Dungeons) is not DungeonLocation dungeonLocation)
            {
                return;
            }

            dungeonLocation.FlushFloorForSave(player);
        }
        catch (Exception ex)
        {
            DebugLogger.Instance.LogWarning("SAVE", $"Dungeon floor copy before save failed: {ex.Message}");
        }
    }

    private void FlushFloorForSave(Character player)
    {
        if (!floorActiveForSave || currentFloor == null)
        {
            return;
        }

        // A loaded floor that does not match the current level is never copied, so rooms cannot
        // end up stored under another floor's key.
        if (currentFloor.Level != currentDungeonLevel)
        {
            return;
        }

        // Only the player this location is running for is copied.
        if (!ReferenceEquals(player, currentPlayer))
        {
            return;
        }

        CopyFloorState(player);
    }

    private DungeonFloorState? CopyFloorState(Character player)
    {
        if (currentFloor == null || player == null)
        {
            return null;
        }

        var level = currentDungeonLevel;
        if (!player.DungeonFloorStates.TryGetValue(level, out var floorState))
        {
            floorState = new DungeonFloorState { FloorLevel = level };
            player.DungeonFloorStates[level] = floorState;
        }

        floorState.LastVisitedAt = DateTime.Now;
        floorState.CurrentRoomId = currentFloor.CurrentRoomId;

        // Room states are rebuilt from scratch, so rooms absent from the current floor are
        // dropped. Floor-level flags such as EverCleared, BossDefeated and CompletionBonusAwarded
        // are left as they were.
        floorState.RoomStates.Clear();
        foreach (var room in currentFloor.Rooms)
        {
            floorState.RoomStates[room.Id] = new DungeonRoomState
            {
                RoomId = room.Id,
                IsExplored = room.IsExplored,
                IsCleared = room.IsCleared,
                TreasureLooted = room.TreasureLooted,
                TrapTriggered = room.TrapTriggered,
                EventCompleted = room.EventCompleted,
                PuzzleSolved = room.PuzzleSolved,
                RiddleAnswered = room.RiddleAnswered,
                LoreCollected = room.LoreCollected,
                InsightGranted = room.InsightGranted,
                MemoryTriggered = room.MemoryTriggered,
                SecretBossDefeated = room.SecretBossDefeated,
            };
        }

        return floorState;
    }

    /// <summary>
    /// Updates EverCleared stat and broadcasts quest progress when a floor is cleared.
    /// Shared logic between normal descent and falling-damage descent.
    /// </summary>
    private void RecordFloorClear(DungeonFloorState floorState, int floorLevel)
    {
        if (IsFloorCleared())
        {
            if (!floorState.EverCleared)
            {
                floorState.EverCleared = true;
                // On the first clear only, seal and secret-boss floors become permanently clear,
                // which stops later respawns in GenerateOrRestoreFloor.
                if (SealFloors.Contains(floorLevel) || SecretBossFloors.Contains(floorLevel))
                    floorState.IsPermanentlyClear = true;
            }
            floorState.LastClearedAt = DateTime.Now;

            var player = GetCurrentPlayer();
            if (player != null)
            {
                // This fires every time a cleared floor is recorded, not just the first time.
                QuestSystem.OnDungeonFloorCleared(player, floorLevel);
            }
        }
    }

    /// <summary>
    /// Gets the max accessible floor considering uncleared Old God floors.
    /// </summary>
    internal static int GetMaxAccessibleFloor(Character player, int requestedFloor)
    {
        if (player == null) return requestedFloor;
        // God floors are walked shallowest first, stopping at the first unbeaten one below the
        // request. For example, a request for 60 with the floor 25 god defeated and the floor 40
        // god not defeated gives 40.
        foreach (int oldGodFloor in OldGodFloors.OrderBy(f => f))
        {
            if (requestedFloor > oldGodFloor)
            {
                var godType = GetOldGodForFloor(oldGodFloor);
                bool isDefeated = false;
                if (godType.HasValue &&
                    StoryProgressionSystem.Instance.OldGodStates.TryGetValue(godType.Value, out var godState))
                {
                    isDefeated = godState.Status == GodStatus.Defeated
                        || godState.Status == GodStatus.Saved
                        || godState.Status == GodStatus.Allied
                        || godState.Status == GodStatus.Awakened
                        || godState.Status == GodStatus.Consumed;
                }
                // A god floor also counts as passed when it is listed in ClearedSpecialFloors.
                if (!isDefeated)
                    isDefeated = player.ClearedSpecialFloors.Contains(oldGodFloor);

                // The player may reach the unbeaten god floor itself, but nothing below it.
                if (!isDefeated)
                    return Math.Min(requestedFloor, oldGodFloor);
            }
        }

        return requestedFloor;
    }

    /// <summary>
    /// Checks if the current floor has a boss that blocks descent
    /// </summary>
    private bool RequiresFloorClear()
    {
        // Only Old God floors block descent. Other floors may be left with monsters still alive.
        return OldGodFloors.Contains(currentDungeonLevel);
    }

    /// <summary>
    /// Syncs collected seals with cleared floors.
    /// Seals can be collected through other methods (ancient bosses, divine quests, etc.)
    /// so the seal floors might not be in ClearedSpecialFloors even after collection.
    /// This ensures players don't strand themselves on locked seal floors.
    /// </summary>
    private void SyncCollectedSealsWithClearedFloors(Character player)
    {
        var storySystem = StoryProgressionSystem.Instance;
        var sealsSystem = SevenSealsSystem.Instance;

        foreach (var seal in storySystem.CollectedSeals)
        {
            var sealData = sealsSystem.GetSeal(seal);
            // Seals with no floor (0 or less) are ignored. The Contains check keeps each floor
            // listed once.
            if (sealData != null && sealData.DungeonFloor > 0)
            {
                if (!player.ClearedSpecialFloors.Contains(sealData.DungeonFloor))
                {
                    player.ClearedSpecialFloors.Add(sealData.DungeonFloor);
                }
            }
        }
    }

    /// <summary>
    /// Checks if all monster rooms on the current floor are cleared.
    /// </summary>
    private bool IsFloorCleared()
    {
        // A missing floor counts as cleared.
        if (currentFloor == null) return true;

        // Old God floors: boss must be defeated
        if (IsOldGodFloor(currentDungeonLevel))
        {
            var godType = GetOldGodForFloor(currentDungeonLevel);
            if (godType != null)
            {
                // On a god floor only the god's status matters, and remaining monsters are
                // ignored. This check takes precedence over the seal check.
                return StoryProgressionSystem.Instance.OldGodStates.TryGetValue(godType.Value, out var godState)
                    && (godState.Status == GodStatus.Defeated || godState.Status == GodStatus.Saved
                    || godState.Status == GodStatus.Allied || godState.Status == GodStatus.Awakened
                    || godState.Status == GodStatus.Consumed);
            }
        }

        // Seal floors: seal must be claimed
        if (SealFloors.Contains(currentDungeonLevel))
        {
            var player = GetCurrentPlayer();
            if (player != null)
            {
                // Without a current player, a seal floor falls through to the monster-room check.
                return player.ClearedSpecialFloors.Contains(currentDungeonLevel);
            }
        }

        // Normal floors: all monster rooms must be cleared
        return currentFloor.Rooms.All(r => !r.HasMonsters || r.IsCleared);
    }

    /// <summary>
    /// Gets a hint about what needs to be cleared to descend
    /// </summary>
    private string GetRemainingClearInfo()
    {
        if (currentFloor == null) return "";

        // Old God floors: god must be defeated
        if (IsOldGodFloor(currentDungeonLevel))
        {
            var godType = GetOldGodForFloor(currentDungeonLevel);
            if (godType != null)
            {
                return Loc.Get("dungeon.clear_info_god_awaits", godType.Value);
            }
        }

        // Seal floors: seal must be claimed
        if (SealFloors.Contains(currentDungeonLevel))
        {
            return Loc.Get("dungeon.clear_info_seal_claim");
        }

        // Normal floors: count remaining monsters
        int remainingMonsters = currentFloor.Rooms.Count(r => r.HasMonsters && !r.IsCleared);
        // This counts rooms, not monsters. For example, 10 monster rooms with 7 cleared reports 3
        // of 10.
        int totalMonsters = currentFloor.Rooms.Count(r => r.HasMonsters);
        return Loc.Get("dungeon.clear_info_monsters_remain", remainingMonsters, totalMonsters);
    }

    /// <summary>
    /// Awards a completion bonus for clearing a dungeon floor (all monsters defeated).
    /// Called when the player leaves a floor with all monster rooms cleared.
    /// Seal floors and secret-boss floors get 3x bonus.
    /// </summary>
    private async Task AwardFloorCompletionBonus(Character player, int floorLevel)
    {
        // Check if completion bonus already awarded for this floor (farming prevention)
        if (player.DungeonFloorStates.TryGetValue(floorLevel, out var existingState) && existingState.CompletionBonusAwarded)
        {
            // A repeat clear of the same floor only shows a notice. The flag set at the end of
            // this method is what stops repeat rewards.
            gms.WriteLine("");
            gms.WriteLine(Loc.Get("dungeon.floor_recleared"), "gray");
            gms.WriteLine(Loc.Get("dungeon.first_clear_only"), "darkgray");
            gms.WriteLine("");
            await Pacing.Wait(1500);
            return;
        }

        // Formula: 50 * N^1.2 XP, 25 * N^1.15 gold
        int baseXP = (int)(50 * Math.Pow(floorLevel, 1.2));
        // At floor 10 this gives 50 × 10^1.2 ≈ 792 XP and 25 × 10^1.15 ≈ 353 gold. A seal or
        // secret-boss floor triples these to 2376 and 1059, truncated after multiplying.
        int baseGold = (int)(25 * Math.Pow(floorLevel, 1.15));

        // Seal floors and secret-boss floors get 3x bonus
        bool isSealFloor = SealFloors.Contains(floorLevel);
        bool isSpecialFloor = isSealFloor || SecretBossFloors.Contains(floorLevel);
        float multiplier = isSpecialFloor ? 3.0f : 1.0f;

        int xpBonus = (int)(baseXP * multiplier);
        int goldBonus = (int)(baseGold * multiplier);

        var (xpPerMember, goldPerMember) = AwardDungeonReward(xpBonus, goldBonus,
            "dungeon.reward_src_floor_cleared");

        gms.WriteLine("");
        if (isSpecialFloor)
        {
            WriteBoxHeader(Loc.Get("dungeon.floor_conquered"), "bright_yellow", 38);
            gms.WriteLine(Loc.Get("dungeon.proven_sacred_floor"), "bright_magenta");
        }
        else
        {
            WriteSectionHeader(Loc.Get("dungeon.section_floor_cleared"), "bright_green");
            gms.WriteLine(Loc.Get("dungeon.vanquished_all_foes"), "green");
        }

        // With a party, the total and the per-member share are both shown, and grouped players are
        // told of the clear.
        if (teammates.Count > 0)
        {
            // Show combined total when playing with companions
            gms.WriteLine(Loc.Get("dungeon.bonus_xp_share", $"{xpBonus:N0}", $"{xpPerMember:N0}"), "bright_cyan");
            gms.WriteLine(Loc.Get("dungeon.bonus_gold_share", $"{goldBonus:N0}", $"{goldPerMember:N0}"), "bright_yellow");
            // Broadcast floor clear to grouped players
            BroadcastDungeonEvent(lang => $"\u001b[1;33m  ═══ {Loc.GetIn(lang, "dungeon.section_floor_cleared")} ═══\u001b[0m");
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.bonus_xp", $"{xpBonus:N0}"), "bright_cyan");
            gms.WriteLine(Loc.Get("dungeon.bonus_gold", $"{goldBonus:N0}"), "bright_yellow");
        }
        gms.WriteLine("");

        // Cleared special floors are tracked persistently
        if (isSpecialFloor)
        {
            // This is reached only on the first award, since the guard above returns on any later
            // clear.
            player.ClearedSpecialFloors.Add(floorLevel);
        }

        // Mark that we've awarded completion bonus for this floor
        if (!player.DungeonFloorStates.TryGetValue(floorLevel, out var floorState))
        {
            floorState = new DungeonFloorState { FloorLevel = floorLevel };
            player.DungeonFloorStates[floorLevel] = floorState;
        }
        // The flag is set after the reward is paid. The floor state is created here if the floor
        // has none yet.
        floorState.CompletionBonusAwarded = true;

        await Pacing.Wait(2500);
    }

    private async Task DescendStairs()
    {
        var player = GetCurrentPlayer();

        // Level-gated descent
        int level = player?.Level ?? 1;
        // Depth is capped by both maxDungeonLevel and the player's level plus its allowance.
        int reachMax = Math.Min(maxDungeonLevel, level + GetFloorReachAllowance(level));
        // The god-floor block is checked before the level cap, so a blocked player sees the god
        // message rather than the level hint.
        if (RequiresFloorClear() && !IsFloorCleared())
        {
            gms.WriteLine("", "red");
            gms.WriteLine(Loc.Get("dungeon.presence_blocks_descent"), "bright_red");
            gms.WriteLine(Loc.Get("dungeon.defeat_old_god_first"), "yellow");
            gms.WriteLine($"({GetRemainingClearInfo()})", "gray");
            gms.WriteLine(Loc.Get("dungeon.may_ascend"), "cyan");
            await Pacing.Wait(2500);
            return;
        }

        if (currentDungeonLevel >= reachMax)
        {
            gms.WriteLine(Loc.Get("dungeon.cannot_venture_deeper", reachMax), "yellow");
            gms.WriteLine(Loc.Get("dungeon.level_up_hint"), "gray");
            await Pacing.Wait(2000);
            return;
        }

        if (currentDungeonLevel >= maxDungeonLevel)
        {
            gms.WriteLine(Loc.Get("dungeon.deepest_level"), "red");
            gms.WriteLine(Loc.Get("dungeon.nowhere_descend"), "yellow");
            await Pacing.Wait(2000);
            return;
        }

        if (!await ConfirmMentalDescent(player, false))
            return;

        // Offer to set outleveled followers to the cautious stance before heading down.
        // A declined offer is remembered; the stance sticks.
        if (player != null)
        {
            List<Character> outleveledOffered;
            // The follower list is copied under the lock, so the yes/no prompts below run without
            // holding it.
            lock (teammates)
                outleveledOffered = teammates
                    .Where(t => t != null && t.IsAlive
                        && TeammateStances.TakesOrders(t)
                        && IsOutleveled(player, t))
                    .ToList();
            foreach (var ally in outleveledOffered)
            {
                // Followers who are already cautious get neither the warning nor the prompt.
                if (TeammateStances.Get(player, ally) == TeammateStance.Cautious)
                    continue;
                gms.WriteLine("");
                gms.WriteLine("  " + Loc.Get("dungeon.ally_outleveled_warning",
                    ally.DisplayName, player.Level - ally.Level), "yellow");
                // A follower declined once is still warned but never asked again. Its key stays in
                // _declinedCautious.
                if (_declinedCautious.Contains(TeammateStances.KeyFor(ally)))
                    continue;
                if (!await gms.AskYesNoAsync(
                    Loc.Get("dungeon.offer_cautious_prompt", ally.DisplayName)))
                {
                    _declinedCautious.Add(TeammateStances.KeyFor(ally));
                    continue;
                }
                TeammateStances.Set(player, TeammateStances.KeyFor(ally), TeammateStance.Cautious);
                gms.WriteLine(Loc.Get("dungeon.stance_set", ally.DisplayName,
                    Loc.Get(TeammateStances.NameKey(TeammateStance.Cautious))), "bright_green");
                // The new stance is saved at once. An autosave failure here does not stop the
                // descent.
                try { await SaveSystem.Instance.AutoSave(player); } catch { }
            }
        }

        // Check for floor completion bonus before leaving
        if (IsFloorCleared() && player != null)
        {
            // This is checked before the save and the floor change, so the bonus is paid for the
            // floor being left.
            await AwardFloorCompletionBonus(player, currentDungeonLevel);
        }
        
        // Save current floor state before leaving
        if (player != null)
        {
            // This must run while currentFloor and currentDungeonLevel still describe the floor
            // being left, because CopyFloorState reads both.
            SaveFloorState(player);
        }

        if (!GameConfig.ScreenReaderMode)
        {
            gms.ClearScreen();
        }
        gms.SetColor("blue");
        gms.WriteLine(Loc.Get("dungeon.descend_stairs"));
        gms.WriteLine(Loc.Get("dungeon.darkness_deeper"));
        gms.WriteLine(Loc.Get("dungeon.air_colder"));
        await Pacing.Wait(2000);

        // Generate or restore next floor
        var nextLevel = currentDungeonLevel + 1;
        var floorResult = GenerateOrRestoreFloor(player, nextLevel);

        // The floor is assigned before the level. FlushFloorForSave skips copying while the two
        // disagree.
        currentFloor = floorResult.Floor;
        currentDungeonLevel = nextLevel;

        // Update player's current location and last dungeon floor
        if (player != null)
        {
            player.CurrentLocation = $"Dungeon Floor {currentDungeonLevel}";
            player.LastDungeonFloor = currentDungeonLevel;
        }

        EndAllWaits();

        // Track rooms explored for this floor (restore count from saved state)
        roomsExploredThisFloor = floorResult.WasRestored ? currentFloor.Rooms.Count(r => r.IsExplored) : 0;
        
        // Restore rest status if previously rested on this floor (unless respawn removed it)
        hasCampedThisFloor = floorResult.RestedOnThisFloor;
        
        // Reset danger tracking
        consecutiveMonsterRooms = 0;

        // Track quest progress for floor exploration
        if (player != null)
        {
            QuestSystem.OnDungeonFloorReached(player, currentDungeonLevel);
            player.Statistics?.RecordDungeonLevel(currentDungeonLevel);
        }

        // Place player at entrance (only if fresh floor)
        if (!floorResult.WasRestored || string.IsNullOrEmpty(currentFloor.CurrentRoomId))
        {
            // Fresh floors, and restored ones with no saved position, start at the entrance. On a
            // fresh floor this brings the explored count to 1.
            currentFloor.CurrentRoomId = currentFloor.EntranceRoomId;
            var entranceRoom = currentFloor.GetCurrentRoom();
            if (entranceRoom != null)
            {
                entranceRoom.IsExplored = true;
                roomsExploredThisFloor++;
                // Entrance rooms and combat-free rooms are always cleared
                if (!entranceRoom.HasMonsters)
                    entranceRoom.IsCleared = true;
            }
        }

        gms.SetColor(GetThemeColor(currentFloor.Theme));
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.arrive_at_level", currentDungeonLevel));
        gms.WriteLine(Loc.Get("dungeon.theme_display", currentFloor.Theme));
        BroadcastDungeonEvent(lang => $"\u001b[34m  {Loc.GetIn(lang, "dungeon.bc_descends", currentDungeonLevel, GetThemeShortNameIn(currentFloor.Theme, lang))}\u001b[0m");

        // Update group's dungeon floor for reconnection
        var dungeonGroup = GroupSystem.Instance?.GetGroupFor(SessionContext.Current?.Username ?? "");
        if (dungeonGroup != null)
            dungeonGroup.CurrentFloor = currentDungeonLevel;

        // --- SOCIAL DUNGEON: Push new room to followers ---
        var newRoom = currentFloor.GetRoom(currentFloor.CurrentRoomId);
        if (newRoom != null)
        {
            PushRoomToFollowers(newRoom);
        }

        // Inform player about floor state
        if (floorResult.WasRestored && !floorResult.DidRespawn)
        {
            gms.SetColor("bright_green");
            gms.WriteLine(Loc.Get("dungeon.continuing_where_left_off"));
        }
        else if (floorResult.DidRespawn)
        {
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("dungeon.new_creatures_emerged"));

            // Broadcast when monsters respawn (with cooldown)
            BroadcastDungeonRespawn();
        }

        gms.WriteLine("");
        gms.SetColor("gray");
        gms.WriteLine(GetFloorFlavorText(currentFloor.Theme));

        // Check for floor story events (ocean philosophy, magic awakening, etc.)
        await CheckFloorStoryEvents(player, gms);

        await Pacing.Wait(2500);

        RequestRedisplay();
    }
}
