/*
 * Runs the dungeon's random room encounters: a treasure chest, a band of strangers, a harassed
 * woman and a wounded man, each of which prints localized text, reads a choice through gms and
 * then changes the current player's gold, HP, poison or alignment or starts a fight through
 * CombatEngine. Every path that ends in a defeat needing the temple moves the player there and
 * returns early, so the closing PressAnyKey is skipped. It also keeps a per-player recurring
 * duelist in the shared _playerDuelists map, keyed by character ID or, failing that, name.
 * GetOrCreateRecurringDuelist and SaveDuelistProgress update that map during play, while the
 * static GetRecurringDuelist and RestoreRecurringDuelist copy entries out for saving and back in
 * on load.
 */
using UsurperRemake;
using UsurperRemake.Systems;
using UsurperRemake.BBS;
using UsurperRemake.Utils;
using System.Collections.Concurrent;
using System.Threading.Channels;

namespace UsurperRemake.Locations;

public partial class DungeonLocation
{
    // ==================================================================================
    //                          RANDOM ENCOUNTERS
    // ==================================================================================

    /// <summary>Get or create a recurring duelist for this player</summary>
    private RecurringDuelist GetOrCreateRecurringDuelist(Character player)
    {
        // The same key rule (ID, else Name) is used in SaveDuelistProgress, so both methods read
        // and write the same entry for a given player.
        string playerId = player.ID ?? player.Name;

        // A living duelist is reused with its stored record. A dead one falls through and is
        // replaced by a fresh duelist, so a player never gets a dead duelist from this method.
        if (_playerDuelists.TryGetValue(playerId, out var existing) && !existing.IsDead)
        {
            return existing;
        }

        // New duelist names and weapon keys (translated at display)
        var namedDuelists = new[] {
            ("Sir Varen the Unyielding", "dungeon.duelist_weapon_longsword"),
            ("Lady Seraphina Dawnblade", "dungeon.duelist_weapon_rapier"),
            ("Grimjaw the Ironclad", "dungeon.duelist_weapon_war_axe"),
            ("The Masked Challenger", "dungeon.duelist_weapon_shadow_blade"),
            ("Kira Shadowstep", "dungeon.duelist_weapon_twin_daggers"),
            ("Marcus Steelwind", "dungeon.duelist_weapon_greatsword"),
            ("Yuki the Swift", "dungeon.duelist_weapon_katana"),
            ("Bartholomew the Bold", "dungeon.duelist_weapon_mace")
        };

        // Picks one of the eight pairs uniformly. The second item is a language key, not display
        // text; ShownDuelistWeapon translates it when shown.
        var chosen = namedDuelists[dungeonRandom.Next(namedDuelists.Length)];
        // A new duelist starts two levels below the player but never below 1, e.g. player level 10
        // gives 8 and player level 2 gives 1. Encounter counters start at their defaults.
        var duelist = new RecurringDuelist
        {
            Name = chosen.Item1,
            Weapon = chosen.Item2,
            Level = Math.Max(1, player.Level - 2)
        };

        // Cap to prevent save bloat from abandoned characters accumulating over years
        if (_playerDuelists.Count >= MaxPlayerDuelists)
        {
            // When the map is at MaxPlayerDuelists, one entry (the first key the enumeration
            // yields) is removed before the new one goes in, so the count does not grow past the
            // cap through this path.
            var oldestKey = _playerDuelists.Keys.First();
            _playerDuelists.Remove(oldestKey);
        }

        // The indexer overwrites any entry already stored under this key, which is how a dead
        // duelist's record is replaced.
        _playerDuelists[playerId] = duelist;
        return duelist;
    }

    // A duelist's weapon is stored as a language key; translate it for display.
    internal static string ShownDuelistWeapon(string weapon) =>
        !string.IsNullOrEmpty(weapon) && Loc.Has(weapon) ? Loc.Get(weapon) : weapon;

    /// <summary>Save duelist progress after a fight</summary>
    private void SaveDuelistProgress(Character player, RecurringDuelist duelist)
    {
        string playerId = player.ID ?? player.Name;
        // Writes the duelist back under the player's key with the indexer. Unlike creation, this
        // makes no cap check, since the key normally exists already.
        _playerDuelists[playerId] = duelist;
    }

    /// <summary>
    /// Serialize recurring duelist for save file.
    /// </summary>
    public static (string name, string weapon, int level, int timesEncountered, 
        int playerWins, int playerLosses, bool wasInsulted, bool isDead)? GetRecurringDuelist(string playerId)
    {
        // Dead duelists are returned too, with isDead set, so their state survives a save. A
        // player with no entry gets null rather than a default tuple.
        if (_playerDuelists.TryGetValue(playerId, out var d))
            return (d.Name, d.Weapon, d.Level, d.TimesEncountered, d.PlayerWins, d.PlayerLosses, d.WasInsulted, d.IsDead);
        return null;
    }

    /// <summary>
    /// Restore recurring duelist from save file.
    /// </summary>
    public static void RestoreRecurringDuelist(string playerId, string name, string weapon, int level,
        int timesEncountered, int playerWins, int playerLosses, bool wasInsulted, bool isDead)
    {
        // Overwrites any entry for playerId with all eight saved fields. No cap check is made
        // here, and no check that the values are in range.
        _playerDuelists[playerId] = new RecurringDuelist
        {
            Name = name,
            Weapon = weapon,
            Level = level,
            TimesEncountered = timesEncountered,
            PlayerWins = playerWins,
            PlayerLosses = playerLosses,
            WasInsulted = wasInsulted,
            IsDead = isDead
        };
    }


    /// <summary>
    /// Shows a chest, optionally lets the player search it once, then resolves the chest from a 0
    /// to 9 roll. Values 0 to 6 give treasure (7 in 10), 7 and 8 give a trap (2 in 10), and 9 gives
    /// a Mimic fight (1 in 10).
    /// </summary>
    private async Task TreasureChestEncounter()
    {
        gms.SetColor("yellow");
        gms.WriteLine(Loc.Get("dungeon.treasure_chest_header"));
        gms.WriteLine("");

        gms.WriteLine(Loc.Get("dungeon.treasure_chest_discover"), "cyan");
        gms.WriteLine("");

        var currentPlayer = GetCurrentPlayer();

        // chestRoll initialized here; search sub-loop below may modify it via SearchChestForTraps
        int chestRoll = dungeonRandom.Next(10);
        // Keeps the search offer to a single use. Once set, the prompt only lists Open and Leave.
        bool alreadySearched = false;

        string choice;
        // Outer loop: allows player to open after searching the chest (traps revealed)
        while (true)
        {
            // The menu sent through EmitChoices and the keys accepted by GetValidChoice must
            // match. Both drop "S" after a search.
            if (alreadySearched)
            {
                EmitChoices("treasure_chest", Loc.Get("dungeon.choice.treasure_chest.title"),
                    ("O", Loc.Get("dungeon.choice.treasure_chest.open"), "treasure"),
                    ("L", Loc.Get("dungeon.choice.treasure_chest.leave_it"), "info"));
            }
            else
            {
                EmitChoices("treasure_chest", Loc.Get("dungeon.choice.treasure_chest.title"),
                    ("O", Loc.Get("dungeon.choice.treasure_chest.open"), "treasure"),
                    ("S", Loc.Get("dungeon.choice.treasure_chest.search_for_traps"), "info"),
                    ("L", Loc.Get("dungeon.choice.treasure_chest.leave_it"), "info"));
            }
            // Leave ("L") is the default in both menus.
            choice = await gms.GetValidChoice(
                Loc.Get(alreadySearched ? "dungeon.treasure_chest_choice_searched" : "dungeon.treasure_chest_choice"),
                alreadySearched ? new[] { "O", "L" } : new[] { "O", "S", "L" },
                "L");

            // Only a search loops back. Open or Leave ends the loop with choice holding that key.
            if (choice != "S")
                break;

            // Player searched — reveal trap status and loop to ask again
            alreadySearched = true;
            // The roll is replaced by whatever SearchChestForTraps returns, so the branch chosen
            // below uses the roll after the search.
            chestRoll = SearchChestForTraps(currentPlayer, chestRoll);
        }
        
        // The room event is spent before the outcome and whatever the choice, so leaving the chest
        // also uses up the event.
        SpendRoomEvent();
        
        if (choice == "O")
        {
            // Track chest opening for Ranger ability!
            currentPlayer.Statistics.RecordChestOpened();
            
            // The outcome depends only on chestRoll; the player gets no further roll here.
            if (chestRoll < 7)
            {
                // Good treasure
                long gold = currentDungeonLevel * 150 + dungeonRandom.Next(currentDungeonLevel * 100);
                // Example at dungeon level 4: gold is 600 plus 0 to 399, so 600 to 999. Experience
                // is 4^1.5 = 8, times 20 = 160, plus 0 to 19, so 160 to 179.
                long exp = (long)(Math.Pow(currentDungeonLevel, 1.5) * 20) + dungeonRandom.Next(currentDungeonLevel * 5);

                gms.SetColor("green");
                gms.WriteLine(Loc.Get("dungeon.chest_opens_treasure"));

                // AwardDungeonReward is handed the full totals and returns this player's portion.
                // With a party the full and own amounts are both printed; alone only the totals
                // are printed.
                var (expShare, goldShare) = AwardDungeonReward(exp, gold, "dungeon.reward_src_treasure_chest");

                if (teammates.Count > 0)
                {
                    gms.WriteLine(Loc.Get("dungeon.chest_party_finds", gold, exp));
                    gms.WriteLine(Loc.Get("dungeon.chest_your_share", $"{goldShare:N0}", $"{expShare:N0}"));
                    // Other party members are told through a per-language callback, so each reads
                    // the message in their own language.
                    BroadcastDungeonEvent(lang => $"{AnsiColors.BrightYellow}  {Loc.GetIn(lang, "dungeon.bc_chest_opened")}{AnsiColors.Reset}");
                }
                else
                {
                    gms.WriteLine(Loc.Get("dungeon.chest_find_gold", gold));
                    gms.WriteLine(Loc.Get("dungeon.chest_gain_exp", exp));
                }

                // 8% chance to find crafting material alongside treasure
                var floorMaterials = GameConfig.GetMaterialsForFloor(currentDungeonLevel);
                // The 8% material roll is made only when the floor has at least one material, so
                // an empty list never reaches the index pick below.
                if (floorMaterials.Count > 0 && dungeonRandom.NextDouble() < 0.08)
                {
                    var found = floorMaterials[dungeonRandom.Next(floorMaterials.Count)];
                    currentPlayer.AddMaterial(found.Id);
                    gms.WriteLine("");
                    gms.SetColor(found.Color);
                    gms.WriteLine(Loc.Get("dungeon.chest_discover_material", found.LocName));
                    gms.SetColor("gray");
                    // Each description row is printed in gray after the material name, which is
                    // shown in the material's own color.
                    foreach (var row in found.QuotedDescriptionRows(""))
                        gms.WriteLine(row);
                }
            }
            else if (chestRoll < 9)
            {
                // Trap
                gms.SetColor("red");
                gms.WriteLine(Loc.Get("dungeon.chest_trap"));
                BroadcastDungeonEvent(lang => $"{AnsiColors.BrightRed}  {Loc.GetIn(lang, "dungeon.bc_chest_trapped")}{AnsiColors.Reset}");
                // A successful evade skips all three trap effects. The agility value is shown in
                // the success message.
                if (TryEvadeTrap(currentPlayer))
                {
                    gms.SetColor("green");
                    gms.WriteLine(Loc.Get("dungeon.chest_leap_back"));
                    gms.WriteLine(Loc.Get("dungeon.chest_reflexes_saved", currentPlayer.Agility));
                }
                else
                {
                    gms.WriteLine(Loc.Get("dungeon.chest_no_react"), "yellow");
                    // Picks one of three effects with equal chance.
                    int trapEffect = dungeonRandom.Next(3);
                    switch (trapEffect)
                    {
                        case 0: // Poison gas — CON + toad resistance buff reduce damage/poison
                            // Base damage is 5 per dungeon level, e.g. 50 on level 10, before
                            // ApplyTrapResistBuff adjusts it.
                            int poisonDmg = ApplyTrapResistBuff(currentPlayer, currentDungeonLevel * 5);
                            // HP is floored at 1, so this trap can wound but never kill.
                            currentPlayer.HP = Math.Max(1, currentPlayer.HP - poisonDmg);
                            gms.WriteLine(Loc.Get("dungeon.chest_poison_gas", poisonDmg));
                            if (currentPlayer.TryResistPoison())
                            {
                                gms.WriteLine(Loc.Get("dungeon.toad_resist_poison"), "bright_green");
                            }
                            else
                            {
                                // Math.Max keeps any stronger or longer poison already on the
                                // player. Duration is 5 plus one turn per five levels, e.g. level
                                // 12 gives 5 + 2 = 7 turns.
                                currentPlayer.Poison = Math.Max(currentPlayer.Poison, 1);
                                // Level division is integer, so levels 0 to 4 add nothing.
                                currentPlayer.PoisonTurns = Math.Max(currentPlayer.PoisonTurns, 5 + currentDungeonLevel / 5);
                                gms.WriteLine(Loc.Get("dungeon.chest_poisoned"), "magenta");
                            }
                            break;
                        case 1: // Spike — CON + toad resistance buff reduce damage
                            // Spikes hit harder than gas, 8 per level as base, and are also
                            // floored at 1 HP.
                            int spikeDmg = ApplyTrapResistBuff(currentPlayer, currentDungeonLevel * 8);
                            currentPlayer.HP = Math.Max(1, currentPlayer.HP - spikeDmg);
                            gms.WriteLine(Loc.Get("dungeon.chest_spikes", spikeDmg));
                            break;
                        case 2: // Acid splash
                            // Integer division removes a tenth of carried gold, rounded down, e.g.
                            // 99 gold loses 9. A player with under 10 gold loses nothing.
                            long goldLost = currentPlayer.Gold / 10;
                            currentPlayer.Gold -= goldLost;
                            gms.WriteLine(Loc.Get("dungeon.chest_acid", goldLost));
                            break;
                    }
                }
            }
            else
            {
                // Mimic encounter!
                gms.SetColor("bright_red");
                gms.WriteLine(Loc.Get("dungeon.chest_mimic"));
                BroadcastDungeonEvent(lang => $"{AnsiColors.BrightRed}  {Loc.GetIn(lang, "dungeon.bc_chest_mimic")}{AnsiColors.Reset}");
                // The pause lets the mimic reveal be read before combat starts.
                await Pacing.Wait(1500);

                // Mimic is a miniboss with treasure-scaled stats
                int treasureLevel = currentDungeonLevel;
                // Every stat scales from the dungeon level and is then multiplied by 1.5. For
                // level 10, hp is 500 + 10^1.2 × 15 ≈ 737.7, truncated to 737, then × 1.5 =
                // 1105.5, truncated to 1105.
                var mimic = Monster.CreateMonster(
                    level: treasureLevel,
                    name: "Mimic",
                    hp: (long)((long)(50L * treasureLevel + Math.Pow(treasureLevel, 1.2) * 15) * 1.5f),
                    strength: (long)((2 * treasureLevel + Math.Pow(treasureLevel, 1.05) * 1.5) * 1.5),
                    defence: (long)((1 * treasureLevel + Math.Pow(treasureLevel, 1.02) * 0.5) * 1.5),
                    sayings: Loc.Get("dungeon.cry.fooled_you"),
                    isUndead: false,
                    isEvil: false,
                    weaponName: Loc.Get("dungeon.gear.teeth"),
                    armorName: Loc.Get("dungeon.gear.wooden_shell"),
                    hasMagic: false,
                    hasDefBonus: false,
                    gold: (long)((1 * treasureLevel + Math.Pow(treasureLevel, 1.02) * 0.5) * 1.5),
                    experience: (long)((0.5 * treasureLevel + Math.Pow(treasureLevel, 1.02) * 0.3) * 1.5 * 0.7f),
                    armPow: (long)((1.5 * treasureLevel + Math.Pow(treasureLevel, 1.05) * 1) * 1.5)
                );
                
                // Level is set again after creation so the fight uses the dungeon level.
                mimic.IsMiniBoss = true;
                mimic.Level = treasureLevel;
                
                var combat = new CombatEngine(gms);
                var result = await combat.PlayerVsMonster(currentPlayer, mimic, teammates);
                // A defeat that needs the temple moves the player there and returns at once,
                // skipping the key prompt at the end.
                if (result.ShouldReturnToTemple)
                {
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
                    await Pacing.Wait(2000);
                    await NavigateToLocation(GameLocation.Temple);
                    return;
                }
            }
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.chest_leave_alone"), "gray");
        }

        await gms.PressAnyKey();
    }

    /// <summary>
    /// Picks one of four groups, shows their flavor text and lets the player fight, pay or escape.
    /// Each group differs only in text and member names.
    /// </summary>
    private async Task StrangersEncounter()
    {
        gms.SetColor("red");
        gms.WriteLine(Loc.Get("dungeon.strangers_header"));
        gms.WriteLine("");

        var currentPlayer = GetCurrentPlayer();
        // Group types that match Pascal USER.PAS encounter types (0-3 from random(10))
        int eventRoll = dungeonRandom.Next(4);
        // groupName holds display text for messages. groupKey keeps the key so an English name can
        // be built for the bribe-failure leader.
        string groupName;
        string groupKey;
        string[] memberTypes;

        switch (eventRoll)
        {
            case 0: // Orcs
                groupName = Loc.Get("dungeon.strangers_orcs");
                groupKey = "dungeon.strangers_orcs";
                memberTypes = new[] { "Orc", "Half-Orc", "Orc Raider" };
                gms.WriteLine(Loc.Get("dungeon.strangers_orcs_desc"), "gray");
                gms.WriteLine(Loc.Get("dungeon.strangers_orcs_arms"), "gray");
                break;
            case 1: // Trolls
                groupName = Loc.Get("dungeon.strangers_trolls");
                groupKey = "dungeon.strangers_trolls";
                memberTypes = new[] { "Troll", "Half-Troll", "Lumber-Troll" };
                gms.WriteLine(Loc.Get("dungeon.strangers_trolls_desc"), "green");
                gms.WriteLine(Loc.Get("dungeon.strangers_trolls_arms"), "gray");
                break;
            case 2: // Rogues
                groupName = Loc.Get("dungeon.strangers_rogues");
                groupKey = "dungeon.strangers_rogues";
                memberTypes = new[] { "Rogue", "Thief", "Pirate" };
                gms.WriteLine(Loc.Get("dungeon.strangers_rogues_desc"), "cyan");
                gms.WriteLine(Loc.Get("dungeon.strangers_rogues_arms"), "gray");
                break;
            default: // Dwarves
                groupName = Loc.Get("dungeon.strangers_dwarves");
                groupKey = "dungeon.strangers_dwarves";
                memberTypes = new[] { "Dwarf", "Dwarf Warrior", "Dwarf Scout" };
                gms.WriteLine(Loc.Get("dungeon.strangers_dwarves_desc"), "yellow");
                gms.WriteLine(Loc.Get("dungeon.strangers_dwarves_arms"), "gray");
                break;
        }

        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.strangers_demand_gold"), "white");
        gms.WriteLine("");

        // Escape ("E") is the default. The ToUpper comparisons below make the checks
        // case-insensitive.
        var choice = await gms.GetValidChoice(
            Loc.Get("dungeon.strangers_choice"),
            new[] { "F", "P", "E" },
            "E");

        if (choice.ToUpper() == "F")
        {
            gms.WriteLine(Loc.Get("dungeon.strangers_draw_weapon"), "yellow");
            await Pacing.Wait(1500);
            
            // Create group of monsters (3-5 members)
            int groupSize = dungeonRandom.Next(3, 6);
            var groupMonsters = new List<Monster>();
            
            for (int i = 0; i < groupSize; i++)
            {
                string memberType = memberTypes[dungeonRandom.Next(memberTypes.Length)];
                // Only the first member gets the Leader suffix, double HP (8 instead of 4 per
                // level) and miniboss status.
                if (i == 0) memberType += " Leader"; // Leader is tougher
                
                Monster member = Monster.CreateMonster(
                    level: currentDungeonLevel,
                    name: memberType,
                    hp: currentDungeonLevel * (i == 0 ? 8 : 4),
                    strength: currentDungeonLevel * 2,
                    defence: 0,
                    sayings: Loc.Get("dungeon.phrase_default_2"),
                    isUndead: false,
                    isEvil: false,
                    weaponName: Loc.Get("item.slot.weapon"),
                    armorName: Loc.Get("item.slot.armor"),
                    hasMagic: false,
                    hasDefBonus: false,
                    gold: currentDungeonLevel * 2,
                    experience: currentDungeonLevel,
                    armPow: currentDungeonLevel * 2
                );
                member.Level = currentDungeonLevel;
                if (i == 0) member.IsMiniBoss = true; // Leader is a miniboss
                groupMonsters.Add(member);
            }
            
            var combat = new CombatEngine(gms);
            var result = await combat.PlayerVsMonsters(currentPlayer, groupMonsters, teammates);
            // Grouped players who fell in the fight are dropped before the temple check, so this
            // runs on both outcomes.
            DropFallenGroupedPlayers();
            if (result.ShouldReturnToTemple)
            {
                gms.SetColor("yellow");
                gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
                await Pacing.Wait(2000);
                await NavigateToLocation(GameLocation.Temple);
                return;
            }
        }
        else if (choice.ToUpper() == "P")
        {
            // Original Pascal: bribe for Orcs/Dwarves/Trolls/Rogues: Gold≥Level*500.
            long bribeAmount = currentDungeonLevel * 500 + dungeonRandom.Next(1000);
            // A player who cannot pay keeps all gold but must fight.
            if (currentPlayer.Gold >= bribeAmount)
            {
                currentPlayer.Gold -= bribeAmount;
                gms.WriteLine(Loc.Get("dungeon.strangers_pay_bribe", bribeAmount), "yellow");
                gms.WriteLine(Loc.Get("dungeon.strangers_leave_peace", groupName), "gray");
            }
            else
            {
                gms.WriteLine(Loc.Get("ui.not_enough_gold"), "red");
                gms.WriteLine(Loc.Get("dungeon.strangers_attack_anyway"), "red");
                await Pacing.Wait(1500);
                
                // Fight the group
                Monster leader = Monster.CreateMonster(
                    level: currentDungeonLevel,
                    name: Loc.GetIn("en", groupKey).Substring(0, 1).ToUpper() + Loc.GetIn("en", groupKey).Substring(1) + " Leader",
                    hp: currentDungeonLevel * 10,
                    strength: currentDungeonLevel * 3,
                    defence: 0,
                    sayings: Loc.Get("dungeon.cry.no_gold_death"),
                    isUndead: false,
                    isEvil: false,
                    weaponName: Loc.Get("item.slot.weapon"),
                    armorName: Loc.Get("item.slot.armor"),
                    hasMagic: false,
                    hasDefBonus: false,
                    gold: currentDungeonLevel * 3,
                    experience: currentDungeonLevel * 2,
                    armPow: currentDungeonLevel * 2
                );
                
                var combat = new CombatEngine(gms);
                var result = await combat.PlayerVsMonster(currentPlayer, leader, teammates);
                if (result.ShouldReturnToTemple)
                {
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
                    await Pacing.Wait(2000);
                    await NavigateToLocation(GameLocation.Temple);
                    return;
                }
            }
        }
        else
        {
            // Escape works 60% of the time. On failure a fifth of carried gold is taken, rounded
            // down, e.g. 99 gold loses 19.
            if (dungeonRandom.NextDouble() < 0.6)
            {
                gms.WriteLine(Loc.Get("dungeon.strangers_escape_success"), "green");
            }
            else
            {
                gms.WriteLine(Loc.Get("dungeon.strangers_escape_fail"), "red");
                long goldStolen = currentPlayer.Gold / 5;
                currentPlayer.Gold -= goldStolen;
                gms.WriteLine(Loc.Get("dungeon.strangers_steal_gold", goldStolen), "red");
            }
        }

        await gms.PressAnyKey();
    }

    /// <summary>
    /// Lets the player defend, ignore or join an attack on a woman. Helping means a fight with a
    /// reward if the player lives; joining gives gold and a darkness shift without any fight.
    /// </summary>
    private async Task HarassedWomanEncounter()
    {
        gms.SetColor("magenta");
        // Screen reader mode swaps in a header text meant for that mode.
        gms.WriteLine(GameConfig.ScreenReaderMode ? Loc.Get("dungeon.damsel_header_sr") : Loc.Get("dungeon.damsel_header_visual"));
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.damsel_screams"), "white");
        gms.WriteLine(Loc.Get("dungeon.damsel_harassed"), "gray");
        gms.WriteLine("");

        // Ignore ("I") is the default.
        var choice = await gms.GetValidChoice(
            Loc.Get("dungeon.damsel_choice"),
            new[] { "H", "I", "J" },
            "I");

        var currentPlayer = GetCurrentPlayer();

        if (choice.ToUpper() == "H")
        {
            // Help the woman - original Pascal: fight ruffians in NPCBATTLE_DS mode
            gms.WriteLine(Loc.Get("dungeon.damsel_rush_defense"), "green");
            gms.WriteLine(Loc.Get("dungeon.damsel_unhand_her"), "yellow");
            await Pacing.Wait(1500);

            // Next(2, 4) gives 2 or 3 ruffians. The first is a leader with double HP (6 instead of
            // 3 per level) but, unlike the strangers' leader, is not marked as a miniboss.
            int ruffianCount = dungeonRandom.Next(2, 4); // 2-3 ruffians attacking
            var ruffians = new List<Monster>();

            for (int i = 0; i < ruffianCount; i++)
            {
                string ruffianName = i == 0 ? "Ruffian Leader" : "Ruffian";
                Monster ruffian = Monster.CreateMonster(
                    level: currentDungeonLevel,
                    name: ruffianName,
                    hp: currentDungeonLevel * (i == 0 ? 6 : 3),
                    strength: currentDungeonLevel * 2,
                    defence: 0,
                    sayings: Loc.Get("dungeon.cry.mind_business"),
                    isUndead: false,
                    isEvil: false,
                    weaponName: Loc.Get("dungeon.gear.knife"),
                    armorName: Loc.Get("dungeon.gear.rags"),
                    hasMagic: false,
                    hasDefBonus: false,
                    gold: currentDungeonLevel * 2,
                    experience: currentDungeonLevel,
                    armPow: currentDungeonLevel
                );
                ruffian.Level = currentDungeonLevel;
                ruffians.Add(ruffian);
            }

            var combat = new CombatEngine(gms);
            var result = await combat.PlayerVsMonsters(currentPlayer, ruffians, teammates);
            // Fallen grouped players are dropped before the temple check, as in the strangers
            // fight.
            DropFallenGroupedPlayers();
            if (result.ShouldReturnToTemple)
            {
                gms.SetColor("yellow");
                gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
                await Pacing.Wait(2000);
                await NavigateToLocation(GameLocation.Temple);
                return;
            }

            // The reward needs the player alive after combat. A lost fight that did not send the
            // player to the temple gets nothing.
            if (currentPlayer.HP > 0)
            {
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.damsel_thanks"), "cyan");
                // Gold is 300 per dungeon level plus 0 to 499. Chivalry is 30 to 79, passed to
                // ChangeAlignment with true, as in the other good-deed branches.
                long reward = currentDungeonLevel * 300 + dungeonRandom.Next(500);
                int chivalry = dungeonRandom.Next(50) + 30;
                gms.WriteLine(Loc.Get("dungeon.damsel_reward", reward), "yellow");
                gms.WriteLine(Loc.Get("dungeon.chivalry_increase", chivalry), "white");
                currentPlayer.Gold += reward;
                AlignmentSystem.Instance.ChangeAlignment(currentPlayer, chivalry, true, "dungeon.damsel_rescue");
            }
        }
        else if (choice.ToUpper() == "J")
        {
            // Join the assault - original Pascal: player becomes a ruffian (permanent alignment shift).
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.damsel_join_ruffians"));
            gms.WriteLine(Loc.Get("dungeon.damsel_shameful"));

        // Stolen gold is 50 to 249, not scaled by dungeon level. Darkness is 50 to 124, passed
        // with false.
        long goldStolen = dungeonRandom.Next(200) + 50;
            int darkness = dungeonRandom.Next(75) + 50;
            
            currentPlayer.Gold += goldStolen;
            AlignmentSystem.Instance.ChangeAlignment(currentPlayer, darkness, false, "dungeon.damsel_ruffian");
            
            gms.WriteLine(Loc.Get("dungeon.damsel_steal", goldStolen), "yellow");
            gms.WriteLine(Loc.Get("dungeon.darkness_increase", darkness), "magenta");
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.damsel_ignore_1"), "gray");
            gms.WriteLine(Loc.Get("dungeon.damsel_ignore_2"), "gray");
        }

        await gms.PressAnyKey();
    }

    /// <summary>
    /// Lets the player heal, rob or leave a dying man, with gold and alignment set by the choice
    /// and, without potions, by a coin flip.
    /// </summary>
    private async Task WoundedManEncounter()
    {
        gms.SetColor("cyan");
        gms.WriteLine(GameConfig.ScreenReaderMode ? Loc.Get("dungeon.wounded_header_sr") : Loc.Get("dungeon.wounded_header_visual"));
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.wounded_find"), "white");
        gms.WriteLine(Loc.Get("dungeon.wounded_bleeding"), "gray");
        gms.WriteLine(Loc.Get("dungeon.wounded_begs"), "yellow");
        gms.WriteLine("");

        EmitChoices("wounded_man", Loc.Get("dungeon.choice.wounded_man.title"),
            ("H", Loc.Get("dungeon.choice.wounded_man.heal_him"), "info"),
            ("R", Loc.Get("dungeon.choice.wounded_man.rob_him"), "danger"),
            ("I", Loc.Get("dungeon.choice.wounded_man.ignore"), "info"));

        // Input is free text, not a checked choice. Anything other than H or R in any case,
        // including an empty reply, takes the leave branch.
        var choice = await gms.GetInput(Loc.Get("dungeon.wounded_choice"));

        var currentPlayer = GetCurrentPlayer();

        if (choice.ToUpper() == "H")
        {
            // Heal
            if (currentPlayer.Healing > 0)
            {
                // One healing potion is used, and only when the player has at least one.
                currentPlayer.Healing--;
                gms.WriteLine(Loc.Get("dungeon.wounded_heal_potion"), "green");
                gms.WriteLine(Loc.Get("dungeon.wounded_recovers"), "white");
                
                // Example at dungeon level 3: the reward is 1500 plus 0 to 999. Chivalry is 20 to
                // 59.
                long reward = currentDungeonLevel * 500 + dungeonRandom.Next(1000);
                int chivalry = dungeonRandom.Next(40) + 20;
                
                gms.WriteLine(Loc.Get("dungeon.wounded_reward", reward), "yellow");
                gms.WriteLine(Loc.Get("dungeon.chivalry_increase", chivalry), "white");
                
                currentPlayer.Gold += reward;
                AlignmentSystem.Instance.ChangeAlignment(currentPlayer, chivalry, true, "dungeon.wounded_heal");
            }
            else
            {
                gms.WriteLine(Loc.Get("ui.no_healing_potions_spare"), "red");
                gms.WriteLine(Loc.Get("dungeon.wounded_bandage"), "gray");
                
                // Without a potion the bandage saves him half the time for a flat 10 chivalry and
                // no gold. The other half gives nothing.
                if (dungeonRandom.NextDouble() < .5)
                {
                    gms.WriteLine(Loc.Get("dungeon.wounded_helps"), "green");
                    AlignmentSystem.Instance.ChangeAlignment(currentPlayer, 10, true, "dungeon.wounded_bandage");
                }
                else
                {
                    gms.WriteLine(Loc.Get("dungeon.wounded_dies"), "red");
                }
            }
        }
        else if (choice.ToUpper() == "R")
        {
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.wounded_rob"));
            
            // Robbing gives 100 to 599 gold and 60 to 139 darkness, neither scaled by level. It
            // always succeeds, with no roll for failure.
            long stolen = dungeonRandom.Next(500) + 100;
            int evil = dungeonRandom.Next(80) + 60;
            
            gms.WriteLine(Loc.Get("dungeon.wounded_rob_gold", stolen), "yellow");
            gms.WriteLine(Loc.Get("dungeon.darkness_increase", evil), "magenta");
            
            currentPlayer.Gold += stolen;
            AlignmentSystem.Instance.ChangeAlignment(currentPlayer, evil, false, "dungeon.wounded_rob");
            
            gms.WriteLine(Loc.Get("dungeon.wounded_dies_cursing"), "gray");
        }
        else
        {
            gms.WriteLine(Loc.Get("dungeon.wounded_leave_1"), "gray");
            gms.WriteLine(Loc.Get("dungeon.wounded_leave_2"), "gray");
        }

        await gms.PressAnyKey();
    }
}
