/*
 * Resolves what happens when the player meets danger in a dungeon room: sprung traps, ordinary and
 * boss-room monster fights, and placed quest hunt targets. Every routine reads the shared
 * partial-class state (currentDungeonLevel, currentFloor, dungeonRandom, teammates and the gms
 * output), and each scales its damage, losses and rewards from the current floor level. A fight
 * runs in a fixed order: an optional low-health warning, boss-room and Old God chamber checks,
 * monster generation and display, a broadcast to other players, then CombatEngine. After combat
 * come victory bookkeeping, rewards and drops. The themed boss helpers at the end supply the name,
 * art family and speech given to a generated floor boss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake;
using UsurperRemake.Systems;
using UsurperRemake.Procedural;
using UsurperRemake.UI;

namespace UsurperRemake.Locations;

public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Handle traps in a room
    /// </summary>
    private async Task TriggerTrap(DungeonRoom room)
    {
        // The trap is marked as sprung before any roll, so it counts as triggered even when the
        // player evades it.
        room.TrapTriggered = true;
        var player = GetCurrentPlayer();

        gms.SetColor("red");
        gms.WriteLine(Loc.Get("dungeon.trap_triggered"));
        BroadcastDungeonEvent(lang => $"\u001b[1;31m  *** {Loc.GetIn(lang, "dungeon.bc_trap")} ***\u001b[0m");
        // The red alert is printed locally and the localized broadcast is sent to other players
        // before the evasion roll is made.
        await Pacing.Wait(500);

        // Agility evasion using same formula as forcefields
        int evadeChance = GetTrapEvasionChance(player);
        // On a successful evasion the method returns before any trap type is rolled, so no damage,
        // gold or experience changes.
        if (TryEvadeTrap(player, baseChance: 50)) // 50% base + Agility bonus
        {
            gms.SetColor("green");
            gms.WriteLine(Loc.Get("dungeon.trap_evade_reflexes"));
            // Both this message and the failure message show the figure from GetTrapEvasionChance
            // next to the player's Agility.
            gms.WriteLine(Loc.Get("dungeon.trap_evade_agility", player.Agility, evadeChance));
            BroadcastDungeonEvent(lang => $"\u001b[32m  {Loc.GetIn(lang, "dungeon.bc_trap_evaded", player.Name2)}\u001b[0m");
            await Pacing.Wait(1500);
            return;
        }

        gms.SetColor("yellow");
        gms.WriteLine(Loc.Get("dungeon.trap_no_react", player.Agility, evadeChance));
        await Pacing.Wait(300);

        // Random trap effect
        int trapType = dungeonRandom.Next(6);
        {
            // Next(6) yields 0 to 5, so each of the six cases below is equally likely and no
            // default branch is needed.
            switch (trapType)
            {
                case 0: // Spike pit
                    // The floor level times 3 plus 0 to 9; on floor 10 this is 30 to 39 before the
                    // resist buff, and halved with integer division if the Agility check passes.
                    int pitDmg = currentDungeonLevel * 3 + dungeonRandom.Next(10);
                    pitDmg = ApplyTrapResistBuff(player, pitDmg);
                    if (TrapMitigationCheck(player, player.Agility, "ui.stat_agility")) pitDmg /= 2;
                    // HP is clamped to at least 1 here and in the other damage cases, so a trap
                    // can wound but never kill.
                    player.HP = Math.Max(1, player.HP - pitDmg);
                    gms.SetColor("red");
                    gms.WriteLine(Loc.Get("dungeon.trap_pit", pitDmg));
                    BroadcastDungeonEvent(lang => $"\u001b[31m  {Loc.GetIn(lang, "dungeon.bc_trap_pit", player.Name2, pitDmg)}\u001b[0m");
                    break;

                case 1: // Poison darts
                    // The floor level times 2 plus 0 to 7; the Constitution check both halves the
                    // damage and blocks the poison below.
                    int dartDmg = currentDungeonLevel * 2 + dungeonRandom.Next(8);
                    dartDmg = ApplyTrapResistBuff(player, dartDmg);
                    bool dartResisted = TrapMitigationCheck(player, player.Constitution, "ui.stat_constitution");
                    if (dartResisted) dartDmg /= 2;
                    player.HP = Math.Max(1, player.HP - dartDmg);
                    // Poison is applied only when both the Constitution check and TryResistPoison
                    // fail; TryResistPoison is not called when the check already succeeded.
                    if (dartResisted || player.TryResistPoison())
                        gms.WriteLine(Loc.Get("dungeon.toad_resist_poison"), "bright_green");
                    else
                    {
                        // Math.Max keeps any stronger poison or longer duration already on the
                        // player; on floor 20 the minimum is 5 + 20/5 = 9 turns.
                        player.Poison = Math.Max(player.Poison, 1);
                        player.PoisonTurns = Math.Max(player.PoisonTurns, 5 + currentDungeonLevel / 5);
                    }
                    gms.WriteLine(Loc.Get("dungeon.trap_darts", dartDmg));
                    BroadcastDungeonEvent(lang => $"\u001b[31m  {Loc.GetIn(lang, "dungeon.bc_trap_darts", player.Name2, dartDmg)}\u001b[0m");
                    break;

                case 2: // Fire burst
                    // The highest damage of the four damaging cases: the floor level times 4 plus
                    // 0 to 11, with a Dexterity check for half damage.
                    int fireDmg = currentDungeonLevel * 4 + dungeonRandom.Next(12);
                    fireDmg = ApplyTrapResistBuff(player, fireDmg);
                    if (TrapMitigationCheck(player, player.Dexterity, "ui.stat_dexterity")) fireDmg /= 2;
                    player.HP = Math.Max(1, player.HP - fireDmg);
                    gms.SetColor("red");
                    gms.WriteLine(Loc.Get("dungeon.trap_fire", fireDmg));
                    BroadcastDungeonEvent(lang => $"\u001b[31m  {Loc.GetIn(lang, "dungeon.bc_trap_fire", player.Name2, fireDmg)}\u001b[0m");
                    break;

                case 3: // Acid spray
                    long acidCap = currentDungeonLevel * 150L;
                    // The loss is a tenth of carried gold, capped at 150 per floor level. On floor
                    // 10 with 50,000 gold that is min(5,000, 1,500) = 1,500, or 750 if the
                    // Dexterity check passes. No resist buff applies to gold.
                    long goldLost = Math.Min(player.Gold / 10, acidCap);
                    if (TrapMitigationCheck(player, player.Dexterity, "ui.stat_dexterity")) goldLost /= 2;
                    player.Gold -= goldLost;
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("dungeon.trap_acid", goldLost));
                    BroadcastDungeonEvent(lang => $"\u001b[33m  {Loc.GetIn(lang, "dungeon.bc_trap_acid", player.Name2, goldLost)}\u001b[0m");
                    break;

                case 4: // Curse of the ancients — experience drain (capped, wisdom mitigates)
                    // A passed Wisdom check cancels the drain entirely instead of halving it.
                    if (TrapMitigationCheck(player, player.Wisdom, "ui.stat_wisdom"))
                    {
                        gms.SetColor("bright_cyan");
                        gms.WriteLine(Loc.Get("dungeon.trap_curse_resist", player.Wisdom));
                        BroadcastDungeonEvent(lang => $"\u001b[36m  {Loc.GetIn(lang, "dungeon.bc_trap_curse_resisted", player.Name2)}\u001b[0m");
                    }
                    else
                    {
                        long expLoss = currentDungeonLevel * 50;
                        long tenPct = Math.Max(50, (long)(player.Experience * 0.05));
                        long levelCap = player.Level * 25L;
                        // The loss is the smallest of three values: 50 per floor level, 5% of
                        // experience (never below 50), and 25 per character level. Example: floor
                        // 20, 40,000 experience and level 22 give min(1,000, 2,000, 550) = 550.
                        expLoss = Math.Min(expLoss, Math.Min(tenPct, levelCap));

                        // Constitution cuts the loss by up to 40%: Constitution 25 turns 550 into
                        // 412 after truncation. Any Constitution of 40 or more hits the cap.
                        float reduction = Math.Min(0.4f, player.Constitution / 100f);
                        expLoss = (long)(expLoss * (1f - reduction));
                        // The floor of 10 is applied after the reduction, and experience is then
                        // clamped so it never goes below zero.
                        expLoss = Math.Max(10, expLoss);

                        player.Experience = Math.Max(0, player.Experience - expLoss);
                        gms.WriteLine(Loc.Get("dungeon.trap_curse_drain", expLoss));
                        BroadcastDungeonEvent(lang => $"\u001b[35m  {Loc.GetIn(lang, "dungeon.bc_trap_curse_drain", player.Name2, expLoss)}\u001b[0m");
                    }
                    break;

                case 5: // Harmless - trap already broken
                    gms.SetColor("green");
                    gms.WriteLine(Loc.Get("dungeon.trap_broken"));
                    // The only beneficial outcome: the broken trap yields 20 gold per floor level,
                    // for example 200 on floor 10.
                    long bonusGold = currentDungeonLevel * 20;
                    player.Gold += bonusGold;
                    gms.WriteLine(Loc.Get("dungeon.trap_salvage", bonusGold));
                    BroadcastDungeonEvent(lang => $"\u001b[32m  {Loc.GetIn(lang, "dungeon.bc_trap_salvage", player.Name2, bonusGold)}\u001b[0m");
                    break;
            }
        }

        // This pause runs after every non-evaded outcome, including the harmless one.
        await Pacing.Wait(2000);
    }

    /// <summary>
    /// An ally 11 or more levels below the player is outleveled.
    /// </summary>
    internal static bool IsOutleveled(Character player, Character ally)
        => player.Level - ally.Level >= 11;

    /// <summary>
    /// Allies (and followers) who are alive, not waiting, not grouped players and below 30% HP —
    /// the ones the combat prompt should warn about before a fight.
    /// </summary>
    internal static List<Character> LowHealthAllies(IEnumerable<Character> party)
        => party.Where(t => t != null && t.IsAlive && !t.IsWaiting && !t.IsGroupedPlayer
            && t.MaxHP > 0 && t.HP * 10 < t.MaxHP * 3).ToList();

    /// <summary>
    /// Fight monsters in the current room.
    /// </summary>
    private async Task FightRoomMonsters(DungeonRoom room, bool isAmbush = false)
    {
        var player = GetCurrentPlayer();

        // Warn before engaging if any ally is badly hurt.
        if (!isAmbush)
        {
            List<Character> badAllies;
            // The snapshot is taken into a new list while holding the teammates lock, so the
            // warning loop below runs without the lock held.
            lock (teammates) { badAllies = LowHealthAllies(teammates); }
            if (badAllies.Count > 0)
            {
                gms.WriteLine("");
                foreach (var t in badAllies)
                    gms.WriteLine("  " + Loc.Get("dungeon.ally_low_hp_warning", t.DisplayName, (int)(100.0 * t.HP / t.MaxHP)), "yellow");
                // Declining returns before the screen is cleared or monsters are generated, so the
                // room stays uncleared and can be fought later.
                if (!await gms.AskYesNoAsync(Loc.Get("dungeon.fight_anyway_prompt")))
                    return;
            }
        }

        if (!GameConfig.ScreenReaderMode) gms.ClearScreen();

        // Story boss encounter?
        gms.SetColor("red");
        if (room.IsBossRoom)
        {
            WriteBoxHeader(Loc.Get("dungeon.boss_encounter"), "red", 51);
            gms.WriteLine("");
            UIHelper.WriteWrapped(gms, room.Description);
            // Aurelion waits at the Temple on this floor; show that instead of a fight.
            if (currentDungeonLevel == 85 && AurelionAwaitsAtTemple())
            {
                gms.SetColor("bright_yellow");
                UIHelper.WriteWrapped(gms, Loc.Get("dungeon.aurelion_at_temple"));
                gms.SetColor("gray");
                if (OldGodBossSystem.Instance.CanEncounterBoss(player, OldGodType.Aurelion))
                    UIHelper.WriteWrapped(gms, Loc.Get("dungeon.aurelion_at_temple_hint"));
                else
                {
                    UIHelper.WriteWrapped(gms, Loc.Get("temple.deep_temple_sealed"));
                    UIHelper.WriteWrapped(gms, Loc.Get("temple.deep_temple_prove"));
                }
                gms.WriteLine("");
                await gms.PressAnyKey();
                return;
            }
            // A true result means an Old God encounter took place instead, so the regular boss
            // fight is skipped.
            if (await TryOldGodBossEncounter(player, room)) return;
            // Check if an Old God is sealed on this floor
            // Use currentDungeonLevel (the actual dungeon entry floor), NOT room.Level.
            OldGodType? sealedGod = currentDungeonLevel switch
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

            if (sealedGod.HasValue)
            {
                var godState = StoryProgressionSystem.Instance.OldGodStates.GetValueOrDefault(sealedGod.Value);
                // Treat Defeated, Saved, Allied and Consumed gods as resolved.
                // Allied/Consumed gods will never seal again, so the chamber should be empty on re-entry.
                if (godState != null && (godState.Status == GodStatus.Defeated ||
                                         godState.Status == GodStatus.Saved ||
                                         godState.Status == GodStatus.Allied ||
                                         godState.Status == GodStatus.Consumed))
                {
                    // A resolved god empties the chamber for good: the room is cleared and the
                    // floor boss flagged defeated without a fight, and the method returns.
                    room.IsCleared = true;
                    currentFloor!.BossDefeated = true;
                    gms.SetColor("gray");
                    gms.WriteLine(Loc.Get("dungeon.chamber_empty"));
                    await Pacing.Wait(1500);
                    return;
                }

                // Don't auto-trigger Old God encounters in dungeons.
                // Old Gods are sealed in their chambers and must be met there.
                gms.SetColor("dark_magenta");
                // An unresolved god only prints a sealed notice; control then falls through to an
                // ordinary generated boss fight in the same room.
                gms.WriteLine(Loc.Get("dungeon.ancient_presence_sealed"));
                gms.WriteLine(Loc.Get("dungeon.prove_yourself_hint"), "gray");
                gms.WriteLine("");
                await Pacing.Wait(2000);
            }
        }
        else
        {
            WriteSectionHeader(Loc.Get("dungeon.section_combat"), "white");
        }
        gms.WriteLine("");

        await Pacing.Wait(1000);

        // Determine monster level
        int monsterLevel = currentDungeonLevel;

        // Floors 6 and up give a 15% chance of a weaker straggler in non-boss rooms. Next(5, 9)
        // subtracts 5 to 8, so floor 20 gives level 12 to 15, and floor 6 would go negative and is
        // clamped to 1.
        if (currentDungeonLevel >= 6 && !room.IsBossRoom && dungeonRandom.NextDouble() < 0.15f)
        {
            // Straggler encounter — a weaker monster, 5-8 levels below the floor
            monsterLevel = Math.Max(1, currentDungeonLevel - dungeonRandom.Next(5, 9));
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.straggler_appears"));
            gms.WriteLine("");
        }

        // Generate the monster group (Old God approaches scale stat blocks up toward normal)
        var monsters = MonsterGenerator.GenerateMonsterGroup(monsterLevel, dungeonRandom, MonsterGenerator.OldGodApproachScale(currentDungeonLevel), RoomEncounterRules(currentDungeonLevel, room.IsBossRoom));

        // Make first monster a boss if boss room
        if (room.IsBossRoom && !monsters.Any(m => m.IsBoss))
        {
            // Runs only when the generated group contains no boss: a themed boss replaces the
            // first monster, or is added if the group came back empty.
            var boss = MonsterGenerator.GenerateMonster(monsterLevel, true, false, dungeonRandom);
            boss.Name = GetBossName(currentFloor!.Theme);
            boss.ArtFamily = BossArtFamily(currentFloor.Theme);
            GiveFloorBossPhrase(boss, currentFloor.Theme);
            if (monsters.Count == 0)
                monsters.Add(boss);
            else
                monsters[0] = boss;
        }

        // Show monster info — grouped by name so "2 × Young Dire Wolf" reads naturally
        if (monsters.Count == 1)
        {
            var m0 = monsters[0];
            gms.SetColor(m0.MonsterColor);
            gms.WriteLine(Loc.Get("dungeon.monster_attacks", GameConfig.ArticulateForLanguage(MonsterNames.Display(m0), capitalize: true)));
        }
        else
        {
            // Grouping by Name lets a single-type group use one pluralized line; mixed groups go
            // to WriteMixedEncounterLine. Each group's first monster supplies its color and
            // display sample.
            var grouped = monsters.GroupBy(m => m.Name)
                .Select(g => new { g.Key, Count = g.Count(), Color = g.First().MonsterColor, Sample = g.First() })
                .ToList();
            gms.SetColor("yellow");
            if (grouped.Count == 1)
            {
                // All same monster type — pluralised and localised
                var g0 = grouped[0];
                string noun = MonsterNames.Count(g0.Count, g0.Sample, GetPluralName);
                gms.WriteLine(Loc.Get("dungeon.face_monsters", g0.Count, noun));
            }
            else
            {
                WriteMixedEncounterLine(gms, monsters, GetPluralName);
            }
        }

        // Show elite variants and mini-boss warnings
        WriteEliteIntro(monsters);

        gms.WriteLine("");

        // Broadcast dungeon encounter to other online players
        var monsterSummaryGroups = monsters
            .GroupBy(m => m.Name)
            .Select(g => (g.Count(), g.First()))
            .ToList();
        // The summary groups are built once, but the text is composed per listener language. A
        // group of three becomes "3x" plus its name, and a single monster is named alone.
        BroadcastDungeonEvent(lang => {
            var parts = monsterSummaryGroups.Select(g => {
                if (g.Item1 > 1)
                    return $"{g.Item1}x {MonsterNames.Display(g.Item2, lang)}";
                return MonsterNames.Display(g.Item2, lang);
            });
            string summary = string.Join(", ", parts);
            return room.IsBossRoom
                ? Loc.GetIn(lang, "dungeon.bc_boss", summary)
                : Loc.GetIn(lang, "dungeon.bc_encounter", summary);
        });
        // Elite dungeon encounters get a bigger broadcast
        if (monsters.Any(m => m.IsElite))
            BroadcastDungeonEvent(EliteBroadcast(monsters));

        await Pacing.Wait(1500);

        // Check for Divine Punishment buff - bonus damage to player
        var (hasDivineWrath, divineDamagePercent, _) = await CheckDivinePunishment(player);

        // Start combat
        var combat = new CombatEngine(gms) { DivineWrathPct = hasDivineWrath ? Math.Abs(divineDamagePercent) : 0 };

        // The room is marked cleared only on an actual victory.
        bool roomClearedAtVictory = false;

        // Capture the floor and level now: the floor pointers can be torn down before the
        // pre-save hook runs, but the hook must still finish the fight on the right floor.
        DungeonFloor fightFloor = currentFloor;
        int fightLevel = currentDungeonLevel;

        // The hook always unhooks the player from the dungeon. On a victory with the player alive
        // it does the floor bookkeeping through FinishDungeonFight, using the captured floor and
        // level, and sets roomClearedAtVictory.
        combat.VictoryPreSaveHook = cr =>
        {
            player.UnhookFromCurrentDungeon();
            if (player.HP > 0 && cr.Outcome == CombatOutcome.Victory && fightFloor != null)
            {
                roomClearedAtVictory = true;
                player.FinishDungeonFight(fightFloor, fightLevel, monsters.Count);
            }
        };

        // An ambush lets the player act first; otherwise the engine decides who opens the fight.
        var result = await combat.PlayerVsMonsters(player, monsters, teammates, canFlee: true, playerStartsFirst: isAmbush);

        // Strip grouped players who died in the fight before any post-combat handling.
        DropFallenGroupedPlayers();

        // Fallen grouped players have already been dropped by this point, so a trip to the Temple
        // leaves a clean party and skips all rewards and drops.
        if (result.ShouldReturnToTemple)
        {
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
            await Pacing.Wait(2000);
            await NavigateToLocation(GameLocation.Temple);
            return;
        }

        if (player.HP > 0 && result.Outcome == CombatOutcome.Victory)
        {
            // Mark room as cleared only after a victory.
            if (!roomClearedAtVictory)
            {
                room.IsCleared = true;
                currentFloor.MonstersKilled += monsters.Count;
            }

            gms.SetColor("green");
            gms.WriteLine(Loc.Get("dungeon.room_cleared"));

            await TryCompanionNavigationComment(room);

            if (room.IsBossRoom)
            {
                // Only mark boss defeated on actual victory
                if (!roomClearedAtVictory)
                {
                    // The defeat is recorded both on the live floor and in the player's per-level
                    // floor state that is saved, when an entry exists for this level.
                    currentFloor!.BossDefeated = true;
                    // Persist to player's saveable dict per floor level
                    if (player.DungeonFloorStates.TryGetValue(currentDungeonLevel, out var fds))
                        fds.BossDefeated = true;
                }
                gms.SetColor("bright_yellow");
                gms.WriteLine(Loc.Get("dungeon.boss_defeated"));

                // Boss bonus is shared with companions; solo players get the full bonus.
                gms.WriteLine("");
                // The boss reward is 500 gold per floor level plus 0 to 999, and 300 experience
                // per floor level. On floor 10 that is 5,000 to 5,999 gold and 3,000 experience,
                // split by AwardDungeonReward.
                long bossBonus = currentDungeonLevel * 500 + dungeonRandom.Next(1000);
                long bossBonusExp = currentDungeonLevel * 300;
                var (shareExp, shareGold) = AwardDungeonReward(bossBonusExp, bossBonus, "dungeon.reward_src_boss_defeated", true);
                // With companions the line shows both the full bonus and each share, and a
                // broadcast is sent. A solo player sees only the gold actually received.
                if (teammates.Count > 0)
                {
                    gms.WriteLine(Loc.Get("dungeon.boss_bonus_share", bossBonus, bossBonusExp, shareExp, shareGold));
                    BroadcastDungeonEvent(lang => $"\u001b[1;33m  *** {Loc.GetIn(lang, "combat.boss_defeated")} ***\u001b[0m");
                }
                else
                    gms.WriteLine(Loc.Get("dungeon.boss_bonus", bossBonus, shareGold));

                // Check for artifact drop from floor boss
                await CheckArtifactDrop(player, currentDungeonLevel);
            }

            // Chance for item drop
            await CheckForMaterialDrop(player, room.IsBossRoom, monsters.Any(m => m.IsMiniBoss));
            await Pacing.Wait(2000);
        }

        // Runs after a defeat or a flight as well, so the room view is redrawn once the player
        // presses a key.
        RequestRedisplay();
        await gms.PressAnyKey();
    }

    /// <summary>
    /// Fights a placed quest hunt target if it waits in this room.
    /// </summary>
    private async Task<bool> TryFightPlacedTarget(DungeonRoom room)
    {
        var player = GetCurrentPlayer();
        // A false result means no placed target was fought here, so the caller can go on with its
        // normal room handling.
        if (player == null || currentFloor == null) return false;

        var active = QuestSystem.FindPlacedTarget(player, currentDungeonLevel);
        if (active == null) return false;
        var (quest, obj) = active.Value;
        // A target placed on this floor but in another room is ignored until the player reaches
        // that room.
        if (QuestSystem.PlacedTargetRoomId(currentFloor, quest) != room.Id)
            return false;

        var target = QuestSystem.CreatePlacedTargetMonster(quest, obj, dungeonRandom);

        if (!GameConfig.ScreenReaderMode) gms.ClearScreen();

        WriteSectionHeader(Loc.Get("dungeon.section_combat"), "white");
        gms.WriteLine("");
        gms.SetColor("bright_yellow");
        UIHelper.WriteWrapped(gms, Loc.Get("quest.placed.appears", MonsterNames.Display(target)));
        gms.WriteLine("");

        await Pacing.Wait(1500);

        var combat = new CombatEngine(gms);
        // The target fights alone, and no floor bookkeeping, room clearing or reward logic from
        // the ordinary room fight applies.
        var result = await combat.PlayerVsMonsters(player, new List<Monster> { target }, teammates, canFlee: true);
        DropFallenGroupedPlayers();

        if (result.ShouldReturnToTemple)
        {
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
            await Pacing.Wait(2000);
            await NavigateToLocation(GameLocation.Temple);
            // Returns true even after a defeat, because a fight did take place in this room.
            return true;
        }

        // The slain message needs a victory, a living player and a completed objective; the
        // completion itself is not set here.
        if (player.HP > 0 && result.Outcome == CombatOutcome.Victory && obj.IsComplete)
        {
            gms.SetColor("bright_green");
            UIHelper.WriteWrapped(gms, Loc.Get("quest.placed.slain", MonsterNames.Display(target)));
        }

        await gms.PressAnyKey();
        // True after any fight, whatever its outcome.
        return true;
    }

    /// <summary>Boss art family per dungeon theme.</summary>
    internal static string BossArtFamily(DungeonTheme theme) => theme switch
    {
        DungeonTheme.Catacombs => "Undead",
        DungeonTheme.Sewers => "Aberration",
        DungeonTheme.Caverns => "Elemental",
        DungeonTheme.AncientRuins => "Construct",
        DungeonTheme.DemonLair => "Demonic",
        DungeonTheme.FrozenDepths => "Elemental",
        DungeonTheme.VolcanicPit => "Elemental",
        DungeonTheme.AbyssalVoid => "Shadow",
        _ => "",
    };

    /// <summary>
    /// Get a themed name for a dungeon floor boss.
    /// </summary>
    private string GetBossName(DungeonTheme theme)
    {
        // The pool entry is picked by floor level modulo pool size, so a theme with five names on
        // floor 23 gets index 3. The same floor always yields the same name.
        if (BossNamePool.TryGetValue(theme, out var names))
        {
            int index = currentDungeonLevel % names.Length;
            return names[index];
        }
        // Themes without a pool fall back to a fixed name.
        return "Dungeon Boss";
    }

    /// <summary>
    /// Give a floor boss its own themed phrase and let it speak.
    /// </summary>
    internal static void GiveFloorBossPhrase(Monster boss, DungeonTheme theme)
    {
        // Phrase holds the text in the current language at creation time, and CanSpeak lets the
        // boss use it.
        boss.Phrase = GetBossPhrase(theme);
        boss.CanSpeak = true;
        // Re-resolve in the reader's language at display time
        boss.PhraseInLanguage = () => GetBossPhrase(theme);
    }

    private static string GetBossPhrase(DungeonTheme theme)
    {
        // Each listed theme maps to its own localization key, and any other theme uses the default
        // phrase.
        return theme switch
        {
            DungeonTheme.Catacombs => Loc.Get("dungeon.boss_phrase_catacombs"),
            DungeonTheme.Sewers => Loc.Get("dungeon.boss_phrase_sewers"),
            DungeonTheme.Caverns => Loc.Get("dungeon.boss_phrase_caverns"),
            DungeonTheme.AncientRuins => Loc.Get("dungeon.boss_phrase_ruins"),
            DungeonTheme.DemonLair => Loc.Get("dungeon.boss_phrase_demon"),
            DungeonTheme.FrozenDepths => Loc.Get("dungeon.boss_phrase_frozen"),
            DungeonTheme.VolcanicPit => Loc.Get("dungeon.boss_phrase_volcanic"),
            DungeonTheme.AbyssalVoid => Loc.Get("dungeon.boss_phrase_abyssal"),
            _ => Loc.Get("dungeon.boss_phrase_default"),
        };
    }
}
