/*
 * Runs the actions a player can take inside a single dungeon room: old god boss encounters at
 * fixed floor depths, treasure rooms, room events, willow draughts and examining room features.
 * TryOldGodBossEncounter maps the current floor depth to a god, then either runs a save quest for
 * an awakened god or offers a fight; any outcome that counts as a win clears the room and the
 * floor boss. HandleRoomEvent decides when an event is spent, using the shared
 * _roomEventAwaitingChoice field, and RunRoomEvent announces the event to the party and dispatches
 * it. Feature examination filters the room's features, lets the player pick one, then routes it
 * either through the discovery catalog or through the generic interaction system. All of these
 * write through the shared gms output and read currentDungeonLevel, currentFloor and teammates.
 */
using UsurperRemake;
using UsurperRemake.BBS;
using UsurperRemake.Systems;
using UsurperRemake.UI;
using UsurperRemake.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UsurperRemake.Locations;

/// <summary>
/// Dungeon Location for Usurper Reborn
/// Contains the dungeon exploration and combat encounters
/// </summary>
public partial class DungeonLocation : BaseLocation
{
    #region Boss Encounter

    /// <summary>
    /// Handle old god boss encounters at key levels
    /// </summary>
    private async Task<bool> TryOldGodBossEncounter(Character player, DungeonRoom room)
    {
        // Only these seven depths hold a god; on any other floor (for example level 26) the switch
        // yields null and the method returns false, so the caller handles the room normally.
        OldGodType? godType = currentDungeonLevel switch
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

        if (godType == null) return false;

        // Check if the god is awakened and can be saved
        if (StoryProgressionSystem.Instance.OldGodStates.TryGetValue(godType.Value, out var state) &&
            state.Status == GodStatus.Awakened)
        {
            // Check for save opportunity
            var canSave = OldGodBossSystem.Instance.CanEncounterBoss(player, godType.Value);
            // An awakened god never reaches the fight prompt below: it either gets a save quest
            // here or the method returns false and the room is left to normal handling.
            if (canSave)
            {
                // The save quest always counts as handling the room (returns true), whatever its
                // outcome; only a Saved outcome marks the room cleared and the floor boss
                // defeated.
                var saveResult = await OldGodBossSystem.Instance.CompleteSaveQuest(player, godType.Value, gms);
                await HandleGodEncounterResult(saveResult, player, gms);

                if (saveResult.Outcome == BossOutcome.Saved)
                {
                    room.IsCleared = true;
                    currentFloor.BossDefeated = true;
                }
                await gms.PressAnyKey();
                return true;
            }
            return false;
        }

        // Regular boss encounter - ask player if they want to engage
        if (!OldGodBossSystem.Instance.CanEncounterBoss(player, godType.Value))
            return false;

        // The regular path is reached when the god has no recorded state or its status is anything
        // other than Awakened, and CanEncounterBoss allows the meeting.
        gms.WriteLine("");
        await Pacing.Wait(1000);

        // Dramatic introduction based on god type
        switch (godType.Value)
        {
            // Each god gets its own colour and intro lines, with a pause after the first line;
            // Manwe's pause is 2000 ms instead of 1500.
            case OldGodType.Maelketh:
                gms.SetColor("bright_red");
                gms.WriteLine(Loc.Get("dungeon.god_intro_maelketh_1"));
                await Pacing.Wait(1500);
                gms.WriteLine(Loc.Get("dungeon.god_intro_maelketh_2"), "bright_red");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.god_intro_maelketh_3"), "yellow");
                gms.WriteLine(Loc.Get("dungeon.god_intro_maelketh_4"), "red");
                break;
            case OldGodType.Veloura:
                gms.SetColor("bright_magenta");
                gms.WriteLine(Loc.Get("dungeon.god_intro_veloura_1"));
                await Pacing.Wait(1500);
                gms.WriteLine(Loc.Get("dungeon.god_intro_veloura_2"), "bright_magenta");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.god_intro_veloura_3"), "magenta");
                gms.WriteLine(Loc.Get("dungeon.god_intro_veloura_4"), "bright_magenta");
                gms.WriteLine(Loc.Get("dungeon.god_intro_veloura_5"), "magenta");
                break;
            case OldGodType.Thorgrim:
                gms.SetColor("white");
                gms.WriteLine(Loc.Get("dungeon.god_intro_thorgrim_1"));
                await Pacing.Wait(1500);
                gms.WriteLine(Loc.Get("dungeon.god_intro_thorgrim_2"), "white");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.god_intro_thorgrim_3"), "gray");
                gms.WriteLine(Loc.Get("dungeon.god_intro_thorgrim_4"), "white");
                gms.WriteLine(Loc.Get("dungeon.god_intro_thorgrim_5"), "gray");
                break;
            case OldGodType.Noctura:
                gms.SetColor("bright_cyan");
                gms.WriteLine(Loc.Get("dungeon.god_intro_noctura_1"));
                await Pacing.Wait(1500);
                gms.WriteLine(Loc.Get("dungeon.god_intro_noctura_2"), "bright_cyan");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.god_intro_noctura_3"), "cyan");
                gms.WriteLine(Loc.Get("dungeon.god_intro_noctura_4"), "bright_cyan");
                gms.WriteLine(Loc.Get("dungeon.god_intro_noctura_5"), "cyan");
                break;
            case OldGodType.Aurelion:
                gms.SetColor("bright_yellow");
                gms.WriteLine(Loc.Get("dungeon.god_intro_aurelion_1"));
                await Pacing.Wait(1500);
                gms.WriteLine(Loc.Get("dungeon.god_intro_aurelion_2"), "bright_yellow");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.god_intro_aurelion_3"), "yellow");
                gms.WriteLine(Loc.Get("dungeon.god_intro_aurelion_4"), "bright_yellow");
                gms.WriteLine(Loc.Get("dungeon.god_intro_aurelion_5"), "yellow");
                break;
            case OldGodType.Terravok:
                gms.SetColor("bright_yellow");
                gms.WriteLine(Loc.Get("dungeon.god_intro_terravok_1"));
                await Pacing.Wait(1500);
                gms.WriteLine(Loc.Get("dungeon.god_intro_terravok_2"), "bright_yellow");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.god_intro_terravok_3"), "yellow");
                gms.WriteLine(Loc.Get("dungeon.god_intro_terravok_4"), "yellow");
                break;
            case OldGodType.Manwe:
                gms.SetColor("bright_white");
                gms.WriteLine(Loc.Get("dungeon.god_intro_manwe_1"));
                await Pacing.Wait(2000);
                gms.WriteLine(Loc.Get("dungeon.god_intro_manwe_2"), "bright_white");
                gms.WriteLine("");
                gms.SetColor("white");
                gms.WriteLine(Loc.Get("dungeon.god_intro_manwe_3"));
                gms.SetColor("bright_cyan");
                gms.WriteLine(Loc.Get("dungeon.god_intro_manwe_4"));
                gms.WriteLine(Loc.Get("dungeon.god_intro_manwe_5"));
                gms.WriteLine(Loc.Get("dungeon.god_intro_manwe_6"));
                break;
        }
        gms.WriteLine("");
        await Pacing.Wait(1500);

        string godTitle = godType.Value switch
        {
            OldGodType.Maelketh => Loc.Get("dungeon.god_title_maelketh"),
            OldGodType.Veloura => Loc.Get("dungeon.god_title_veloura"),
            OldGodType.Thorgrim => Loc.Get("dungeon.god_title_thorgrim"),
            OldGodType.Noctura => Loc.Get("dungeon.god_title_noctura"),
            OldGodType.Aurelion => Loc.Get("dungeon.god_title_aurelion"),
            OldGodType.Terravok => Loc.Get("dungeon.god_title_terravok"),
            OldGodType.Manwe => Loc.Get("dungeon.god_title_manwe"),
            _ => Loc.Get("dungeon.god_title_default")
        };
        gms.SetColor("bright_yellow");
        gms.WriteLine(Loc.Get("dungeon.face_god_prompt", godTitle));

        // Both answers end at the PressAnyKey below and return true, so declining still uses up
        // this visit; the room stays uncleared and the god can be met again.
        var response = await gms.AskYesNoAsync("> ");
        if (response)
        {
            // Player chose to fight the god
            var bossResult = await OldGodBossSystem.Instance.StartBossEncounter(player, godType.Value, gms, teammates);
            await HandleGodEncounterResult(bossResult, player, gms);

            // Any outcome other than Fled, NotFought or PlayerDefeated clears the room, so
            // Victory, Saved and Allied all count as conquering the boss room.
            if (bossResult.Outcome != BossOutcome.Fled && bossResult.Outcome != BossOutcome.NotFought
                && bossResult.Outcome != BossOutcome.PlayerDefeated)
            {
                room.IsCleared = true;
                currentFloor.BossDefeated = true;
            }

            // Check if this was Manwe - if so, trigger the appropriate ending
            if (godType.Value == OldGodType.Manwe &&
                (bossResult.Outcome == BossOutcome.Victory ||
                 bossResult.Outcome == BossOutcome.Saved ||
                 bossResult.Outcome == BossOutcome.Allied))
            {
                // Player survived the encounter - trigger the appropriate ending
                var endingType = EndingsSystem.Instance.DetermineEnding(player);
                await EndingsSystem.Instance.TriggerEnding(player, endingType, gms);

                // Check if New Game+ or Immortal Ascension was triggered (takes precedence)
                // Throw exception to exit recursive ExploreDeeperLevel calls cleanly
                if (GameEngine.Instance.PendingNewGamePlus || GameEngine.Instance.PendingImmortalAscension)
                {
                    // Throwing instead of returning unwinds every nested ExploreDeeperLevel call
                    // at once; NoWhere leaves the engine to act on the pending New Game+ or
                    // ascension flag.
                    throw new LocationExitException(GameLocation.NoWhere);
                }

                // Return to the main street after the ending
                await NavigateToLocation(GameLocation.MainStreet);
            }

            // Requests a redisplay only after the fight path, so the room view is redrawn with its
            // updated cleared state.
            RequestRedisplay();
        }
        else
        {
            // Player chose to avoid this time
            gms.SetColor("gray");
            // Only Maelketh, Terravok and Manwe have their own retreat text; the other four gods
            // share the default line.
            string retreatMsg = godType.Value switch
            {
                OldGodType.Maelketh => Loc.Get("dungeon.god_retreat_maelketh"),
                OldGodType.Terravok => Loc.Get("dungeon.god_retreat_terravok"),
                OldGodType.Manwe => Loc.Get("dungeon.god_retreat_manwe"),
                _ => Loc.Get("dungeon.god_retreat_default")
            };
            gms.WriteLine(retreatMsg);
            gms.WriteLine(Loc.Get("dungeon.boss_room_unconquered"), "yellow");
        }

        await gms.PressAnyKey();

        return true;
    }


    #endregion
    #region Encounter Types

    /// <summary>
    /// Collect treasure room
    /// </summary>
    private async Task CollectTreasure(DungeonRoom room)
    {
        var player = GetCurrentPlayer();
        // Marking the room looted and counting the treasure come first, so the room is spent
        // before any of the rewards are shown.
        room.TreasureLooted = true;
        currentFloor.TreasuresFound++;
        gms.ClearScreen();

        // Screen reader mode: emoji and ANSI art are visual-only, skip for narration
        if (GameConfig.ScreenReaderMode)
        {
            gms.WriteLine("");
            gms.SetColor("bright_yellow");
            gms.WriteLine(Loc.Get("dungeon.treasure_found_sr"));
            gms.WriteLine("");
        }
        else
        {
            await ANSIArt.DisplayArtAnimated(gms, ANSIArt.Treasure, 30);
            gms.WriteLine("");
        }

        // Rewards scale with depth; at level 10, gold is 1000 plus 0 to 1999 (1000 to 2999) and
        // experience is 500 plus 0 to 99 (500 to 599).
        long goldFound = currentDungeonLevel * 100 + dungeonRandom.Next(currentDungeonLevel * 200);
        long expFound = currentDungeonLevel * 50 + dungeonRandom.Next(100);

        // Grant rewards (split among party if grouped)
        var (perHeadExp, perHeadGold) = AwardDungeonReward(expFound, goldFound, "dungeon.bbs_treasure");

        // The party split shows the total found and the player's share, then tells the other
        // members through a broadcast.
        if (teammates.Count > 0)
        {
            gms.WriteLine(Loc.Get("dungeon.treasure_party_finds", goldFound, expFound));
            gms.WriteLine(Loc.Get("dungeon.treasure_your_share", perHeadGold, perHeadExp));
            // The lambda is given each recipient's language, so every member gets the treasure
            // notice in their own language, in bright yellow ANSI.
            BroadcastDungeonEvent(lang => $"\u001b[93m  {Loc.GetIn(lang, "dungeon.bc_party_treasure")}\u001b[0m");
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.treasure_gold_found", goldFound));
            gms.WriteLine(Loc.Get("dungeon.treasure_exp_found", expFound));
        }

        // Maybe find a potion (split preference between Healing/ManaPotions for mana users)
        if (dungeonRandom.NextDouble() < 0.3)
        {
            int potionsFound = dungeonRandom.Next(1, 3);
            int canAddHealing = player.MaxPotions - player.Healing;
            // Healing potions fill first up to MaxPotions. For example, with MaxPotions 10,
            // Healing 9 and 2 found, 1 goes to healing and 1 is left over for mana. The Math.Max
            // guard keeps the result from going negative if Healing is already over the cap.
            int healingToAdd = Math.Min(potionsFound, Math.Max(0, canAddHealing));
            int manaToAdd = potionsFound - healingToAdd;

            if (healingToAdd > 0)
            {
                player.Healing += healingToAdd;
                gms.SetColor("green");
                gms.WriteLine(Loc.Get("dungeon.treasure_potions", healingToAdd));
            }

            // The leftover only becomes mana potions for a mana class, and again only up to
            // MaxManaPotions; for any other class it is lost.
            if (manaToAdd > 0 && player.IsManaClass)
            {
                int canAddMana = player.MaxManaPotions - player.ManaPotions;
                int actualMana = Math.Min(manaToAdd, Math.Max(0, canAddMana));
                if (actualMana > 0)
                {
                    player.ManaPotions += actualMana;
                    gms.SetColor("blue");
                    gms.WriteLine(Loc.Get("dungeon.find_mana_potions", actualMana));
                }
            }
        }

        // Aldric's scout quest: mark the first treasure found
        if (player.HintsShown.Contains("aldric_quest_active")
            && !player.HintsShown.Contains("quest_scout_find_treasure"))
        {
            // Quest progress is kept as flags in HintsShown, so only the first treasure found
            // while the quest is active records this step.
            player.HintsShown.Add("quest_scout_find_treasure");
            gms.WriteLine("");
            gms.SetColor("bright_cyan");
            gms.WriteLine("  " + Loc.Get("aldric_quest.treasure_found"));
            gms.SetColor("yellow");
            gms.WriteLine("  " + Loc.Get("aldric_quest.treasure_updated"));
            // The quest is complete once all three scout flags exist: entering the dungeon,
            // killing a monster, and this treasure.
            if (player.HintsShown.Contains("quest_scout_enter_dungeon")
                && player.HintsShown.Contains("quest_scout_kill_monster"))
            {
                gms.SetColor("bright_green");
                gms.WriteLine("  " + Loc.Get("aldric_quest.all_complete"));
            }
            gms.SetColor("white");
        }

        // Autosave after gaining treasure
        await SaveSystem.Instance.AutoSave(player);

        await Pacing.Wait(2500);
        await gms.PressAnyKey();
    }

    #endregion

    /// <summary>
    /// Handle a room event (treasure, merchant, NPC, puzzle, etc.).
    /// Awaits the chosen event so it finishes (and grants rewards) before we continue.
    /// </summary>
    private async Task HandleRoomEvent(DungeonRoom room)
    {
        // Chests and shrines stay pending until their handler has run, so they are
        // only spent once the player has dealt with them. Secret bosses are left to
        // their own handler; every other event is spent on entry.
        if (room.EventType is DungeonEventType.TreasureChest or DungeonEventType.Shrine)
            _roomEventAwaitingChoice = room;
        else if (room.EventType != DungeonEventType.SecretBoss)
            room.EventCompleted = true;

        // For chests and shrines the pending room is kept until the event is known to have ended;
        // other events were already marked completed above.
        try
        {
            await RunRoomEvent(room);
        }
        catch (LocationExitException)
        {
            // The event sent the player elsewhere -> the event is over.
            SpendRoomEvent();
            // Leaving the location counts as finishing the event, so the pending event is spent
            // before the exception continues to unwind.
            throw;
        }
        catch
        {
            // Any other failure leaves the pending event unspent.
            _roomEventAwaitingChoice = null;
            // Any other exception drops the pending reference without marking it done, so a chest
            // or shrine stays available; the exception is then rethrown.
            throw;
        }
        // The event ran to completion: spend it.
        SpendRoomEvent();
    }

    /// <summary>
    /// Does nothing when nothing is pending, so the calls in HandleRoomEvent are harmless for
    /// events already spent on entry.
    /// </summary>
    private void SpendRoomEvent()
    {
        if (_roomEventAwaitingChoice == null) return;
        _roomEventAwaitingChoice.EventCompleted = true;
        _roomEventAwaitingChoice = null;
    }

    // Say why an action could not be used rather than leaving a silent beat
    // before the prompt comes back.
    private async Task ExplainNoAction(string key)
    {
        // The short pause keeps the gray message on screen before the prompt returns.
        gms.WriteLine("  " + Loc.Get(key), "gray");
        await Pacing.Wait(800);
    }

    // Drink a willow draught to restore mental state.
    private async Task DrinkWillowDraught()
    {
        // With no player there is nothing to do, and the method returns without any message.
        var player = currentPlayer;
        if (player == null) { return; }
        if (player.WillowDraughts <= 0)
        {
            await ExplainNoAction("dungeon.no_willow");
            return;
        }
        // Checked before drinking, so a draught is not spent when it could raise nothing.
        if (player.Mental >= MentalSystem.GetCap(player))
        {
            // Already at the cap -> it would do nothing, so say that instead.
            await ExplainNoAction("dungeon.willow_at_cap");
            return;
        }
        // The value before drinking is captured so ReportGain can show the change next to the
        // amount gained.
        int before = player.Mental;
        int gained = MentalSystem.DrinkWillowDraught(player);
        gms.WriteLine("  " + Loc.Get("dungeon.willow_drink", player.WillowDraughts), "bright_cyan");
        MentalUi.ReportGain(gms, player, before, gained);
        await gms.PressAnyKey();
    }

    /// <summary>
    /// Announce a room event to the party and run its handler.
    /// </summary>
    private async Task RunRoomEvent(DungeonRoom room)
    {
        // The label is only used for the party broadcast; Settlement has no arm of its own and
        // gets the default label.
        string eventLabel = room.EventType switch
        {
            DungeonEventType.TreasureChest => Loc.Get("dungeon.event_desc_treasure"),
            DungeonEventType.Merchant => Loc.Get("dungeon.event_desc_merchant"),
            DungeonEventType.Shrine => Loc.Get("dungeon.event_desc_shrine"),
            DungeonEventType.NPCEncounter => Loc.Get("dungeon.event_desc_npc"),
            DungeonEventType.Puzzle => Loc.Get("dungeon.event_desc_puzzle"),
            DungeonEventType.RestSpot => Loc.Get("dungeon.event_desc_rest"),
            DungeonEventType.MysteryEvent => Loc.Get("dungeon.event_desc_mystery"),
            DungeonEventType.Riddle => Loc.Get("dungeon.event_desc_riddle"),
            DungeonEventType.LoreDiscovery => Loc.Get("dungeon.event_desc_lore"),
            DungeonEventType.MemoryFlash => Loc.Get("dungeon.event_desc_memory"),
            DungeonEventType.SecretBoss => Loc.Get("dungeon.event_desc_secret_boss"),
            _ => Loc.Get("dungeon.event_desc_default")
        };
        var player = GetCurrentPlayer();
        // Name2 is read through a null-conditional, so a missing player gives an empty name in the
        // broadcast instead of an exception.
        BroadcastDungeonEvent($"\u001b[96m  {player?.Name2} {eventLabel}...\u001b[0m");
        // Riddle gets the player, and SecretBoss and Settlement get the room; every other handler
        // works from the location's own state. Unlisted types go to RandomDungeonEvent.
        switch (room.EventType)
        {
            case DungeonEventType.TreasureChest:
                await TreasureChestEncounter();
                break;
            case DungeonEventType.Merchant:
                await MerchantEncounter();
                break;
            case DungeonEventType.Shrine:
                await MysteriousShrine();
                break;
            case DungeonEventType.NPCEncounter:
                await NPCEncounter();
                break;
            case DungeonEventType.Puzzle:
                await PuzzleEncounter();
                break;
            case DungeonEventType.RestSpot:
                await RestSpotEncounter();
                break;
            case DungeonEventType.MysteryEvent:
                await MysteryEventEncounter();
                break;
            case DungeonEventType.Riddle:
                await RiddleEncounter(player);
                break;
            case DungeonEventType.LoreDiscovery:
                await LoreLibraryEncounter();
                break;
            case DungeonEventType.MemoryFlash:
                await MemoryFragmentEncounter();
                break;
            case DungeonEventType.SecretBoss:
                await SecretBossEncounter(room);
                break;
            case DungeonEventType.Settlement:
                await SettlementEncounter(room);
                break;
            default:
                await RandomDungeonEvent(room);
                break;
        }
    }

    // A one-time discovery the player has already found has nothing more to give,
    // so it's left out of the examine list. It's tracked per character.
    private bool IsFoundOneTimeDiscovery(RoomFeature f, Character player) =>
        player != null && !string.IsNullOrEmpty(f.DiscoveryId)
        && DiscoveryCatalog.ById(f.DiscoveryId) is { OneTime: true } def
        && player.DiscoveredFeatureIds.Contains(def.Id);

    // Display name/desc for a feature, preferring its localized discovery entry.
    private string ResolveFeatureName(RoomFeature f)
    {
        // The localized name is used only when the lookup gives a non-empty string that is not the
        // key itself. For example, DiscoveryId "x" looks up "discovery.x.name", and the feature's
        // own Name is the fallback.
        if (string.IsNullOrEmpty(f.DiscoveryId)) return f.Name;
        string key = "discovery." + f.DiscoveryId + ".name";
        string loc = Loc.Get(key);
        return !string.IsNullOrEmpty(loc) && loc != key ? loc : f.Name;
    }

    /// <summary>
    /// Same lookup as ResolveFeatureName but for an explicit language, and static, for text built
    /// per recipient.
    /// </summary>
    private static string ResolveFeatureNameIn(RoomFeature f, string lang)
    {
        if (string.IsNullOrEmpty(f.DiscoveryId)) return f.Name;
        string key = "discovery." + f.DiscoveryId + ".name";
        string loc = Loc.GetIn(lang, key);
        return !string.IsNullOrEmpty(loc) && loc != key ? loc : f.Name;
    }

    /// <summary>
    /// Description counterpart of ResolveFeatureName, with the same key-miss rule and Description
    /// as the fallback.
    /// </summary>
    private string ResolveFeatureDesc(RoomFeature f)
    {
        if (string.IsNullOrEmpty(f.DiscoveryId)) return f.Description;
        string key = "discovery." + f.DiscoveryId + ".desc";
        string loc = Loc.Get(key);
        return !string.IsNullOrEmpty(loc) && loc != key ? loc : f.Description;
    }

    // Features not yet interacted with, minus already-found one-time discoveries;
    // see IsFoundOneTimeDiscovery.
    private List<RoomFeature> ExaminableFeatures(DungeonRoom room)
    {
        // A null room or feature list yields an empty list, so callers can count the result
        // without null checks.
        if (room?.Features == null) return new List<RoomFeature>();
        var player = GetCurrentPlayer();
        return room.Features.Where(f => !f.IsInteracted && !IsFoundOneTimeDiscovery(f, player)).ToList();
    }

    /// <summary>
    /// Counts after filtering, so a room with only used or already-found features reports none.
    /// </summary>
    private bool HasExaminableFeatures(DungeonRoom room) => ExaminableFeatures(room).Count > 0;

    // Let the player pick which spot in the room to look at.
    private async Task ExamineFeatures(DungeonRoom room)
    {
        // Returns before clearing the screen when nothing is left to examine.
        var unexamined = ExaminableFeatures(room);
        if (unexamined.Count == 0) return;

        gms.ClearScreen();
        gms.SetColor("cyan");
        gms.WriteLine(Loc.Get("dungeon.examine_what"));
        gms.WriteLine("");
        // The list starts at 1 so that 0 is free for cancel; a choice maps back to index choice -
        // 1.
        for (int i = 0; i < unexamined.Count; i++)
        {
            gms.SetColor("white");
            gms.Write($"[{i + 1}] ");
            gms.SetColor("yellow");
            gms.Write(ResolveFeatureName(unexamined[i]));
            gms.SetColor("gray");
            gms.WriteLine($" ({unexamined[i].Interaction})");
            // Discoveries get a one-line description.
            if (!string.IsNullOrEmpty(unexamined[i].DiscoveryId))
            {
                gms.SetColor("darkgray");
                gms.WriteLine("    " + ResolveFeatureDesc(unexamined[i]));
            }
        }
        gms.WriteLine("");
        gms.SetColor("darkgray");
        gms.Write("[");
        gms.SetColor("bright_yellow");
        gms.Write("0");
        gms.SetColor("darkgray");
        gms.Write("] ");
        gms.SetColor("white");
        gms.WriteLine(Loc.Get("ui.cancel"));
        gms.WriteLine("");

        // The number is limited to the list length, and 0 cancels without interacting.
        int choice = await gms.GetValidNumber(Loc.Get("ui.choice"), unexamined.Count);
        if (choice >= 1) await InteractWithFeature(unexamined[choice - 1]);
    }

    // Resolve one interaction: run it through the discovery system when it has a
    // catalog entry, otherwise through the generic feature interaction system.
    private async Task InteractWithFeature(RoomFeature feature)
    {
        // Marked before the interaction runs, so the feature drops out of ExaminableFeatures for
        // later visits.
        feature.IsInteracted = true;
        var player = GetCurrentPlayer();

        // Only the generic interaction path uses this theme; any terrain not listed falls back to
        // Catacombs.
        var theme = currentTerrain switch
        {
            DungeonTerrain.Underground => DungeonTheme.Catacombs,
            DungeonTerrain.Mountains => DungeonTheme.FrozenDepths,
            DungeonTerrain.Desert => DungeonTheme.AncientRuins,
            DungeonTerrain.Forest => DungeonTheme.Caverns,
            DungeonTerrain.Caves => DungeonTheme.Sewers,
            _ => DungeonTheme.Catacombs
        };

        FeatureOutcome outcome;
        // A missing DiscoveryId or an id not found in the catalog sends the feature down the
        // generic path.
        var def = string.IsNullOrEmpty(feature.DiscoveryId) ? null : DiscoveryCatalog.ById(feature.DiscoveryId);
        if (def != null)
        {
            outcome = await DiscoverySystem.Instance.RunDiscovery(def, player, currentDungeonLevel, gms, PresentTeammates());
            // A one-time discovery is recorded on the character after it runs, which hides it from
            // later examine lists in any room.
            if (def.OneTime && player != null) player.DiscoveredFeatureIds.Add(def.Id);
        }
        else
        {
            outcome = await FeatureInteractionSystem.Instance.InteractWithFeature(
                feature, player, currentDungeonLevel, theme, gms, PresentTeammates());
        }

        // Both paths produce a FeatureOutcome, and SplitFeatureOutcome applies it for this player
        // and feature.
        SplitFeatureOutcome(player, feature, outcome);
    }
}
