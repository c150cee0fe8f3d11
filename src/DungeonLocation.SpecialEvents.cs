/*
 * Runs the dungeon's one-off special events. A dispatcher picks one of sixteen encounters at
 * random. The encounters written out here are a scroll's magic, a fallen adventurer's remains,
 * echoing voices, a portal and a recurring duelist. Each prints localized text through gms, reads
 * a one-letter choice where one is offered, and then changes the player's gold, experience,
 * potions or alignment, or starts a fight through CombatEngine. After each fight, if the result
 * calls for a return to the temple, the method announces it, moves there and returns at once.
 * Portal travel uses ArriveByPortal, which swaps the shared floor fields in the same order the
 * stairs use.
 */
using System;
using System.Threading.Tasks;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Applies one of three effects chosen by scrollType. 0 adds good alignment, 1 raises an undead
    /// that the party must fight, and 2 reveals a passage holding gold that scales with the floor.
    /// Any other value shows only the opening line and the pause. Unlike the encounters below, this
    /// method never waits for a key press, so the caller controls what follows.
    /// </summary>
    private async Task ExecuteScrollMagic(int scrollType, Character player)
    {
        gms.WriteLine("");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_words_resonate"), "bright_white");
        await UsurperRemake.Pacing.Wait(2000);

        switch (scrollType)
        {
            case 0:
                // The upper bound of Next is exclusive, so the blessing is worth 50 to 549 points.
                var goodKarma = dungeonRandom.Next(50, 550);
                // In this file, a true flag goes with acts shown as good (blessing, prayer,
                // honourable wins) and a false flag goes with acts the code marks as evil.
                AlignmentSystem.Instance.ChangeAlignment(player, goodKarma, true, "dungeon.scroll_blessing");
                gms.SetColor("bright_yellow");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_divine_light"));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_chivalry_gain", goodKarma));
                break;

            case 1:
                gms.SetColor("red");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_ground_trembles"));
                await UsurperRemake.Pacing.Wait(2000);

                var undead = CreateUndeadMonster();
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_summoned_undead", UsurperRemake.Systems.MonsterNames.Display(undead)));
                // The deed is recorded before the fight starts, so it counts however the fight
                // ends.
                GodDeedSystem.Record(player, GodAct.UndeadRaised, gms);

                var combatEngine = new CombatEngine(gms);
                // The party's teammates fight alongside the player against the summoned undead.
                var result = await combatEngine.PlayerVsMonster(player, undead, teammates);

                // A defeat that sends the player to the temple navigates there from inside this
                // method. Any other outcome simply ends the switch.
                if (result.ShouldReturnToTemple)
                {
                    gms.SetColor("yellow");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.awaken_temple"));
                    await UsurperRemake.Pacing.Wait(2000);
                    await NavigateToLocation(GameLocation.Temple);
                    return;
                }
                break;

            case 2:
                gms.SetColor("bright_cyan");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_hidden_passage"));
                player.Statistics.RecordSecretFound();
                // The reward is linear in depth: on floor 7 the passage gives 7 * 2000 = 14,000
                // gold.
                var bonusGold = currentDungeonLevel * 2000;
                player.Gold += bonusGold;
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.scroll_secret_gold", bonusGold));
                break;
        }
    }

    /// <summary>
    /// Next(16) returns 0 to 15, and each value has its own case, so every encounter has a 1-in-16
    /// chance and no default branch is needed.
    /// </summary>
    private async Task SpecialEventEncounter()
    {
        // Special encounters that don't fit standard categories
        // Real BBS door games often had these unique events
        
        var eventType = dungeonRandom.Next(16);
        
        switch (eventType)
        {
            case 0:
                await TreasureChestEncounter();
                break;
            case 1:
                await PotionCacheEncounter();
                break;  
            case 2:
                await MerchantEncounter();  // Traveling merchant type
                break;
            case 3:
                await WitchDoctorEncounter();
                break;
            case 4:
                await BeggarEncounter();
                break;
            case 5:
                await StrangersEncounter();
                break;
            case 6:
                await HarassedWomanEncounter();
                break;
            case 7:
                await WoundedManEncounter();
                break;
            case 8:
                await MysteriousShrine();
                break;
            case 9:
                await TrapEncounter();
                break;
            case 10:
                await AncientScrollEncounter();  // Learn something
                break;
            case 11:
                await GamblingGhostEncounter();
                break;
            case 12:
                await FallenAdventurerEncounter();
                break;
            case 13:
                await EchoingVoicesEncounter();
                break;
            case 14:
                await MysteriousPortalEncounter();
                break;
            case 15:
                await ChallengingDuelistEncounter();
                break;
        }
    }
    
    private async Task FallenAdventurerEncounter()
    {
        gms.SetColor("gray");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.fallen_adventurer_header"));
        gms.WriteLine("");

        // All rewards and the possible fight below go to the player returned here.
        var currentPlayer = GetCurrentPlayer();
        // Store class key internally, display localized version
        string[] classKeys = { "warrior", "mage", "cleric", "rogue", "paladin" };
        // The unlocalized key is kept because it builds the localization key for the displayed
        // class and also names the undead monster if the corpse rises.
        var adventurerClass = classKeys[dungeonRandom.Next(classKeys.Length)];

        gms.SetColor("white");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.fallen_adventurer_remains", UsurperRemake.Systems.Loc.Get($"dungeon.fallen_class.{adventurerClass}")));
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.fallen_adventurer_journal"));
        gms.WriteLine("");

        // Different notes based on dungeon level
        string[] notes;
        // Below floor 30 the shallow notes are used, floors 30 to 59 use the middle notes, and
        // floor 60 and deeper use the deep notes.
        if (currentDungeonLevel < 30)
        {
            notes = new[] {
                UsurperRemake.Systems.Loc.Get("dungeon.journal_shallow_1"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_shallow_2"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_shallow_3"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_shallow_4")
            };
        }
        else if (currentDungeonLevel < 60)
        {
            notes = new[] {
                UsurperRemake.Systems.Loc.Get("dungeon.journal_middle_1"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_middle_2"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_middle_3"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_middle_4")
            };
        }
        else
        {
            notes = new[] {
                UsurperRemake.Systems.Loc.Get("dungeon.journal_deep_1"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_deep_2"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_deep_3"),
                UsurperRemake.Systems.Loc.Get("dungeon.journal_deep_4")
            };
        }

        gms.SetColor("cyan");
        var journalNote = notes[dungeonRandom.Next(notes.Length)];
        gms.WriteLine(journalNote);
        gms.WriteLine("");

        EmitChoices("fallen_adventurer", UsurperRemake.Systems.Loc.Get("dungeon.choice.fallen_adventurer.title"),
            ("S", UsurperRemake.Systems.Loc.Get("dungeon.choice.fallen_adventurer.search_remains"), "treasure"),
            ("P", UsurperRemake.Systems.Loc.Get("dungeon.choice.fallen_adventurer.pray_for_the_fallen"), "info"));

        // Only "S", in either case, searches the remains. Any other input, including an empty one,
        // falls through to the prayer branch.
        var choice = await gms.GetInput(UsurperRemake.Systems.Loc.Get("dungeon.fallen_adventurer_choice"));

        if (choice.ToUpper() == "S")
        {
            // 40% gold, 30% healing potion, 20% experience, 10% undead encounter
            var outcome = dungeonRandom.Next(100);

            if (outcome < 40)
            {
                // On floor 10 this gives 300 plus Next(200), so 300 to 499 gold.
                long foundGold = currentDungeonLevel * 30 + dungeonRandom.Next(currentDungeonLevel * 20);
                currentPlayer.Gold += foundGold;
                gms.SetColor("green");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.find_gold_coins", foundGold));
            }
            else if (outcome < 70)
            {
                // The find is 1 to 3 potions. They fill healing first, and whatever healing cannot
                // hold may become mana potions.
                int roll = dungeonRandom.Next(1, 4);
                // Clamping room at zero stops a player already over MaxPotions from getting a
                // negative gain. For example, with a roll of 3, MaxPotions 10 and Healing 9:
                // healingGained is 1 and manaSlotsLeft is 2.
                int healingRoom = currentPlayer.MaxPotions - currentPlayer.Healing;
                int healingGained = Math.Min(roll, Math.Max(0, healingRoom));
                int manaSlotsLeft = Math.Max(0, roll - healingGained);

                if (healingGained > 0)
                {
                    currentPlayer.Healing += healingGained;
                    gms.SetColor("magenta");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.find_healing_potions", healingGained));
                }
                // Leftover slots turn into mana potions only for mana classes, and only up to
                // MaxManaPotions. Non-mana classes lose the leftover.
                if (manaSlotsLeft > 0 && currentPlayer.IsManaClass)
                {
                    int manaRoom = currentPlayer.MaxManaPotions - currentPlayer.ManaPotions;
                    int manaGained = Math.Min(manaSlotsLeft, Math.Max(0, manaRoom));
                    if (manaGained > 0)
                    {
                        currentPlayer.ManaPotions += manaGained;
                        gms.SetColor("blue");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.find_mana_potions", manaGained));
                    }
                }
                // The stocked message appears only when nothing went to healing and no leftover
                // could go to mana. A mana class whose leftover found no mana room gets no line at
                // all.
                if (healingGained == 0 && (manaSlotsLeft == 0 || !currentPlayer.IsManaClass))
                {
                    gms.SetColor("yellow");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.potions_fully_stocked"));
                }
            }
            else if (outcome < 90)
            {
                // The cast truncates. On floor 16 this is 16^1.5 = 64, times 15, giving 960 XP.
                long gainedXP = (long)(Math.Pow(currentDungeonLevel, 1.5) * 15);
                currentPlayer.Experience += gainedXP;
                gms.SetColor("cyan");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.notes_teach_something", gainedXP));
            }
            else
            {
                gms.SetColor("red");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.corpse_animates"));
                // The pause lets the message show before the fight begins.
                await UsurperRemake.Pacing.Wait(1000);
                
                // Create an undead version
                var undeadMonster = Monster.CreateMonster(
                    currentDungeonLevel,
                    "Undead " + GameConfig.CapitalizeFirst(adventurerClass),  // Pass class key, not localized name
                    currentDungeonLevel * 12,
                    currentDungeonLevel * 3,
                    0,
                    UsurperRemake.Systems.Loc.Get("dungeon.cry.join_me"),
                    false,  // isUndead
                    false,  // isEvil
                    UsurperRemake.Systems.Loc.Get("dungeon.gear.rusty_blade"),  // weapon
                    UsurperRemake.Systems.Loc.Get("dungeon.gear.tattered_armor"),  // armor
                    false,  // hasMagic
                    false,  // hasDefBonus
                    currentDungeonLevel * 4,   // gold
                    currentDungeonLevel * 2,   // experience
                    currentDungeonLevel * 2    // armPow
                );
                // The level is set to the floor after creation. The monster's name is built from
                // the class key, so it does not change with the display language.
                undeadMonster.Level = currentDungeonLevel;
                
                var combatEngine = new CombatEngine(gms);
                // Teammates join this fight, as they do for the scroll's undead.
                var result = await combatEngine.PlayerVsMonster(currentPlayer, undeadMonster, teammates);
                
                // Returning here skips the final key press, because the temple takes over the
                // screen.
                if (result.ShouldReturnToTemple)
                {
                    gms.SetColor("yellow");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.awaken_temple"));
                    await UsurperRemake.Pacing.Wait(2000);
                    await NavigateToLocation(GameLocation.Temple);
                    return;
                }
            }
        }
        else
        {
            gms.SetColor("white");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pray_for_fallen"));
            // Praying is a small good act of 2 points. It happens whenever the player did not type
            // "S".
            AlignmentSystem.Instance.ChangeAlignment(currentPlayer, 2, true, "dungeon.pray_fallen");
            gms.SetColor("green");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.chivalry_increases_slightly"));
        }

        await gms.PressAnyKey();
    }
    
    /// <summary>
    /// Prints one whisper chosen from the player's state and depth, then always grants experience
    /// that grows with the floor.
    /// </summary>
    private async Task EchoingVoicesEncounter()
    {
        gms.SetColor("magenta");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.echoing_voices_header"));
        gms.WriteLine("");
        gms.SetColor("white");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.whispers_echo"));
        gms.WriteLine("");
        
        await UsurperRemake.Pacing.Wait(1500);
        
        // Contextual whispers based on character state
        var player = GetCurrentPlayer();
        string[] whispers;
        // Integer division sets the threshold. With MaxHP 100 it is 33, so HP 32 or less picks the
        // weary whispers. Low health outranks depth.
        if (player.HP < player.MaxHP / 3)
        {
            whispers = new[] {
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_weary_1"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_weary_2"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_weary_3")
            };
        }
        else if (currentDungeonLevel >= 80)
        {
            // These whispers are reached only with HP at or above a third of maximum, on floor 80
            // or deeper.
            whispers = new[] {
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_deep_1"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_deep_2"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_deep_3")
            };
        }
        else
        {
            whispers = new[] {
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_1"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_2"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_3"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_4"),
                UsurperRemake.Systems.Loc.Get("dungeon.whisper_5")
            };
        }
        
        gms.SetColor("dark_gray");
        // The choice within the selected set is uniform.
        var whisper = whispers[dungeonRandom.Next(whispers.Length)];
        gms.WriteLine(whisper);
        gms.WriteLine("");
        
        // Grant some wisdom/hints
        // Linear in depth, unlike the level^1.5 rewards elsewhere: floor 20 gives 1000 XP.
        long hintXP = currentDungeonLevel * 50;
        // This XP is added directly, without TeamHQBonus.ApplyXP, unlike the portal guardian and
        // duelist rewards.
        player.Experience += hintXP;
        gms.SetColor("cyan");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.encounter_wiser", hintXP));

        await gms.PressAnyKey();
    }
    
    /// <summary>
    /// Takes the party to the floor a portal opens on, as the stairs do: the floor left is saved,
    /// the new one restored or laid out, and its arrival (camp state, seal state, first-visit
    /// story) runs. The party stands at the new floor's overview. A portal that leads to the
    /// floor already here leaves the player where they stand.
    /// </summary>
    private async Task ArriveByPortal(Character player, int level)
    {
        // A portal that leads back to the current floor skips the save, the regeneration and the
        // story events.
        if (level == currentDungeonLevel)
            return;
        // The save has to come first. At this point currentFloor and currentDungeonLevel still
        // describe the floor being left.
        SaveFloorState(player);
        // The result supplies the floor, whether it was restored from a save, and whether the
        // player has already rested on it.
        var result = GenerateOrRestoreFloor(player, level);
        // The floor is assigned before the level, as on the stairs.
        currentFloor = result.Floor;
        currentDungeonLevel = level;
        // A restored floor keeps its explored-room count, taken from rooms marked explored. A
        // fresh floor starts at zero.
        roomsExploredThisFloor = result.WasRestored ? currentFloor.Rooms.Count(r => r.IsExplored) : 0;
        hasCampedThisFloor = result.RestedOnThisFloor;
        // The monster-room streak resets and room mode is left, so the party starts at the new
        // floor's overview.
        consecutiveMonsterRooms = 0;
        inRoomMode = false;
        // Story events run last, once every field already describes the new floor.
        await CheckFloorStoryEvents(player, gms);
    }

    private async Task MysteriousPortalEncounter()
    {
        gms.SetColor("blue");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_header"));
        gms.WriteLine("");
        gms.SetColor("white");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_description_1"));
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_description_2"));
        gms.WriteLine("");
        EmitChoices("portal", UsurperRemake.Systems.Loc.Get("dungeon.choice.portal.title"),
            ("E", UsurperRemake.Systems.Loc.Get("dungeon.choice.portal.enter_the_portal"), "event"),
            ("S", UsurperRemake.Systems.Loc.Get("dungeon.choice.portal.study_it_carefully"), "info"));
        
        var choice = await gms.GetInput(UsurperRemake.Systems.Loc.Get("dungeon.portal_choice"));
        var player = GetCurrentPlayer();
        
        // "E" enters and "S" studies. Any other input, including an empty one, walks away.
        if (choice.ToUpper() == "E")
        {
            // 50% teleport deeper, 25% teleport upward, 15% find treasure, 10% conflict
            var teleportRoll = dungeonRandom.Next(100);

            // teleportRoll is 0 to 99. Values 0–49 send the party deeper, 50–74 send it upward,
            // 75–89 give treasure and 90–99 bring the guardian.
            if (teleportRoll < 50)
            {
                // Teleport to a different dungeon level
                var newDepth = dungeonRandom.Next(5, 11); // 5-10 levels
                // The jump is 5 to 10 floors, capped at MaxDungeonLevel. Near the cap the target
                // can equal the current floor. The descent check is then skipped, and
                // ArriveByPortal returns without moving.
                var newFloor = Math.Min(currentDungeonLevel + newDepth, GameConfig.MaxDungeonLevel);

                // Descending into new floor — confirm mental capacity
                bool blocked = newFloor > currentDungeonLevel
                    && !await ConfirmMentalDescent(player, true);

                // If the mental check refuses the descent, the method returns at once: the player
                // stays on this floor and no key press follows.
                if (blocked)
                    return;

                gms.SetColor("cyan");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_whisks_deeper"));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_emerge_floor", newFloor));

                // ArriveByPortal saves the old floor and loads the new one. The lines after it
                // record the new floor on the player, as the current location and as the last
                // dungeon floor.
                await ArriveByPortal(player, newFloor);
                currentDungeonLevel = newFloor;
                if (player != null)
                {
                    player.CurrentLocation = $"Dungeon Floor {currentDungeonLevel}";
                    player.LastDungeonFloor = currentDungeonLevel;
                }

                EndAllWaits();
            }
            else if (teleportRoll < 75)
            {
                // Teleport to a shallower level
                var upDepth = dungeonRandom.Next(3, 8); // 3-7 levels up
                // The rise is 3 to 7 floors, but never above floor 1. No mental check is made
                // going up.
                var newFloor = Math.Max(currentDungeonLevel - upDepth, 1);
                
                gms.SetColor("yellow");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_carries_upward"));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_emerge_floor", newFloor));

                await ArriveByPortal(player, newFloor);
                currentDungeonLevel = newFloor;
                if (player != null)
                {
                    player.CurrentLocation = $"Dungeon Floor {currentDungeonLevel}";
                    player.LastDungeonFloor = currentDungeonLevel;
                }

                EndAllWaits();
            }
            else if (teleportRoll < 90)
            {
                // Found treasure
                gms.SetColor("green");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_treasure_dimension"));
                // On floor 25 the base is 125 * 60 = 7,500, plus Next(750), so 7,500 to 8,249
                // gold.
                long gainedGold = (long)(Math.Pow(currentDungeonLevel, 1.5) * 60) + dungeonRandom.Next(currentDungeonLevel * 30);
                player.Gold += gainedGold;
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_grab_gold", gainedGold));
            }
            else
            {
                // Encounter with portal guardian
                gms.SetColor("red");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_hostile_dimension"));
                await UsurperRemake.Pacing.Wait(1000);
                
                // Create a powerful unique monster
                var boss = Monster.CreateMonster(
                    currentDungeonLevel + 5,
                    "Portal Guardian",
                    currentDungeonLevel * 18,
                    currentDungeonLevel * 5,
                    0,
                    UsurperRemake.Systems.Loc.Get("dungeon.cry.not_be_here"),
                    false,  // isUndead
                    false,  // isEvil
                    UsurperRemake.Systems.Loc.Get("dungeon.gear.void_blade"),  // weapon
                    UsurperRemake.Systems.Loc.Get("dungeon.gear.dimensional_armor"),  // armor
                    true,   // hasMagic
                    false,  // hasDefBonus
                    currentDungeonLevel * 6,
                    currentDungeonLevel * 4,
                    currentDungeonLevel * 3
                );
                // The guardian is five levels above the floor, and a mini-boss.
                boss.Level = currentDungeonLevel + 5;
                // The mini-boss flag is set after creation, along with the level override.
                boss.IsMiniBoss = true;

                var combatEngine = new CombatEngine(gms);
                // Teammates join the fight against the guardian.
                var result = await combatEngine.PlayerVsMonster(player, boss, teammates);
                
                if (result.ShouldReturnToTemple)
                {
                    gms.SetColor("yellow");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.awaken_temple"));
                    await UsurperRemake.Pacing.Wait(2000);
                    await NavigateToLocation(GameLocation.Temple);
                    return;
                }
                
                // A loss that does not send the player to the temple gives no reward and goes
                // straight to the key press.
                if (result.Victory)
                {
                    gms.SetColor("green");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_guardian_crystal"));
                    // On floor 16 the victory gives 64 * 36 = 2,304 gold, and 64 * 45 = 2,880 XP
                    // before ApplyXP adjusts it.
                    long gainedGold = (long)(Math.Pow(currentDungeonLevel, 1.5) * 36);
                    long gainedXP = TeamHQBonus.ApplyXP(player, (long)(Math.Pow(currentDungeonLevel, 1.5) * 45));
                    player.Gold += gainedGold;
                    player.Experience += gainedXP;
                }
            }
        }
        else if (choice.ToUpper() == "S")
        {
            gms.SetColor("cyan");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_study"));
            // Studying is the smallest portal reward: on floor 9, 27 * 8 = 216 XP.
            long studyXP = (long)(Math.Pow(currentDungeonLevel, 1.5) * 8);
            player.Experience += studyXP;
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_learn_magic", studyXP));
        }
        else
        {
            gms.SetColor("gray");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.portal_avoid"));
        }

        await gms.PressAnyKey();
    }
    
    /// <summary>
    /// Each duel stores a win, a loss, a meeting count and a level. These shape the greeting, the
    /// duelist's strength and the rewards, and SaveDuelistProgress stores them after each fight
    /// that does not end in a temple return.
    /// </summary>
    private async Task ChallengingDuelistEncounter()
    {
        var player = GetCurrentPlayer();
        // The record comes back across encounters, so TimesEncountered, PlayerWins and
        // PlayerLosses carry over from earlier meetings.
        var duelist = GetOrCreateRecurringDuelist(player);

        gms.SetColor("yellow");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_header"));
        gms.WriteLine("");
        gms.SetColor("white");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_emerges", duelist.Name));
        gms.WriteLine("");

        // Different dialogue based on relationship
        if (duelist.TimesEncountered == 0)
        {
            // The first meeting gets its own lines. After that the tone follows the record:
            // winning, losing, or even on a tie.
            gms.SetColor("cyan");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_first_1", player.Name));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_first_2", duelist.Name));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_first_3"));
        }
        else if (duelist.PlayerWins > duelist.PlayerLosses)
        {
            gms.SetColor("yellow");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_winning_1", player.Name));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_winning_2", duelist.PlayerWins, duelist.PlayerLosses));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_winning_3"));
        }
        else if (duelist.PlayerLosses > duelist.PlayerWins)
        {
            gms.SetColor("red");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_losing_1", player.Name));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_losing_2", duelist.PlayerLosses));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_losing_3"));
        }
        else
        {
            gms.SetColor("magenta");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_even_1", player.Name));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_even_2", duelist.PlayerWins));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_even_3"));
        }
        
        // The record summary is shown only once the player has met the duelist before.
        if (duelist.TimesEncountered > 0)
        {
            gms.WriteLine("");
            gms.SetColor("gray");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_record", duelist.TimesEncountered, duelist.PlayerWins, duelist.PlayerLosses));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_strength", duelist.Name, duelist.Level));
        }
        
        gms.WriteLine("");
        EmitChoices("duelist", UsurperRemake.Systems.Loc.Get("dungeon.choice.duelist.title"),
            ("A", UsurperRemake.Systems.Loc.Get("dungeon.choice.duelist.accept_challenge"), "danger"),
            ("D", UsurperRemake.Systems.Loc.Get("dungeon.choice.duelist.decline"), "info"));
        
        var choice = await gms.GetInput(UsurperRemake.Systems.Loc.Get("dungeon.duelist_choice"));
        
        // Only "A", "D" and "I" are handled. "I" is accepted even though it is not among the
        // emitted choices, and any other input walks away.
        if (choice.ToUpper() == "A")
        {
            gms.SetColor("cyan");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_accept", duelist.Name));
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_steel_clashes"));
            await UsurperRemake.Pacing.Wait(1500);
            
            // Create the NPC duelist as a monster
            int duelistLevel = Math.Max(player.Level, duelist.Level);
            // The scale starts at 0.8 and rises 0.05 per past meeting, reaching the 1.2 cap at the
            // eighth meeting. After 3 meetings it is 0.95, so a player with MaxHP 200 faces a
            // duelist with 190 HP.
            var strScale = 0.8f + duelist.TimesEncountered * 0.05f; // grows with familiarity
            strScale = Math.Min(strScale, 1.2f);
            
            // The duelist's stats mirror the player's, scaled. The experience-position value uses
            // a fixed 0.8 of Wisdom, not the scale.
            var duelistMonster = Monster.CreateMonster(
                duelistLevel,
                duelist.Name,
                (long)(player.MaxHP * strScale),
                (long)(player.Strength * strScale),
                0,
                duelist.GetBattleCry(),
                false,  // isUndead
                false,  // isEvil
                ShownDuelistWeapon(duelist.Weapon),
                UsurperRemake.Systems.Loc.Get("dungeon.gear.duelist_garb"),
                false,  // hasMagic
                false,  // hasDefBonus
                (long)(player.Dexterity * strScale),
                (long)(player.Wisdom * 0.8),
                0
            );
            // The level is set after creation. IsProperName and CanSpeak make the duelist appear
            // as a named, talking opponent.
            duelistMonster.Level = duelistLevel;
            duelistMonster.IsProperName = true;
            duelistMonster.CanSpeak = true;
            
            var combatEngine = new CombatEngine(gms);
            // No teammates are passed, so the formal duel is fought alone.
            var combatResult = await combatEngine.PlayerVsMonster(player, duelistMonster);
            
            if (combatResult.ShouldReturnToTemple)
            {
                gms.SetColor("yellow");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.awaken_temple"));
                await UsurperRemake.Pacing.Wait(2000);
                await NavigateToLocation(GameLocation.Temple);
                return;
            }
            
            // Update duelist record
            duelist.TimesEncountered++;
            // Both updates happen before the outcome branches. The duelist's level rises to match
            // the player's and never falls. The meeting just fought already counts toward
            // rewardTier.
            duelist.Level = Math.Max(duelist.Level, player.Level);
            
            if (combatResult.Victory)
            {
                duelist.PlayerWins++;
                gms.SetColor("green");
                
                // Wins 1 and 3 have their own lines, as does any count of 5 or more. Wins 2 and 4
                // use the default lines.
                if (duelist.PlayerWins == 1)
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win1_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win1_2"));
                }
                else if (duelist.PlayerWins == 3)
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win3_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win3_2", player.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win3_3"));
                }
                else if (duelist.PlayerWins >= 5)
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win5_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win5_2"));
                }
                else
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win_default_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_win_default_2"));
                }
                
                // Integer division gives tier 1 for meetings 1–2, tier 2 for meetings 3–5 and tier
                // 3 for meetings 6–8. On floor 16 at tier 2 that is 64 * 24 * 2 = 3,072 gold, and
                // 64 * 15 * 2 = 1,920 XP before ApplyXP.
                int rewardTier = 1 + duelist.TimesEncountered / 3;
                long gainedGold = (long)(Math.Pow(currentDungeonLevel, 1.5) * 24 * rewardTier);
                long gainedXP = UsurperRemake.Systems.TeamHQBonus.ApplyXP(player, (long)(Math.Pow(currentDungeonLevel, 1.5) * 15 * (1 + rewardTier * 0.5)));
                player.Gold += gainedGold;
                player.Experience += gainedXP;
                
                // Honorable victory
                AlignmentSystem.Instance.ChangeAlignment(player, 5, true, "dungeon.duelist_victory");
                
                // The reward line shows the XP after ApplyXP, which is the amount actually added.
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_rewards", gainedGold, gainedXP));
            }
            else if (player.IsAlive)
            {
                // A loss counts only if the player survived. A non-victory that leaves the player
                // dead, without a temple return, changes neither count.
                duelist.PlayerLosses++;
                gms.SetColor("yellow");
                
                // The first loss and any count of 3 or more have their own lines. The second loss
                // uses the default lines.
                if (duelist.PlayerLosses == 1)
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_loss1_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_loss1_2"));
                }
                else if (duelist.PlayerLosses >= 3)
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_loss3_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_loss3_2"));
                }
                else
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_loss_default_1", duelist.Name));
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_loss_default_2"));
                }
            }
            
            // Save the updated duelist record
            SaveDuelistProgress(player, duelist);
        }
        else if (choice.ToUpper() == "D")
        {
            gms.SetColor("white");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_decline"));
            
            // Whether the duelist has been met before decides the reply. Either way, declining is
            // a small good act of 1 point.
            if (duelist.TimesEncountered > 0)
            {
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_decline_known_1", duelist.Name));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_decline_known_2"));
            }
            else
            {
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_decline_new_1", duelist.Name));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_decline_new_2"));
            }
            
            AlignmentSystem.Instance.ChangeAlignment(player, 1, true, "dungeon.duelist_decline");
        }
        else if (choice.ToUpper() == "I")
        {
            gms.SetColor("red");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_insult"));
            
            // The reply that knows the player needs both a past meeting and at least one player
            // win.
            if (duelist.TimesEncountered > 0 && duelist.PlayerWins > 0)
            {
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_insult_known_1", duelist.Name));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_insult_known_2"));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_insult_known_3"));
            }
            else
            {
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_insult_new_1", duelist.Name));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_insult_new_2"));
            }
            
            await UsurperRemake.Pacing.Wait(1000);
            
            // This is an evil act
            AlignmentSystem.Instance.ChangeAlignment(player, 3, false, "dungeon.duelist_insult");
            
            // Force combat with bonus to difficulty
            duelist.WasInsulted = true;
            // The enraged duelist is always above the player. For a level 20 player after 4
            // meetings, this gives 20 + 3 + 2 = 25. Its HP and Strength are 1.3 times the
            // player's, not scaled by familiarity.
            int enragedLevel = player.Level + 3 + (duelist.TimesEncountered / 2);
            
            var enragedMonster = Monster.CreateMonster(
                enragedLevel,
                UsurperRemake.Systems.MonsterNames.FromKey("dungeon.duelist_enraged_name", duelist.Name),
                (long)(player.MaxHP * 1.3),
                (long)(player.Strength * 1.3),
                0,
                UsurperRemake.Systems.Loc.Get("dungeon.cry.die_enraged"),
                false,  // isUndead
                false,  // isEvil
                ShownDuelistWeapon(duelist.Weapon),
                UsurperRemake.Systems.Loc.Get("dungeon.gear.duelist_garb"),
                false,  // hasMagic
                false,  // hasDefBonus
                player.Dexterity,
                player.Wisdom,
                0
            );
            enragedMonster.Level = enragedLevel;
            enragedMonster.IsProperName = true;
            enragedMonster.CanSpeak = true;
            
            var combatEngine = new CombatEngine(gms);
            // Unlike the formal duel, the insult fight lets teammates join.
            var combatResult = await combatEngine.PlayerVsMonster(player, enragedMonster, teammates);
            
            if (combatResult.ShouldReturnToTemple)
            {
                gms.SetColor("yellow");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.awaken_temple"));
                await UsurperRemake.Pacing.Wait(2000);
                await NavigateToLocation(GameLocation.Temple);
                return;
            }
            
            // Update record regardless of outcome
            duelist.TimesEncountered++;
            // Meetings are counted before the outcome. A win also marks the duelist as dead in the
            // saved record.
            if (combatResult.Victory)
            {
                duelist.PlayerWins++;
                gms.SetColor("yellow");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_slain", duelist.Name));
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_spirit_haunts"));
                
                // Evil victory
                AlignmentSystem.Instance.ChangeAlignment(player, 5, false, "dungeon.duelist_slain");

                // Mark as permanently dead for this character
                duelist.IsDead = true;
            }
            else if (player.IsAlive)
            {
                // As in the formal duel, a loss counts only if the player is still alive.
                duelist.PlayerLosses++;
            }
            
            // Save the updated duelist record
            SaveDuelistProgress(player, duelist);
        }
        else
        {
            // Walking away changes nothing in the record and saves nothing. A duelist met before
            // adds a coward remark.
            gms.SetColor("gray");
            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_walk_away", duelist.Name));
            if (duelist.TimesEncountered > 0)
            {
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.duelist_coward"));
            }
        }

        // Every path that does not return early ends here, waiting for a key.
        await gms.PressAnyKey();
    }
}
