using UsurperRemake.UI;
using UsurperRemake.Utils;
using UsurperRemake.Systems;
using UsurperRemake.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UsurperRemake.BBS;
using UsurperRemake.Data;
using LocKey = UsurperRemake.Systems.Loc;

namespace UsurperRemake.Locations;

/// <summary>
/// Dungeon NPCs methods: floor story events and the party's teammates
/// </summary>
public partial class DungeonLocation
{
    /// <summary>
    /// Floor-triggered story moments
    /// </summary>
    private async Task TriggerFloorStoryEvent(Character player, TerminalEmulator term)
    {
        // Only the depths listed below have an event. Any other level does nothing.
        switch (currentDungeonLevel)
        {
            case 10:
                // Level 10: the depths
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_depths_title"),
                    new[] {
                        LocKey.Get("dungeon.story_depths_1"),
                        LocKey.Get("dungeon.story_depths_2"),
                        "",
                        LocKey.Get("dungeon.story_depths_3"),
                        LocKey.Get("dungeon.story_depths_4"),
                        "",
                        LocKey.Get("dungeon.story_depths_5")
                    }, "cyan");
                break;

            case 15:
                // Level 15: the battlefield
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_battlefield_title"),
                    new[] {
                        LocKey.Get("dungeon.story_battlefield_1"),
                        LocKey.Get("dungeon.story_battlefield_2"),
                        "",
                        LocKey.Get("dungeon.story_battlefield_3"),
                        LocKey.Get("dungeon.story_battlefield_4"),
                        "",
                        LocKey.Get("dungeon.story_battlefield_5"),
                        "",
                        LocKey.Get("dungeon.story_battlefield_6"),
                        LocKey.Get("dungeon.story_battlefield_7")
                    }, "dark_red");
                // The flag is set only after the scene has been shown.
                UsurperRemake.Systems.StoryProgressionSystem.Instance.SetStoryFlag("knows_about_seals", true);
                break;

            case 25:
                // Level 25: the whispers
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_whispers_title"),
                    new[] {
                        LocKey.Get("dungeon.story_whispers_1"),
                        LocKey.Get("dungeon.story_whispers_2"),
                        "",
                        LocKey.Get("dungeon.story_whispers_3"),
                        LocKey.Get("dungeon.story_whispers_4"),
                        "",
                        LocKey.Get("dungeon.story_whispers_5"),
                        LocKey.Get("dungeon.story_whispers_6")
                    }, "bright_cyan");
                UsurperRemake.Systems.StoryProgressionSystem.Instance.SetStoryFlag("heard_whispers", true);
                break;

            case 30:
                // Level 30: the shrine
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_shrine_title"),
                    new[] {
                        LocKey.Get("dungeon.story_shrine_1"),
                        LocKey.Get("dungeon.story_shrine_2"),
                        "",
                        LocKey.Get("dungeon.story_shrine_3"),
                        LocKey.Get("dungeon.story_shrine_4"),
                        LocKey.Get("dungeon.story_shrine_5"),
                        "",
                        LocKey.Get("dungeon.story_shrine_6"),
                        "",
                        LocKey.Get("dungeon.story_shrine_7")
                    }, "dark_magenta");
                break;

            // Nothing happens at this depth unless Veloura is awakened and the Soulweaver's Loom
            // is held.
            case 40:
                // Level 40: Veloura encounter
                if (UsurperRemake.Systems.StoryProgressionSystem.Instance.OldGodStates.TryGetValue(UsurperRemake.Systems.OldGodType.Veloura, out var veloura) &&
                    veloura.Status == UsurperRemake.Systems.GodStatus.Awakened &&
                    UsurperRemake.Systems.ArtifactSystem.Instance.HasArtifact(UsurperRemake.Systems.ArtifactType.SoulweaversLoom))
                {
                    // Player can SAVE Veloura with the artifact!
                    term.WriteLine("");
                    term.SetColor("bright_magenta");
                    term.WriteLine(LocKey.Get("dungeon.veloura_warmth"));
                    await UsurperRemake.Pacing.Wait(1500);
                    term.SetColor("bright_cyan");
                    term.WriteLine(LocKey.Get("dungeon.veloura_senses"));
                    await UsurperRemake.Pacing.Wait(1500);
                    term.WriteLine("");

                    var saveResult = await UsurperRemake.Systems.OldGodBossSystem.Instance.CompleteSaveQuest(player, UsurperRemake.Systems.OldGodType.Veloura, term);
                    await HandleGodEncounterResult(saveResult, player, term);

                    // Mark boss as defeated so "Face Evil God" doesn't reappear for this god
                    if (saveResult.Outcome == UsurperRemake.Systems.BossOutcome.Saved && currentFloor != null)
                    {
                        // Set only when the god is saved and a floor is loaded. Any other outcome
                        // leaves the floor's boss state unchanged.
                        currentFloor.BossDefeated = true;
                    }
                }
                break;

            case 45:
                // Level 45: the prison
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_prison_title"),
                    new[] {
                        LocKey.Get("dungeon.story_prison_1"),
                        LocKey.Get("dungeon.story_prison_2"),
                        "",
                        LocKey.Get("dungeon.story_prison_3"),
                        LocKey.Get("dungeon.story_prison_4"),
                        "",
                        LocKey.Get("dungeon.story_prison_5"),
                        LocKey.Get("dungeon.story_prison_6"),
                        "",
                        LocKey.Get("dungeon.story_prison_7")
                    }, "gray");
                UsurperRemake.Systems.StoryProgressionSystem.Instance.AdvanceChapter(UsurperRemake.Systems.StoryChapter.TheWhispers);
                break;

            case 60:
                // Level 60: Oracle reveals prophecy
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_oracle_title"),
                    new[] {
                        LocKey.Get("dungeon.story_oracle_1"),
                        LocKey.Get("dungeon.story_oracle_2"),
                        "",
                        LocKey.Get("dungeon.story_oracle_3"),
                        LocKey.Get("dungeon.story_oracle_4"),
                        LocKey.Get("dungeon.story_oracle_5"),
                        "",
                        LocKey.Get("dungeon.story_oracle_6"),
                        LocKey.Get("dungeon.story_oracle_7"),
                        "",
                        LocKey.Get("dungeon.story_oracle_8")
                    }, "bright_cyan");
                // The flag is set before the boss offer, so it holds even when the fight is
                // unavailable or declined.
                UsurperRemake.Systems.StoryProgressionSystem.Instance.SetStoryFlag("knows_prophecy", true);

                // Check if Maelketh can be encountered
                if (UsurperRemake.Systems.OldGodBossSystem.Instance.CanEncounterBoss(player, UsurperRemake.Systems.OldGodType.Maelketh))
                {
                    term.WriteLine("");
                    term.WriteLine(LocKey.Get("dungeon.ground_trembles"), "bright_red");
                    await UsurperRemake.Pacing.Wait(2000);
                    term.WriteLine(LocKey.Get("dungeon.face_maelketh"), "yellow");
                    var fight = await term.AskYesNoAsync("> ");
                    if (fight)
                    {
                        // The current party goes into the fight with the player.
                        var result = await UsurperRemake.Systems.OldGodBossSystem.Instance.StartBossEncounter(player, UsurperRemake.Systems.OldGodType.Maelketh, term, teammates);
                        await HandleGodEncounterResult(result, player, term);
                    }
                    else
                    {
                        term.WriteLine(LocKey.Get("dungeon.god_retreats"), "gray");
                    }
                }
                break;

            case 75:
                // Level 75: the echoes
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_echoes_title"),
                    new[] {
                        LocKey.Get("dungeon.story_echoes_1"),
                        LocKey.Get("dungeon.story_echoes_2"),
                        "",
                        LocKey.Get("dungeon.story_echoes_3"),
                        LocKey.Get("dungeon.story_echoes_4"),
                        "",
                        LocKey.Get("dungeon.story_echoes_5"),
                        LocKey.Get("dungeon.story_echoes_6"),
                        LocKey.Get("dungeon.story_echoes_7"),
                        "",
                        LocKey.Get("dungeon.story_echoes_8"),
                        LocKey.Get("dungeon.story_echoes_9")
                    }, "bright_magenta");

                // Recover the Decision memory
                UsurperRemake.Systems.AmnesiaSystem.Instance?.RecoverMemory(UsurperRemake.Systems.MemoryFragment.TheDecision);
                break;

            case 80:
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_mourning_title"),
                    new[] {
                        LocKey.Get("dungeon.story_mourning_1"),
                        LocKey.Get("dungeon.story_mourning_2"),
                        "",
                        LocKey.Get("dungeon.story_mourning_3"),
                        LocKey.Get("dungeon.story_mourning_4"),
                        "",
                        LocKey.Get("dungeon.story_mourning_5"),
                        LocKey.Get("dungeon.story_mourning_6"),
                        "",
                        LocKey.Get("dungeon.story_mourning_7"),
                        "",
                        LocKey.Get("dungeon.story_mourning_8")
                    }, "bright_blue");
                break;

            case 95:
                // Moral paradox: destroy the darkness
                if (UsurperRemake.Systems.MoralParadoxSystem.Instance.IsParadoxAvailable("destroy_darkness", player))
                {
                    // The scene and the choice appear only while the paradox is available.
                    // Otherwise this depth shows nothing.
                    await ShowStoryMoment(term, LocKey.Get("dungeon.story_purging_title"),
                        new[] {
                            LocKey.Get("dungeon.story_purging_1"),
                            LocKey.Get("dungeon.story_purging_2"),
                            "",
                            LocKey.Get("dungeon.story_purging_3"),
                            LocKey.Get("dungeon.story_purging_4")
                        }, "bright_yellow");

                    await UsurperRemake.Systems.MoralParadoxSystem.Instance.PresentParadox("destroy_darkness", player, term);
                }
                break;

            case 99:
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_threshold_title"),
                    new[] {
                        LocKey.Get("dungeon.story_threshold_1"),
                        LocKey.Get("dungeon.story_threshold_2"),
                        "",
                        LocKey.Get("dungeon.story_threshold_3"),
                        LocKey.Get("dungeon.story_threshold_4"),
                        "",
                        LocKey.Get("dungeon.story_threshold_5"),
                        LocKey.Get("dungeon.story_threshold_6"),
                        "",
                        LocKey.Get("dungeon.story_threshold_7"),
                        LocKey.Get("dungeon.story_threshold_8")
                    }, "white");
                break;

            case 100:
                await ShowStoryMoment(term, LocKey.Get("dungeon.story_end_title"),
                    new[] {
                        LocKey.Get("dungeon.story_end_1"),
                        "",
                        LocKey.Get("dungeon.story_end_2"),
                        LocKey.Get("dungeon.story_end_3"),
                        LocKey.Get("dungeon.story_end_4"),
                        LocKey.Get("dungeon.story_end_5"),
                        "",
                        LocKey.Get("dungeon.story_end_6"),
                        LocKey.Get("dungeon.story_end_7"),
                        LocKey.Get("dungeon.story_end_8"),
                        LocKey.Get("dungeon.story_end_9"),
                        "",
                        LocKey.Get("dungeon.story_end_10"),
                        LocKey.Get("dungeon.story_end_11"),
                        "",
                        LocKey.Get("dungeon.story_end_12")
                    }, "bright_yellow");
                UsurperRemake.Systems.StoryProgressionSystem.Instance.AdvanceChapter(UsurperRemake.Systems.StoryChapter.FinalConfrontation);
                break;
        }
    }

    // ==================== TEAMMATE MANAGEMENT ====================

    /// <summary>
    /// Add companions to the team if player has any.
    /// Picks up player-bonded companions.
    /// </summary>
    private async Task AddCompanionsToParty(Character player, TerminalEmulator term)
    {
        var companionSystem = CompanionSystem.Instance;
        var companions = companionSystem.GetCompanionsAsCharacters();

        if (companions.Count == 0)
            return;

        // Remove any existing companions from teammates
        teammates.RemoveAll(t => t.IsCompanion);

        // Add all player-bonded companions as teammates
        // Companions are in addition to NPC teammates - both can be present
        foreach (var companion in companions)
        {
            // Companions were all removed just above, so each call swaps in fresh copies from the
            // companion system. The CompanionId test only stops the same companion from appearing
            // twice in this list, and dead companions are not added.
            if (companion.IsAlive && !teammates.Any(t => t.CompanionId == companion.CompanionId))
            {
                teammates.Add(companion);
            }
        }

        // Show party members who are joining
        if (companions.Count > 0)
        {
            term.WriteLine("");
            WriteSectionHeader(LocKey.Get("dungeon.section_companions"), "bright_cyan");

            foreach (var companion in companions)
            {
                // Assumes every companion returned carries a CompanionId. The listing covers every
                // returned companion, including any that were not added above.
                var companionData = companionSystem.GetCompanion(companion.CompanionId!.Value);
                term.SetColor("white");
                term.Write($"  {companion.DisplayName}");
                term.SetColor("gray");
                term.Write($" ({companionData?.CombatRole}) ");
                // Green only when HP is above half of MaxHP, rounded down. Example: MaxHP 101
                // gives 50, so 51 HP shows green and 50 shows yellow.
                term.SetColor(companion.HP > companion.MaxHP / 2 ? "green" : "yellow");
                term.WriteLine($"{LocKey.Get("combat.bar_hp")}: {companion.HP}/{companion.MaxHP}");
            }
            term.WriteLine("");

            await UsurperRemake.Pacing.Wait(1500);
        }
    }

    /// <summary>
    /// Add the player's active beast as a combat-role teammate if they have one and the
    /// beast's wrapper isn't already in the party.
    /// Only beasts with the combat role join.
    /// </summary>
    private void AddActivePetToParty(Character player, TerminalEmulator term)
    {
        var pet = player.GetActivePet();
        if (pet == null) return;

        var def = pet.GetDefinition();
        if (def == null) return;
        if (def.Role != BeastData.BeastRole.Combat) return;

        // Already in the team? Don't duplicate.
        if (teammates.Any(t => t.IsPet && string.Equals(t.Name, pet.Name, StringComparison.OrdinalIgnoreCase)))
            return;

        // The pet never falls below half the player's level, rounded down. Example: pet level 5,
        // player level 31 gives level 15. Pets already in the party are matched by name ignoring
        // case, so a repeated call adds no copy.
        var petLevel = Math.Max(pet.Level, player.Level / 2);
        var wrapper = BeastData.BuildCombatWrapper(def, petLevel, pet.Name);
        teammates.Add(wrapper);

        term.SetColor("bright_yellow");
        term.WriteLine(LocKey.Get("dungeon.pet_joins_party", pet.Name, def.LocSpecies()));
    }

    /// <summary>
    /// Restore NPC teammates from persistent storage.
    /// Brings back recruited NPCs.
    /// </summary>
    private async Task RestoreNPCTeammates(TerminalEmulator term)
    {
        var partyNpcIds = GameEngine.Instance?.DungeonPartyNPCIds;
        if (partyNpcIds == null || partyNpcIds.Count == 0)
            return;

        var spawnSystem = NPCSpawnSystem.Instance;
        if (spawnSystem == null) return;

        int restoredCount = 0;
        int skippedCount = 0;
        var arrestedNames = new List<string>();
        var deadNames = new List<string>();

        foreach (var npcId in partyNpcIds)
        {
            // Skip if party is full (max 4 teammates total)
            if (teammates.Count >= 4)
            {
                // The limit is tested before the alive, duplicate and prison checks. Once four
                // teammates are present, every remaining ID counts as skipped, even dead or
                // imprisoned ones, and no stored ID is removed here.
                skippedCount++;
                continue;
            }

            // Find the NPC in active NPCs (alive ones only)
            var npc = spawnSystem.ActiveNPCs?.FirstOrDefault(n => n.ID == npcId && n.IsAlive);
            // An ID with no entry in ActiveNPCs at all is passed over without any message. Only an
            // NPC that is found but not alive is reported as dead.
            if (npc == null)
            {
                // Check if dead and get display name for notification
                var deadNpc = spawnSystem.ActiveNPCs?.FirstOrDefault(n => n.ID == npcId);
                if (deadNpc != null)
                {
                    deadNames.Add(deadNpc.DisplayName);
                }
                continue;
            }

            // Skip if NPC is already in the party (prevent duplicates)
            if (teammates.Any(t => t is NPC existingNpc && existingNpc.ID == npcId))
                continue;

            // Skip NPCs who are in prison (they can't adventure)
            if (npc.DaysInPrison > 0)
            {
                // Any positive DaysInPrison keeps the NPC out. The duplicate check runs first, so
                // an NPC already in the party is never reported as arrested.
                arrestedNames.Add(npc.DisplayName);
                continue;
            }

            // Safety net: ensure class stats are initialized for teammate concept
            UsurperRemake.Locations.LevelMasterLocation.EnsureClassStatsForLevel(npc);

            // Add to teammates
            teammates.Add(npc);
            npc.UpdateLocation("Dungeon");
            restoredCount++;
        }

        // Show notification about arrested teammates
        if (arrestedNames.Count > 0)
        {
            term.WriteLine("");
            term.SetColor("yellow");
            foreach (var name in arrestedNames)
            {
                term.WriteLine(LocKey.Get("dungeon.teammate_arrested", name));
            }
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);
        }

        // Show notification about dead teammates
        if (deadNames.Count > 0)
        {
            term.WriteLine("");
            term.SetColor("yellow");
            foreach (var name in deadNames)
            {
                term.WriteLine(LocKey.Get("dungeon.teammate_dead", name));
            }
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);
        }

        // Show notification about restored teammates
        if (restoredCount > 0)
        {
            term.WriteLine("");
            WriteSectionHeader(LocKey.Get("dungeon.party_restored"), "bright_cyan");
            term.SetColor("green");
            term.WriteLine(LocKey.Get("dungeon.allies_rejoin", restoredCount));
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);
        }

        // Show notification if some NPCs were skipped due to party limit
        if (skippedCount > 0)
        {
            term.SetColor("yellow");
            // The 4 shown here must match the limit tested in the loop.
            term.WriteLine(LocKey.Get("dungeon.allies_skipped", skippedCount, 4));
            term.WriteLine(LocKey.Get("dungeon.use_party_management"));
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);
        }
    }

    /// <summary>
    /// Restore BBS player teammates from the party list.
    /// Loads each player's save data and creates teammate entries.
    /// </summary>
    private async Task RestorePlayerTeammates(TerminalEmulator term)
    {
        if (!DoorMode.IsOnlineMode) return;

        var playerNames = GameEngine.Instance?.DungeonPartyPlayerNames;
        if (playerNames == null || playerNames.Count == 0) return;

        // Get the SQL backend to load other players' saves
        if (SaveSystem.Instance.Backend is not SqlSaveBackend backend) return;

        int restoredCount = 0;
        int skippedCount = 0;
        var stuckNames = new List<string>();

        // With no current player the viewer key is empty and the team check below is skipped.
        var viewerKey = currentPlayer != null ? GameEngine.InheritanceKey(currentPlayer) : "";

        foreach (var name in playerNames)
        {
            // Skip if this player is already in the party (avoid duplicates). Party
            // entries may be stored as the player's real username or (legacy) the
            // display name, so this must match both.
            if (EchoAlreadyInParty(teammates, name, name.ToLowerInvariant()))
                continue;

            try
            {
                // Entries may be stored as the player's login username (current) or an
                // in-game name (legacy) -- LoadEchoSave resolves either form.
                var (saveData, echoKey) = await LoadEchoSave(backend, name, viewerKey);
                // A null save covers both a name with no save and one turned away by the self-echo
                // guard. Either way the name is pruned from the stored list at the end.
                if (saveData?.Player == null)
                {
                    term.SetColor("yellow");
                    term.WriteLine(LocKey.Get("dungeon.echo_no_save", name));
                    stuckNames.Add(name);
                    continue;
                }

                // Already there under a different list spelling (case-only difference).
                if (EchoAlreadyInParty(teammates, name, echoKey))
                    continue;

                // Only players on the viewer's team may join.
                if (currentPlayer != null && !string.IsNullOrEmpty(currentPlayer.Team) && saveData.Player.Team != currentPlayer.Team)
                {
                    // Reached only when the viewer has a non-empty team and the echo's team
                    // differs. A viewer with no team accepts echoes from any team.
                    term.SetColor("yellow");
                    term.WriteLine(LocKey.Get("dungeon.not_on_team", saveData.Player.Name2 ?? name));
                    stuckNames.Add(name);
                    continue;
                }

                // The party limit is tested after the load and team checks, and a name skipped
                // here is not added to stuckNames. A name left out only for lack of room therefore
                // stays in the stored list for a later trip, unlike missing, foreign-team or
                // failed entries.
                if (teammates.Count >= 4)
                {
                    skippedCount++;
                    continue;
                }
                var teammate = PlayerCharacterLoader.CreateFromSaveData(
                    saveData.Player, name, isTeammate: true);
                teammate.EchoSaveKey = echoKey ?? "";
                teammates.Add(teammate);
                restoredCount++;

                term.SetColor("bright_cyan");
                term.WriteLine(LocKey.Get("dungeon.echo_materializes", teammate.DisplayName));
            }
            catch (Exception ex)
            {
                DebugLogger.Instance.LogError("DUNGEON", $"Failed to load player echo '{name}': {ex.Message}");
                term.SetColor("yellow");
                term.WriteLine(LocKey.Get("dungeon.echo_load_error", name));
                stuckNames.Add(name);
            }
        }

        if (restoredCount > 0)
        {
            term.SetColor("gray");
            term.WriteLine(LocKey.Get("dungeon.echoes_info"));
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);
        }

        if (skippedCount > 0)
        {
            term.WriteLine("");
            term.SetColor("yellow");
            term.WriteLine(LocKey.Get("dungeon.echoes_skipped", skippedCount, 4));
            term.WriteLine(LocKey.Get("dungeon.echoes_skipped_hint"));
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(2000);
        }

        // Prune echoes we dropped (missing/foreign-team/load error) from the stored party list.
        if (stuckNames.Count > 0)
        {
            // Removal ignores case, so every stored spelling of a dropped name goes, not only the
            // exact one.
            var remaining = playerNames
                .Where(n => !stuckNames.Contains(n, StringComparer.OrdinalIgnoreCase))
                .ToList();
            GameEngine.Instance?.SetDungeonPartyPlayers(remaining);
            term.WriteLine("");
            term.SetColor("gray");
            term.WriteLine(LocKey.Get("dungeon.echoes_pruned", stuckNames.Count));
            term.WriteLine("");
            await UsurperRemake.Pacing.Wait(1500);
        }
    }

    /// <summary>
    /// Add King's royal mercenaries as VISIBLE teammates in combat.
    /// Only applies when the player is King.
    /// Mercenaries appear alongside NPC allies and companions.
    /// </summary>
    private void AddRoyalMercenariesToParty(Character player, TerminalEmulator term)
    {
        if (!player.King || player.RoyalMercenaries == null || player.RoyalMercenaries.Count == 0)
            return;

        int added = 0;
        foreach (var merc in player.RoyalMercenaries)
        {
            // Stops adding once four teammates are present. Mercenaries with no HP left are passed
            // over without counting toward that limit.
            if (teammates.Count >= 4) break; // Party is full
            if (merc.HP <= 0) continue;

            // Mercenaries are matched by MercenaryName, so a second call adds no copy of one
            // already present.
            if (!teammates.Any(t => t.IsMercenary && t.MercenaryName == merc.Name))
            {
                // The Base* values copy the current stats, so the wrapper starts from the
                // mercenary's stored numbers. Stamina is derived from level: level 10 gives 5 + 20
                // = 25.
                var mercTeammate = new Character
                {
                    Name2 = merc.Name,
                    Class = merc.Class,
                    Sex = merc.Sex,
                    Level = merc.Level,
                    HP = merc.HP,
                    MaxHP = merc.MaxHP,
                    Mana = merc.Mana,
                    MaxMana = merc.MaxMana,
                    Strength = merc.Strength,
                    Defence = merc.Defence,
                    WeapPow = merc.WeapPow,
                    ArmPow = merc.ArmPow,
                    Agility = merc.Agility,
                    Dexterity = merc.Dexterity,
                    Wisdom = merc.Wisdom,
                    Intelligence = merc.Intelligence,
                    Constitution = merc.Constitution,
                    Healing = merc.Healing,
                    AI = CharacterAI.Computer,
                    IsMercenary = true,
                    MercenaryName = merc.Name,
                    BaseMaxHP = merc.MaxHP,
                    BaseMaxMana = merc.MaxMana,
                    BaseStrength = merc.Strength,
                    BaseDefence = merc.Defence,
                    BaseAgility = merc.Agility,
                    BaseDexterity = merc.Dexterity,
                    BaseWisdom = merc.Wisdom,
                    BaseIntelligence = merc.Intelligence,
                    BaseConstitution = merc.Constitution,
                    Stamina = 5 + merc.Level * 2
                };
                teammates.Add(mercTeammate);
                added++;
            }
        }

        if (added > 0)
        {
            term.SetColor("bright_cyan");
            term.WriteLine(LocKey.Get("dungeon.bodyguards_join", added));
            // Lists every mercenary in the party, including ones present before this call, while
            // the count above covers only the new ones.
            foreach (var m in teammates.Where(t => t.IsMercenary))
            {
                term.SetColor("white");
                term.Write($"    {m.DisplayName}");
                term.SetColor("gray");
                term.WriteLine(LocKey.Get("dungeon.merc_level_class", m.Level, GameConfig.GetLocalizedClassName(m.Class)));
            }
            term.WriteLine("");
        }
    }

    /// <summary>
    /// True if <paramref name="entry"/> (a stored party name -- usually the player's
    /// login username, or a legacy display name) is already represented by an echo in
    /// <paramref name="party"/>. <paramref name="echoKey"/> is the normalized login key
    /// the echo loaded under. The comparison is case-insensitive and checks BOTH the
    /// loaded save key and, when the entry differs from the key, the display name.
    /// Companions and grouped players are excluded.
    /// </summary>
    internal static bool EchoAlreadyInParty(IEnumerable<Character> party, string entry, string echoKey)
    {
        // legacyName is false when the entry already equals the key ignoring case, and then only
        // EchoSaveKey is compared. The display-name comparison is added only for entries that
        // differ from the key. Example: entry "Sir Bob" loaded under key "bob" matches an echo
        // keyed "bob" or displayed as "Sir Bob"; entry "Bob" with key "bob" matches on the key
        // alone.
        bool legacyName = !echoKey.Equals(entry, StringComparison.OrdinalIgnoreCase);
        return party.Any(t => t.IsEcho && !t.IsCompanion && !t.IsGroupedPlayer
            && (t.EchoSaveKey.Equals(echoKey, StringComparison.OrdinalIgnoreCase)
                || (legacyName && t.DisplayName.Equals(entry, StringComparison.OrdinalIgnoreCase))));
    }

    /// <summary>
    /// Load an echo player's save by party entry, returning the save and the username
    /// it was stored under (the dedup key). <paramref name="entry"/> is the stored
    /// string -- usually the player's login username, but legacy parties may hold an
    /// in-game name. It's tried verbatim first (lower-cased), falling back to the
    /// login record. A key that belongs to the viewer is never loaded.
    /// </summary>
    internal static async Task<(SaveGameData save, string key)> LoadEchoSave(
        SqlSaveBackend backend, string entry, string viewerKey)
    {
        var key = entry.ToLowerInvariant();
        // SelfEchoGuard is consulted before every read, so a key it flags is never read on either
        // attempt.
        var saveData = SelfEchoGuard(key, viewerKey) ? null : await backend.ReadGameData(key);
        if (saveData?.Player == null)
        {
            var resolved = backend.ResolvePlayerUsername(entry);
            // If the resolved username equals the entry ignoring case, the same lower-cased key
            // was already tried above, so a second read would give the same result. (null, null)
            // tells the caller there is no usable save.
            if (string.IsNullOrEmpty(resolved) || resolved.Equals(entry, StringComparison.OrdinalIgnoreCase))
                return (null, null); // genuinely unresolvable
            key = resolved.ToLowerInvariant();
            if (SelfEchoGuard(key, viewerKey))
                return (null, null);
            saveData = await backend.ReadGameData(key);
        }
        // The returned key is always lower-cased and is null exactly when the save is.
        return (saveData?.Player != null) ? (saveData, key) : (null, null);
    }

    /// <summary>Store the current NPC and player teammates in the GameEngine and mark NPC teammates busy.</summary>
    private void SyncNPCTeammatesToGameEngine()
    {
        // Runs before the stored NPC and player lists are overwritten, while they still hold the
        // previous party.
        DropMarksOfLeavers();

        // Sync NPC teammates
        var npcIds = teammates
            .OfType<NPC>()
            .Select(n => n.ID)
            .ToList();
        GameEngine.Instance?.SetDungeonPartyNPCs(npcIds);

        // Sync player teammates by echo key (username for current saves; legacy
        // entries may still hold a display name).
        var echoNames = teammates
            .Where(t => t.IsEcho && !t.IsCompanion && !t.IsGroupedPlayer)
            .Select(t => string.IsNullOrEmpty(t.EchoSaveKey) ? t.DisplayName : t.EchoSaveKey)
            .Where(n => !string.IsNullOrEmpty(n))
            .ToList();
        // Echoes without an EchoSaveKey are stored under their display name. An echo with neither
        // is left out of the list and will not be restored later.
        GameEngine.Instance?.SetDungeonPartyPlayers(echoNames);

        // Mark NPC teammates as busy
        foreach (var teammate in teammates)
        {
            if (teammate is NPC npcMate)
            {
                // The party may hold a different object from the one kept in ActiveNPCs for the
                // same ID, so both are flagged.
                npcMate.IsInConversation = true;
                // Also mark the cached instance
                var cached = NPCSpawnSystem.Instance?.ActiveNPCs?.FirstOrDefault(n => n.ID == npcMate.ID);
                if (cached != null && cached != npcMate)
                    cached.IsInConversation = true;
            }
        }
    }

    /// <summary>
    /// Remove duplicate teammates from the party list.
    /// NPCs are keyed by ID, companions by CompanionId, everyone else by DisplayName.
    /// </summary>
    private void DeduplicateTeammates()
    {
        var seen = new HashSet<string>();
        int removed = 0;

        // Walks the list from the end so RemoveAt(i) never shifts an index still to be visited.
        // The entry met first is the later one, so when duplicates exist the last one in the list
        // is kept and the earlier ones are removed.
        for (int i = teammates.Count - 1; i >= 0; i--)
        {
            var t = teammates[i];
            string key;

            // The "npc:", "comp:" and "name:" prefixes keep the three kinds of key apart, so an
            // NPC ID and a display name with the same text never count as the same teammate. A
            // companion without a CompanionId falls back to its display name.
            if (t is NPC npc)
                key = "npc:" + npc.ID;
            else if (t.IsCompanion)
                // Companions are unique by CompanionId
                key = t.CompanionId.HasValue ? $"comp:{t.CompanionId.Value}" : "name:" + t.DisplayName;
            else
                key = "name:" + t.DisplayName;

            if (!seen.Add(key))
            {
                teammates.RemoveAt(i);
                removed++;
            }
        }

        if (removed > 0)
        {
            UsurperRemake.Systems.DebugLogger.Instance.Log(
                UsurperRemake.Systems.DebugLogger.LogLevel.Warning, "DUNGEON",
                $"Removed {removed} duplicate teammate(s) from party list");
        }
    }
}
