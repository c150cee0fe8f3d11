/*
 * Renders the dungeon's overview-mode text and handles its menu, then builds a read-only story
 * journal from the story, seal, quest, artifact, ocean and meta-progression singletons.
 * ProcessChoice first offers input to the global command handler, then upper-cases and trims it
 * and routes it to the room-mode or overview-mode handler according to inRoomMode. Entering from
 * the overview sets inRoomMode, places the player in the floor's entrance room and applies pet
 * effects before redisplay. Leaving always saves floor state and clears floorActiveForSave before
 * the base navigation runs. Hint, objective, lore and next-step text are all picked by threshold
 * checks on floor number, level, seal count and story flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using System.Text.Json;
using UsurperRemake.Utils;
using UsurperRemake.Systems;
using UsurperRemake.Data;
using UsurperRemake.Procedural;
using UsurperRemake;

namespace UsurperRemake.Locations;

public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Plot-point signposting. When a floor holds a seal, an Old God or a story event the
    /// player has not resolved yet, a one-line hint is shown beneath the floor banner.
    /// Some unsignposted floor ranges get a generic atmospheric line instead.
    /// </summary>
    private void ShowFloorGuidance(int floor)
    {
        // Exactly one branch of the else-if chain can match. When a floor test is joined to its
        // condition with &&, a failed condition falls through to the later range checks: on floor
        // 55 with Thorgrim's hint cleared, the "something stirs" line shows instead. Floors whose
        // condition sits in a nested if (25, 60, 65, 90, 95) show nothing when that condition
        // fails.
        var story = StoryProgressionSystem.Instance;
        // hint stays null unless a branch sets it, and a null hint prints nothing at all; every
        // branch that sets a hint also sets its own colour.
        string? hint = null;
        string hintColor = "gray";

        if (floor == 15 && !story.CollectedSeals.Contains(SealType.FirstWar))
        {
            hint = Loc.Get("dungeon.hint_seal_2"); hintColor = "bright_cyan";
        }
        else if (floor == 25)
        {
            // The player is only fetched where a paradox or artifact check needs it; with no
            // player the paradox hint is skipped, but the Maelketh hint can still show because its
            // test does not use the player.
            var player = GetCurrentPlayer();
            if (player != null && MoralParadoxSystem.Instance.IsParadoxAvailable("possessed_child", player))
            { hint = Loc.Get("dungeon.hint_paradox_child"); hintColor = "bright_magenta"; }
            else if (!story.GodHintCleared(OldGodType.Maelketh))
            { hint = Loc.Get("dungeon.hint_maelketh"); hintColor = "bright_red"; }
        }
        else if (floor == 30 && !story.CollectedSeals.Contains(SealType.Corruption))
        {
            hint = Loc.Get("dungeon.hint_seal_3"); hintColor = "bright_cyan";
        }
        else if (floor == 40 && !story.GodHintCleared(OldGodType.Veloura))
        { hint = Loc.Get("dungeon.hint_veloura"); hintColor = "bright_magenta"; }
        else if (floor == 45 && !story.CollectedSeals.Contains(SealType.Imprisonment))
        {
            hint = Loc.Get("dungeon.hint_seal_4"); hintColor = "bright_cyan";
        }
        else if (floor == 55 && !story.GodHintCleared(OldGodType.Thorgrim))
        { hint = Loc.Get("dungeon.hint_thorgrim"); hintColor = "bright_cyan"; }
        else if (floor == 60)
        {
            if (!story.CollectedSeals.Contains(SealType.Prophecy))
            { hint = Loc.Get("dungeon.hint_seal_5"); hintColor = "bright_cyan"; }
        }
        else if (floor == 65)
        {
            var player = GetCurrentPlayer();
            if (player != null && MoralParadoxSystem.Instance.IsParadoxAvailable("velouras_cure", player))
            { hint = Loc.Get("dungeon.hint_soulweaver_price"); hintColor = "bright_magenta"; }
        }
        else if (floor == 70 && !story.GodHintCleared(OldGodType.Noctura))
        { hint = Loc.Get("dungeon.hint_noctura"); hintColor = "bright_magenta"; }
        else if (floor == 75)
        { hint = Loc.Get("dungeon.hint_memory"); hintColor = "bright_blue"; }
        else if (floor == 80 && !story.CollectedSeals.Contains(SealType.Regret))
        {
            hint = Loc.Get("dungeon.hint_seal_6"); hintColor = "bright_cyan";
        }
        else if (floor == 85 && !story.GodHintCleared(OldGodType.Aurelion))
        { hint = Loc.Get("dungeon.hint_aurelion"); hintColor = "bright_yellow"; }
        else if (floor == 90)
        {
            var player = GetCurrentPlayer();
            // Both tests must pass: the save-Aurelion story flag is set and the Sunforged Blade is
            // not yet owned.
            if (player != null && StoryProgressionSystem.Instance.HasStoryFlag("aurelion_save_quest")
                && !ArtifactSystem.Instance.HasArtifact(ArtifactType.SunforgedBlade))
            { hint = Loc.Get("dungeon.hint_sunforged_blade"); hintColor = "bright_yellow"; }
        }
        else if (floor == 95)
        {
            var player = GetCurrentPlayer();
            if (player != null && MoralParadoxSystem.Instance.IsParadoxAvailable("destroy_darkness", player))
            { hint = Loc.Get("dungeon.hint_destroy_darkness"); hintColor = "bright_magenta"; }
            else if (!story.GodHintCleared(OldGodType.Terravok))
            { hint = Loc.Get("dungeon.hint_terravok"); hintColor = "bright_yellow"; }
        }
        else if (floor == 99 && !story.CollectedSeals.Contains(SealType.Truth))
        {
            hint = Loc.Get("dungeon.hint_seal_final"); hintColor = "bright_cyan";
        }
        else if (floor == 100)
        { hint = Loc.Get("dungeon.hint_manwe"); hintColor = "bright_white"; }
        // Unsignposted floors - generic environmental colour so the dungeon breathes
        else if (floor >= 50 && floor < 60)
        { hint = Loc.Get("dungeon.hint_something_stirs"); hintColor = "yellow"; }
        else if (floor >= 70 && floor < 80)
        { hint = Loc.Get("dungeon.hint_ancient_power"); hintColor = "yellow"; }

        // A trailing blank line separates the hint from whatever is printed next.
        if (hint != null)
        {
            gms.SetColor(hintColor);
            gms.WriteLine(hint);
            gms.WriteLine("");
        }
    }

    /// <summary>
    /// Show a notice when the player's accumulated experience already meets the next
    /// level's requirement.
    /// </summary>
    private void ShowLevelEligibilityMessage()
    {
        Character player = currentPlayer;
        // At the level cap there is no next level, so the requirement for level + 1 is never
        // requested. Otherwise, for example, a level 10 player's Experience is compared with
        // GetExperienceForLevel(11).
        if (player == null || player.Level >= LevelMasterLocation.MaxLevel) return;
        long nextLevelXP = GameConfig.GetExperienceForLevel(player.Level + 1);
        // Only the notice is shown; Level and Experience are not changed here.
        if (player.Experience >= nextLevelXP)
        {
            gms.WriteLine("");
            WriteBoxHeader(Loc.Get("dungeon.level_raise"), "bright_yellow", 78);
            gms.WriteLine("");
        }
    }

    protected override string GetBreadcrumbPath()
    {
        // If currentFloor is null, the ?. leaves currentRoom null and the floor-only breadcrumb is
        // used, as it is in overview mode.
        DungeonRoom? currentRoom = currentFloor?.GetCurrentRoom();
        if (currentRoom != null && inRoomMode)
            return Loc.Get("dungeon.breadcrumb_room", currentDungeonLevel, currentRoom.Name);
        return Loc.Get("dungeon.breadcrumb_floor", currentDungeonLevel);
    }

    protected override async Task NavigateToLocation(GameLocation destination)
    {
        // Save dungeon floor state before leaving
        Character? player = GetCurrentPlayer();
        // The floor is saved while its references are still valid, and only after that is the save
        // flag cleared and base navigation run.
        if (player != null)
            SaveFloorState(player);

        // Clear floor references so OnSaveRequested doesn't re-save stale data
        floorActiveForSave = false;

        await base.NavigateToLocation(destination);
    }

    protected override async Task<bool> ProcessChoice(string choice)
    {
        // A global command that handled the input decides the return value itself, and dungeon
        // handling is skipped.
        var (shouldReturn, result) = await TryProcessGlobalCommand(choice);
        if (shouldReturn) return result;

        if (string.IsNullOrWhiteSpace(choice))
            return false;

        // Normalising here lets the mode handlers match single upper-case keys; "  e " becomes
        // "E".
        string upperChoice = choice.ToUpper().Trim();

        // ===== ROOM MODE: player is physically moving through the floor =====
        if (inRoomMode)
        {
            return await ProcessRoomChoice(upperChoice);
        }
        // ===== OVERVIEW MODE: player is deciding what to do =====
        else
        {
            return await ProcessOverviewChoice(upperChoice);
        }
    }

    /// <summary>
    /// Process choices in overview mode (before entering rooms)
    /// </summary>
    private async Task<bool> ProcessOverviewChoice(string choice)
    {
        switch (choice)
        {
            case "E":
                // Enter the dungeon - start at the entrance room
                inRoomMode = true;
                // Every entry from the overview starts at the entrance room, whatever room was
                // current before. The ! means a floor must already be loaded when E is chosen.
                currentFloor!.CurrentRoomId = currentFloor.EntranceRoomId;
                RejoinWaitersIn(currentFloor.CurrentRoomId);
                var entranceRoom = currentFloor.GetCurrentRoom();
                if (entranceRoom != null)
                {
                    // The counter rises only the first time a room is explored, so re-entering
                    // through the same entrance is not counted twice.
                    if (!entranceRoom.IsExplored)
                        roomsExploredThisFloor++;
                    entranceRoom.IsExplored = true;
                    // Empty entrance = already cleared, so exits are always available
                    if (!entranceRoom.HasMonsters)
                        entranceRoom.IsCleared = true;

                    // The Forest Hawk scouts ahead, revealing about one room in twenty (at least one).
                    Character? fhPlayer = GetCurrentPlayer();
                    if (fhPlayer != null && fhPlayer.HasActivePet("forest_hawk") && currentFloor.Rooms != null)
                    {
                        // Picking from a copy and removing each pick means no room is drawn twice
                        // and the floor's own list is left untouched. 45 rooms give 45 / 20 = 2
                        // picks; 10 rooms give 0, which Math.Max raises to 1. Rooms that were
                        // already explored can be picked, so the reported count is the number of
                        // draws, not the number of rooms newly revealed.
                        var scoutRooms = currentFloor.Rooms.ToList();
                        int scoutCount = Math.Max(1, scoutRooms.Count / 20);
                        var scoutRng = new Random();
                        for (int i = 0; i < scoutCount && scoutRooms.Count > 0; i++)
                        {
                            int pickIndex = scoutRng.Next(scoutRooms.Count);
                            scoutRooms[pickIndex].IsExplored = true;
                            scoutRooms.RemoveAt(pickIndex);
                        }
                        gms.SetColor("dark_yellow");
                        gms.WriteLine(Loc.Get("dungeon.hawk_scout", scoutCount));
                    }

                    // Entering the dungeon with the Marsh Toad grants its once-a-day antidote.
                    if (fhPlayer != null && fhPlayer.HasActivePet("marsh_toad") && !fhPlayer.MarshToadAntidoteClaimedToday)
                    {
                        // The daily flag is set together with the antidote, so a second entry on
                        // the same day gives nothing.
                        fhPlayer.Antidotes++;
                        fhPlayer.MarshToadAntidoteClaimedToday = true;
                        gms.SetColor("bright_green");
                        gms.WriteLine(Loc.Get("dungeon.toad_antidote_gift"));
                    }
                }
                gms.WriteLine(Loc.Get("dungeon.entering_dungeon"), "gray");
                // After the pause the rare-encounter roll receives the floor's theme and the
                // current dungeon level. RequestRedisplay then causes room mode to be drawn on the
                // next pass.
                await Pacing.Wait(1500);

                var enterPlayer = GetCurrentPlayer();
                if (enterPlayer != null)
                    await RareEncounters.TryRareEncounter(gms, enterPlayer, currentFloor.Theme, currentDungeonLevel);
                RequestRedisplay();
                return false;

            // Returning false after a level change lets the redisplay show the new level's
            // overview.
            case "L":
                await ChangeDungeonLevel();
                return false;  // Re-display shows new level's overview

            case "J":
                await ShowStoryJournal();
                return false;

            case "T":
                await ManageTeam();
                return false;

            case "=":
            case "S":
                await ShowStatus();
                return false;

            // Q and R share the confirmation. true is returned only after navigation to Main
            // Street has run; answering no keeps the player in overview mode.
            case "Q":
            case "R":
                gms.SetColor("yellow");
                gms.Write(Loc.Get("dungeon.confirm_leave"));
                gms.SetColor("white");
                var confirm = await gms.AskYesNoAsync("");
                if (confirm)
                {
                    await NavigateToLocation(GameLocation.MainStreet);
                    return true;
                }
                return false;

            default:
                // Unknown keys get a red message and a one-second pause before the menu is shown
                // again.
                gms.WriteLine(Loc.Get("dungeon.invalid_choice"), "red");
                await Pacing.Wait(1000);
                return false;
        }
    }

    /// <summary>
    /// Story journal - current chapter and objective, the Seven Seals, active quests,
    /// revealed artifact locations, learned lore, ocean awakening, the Old Gods,
    /// town stories, companions and suggested next steps.
    /// </summary>
    private async Task ShowStoryJournal()
    {
        // player may be null; the sections below guard it with ?. or fall back to level 1 and an
        // empty name.
        var player = GetCurrentPlayer();
        var story = StoryProgressionSystem.Instance;
        var seals = SevenSealsSystem.Instance;

        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("dungeon.story_journal"), "bright_cyan", 60);
        gms.WriteLine("");

        // Current objective
        gms.SetColor("white");
        gms.Write(Loc.Get("dungeon.current_chapter"));
        gms.SetColor("yellow");
        gms.WriteLine(GetChapterName(story.CurrentChapter));
        gms.WriteLine("");

        WriteSectionHeader(Loc.Get("dungeon.section_quest"), "bright_white");
        gms.SetColor("white");
        gms.WriteLine(GetCurrentObjective(story, player));
        gms.WriteLine("");

        // The Seven Seals - progress with smart hints
        WriteSectionHeader(Loc.Get("dungeon.seals_header", story.CollectedSeals.Count), "bright_yellow");

        gms.SetColor("gray");
        var allSeals = seals.GetAllSeals();
        foreach (var seal in allSeals)
        {
            // Collected seals show only name and title. Uncollected seals show where they are
            // (DungeonFloor 0 means a town seal, any other value a dungeon seal) plus their
            // location hint on an extra indented line.
            bool collected = story.CollectedSeals.Contains(seal.Type);
            if (collected)
            {
                gms.SetColor("green");
                // Screen-reader output uses a localized sentence instead of the "[X]" / "[ ]"
                // checkbox glyphs.
                if (IsScreenReader)
                    gms.WriteLine(Loc.Get("dungeon.seal_collected_sr", seal.Name, seal.Title));
                else
                    gms.WriteLine("  [X] " + seal.Name + " - " + seal.Title);
            }
            else
            {
                gms.SetColor("gray");
                string location = seal.DungeonFloor == 0
                    ? Loc.Get("dungeon.seal_hidden_town")
                    : Loc.Get("dungeon.seal_hidden_dungeon");
                if (IsScreenReader)
                    gms.WriteLine(Loc.Get("dungeon.seal_not_collected_sr", seal.Name, location));
                else
                    gms.WriteLine("  [ ] " + seal.Name + " - " + location);
                gms.SetColor("dark_cyan");
                gms.WriteLine("      " + seal.LocationHint);
            }
        }
        gms.WriteLine("");

        // Active quests (read-only here). Lists up to five active quests with their
        // objectives and progress.
        var playerName = player?.Name2 ?? player?.DisplayName ?? "";
        var activeQuests = QuestSystem.GetActiveQuestsForPlayer(playerName);
        if (activeQuests != null && activeQuests.Count > 0)
        {
            WriteSectionHeader(Loc.Get("quest_hall.active"), "bright_cyan");
            // Only the first five active quests are listed, in the order the quest system returns
            // them.
            foreach (var q in activeQuests.Take(5))
            {
                gms.SetColor("bright_yellow");
                gms.Write("  • " + q.GetDisplayTitle());
                if (q.Objectives != null && q.Objectives.Count > 0)
                {
                    int done = q.Objectives.Count(o => o.IsComplete);
                    int total = q.Objectives.Count;
                    // The objective count turns green only when every objective is complete, for
                    // example 3/3 but not 2/3.
                    gms.SetColor(done == total ? "green" : "white");
                    gms.WriteLine("  " + Loc.Get("dungeon.quest_objectives_count", done, total));
                    foreach (var obj in q.Objectives)
                    {
                        string mark = obj.IsComplete ? "X" : " ";
                        // A progress suffix such as " (2/5)" appears only for objectives needing
                        // more than one step; single-step objectives show just the mark.
                        string prog = obj.RequiredProgress > 1
                            ? $" ({obj.CurrentProgress}/{obj.RequiredProgress})"
                            : "";
                        gms.SetColor(obj.IsComplete ? "green" : "gray");
                        gms.WriteLine($"    [{mark}] {obj.GetDisplayDescription()}{prog}");
                    }
                }
                else
                {
                    gms.SetColor("gray");
                    // Quests with no objectives list show a single target description line
                    // instead.
                    gms.WriteLine("  - " + q.GetTargetDescription());
                }
            }
            gms.WriteLine("");
        }

        // Artifact locations - shown once the story or meta progression has revealed them
        var artifactLocations = ArtifactLocationRows(story);
        // An empty list hides the whole section, header included, which happens until the
        // locations are revealed or once every listed artifact is collected.
        if (artifactLocations.Count > 0)
        {
            WriteSectionHeader(Loc.Get("dungeon.section_artifact_locations"), "bright_magenta");
            gms.SetColor("white");
            foreach (var row in artifactLocations)
            {
                gms.WriteLine(row);
            }
            gms.WriteLine("");
        }

        // Known lore - only shows what they've actually learned
        WriteSectionHeader(Loc.Get("dungeon.section_learned"), "bright_magenta");
        gms.SetColor("white");
        // The learned-lore header is always printed; ShowKnownLore supplies fallback text when
        // nothing is known.
        ShowKnownLore(story);
        gms.WriteLine("");

        // Ocean philosophy - where the wave is taking the player
        ShowOceanProgress();
        gms.WriteLine("");

        // The Old Gods
        ShowOldGodStatus(story);
        gms.WriteLine("");

        // Town stories
        ShowTownStoriesProgress();
        gms.WriteLine("");

        // Companions
        ShowCompanionStatus();
        gms.WriteLine("");

        // Suggested next steps
        WriteSectionHeader(Loc.Get("dungeon.section_next_steps"), "bright_green");
        gms.SetColor("white");
        // The suggestions come from the seal order, the player's level and story flags.
        ShowSuggestedSteps(story, player, seals);
        gms.WriteLine("");

        gms.SetColor("gray");
        await gms.PressAnyKey();
    }

    /// <summary>
    /// Build the location rows for uncollected artifacts, but only once their locations
    /// have been revealed (story flag "knows_artifact_locations" or meta progression).
    /// The Void Key gets its own row; other artifacts show the floor of the lowest
    /// Old God (other than Manwe) that drops them.
    /// </summary>
    internal static List<string> ArtifactLocationRows(StoryProgressionSystem story)
    {
        var rows = new List<string>();
        // Either source of knowledge is enough: the story flag or the meta-progression reveal.
        if (!story.HasStoryFlag("knows_artifact_locations")
            && !MetaProgressionSystem.Instance.ShouldRevealArtifactLocations())
            return rows;

        var bosses = OldGodsData.GetAllOldGods();
        // Ordering by the ArtifactType enum gives a fixed row order, and collected artifacts are
        // skipped.
        foreach (var artifact in ArtifactSystem.Instance.GetAllArtifacts().OrderBy(a => a.Type))
        {
            if (story.CollectedArtifacts.Contains(artifact.Type))
                continue;

            if (artifact.Type == ArtifactType.VoidKey)
            {
                // The Void Key row is written without a floor number and skips the boss lookup.
                rows.Add(Loc.Get("dungeon.artifact_location_void_key", artifact.LocName()));
                continue;
            }

            // Manwe is excluded, and the shallowest dropping god wins: if two gods on floors 40
            // and 85 drop the same artifact, the row shows 40. An artifact that no other god drops
            // gets no row.
            var bossData = bosses
                .Where(b => b.Type != OldGodType.Manwe && b.ArtifactDropped == artifact.Type)
                .OrderBy(b => b.DungeonFloor).FirstOrDefault();
            if (bossData != null)
            {
                rows.Add(Loc.Get("dungeon.artifact_location_row",
                    artifact.LocName(), bossData.DungeonFloor));
            }
        }
        return rows;
    }

    private string GetChapterName(StoryChapter chapter)
    {
        // Any chapter without its own case falls back to the generic unknown-chapter text.
        return chapter switch
        {
            StoryChapter.Awakening => Loc.Get("dungeon.chapter_awakening"),
            StoryChapter.FirstBlood => Loc.Get("dungeon.chapter_first_blood"),
            StoryChapter.TheStranger => Loc.Get("dungeon.chapter_stranger"),
            StoryChapter.FactionChoice => Loc.Get("dungeon.chapter_faction"),
            StoryChapter.RisingPower => Loc.Get("dungeon.chapter_rising"),
            StoryChapter.TheWhispers => Loc.Get("dungeon.chapter_whispers"),
            StoryChapter.FirstGod => Loc.Get("dungeon.chapter_first_god"),
            StoryChapter.GodWar => Loc.Get("dungeon.chapter_god_war"),
            StoryChapter.TheChoice => Loc.Get("dungeon.chapter_choice"),
            StoryChapter.Ascension => Loc.Get("dungeon.chapter_ascension"),
            StoryChapter.FinalConfrontation => Loc.Get("dungeon.chapter_final"),
            StoryChapter.Epilogue => Loc.Get("dungeon.chapter_epilogue"),
            _ => Loc.Get("dungeon.chapter_unknown")
        };
    }

    private string GetCurrentObjective(StoryProgressionSystem story, Character? player)
    {
        // A missing player counts as level 1 and so always gets the explore objective.
        int level = player?.Level ?? 1;

        // Low-level players are told to explore first, regardless of seal count.
        if (level < 10)
        {
            return Loc.Get("dungeon.objective_explore");
        }

        // Seal bands are checked in order: 0 seals, 1 to 3, 4 to 6, then 7 or more. A level 30
        // player with 5 seals is told to go deeper. With 7 or more seals the Manwe objective stays
        // until either Manwe outcome flag is set.
        if (story.CollectedSeals.Count == 0)
        {
            return Loc.Get("dungeon.objective_find_seals");
        }
        else if (story.CollectedSeals.Count < 4)
        {
            return Loc.Get("dungeon.objective_more_seals");
        }
        else if (story.CollectedSeals.Count < 7)
        {
            return Loc.Get("dungeon.objective_deeper");
        }
        else if (!story.HasStoryFlag("manwe_destroyed") && !story.HasStoryFlag("manwe_saved"))
        {
            return Loc.Get("dungeon.objective_face_manwe");
        }
        else
        {
            return Loc.Get("dungeon.objective_ending");
        }
    }

    private void ShowKnownLore(StoryProgressionSystem story)
    {
        var lore = new List<string>();

        if (story.HasStoryFlag("knows_about_seals"))
            lore.Add(Loc.Get("dungeon.lore_seals"));

        if (story.HasStoryFlag("heard_whispers"))
            lore.Add(Loc.Get("dungeon.lore_wave"));

        if (story.HasStoryFlag("knows_prophecy"))
            lore.Add(Loc.Get("dungeon.lore_prophecy"));

        // The seal thresholds add up, so 5 seals give both the corruption and the imprisonment
        // lines and 7 seals give all three.
        if (story.CollectedSeals.Count >= 3)
            lore.Add(Loc.Get("dungeon.lore_corruption"));

        if (story.CollectedSeals.Count >= 5)
            lore.Add(Loc.Get("dungeon.lore_imprisonment"));

        if (story.CollectedSeals.Count >= 7)
            lore.Add(Loc.Get("dungeon.lore_ocean"));

        if (story.HasStoryFlag("all_seals_collected"))
            lore.Add(Loc.Get("dungeon.lore_all_seals"));

        // With no flags and fewer than three seals, two fallback lines are printed instead of an
        // empty list.
        if (lore.Count == 0)
        {
            gms.WriteLine(Loc.Get("dungeon.lore_none_1"));
            gms.WriteLine(Loc.Get("dungeon.lore_none_2"));
        }
        else
        {
            foreach (var item in lore)
            {
                gms.WriteLine("  " + item);
            }
        }
    }

    private void ShowSuggestedSteps(StoryProgressionSystem story, Character? player, SevenSealsSystem seals)
    {
        int level = player?.Level ?? 1;
        var steps = new List<string>();

        // Suggest next seals based on collected seals
        var uncollectedSeals = seals.GetAllSeals()
            .Where(s => !story.CollectedSeals.Contains(s.Type))
            .OrderBy(s => s.DungeonFloor)
            .ToList();

        if (uncollectedSeals.Any())
        {
            var nextSeal = uncollectedSeals.First();
            if (nextSeal.DungeonFloor == 0)
            {
                steps.Add(Loc.Get("dungeon.step_seal_town", nextSeal.Name));
            }
            else
            {
                steps.Add(Loc.Get("dungeon.step_seal_dungeon", nextSeal.Name));
            }
        }

        // Level-based suggestions
        if (level < 15)
        {
            steps.Add(Loc.Get("dungeon.step_grow"));
        }
        else if (level < 50)
        {
            steps.Add(Loc.Get("dungeon.step_level"));
        }
        else if (level < 100)
        {
            steps.Add(Loc.Get("dungeon.step_descend"));
        }

        // Story-based suggestions
        if (!story.HasStoryFlag("met_mysterious_stranger"))
        {
            steps.Add(Loc.Get("dungeon.step_stranger"));
        }

        // Seal hunting is pushed only once the player is level 50 or higher. A level 60 player
        // with 5 seals who has not met the stranger gets four steps: next seal, descend, meet the
        // stranger, collect all seals.
        if (story.CollectedSeals.Count < 7 && level >= 50)
        {
            steps.Add(Loc.Get("dungeon.step_all_seals"));
        }

        // The ready message appears only when all seals are collected, the level is 100 or more
        // and the stranger has been met.
        if (!steps.Any())
        {
            steps.Add(Loc.Get("dungeon.step_ready"));
        }

        // At most four steps can be added above, so Take(4) only caps the output.
        foreach (var step in steps.Take(4))
        {
            gms.WriteLine("  " + step);
        }
    }

    private void ShowOceanProgress()
    {
        var ocean = OceanPhilosophySystem.Instance;

        WriteSectionHeader(Loc.Get("dungeon.ocean_header", ocean.AwakeningLevel), "bright_blue");

        gms.SetColor("cyan");
        // Awakening levels 0 to 7 have their own text; any other value gets the unknown text.
        string awakeningDesc = ocean.AwakeningLevel switch
        {
            0 => Loc.Get("dungeon.awakening_0"),
            1 => Loc.Get("dungeon.awakening_1"),
            2 => Loc.Get("dungeon.awakening_2"),
            3 => Loc.Get("dungeon.awakening_3"),
            4 => Loc.Get("dungeon.awakening_4"),
            5 => Loc.Get("dungeon.awakening_5"),
            6 => Loc.Get("dungeon.awakening_6"),
            7 => Loc.Get("dungeon.awakening_7"),
            _ => Loc.Get("dungeon.awakening_unknown")
        };
        gms.WriteLine("  " + awakeningDesc);

        // Show fragments count
        int fragmentCount = ocean.CollectedFragments.Count;
        // The total is the number of known fragment definitions, so the line reads collected out
        // of all defined fragments.
        int totalFragments = OceanPhilosophySystem.FragmentData.Count;
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("dungeon.wave_fragments", fragmentCount, totalFragments));

        // Show some collected fragments as hints
        if (fragmentCount > 0)
        {
            gms.SetColor("dark_cyan");
            // Every collected fragment that has a FragmentData entry is listed by title, not a
            // subset; ids with no entry are skipped without output.
            foreach (var fragment in ocean.CollectedFragments)
            {
                if (OceanPhilosophySystem.FragmentData.TryGetValue(fragment, out var data))
                {
                    gms.WriteLine("    - " + data.Title);
                }
            }
        }
    }
}
