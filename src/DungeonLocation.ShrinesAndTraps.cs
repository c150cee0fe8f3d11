/*
 * Runs the dungeon's non-combat room events: a shrine with prayer or desecration, a one-time
 * companion meeting at the floor 15 shrine, traps, an ancient scroll, a dice-playing ghost, a
 * potion cache and a travelling merchant. Each event writes its text through gms, reads the
 * player's choice, rolls outcomes on the shared dungeonRandom, and mostly scales rewards and
 * damage by currentDungeonLevel. Several events pass gold or experience to the group or to the
 * alignment system, or start a fight through a new CombatEngine. A fight that ends with
 * ShouldReturnToTemple sends the player to the Temple and returns early, skipping the final key
 * prompt.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake;
using UsurperRemake.Utils;
using UsurperRemake.BBS;
using UsurperRemake.Systems;
using UsurperRemake.UI;
using UsurperRemake.Items;

namespace UsurperRemake.Locations;

/// <summary>
/// Dungeon location - handles random encounters, monster generation, and special events.
/// This is the core content of the game where players fight monsters and find loot.
/// </summary>
public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Shrine event. Floor 15 first offers the companion meeting, which can replace the whole
    /// shrine. Otherwise the player chooses to pray for a random blessing or curse, desecrate for
    /// gold and darkness with a chance of a fight, or leave.
    /// </summary>
    private async Task MysteriousShrine()
    {
        var player = GetCurrentPlayer();

        // Lyris encounter at dungeon 15 Shrine
        if (currentDungeonLevel == 15)
        {
            // A true result means the meeting ran and the shrine is done. That return comes before
            // SpendRoomEvent, so the generic shrine code never runs on that visit.
            if (await TryLyrisRecruitment(player))
                return; // Recruitment encounter handled
        }

        gms.SetColor("bright_cyan");
        gms.WriteLine(GameConfig.ScreenReaderMode ? Loc.Get("dungeon.shrine_header_sr") : Loc.Get("dungeon.shrine_header_visual"));
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.shrine_discover"), "white");
        gms.WriteLine(Loc.Get("dungeon.shrine_offerings"), "gray");
        gms.WriteLine("");

        // EmitChoices publishes the same three keys that GetValidChoice accepts below, under the
        // "shrine" id. The two lists have to stay in step.
        EmitChoices("shrine", Loc.Get("dungeon.choice.shrine.title"),
            ("P", Loc.Get("dungeon.choice.shrine.pray"), "info"),
            ("D", Loc.Get("dungeon.choice.shrine.desecrate"), "danger"),
            ("L", Loc.Get("dungeon.choice.shrine.leave"), "info"));

        // Leave ("L") is the default, so an empty answer counts as leaving and takes the final
        // else branch.
        var choice = await gms.GetValidChoice(Loc.Get("dungeon.shrine_choice"), new[] { "P", "D", "L" }, defaultChoice: "L");

        // The room event is spent once the choice is made, whichever branch follows, so leaving
        // also uses it up.
        SpendRoomEvent();

        if (choice.ToUpper() == "P")
        {
            gms.WriteLine(Loc.Get("dungeon.shrine_kneel"), "cyan");
            await Pacing.Wait(1500); // Let atmosphere land before the blessing reveal

            // Next(6) gives 0 to 5 with equal odds: three helpful results (0 to 2), one neutral
            // (3) and two harmful ones (4 and 5).
            int blessing = dungeonRandom.Next(6);
            switch (blessing)
            {
                case 0:
                    gms.WriteLine(Loc.Get("dungeon.shrine_divine_light"), "bright_yellow");
                    player.HP = player.MaxHP;
                    gms.WriteLine(Loc.Get("dungeon.shrine_fully_healed"), "green");
                    BroadcastDungeonEvent((lang) => $"\u001b[32m  {Loc.GetIn(lang, "dungeon.bc_shrine_healed", player.Name2)}\u001b[0m");
                    break;
                case 1:
                    // Next(5) + 1 gives a permanent Strength gain of 1 to 5.
                    int strBonus = dungeonRandom.Next(5) + 1;
                    player.GrantPermanentStat(StatKind.Strength, strBonus, null, false);
                    gms.WriteLine(Loc.Get("dungeon.shrine_stronger", strBonus), "green");
                    BroadcastDungeonEvent((lang) => $"\u001b[32m  {Loc.GetIn(lang, "dungeon.bc_shrine_strength", player.Name2, strBonus)}\u001b[0m");
                    break;
                case 2:
                    // Experience grows with depth. On floor 10 this is 50 + 150 = 200.
                    int expBonus = 50 + (currentDungeonLevel * 15);
                    player.Experience += expBonus;
                    gms.WriteLine(Loc.Get("dungeon.shrine_wisdom", expBonus), "yellow");
                    // The gold argument is 0, so only the experience is shared with the group.
                    ShareEventRewardsWithGroup(player, 0, expBonus, "dungeon.reward_src_mysterious_shrine");
                    BroadcastDungeonEvent((lang) => $"\u001b[33m  {Loc.GetIn(lang, "dungeon.bc_shrine_exp", player.Name2, expBonus)}\u001b[0m");
                    break;
                case 3:
                    gms.WriteLine(Loc.Get("dungeon.shrine_silent"), "gray");
                    gms.WriteLine(Loc.Get("dungeon.shrine_nothing"), "gray");
                    BroadcastDungeonEvent((lang) => $"\u001b[90m  {Loc.GetIn(lang, "dungeon.bc_shrine_nothing", player.Name2)}\u001b[0m");
                    break;
                case 4:
                    // Integer division takes a quarter of current HP. At 10 HP the loss is 2,
                    // leaving 8. At 1 HP the loss is 0, and the Max keeps HP at least 1.
                    long hpLoss = player.HP / 4;
                    player.HP = Math.Max(1, player.HP - hpLoss);
                    gms.WriteLine(Loc.Get("dungeon.shrine_drains"), "red");
                    gms.WriteLine(Loc.Get("dungeon.shrine_lose_hp", hpLoss), "red");
                    BroadcastDungeonEvent((lang) => $"\u001b[31m  {Loc.GetIn(lang, "dungeon.bc_shrine_hp", player.Name2, hpLoss)}\u001b[0m");
                    break;
                case 5:
                    // A fifth of the gold, rounded down. 1000 gold loses 200, and anything under 5
                    // gold loses nothing.
                    long goldLoss = player.Gold / 5;
                    player.Gold -= goldLoss;
                    gms.WriteLine(Loc.Get("dungeon.shrine_gold_dissolves"), "red");
                    gms.WriteLine(Loc.Get("dungeon.shrine_lose_gold", goldLoss), "red");
                    BroadcastDungeonEvent((lang) => $"\u001b[31m  {Loc.GetIn(lang, "dungeon.bc_shrine_gold", player.Name2, goldLoss)}\u001b[0m");
                    break;
            }
        }
        else if (choice.ToUpper() == "D")
        {
            // Evil choice - desecrate the shrine
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.shrine_desecrate"));

            // Next(500) adds 0 to 499 on top of 200 per floor, so floor 5 yields 1000 to 1499
            // gold.
            long loot = currentDungeonLevel * 200 + dungeonRandom.Next(500);
            // Ranges from 30 to 79.
            int darknessAdd = dungeonRandom.Next(50) + 30;

            gms.WriteLine(Loc.Get("dungeon.shrine_desecrate_gold", loot), "yellow");
            gms.WriteLine(Loc.Get("dungeon.darkness_increase", darknessAdd), "magenta");

            player.Gold += loot;
            // The darkness rolled above is passed to ChangeAlignment as a positive amount with
            // false. The key names the source of the change.
            AlignmentSystem.Instance.ChangeAlignment(player, darknessAdd, false, "dungeon.shrine_desecrate");
            // Only the gold is shared with the group here. The experience argument is 0.
            ShareEventRewardsWithGroup(player, loot, 0, "dungeon.reward_src_desecrated_shrine");

            // Chance to anger the shrine spirit
            if (dungeonRandom.NextDouble() < 0.3)
            {
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("dungeon.shrine_angry_spirit"), "bright_red");
                await Pacing.Wait(1500); // Dramatic beat before the spirit appears

                // Every stat is derived from the floor number, so the spirit scales with depth. On
                // floor 10 it carries 40 gold, gives 30 experience and has armour 30.
                var spirit = Monster.CreateMonster(
                    currentDungeonLevel + 5, "Vengeful Spirit",
                    currentDungeonLevel * 12, currentDungeonLevel * 4, 0,
                    sayings: Loc.Get("dungeon.cry.sacrilege"),
                    isUndead: false, isEvil: false,
                    weaponName: Loc.Get("dungeon.gear.spectral_claws"), armorName: Loc.Get("dungeon.gear.ethereal_form"),
                    hasMagic: false, hasDefBonus: false,
                    gold: currentDungeonLevel * 4, experience: currentDungeonLevel * 3, armPow: currentDungeonLevel * 3);
                // The spirit is flagged as a mini-boss before the fight starts. It fights the
                // player and the current teammates, with isDungeonFight set to false.
                spirit.IsMiniBoss = true;
                var combatEngine = new CombatEngine(gms);
                var spiritResult = await combatEngine.PlayerVsMonster(player, spirit, teammates: teammates, offerMonkEncounter: true, isDungeonFight: false);
                // When the fight sends the player back to the Temple, the method returns at once
                // and skips the closing key prompt.
                if (spiritResult.ShouldReturnToTemple)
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
            // Reached for "L" and for the empty default answer.
            gms.WriteLine(Loc.Get("dungeon.shrine_leave"), "gray");
        }

        await gms.PressAnyKey();
    }

    /// <summary>
    /// One-time scripted meeting with the Lyris companion. It returns false when the meeting can't
    /// happen, so the normal shrine runs instead. Once it runs, it sets a story flag and returns
    /// true, whatever the player chose.
    /// </summary>
    private async Task<bool> TryLyrisRecruitment(Character player)
    {
        var cs = CompanionSystem.Instance;
        var lyris = cs.GetCompanion(CompanionId.Lyris);
        // Every guard must pass: the companion exists, isn't recruited or dead, and the player's
        // level has reached her RecruitLevel.
        if (lyris == null || lyris.IsRecruited || lyris.IsDead || player.Level < lyris.RecruitLevel)
            return false;

        // She left of her own accord — the dungeon doesn't pull
        // her back. Let the delver find the shrine dark instead.
        if (cs.IsDeparted(CompanionId.Lyris))
            return false;

        var story = StoryProgressionSystem.Instance;
        // This flag is set at the end of every path through the meeting, so it plays at most once
        // per story state.
        if (story.HasStoryFlag("lyris_shrine_encounter_complete"))
            return false;

        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("dungeon.forgotten_shrine"), "bright_magenta", width: 66);
        gms.WriteLine("");

        // Setting / flavor
        await Pacing.Wait(1000);
        gms.SetColor("white");
        gms.WriteLine(Loc.Get("quest.lyris_shrine.intro_1"));
        gms.WriteLine(Loc.Get("quest.lyris_shrine.intro_2"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        // Stranger speaks
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("quest.lyris_shrine.woman_1"));
        gms.WriteLine(Loc.Get("quest.lyris_shrine.woman_2"));
        gms.WriteLine(Loc.Get("quest.lyris_shrine.woman_3"));
        gms.WriteLine("");
        await Pacing.Wait(1500);

        gms.SetColor("bright_cyan");
        // LocDialogueHint(0), (1) and later index 2 of DialogueHints are used in that order as the
        // stages of her dialogue. Text is wrapped at 79 columns.
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, $"\"{lyris.LocDialogueHint(0)}\"", "", 79);
        gms.WriteLine("");
        await Pacing.Wait(2000);

        // Lyris reveals herself
        gms.SetColor("white");
        gms.WriteLine(Loc.Get("quest.lyris_shrine.studies"));
        gms.WriteLine("");
        gms.SetColor("cyan");
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, $"\"{lyris.LocDialogueHint(1)}\"", "", 79);
        gms.WriteLine("");
        await Pacing.Wait(2000);

        // Character details
        gms.SetColor("yellow");
        gms.WriteLine(Loc.Get("quest.lyris_shrine.this_is", lyris.Name, lyris.LocTitle));
        // RoleName comes from InnLocation, so the combat role is worded the same way the inn shows
        // it.
        gms.WriteLine(Loc.Get("quest.lyris_shrine.role", InnLocation.RoleName(lyris.CombatRole)));
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, Loc.Get("quest.lyris_shrine.abilities", string.Join(", ", lyris.LocAbilities)), "", 79);
        gms.WriteLine("");
        gms.SetColor("gray");
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, lyris.LocBackstory, "", 79);
        gms.WriteLine("");
        await Pacing.Wait(1500);

        // Player choice
        gms.SetColor("bright_yellow");
        // Screen-reader mode shows the three keys through WriteSRMenuOption with their own labels.
        // The visual mode prints bracketed keys with the quest texts.
        if (IsScreenReader)
        {
            WriteSRMenuOption("R", Loc.Get("dungeon.ask_join"), keyColor: "bright_yellow");
            WriteSRMenuOption("T", Loc.Get("dungeon.talk_more"), keyColor: "bright_yellow");
            WriteSRMenuOption("L", Loc.Get("dungeon.leave_prayers"), keyColor: "bright_yellow");
        }
        else
        {
            gms.WriteLine("[R] " + Loc.Get("quest.lyris_shrine.option_join"));
            gms.WriteLine("[T] " + Loc.Get("quest.lyris_shrine.option_talk"));
            gms.WriteLine("[L] " + Loc.Get("quest.lyris_shrine.option_leave"));
        }
        gms.WriteLine("");

        // GetChoice takes any input. Anything other than R or T, in either case, falls to the
        // default branch as a polite refusal.
        var choice = await GetChoice();

        switch (choice.ToUpper())
        {
            case "R":
                // The recruit attempt can still fail. The joining text and the news item only
                // appear when it reports success.
                if (await TryRecruitCompanionInDungeon(CompanionId.Lyris, player))
                {
                    gms.SetColor("bright_green");
                    gms.WriteLine("");
                    gms.WriteLine(Loc.Get("quest.lyris_shrine.rises", lyris.Name));
                    gms.WriteLine(Loc.Get("quest.lyris_shrine.rises_quote"));
                    gms.WriteLine("");
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("quest.lyris_shrine.warning"));
                    NewsSystem.Instance.Newsy(false, Loc.Get("dungeon.news_lyris_found", player.Name2, lyris.Name));
                }
                break;
            case "T":
                gms.WriteLine("");
                gms.SetColor("cyan");
                gms.WriteLine(Loc.Get("quest.lyris_shrine.speaks", lyris.Name));
                gms.WriteLine("");
                gms.SetColor("white");
                UsurperRemake.UI.UIHelper.WriteWrapped(gms, lyris.LocDescription, "", 79);
                gms.WriteLine("");
                // The personal quest lines appear only when the companion has a non-empty
                // PersonalQuestDescription, although the localised fields are what get printed.
                if (!string.IsNullOrEmpty(lyris.PersonalQuestDescription))
                {
                    gms.SetColor("bright_magenta");
                    gms.WriteLine(Loc.Get("quest.lyris_shrine.personal_quest", lyris.LocQuestName));
                    UsurperRemake.UI.UIHelper.WriteWrapped(gms, $"\"{lyris.LocQuestDescription}\"", "", 79);
                    gms.WriteLine("");
                }
                gms.SetColor("cyan");
                gms.WriteLine($"\"{lyris.DialogueHints[2]}\"");
                gms.WriteLine("");
                if (await gms.AskYesNoAsync(Loc.Get("quest.lyris_shrine.ask_join_yn")))
                {
                    // A second chance to recruit after the talk. Its result isn't checked, so no
                    // joining text or news follows here.
                    await TryRecruitCompanionInDungeon(CompanionId.Lyris, player);
                }
                break;
            default:
                gms.SetColor("gray");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("quest.lyris_shrine.nod_leave", lyris.Name));
                gms.WriteLine(Loc.Get("quest.lyris_shrine.meet_again"));
                break;
        }

        // Set after the switch, so refusing or only talking also ends the meeting for good.
        story.SetStoryFlag("lyris_shrine_encounter_complete", true);
        await gms.PressAnyKey();
        return true;
    }

    /// <summary>
    /// Apply one-combat trap-resist buff from settlements (Ironhaven blessing).
    /// Consumes one combat stack on damaging trap. Returns the buffed damage.
    ///
    /// Must run BEFORE HP subtraction in every trap case so the buffed value
    /// is what's displayed and applied — otherwise the buff has zero effect.
    /// </summary>
    private int ApplyTrapResistBuff(Character player, int rawDamage)
    {
        // Only settlement buff type 5 changes trap damage. Any other buff, or none, returns the
        // raw value untouched.
        if (!player.HasSettlementBuff || player.SettlementBuffType != 5) return rawDamage;
        // No-damage early return — DO NOT fall through and consume a stack.
        if (rawDamage <= 0) return rawDamage;
        // The buff value is a fraction taken off the damage, and the cast truncates. With 30
        // damage and a value of 0.25 the result is (int)22.5 = 22.
        int buffed = (int)(rawDamage * (1f - player.SettlementBuffValue));
        // Each damaging trap uses one stack. When the count reaches 0 or less, the type and value
        // are cleared, which turns the buff off for later calls.
        player.SettlementBuffCombats--;
        if (player.SettlementBuffCombats <= 0)
        {
            player.SettlementBuffType = 0;
            player.SettlementBuffValue = 0f;
        }
        return buffed;
    }

    /// <summary>
    /// Trap event. After an evasion roll, one of five traps fires. Three of them deal depth-scaled
    /// damage that first goes through the settlement buff and then may be halved by a stat check.
    /// HP never drops below 1 from a trap.
    /// </summary>
    private async Task TrapEncounter()
    {
        gms.SetColor("red");
        gms.WriteLine(GameConfig.ScreenReaderMode ? Loc.Get("dungeon.trap_header_sr") : Loc.Get("dungeon.trap_header_visual"));
        gms.WriteLine("");

        Character player = GetCurrentPlayer();

        // Chance to dodge the trap entirely
        int evasionChance = GetTrapEvasionChance(player);
        if (TryEvadeTrap(player, 50))
        {
            gms.SetColor("green");
            gms.WriteLine(Loc.Get("dungeon.trap_reflexes_save"));
            gms.WriteLine(Loc.Get("dungeon.trap_dodge_entirely", player.Agility));
            await gms.PressAnyKey();
            return;
        }

        gms.SetColor("yellow");
        gms.WriteLine(Loc.Get("dungeon.trap_no_react", player.Agility, evasionChance));
        await Pacing.Wait(300); // Brief pause before trap effect

        // Next(5) picks one of five traps with equal odds: fall, poison darts, rune, net
        // (harmless) and tripwire (gold).
        int trap = dungeonRandom.Next(5);

        switch (trap)
        {
            case 0:
                gms.WriteLine(Loc.Get("dungeon.trap_floor_gives_way"), "white");
                // On floor 10 a fall deals 30 to 39 before the buff. The buff applies first, then
                // a passed Agility check halves the result with integer division.
                int fallDamage = currentDungeonLevel * 3 + dungeonRandom.Next(10);
                fallDamage = ApplyTrapResistBuff(player, fallDamage);
                if (TrapMitigationCheck(player, player.Agility, "ui.stat_agility"))
                    fallDamage /= 2;
                player.HP = Math.Max(1, player.HP - fallDamage);  // Trap damage is mitigated; the player is at least conscious
                gms.WriteLine(Loc.Get("dungeon.trap_fall_damage", fallDamage), "red");
                break;

            case 1:
                gms.WriteLine(Loc.Get("dungeon.trap_poison_darts"), "white");
                // On floor 10 the darts deal 20 to 27. The order is the same: buff, then a halving
                // on a passed Constitution check.
                int dartDamage = currentDungeonLevel * 2 + dungeonRandom.Next(8);
                dartDamage = ApplyTrapResistBuff(player, dartDamage);
                bool dartResisted = TrapMitigationCheck(player, player.Constitution, "ui.stat_constitution");
                if (dartResisted)
                    dartDamage /= 2;
                player.HP = Math.Max(1, player.HP - dartDamage);  // Trap damage is mitigated; the player is at least conscious
                // A passed Constitution check also prevents the poison, so TryResistPoison is only
                // called when that check failed.
                if (dartResisted || player.TryResistPoison())
                {
                    gms.WriteLine(Loc.Get("dungeon.toad_resist_poison"), "bright_green");
                }
                else
                {
                    // Max keeps any stronger poison or longer duration already on the player. On
                    // floor 10 the duration is at least 5 + 2 = 7 turns.
                    player.Poison = Math.Max(player.Poison, 1);
                    player.PoisonTurns = Math.Max(player.PoisonTurns, 5 + currentDungeonLevel / 5);
                    gms.WriteLine(Loc.Get("dungeon.trap_dart_damage_poisoned", dartDamage), "magenta");
                }
                break;

            case 2:
                gms.WriteLine(Loc.Get("dungeon.trap_rune_explodes"), "bright_magenta");
                // The rune is the hardest trap: on floor 10 it deals 50 to 64 before the buff, and
                // a Wisdom check halves it.
                int magicDamage = currentDungeonLevel * 5 + dungeonRandom.Next(15);
                magicDamage = ApplyTrapResistBuff(player, magicDamage);
                if (TrapMitigationCheck(player, player.Wisdom, "ui.stat_wisdom"))
                    magicDamage /= 2;
                player.HP = Math.Max(1, player.HP - magicDamage);  // Trap damage is mitigated; the player is at least conscious
                gms.WriteLine(Loc.Get("dungeon.trap_magic_damage", magicDamage), "red");
                break;

            case 3:
                gms.WriteLine(Loc.Get("dungeon.trap_net_falls"), "white");
                gms.WriteLine(Loc.Get("dungeon.trap_struggle_free"), "gray");
                break;

            case 4:
                gms.WriteLine(Loc.Get("dungeon.trap_tripwire"), "white");
                gms.WriteLine(Loc.Get("dungeon.trap_broken_nothing"), "green");
                // Random treasure found
                gms.WriteLine(Loc.Get("dungeon.trap_find_gold"), "yellow");
                // The tripwire trap pays a flat 50 gold per floor, so 500 on floor 10.
                player.Gold += currentDungeonLevel * 50;
                break;
        }

        await gms.PressAnyKey();
    }
    /// <summary>
    /// Shows the scroll text and then hands all of the reading and its effects to
    /// HandleMagicScroll, followed by one key prompt.
    /// </summary>
    private async Task AncientScrollEncounter()
    {
        gms.SetColor("bright_cyan");
        gms.WriteLine(Loc.Get("dungeon.ancient_scroll_header"));
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.ancient_scroll_discover"), "white");
        gms.WriteLine(Loc.Get("dungeon.ancient_scroll_symbols"), "gray");

        // Attempt to read the scroll
        await HandleMagicScroll();

        await gms.PressAnyKey();
    }
    /// <summary>
    /// Ghost dice game. The player stakes between 100 gold and half their gold, and each side rolls
    /// 2d6. A higher roll wins the stake, a lower roll loses it, and a tie changes nothing.
    /// </summary>
    private async Task GamblingGhostEncounter()
    {
        gms.SetColor("bright_white");
        gms.WriteLine(Loc.Get("dungeon.ghost_header"));
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("dungeon.ghost_appears"), "cyan");
        gms.WriteLine(Loc.Get("dungeon.ghost_greeting"), "yellow");
        gms.WriteLine(Loc.Get("dungeon.ghost_dice"), "gray");
        gms.WriteLine("");

        var player = GetCurrentPlayer();

        // Ghost's dice game - bet between 100 and half the player's gold
        long minBet = 100;
        // Integer half of the gold. With 100 to 199 gold the upper limit falls below 100, so no
        // bet can pass the range check and the ghost leaves.
        long maxBet = player.Gold / 2; // Limit to half gold for safety

        if (player.Gold < minBet)
        {
            gms.WriteLine(Loc.Get("dungeon.ghost_no_gold"), "yellow");
            gms.WriteLine(Loc.Get("dungeon.ghost_fades_disappointed"), "gray");
            await gms.PressAnyKey();
            return;
        }

        gms.WriteLine(Loc.Get("dungeon.ghost_place_bet", minBet, maxBet), "yellow");

        var betInput = await gms.GetInput(Loc.Get("dungeon.ghost_bet_prompt"));
        // Non-numeric input, or a stake outside minBet to maxBet, ends the game without any gold
        // changing.
        if (!long.TryParse(betInput, out long bet) || bet < minBet || bet > maxBet)
        {
            gms.WriteLine(Loc.Get("dungeon.ghost_coward"), "yellow");
            gms.WriteLine(Loc.Get("dungeon.ghost_fades"), "gray");
            await gms.PressAnyKey();
            return;
        }

        gms.WriteLine(Loc.Get("dungeon.ghost_you_bet", bet), "white");
        gms.WriteLine(Loc.Get("dungeon.ghost_rolls"), "gray");

        await Pacing.Wait(1500);

        // Ghost's roll
        int ghostRoll = dungeonRandom.Next(1, 7) + dungeonRandom.Next(1, 7); // 2d6
        gms.WriteLine(Loc.Get("dungeon.ghost_roll_result", ghostRoll), "cyan");
        gms.WriteLine(Loc.Get("dungeon.ghost_your_turn"), "gray");

        await Pacing.Wait(1000);

        // Player's roll
        int playerRoll = dungeonRandom.Next(1, 7) + dungeonRandom.Next(1, 7); // 2d6
        gms.WriteLine(Loc.Get("dungeon.ghost_player_roll", playerRoll), "yellow");

        // The payout is even money. Since the stake is at most half the gold, a loss can't take
        // gold below zero.
        if (playerRoll > ghostRoll)
        {
            // Player wins
            gms.SetColor("green");
            gms.WriteLine(Loc.Get("dungeon.ghost_you_win"));
            gms.WriteLine(Loc.Get("dungeon.ghost_pays", bet), "yellow");
            player.Gold += bet;
        }
        else if (playerRoll < ghostRoll)
        {
            // Player loses
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.ghost_you_lose"));
            gms.WriteLine(Loc.Get("dungeon.ghost_cackles"), "yellow");
            player.Gold -= bet;
        }
        else
        {
            // Tie
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("dungeon.ghost_tie"));
            gms.WriteLine(Loc.Get("dungeon.ghost_tie_msg"), "yellow");
        }

        gms.WriteLine(Loc.Get("dungeon.ghost_fades_shadows"), "gray");
        await gms.PressAnyKey();
    }
    /// <summary>
    /// Potion cache. It rolls 1 to 5 potions, fills free healing slots first and gives the rest to
    /// mana slots for mana classes. Whatever doesn't fit is reported as left behind.
    /// </summary>
    private async Task PotionCacheEncounter()
    {
        gms.SetColor("bright_green");
        gms.WriteLine(GameConfig.ScreenReaderMode ? Loc.Get("dungeon.potion_cache_header_sr") : "✚ " + Loc.Get("dungeon.potion_cache_header") + " ✚");
        gms.WriteLine("");

        Character player = GetCurrentPlayer();

        string[] cacheMessages = new string[] {
            Loc.Get("dungeon.potion_cache_msg_1"),
            Loc.Get("dungeon.potion_cache_msg_2"),
            Loc.Get("dungeon.potion_cache_msg_3"),
            Loc.Get("dungeon.potion_cache_msg_4"),
            Loc.Get("dungeon.potion_cache_msg_5")
        };
        // One of the five flavour texts, picked uniformly.
        gms.WriteLine(cacheMessages[dungeonRandom.Next(cacheMessages.Length)], "cyan");
        gms.WriteLine("");

        // Generate random number of potions - roguelike style
        int potionsFound = dungeonRandom.Next(1, 6);
        // The free slots are the cap minus the current count. Mana slots count only for mana
        // classes and are 0 for everyone else.
        int healSlotsAvailable = player.MaxPotions - player.Healing;
        int manaSlotsAvailable = player.IsManaClass ? player.MaxManaPotions - player.ManaPotions : 0;

        if (healSlotsAvailable <= 0 && manaSlotsAvailable <= 0)
        {
            gms.WriteLine(Loc.Get("dungeon.potion_cache_max"), "yellow");
            gms.WriteLine(Loc.Get("dungeon.potion_cache_leave"), "gray");
        }
        else
        {
            // Healing gets first claim. For example, with 4 found, 1 free healing slot and 2 free
            // mana slots, healFound = 1, manaFound = min(3, 2) = 2, and 1 potion is left behind.
            int healFound = Math.Min(potionsFound, Math.Max(0, healSlotsAvailable));
            int manaFound = Math.Min(potionsFound - healFound, Math.Max(0, manaSlotsAvailable));

            if (healFound > 0)
            {
                player.Healing += healFound;
                gms.SetColor("green");
                gms.WriteLine(Loc.Get("dungeon.potion_cache_collect", healFound));
            }
            if (manaFound > 0)
            {
                player.ManaPotions += manaFound;
                gms.SetColor("blue");
                gms.WriteLine(Loc.Get("dungeon.find_mana_potions", manaFound));
            }

            // The healing count is always shown after collecting. The mana count only for mana
            // classes.
            gms.WriteLine(Loc.Get("dungeon.potion_cache_count", player.Healing, player.MaxPotions), "cyan");
            if (player.IsManaClass)
                gms.WriteLine(Loc.Get("dungeon.mana_potions_count", player.ManaPotions, player.MaxManaPotions), "bright_blue");

            int totalFound = healFound + manaFound;
            // This can only happen when both slot types filled up before every potion found a
            // place.
            if (totalFound < potionsFound)
            {
                gms.WriteLine(Loc.Get("dungeon.potion_cache_left_behind", potionsFound - totalFound), "gray");
            }
        }

        await gms.PressAnyKey();
    }

    /// <summary>
    /// Merchant event. Trading opens MerchantTradeMenu, and attacking starts a fight against a
    /// merchant monster, with depth-scaled loot on victory and darkness for the robbery. Leaving or
    /// pressing Enter ends the meeting.
    /// </summary>
    private async Task MerchantEncounter()
    {
        var player = GetCurrentPlayer();
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("dungeon.merchant"), "green", width: 55);
        gms.WriteLine("");
        gms.SetColor("white");
        gms.WriteLine(Loc.Get("dungeon.merchant_appears"));
        gms.WriteLine(Loc.Get("dungeon.merchant_greeting_text"));
        gms.WriteLine("");

        string input;
        // The prompt repeats until the input, upper-cased, is T, A, L or empty. Both L and empty
        // lead to the goodbye branch.
        do
        {
            input = (await gms.GetInput(Loc.Get("dungeon.merchant_trade_or_attack"))).ToUpper();
        } while (input != "T" && input != "A" && input != "L" && input != "");

        if (input == "T")
        {
            await MerchantTradeMenu(player);
        }
        else if (input == "A")
        {
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.merchant_rob"));
            gms.WriteLine("");
            await Pacing.Wait(1000);
            var merchant = CreateMerchantMonster();
            var combatEngine = new CombatEngine(gms);
            // The merchant fight uses the same settings as the shrine spirit: current teammates, a
            // monk offer, and not counted as a dungeon fight.
            var result = await combatEngine.PlayerVsMonster(player, merchant, teammates: teammates, offerMonkEncounter: true, isDungeonFight: false);

            if (result.ShouldReturnToTemple)
            {
                gms.SetColor("yellow");
                gms.WriteLine(Loc.Get("dungeon.awaken_temple"));
                await Pacing.Wait(2000);
                await NavigateToLocation(GameLocation.Temple);
                return;
            }

            if (result.Outcome == CombatOutcome.Victory)
            {
                // On floor 10 the loot is 1000 to 1199 gold before any split.
                long loot = currentDungeonLevel * 100 + dungeonRandom.Next(200);
                // Only living grouped players count as sharers. Other teammates get no share.
                var activeTeammates = teammates?.Where(t => t != null && t.IsAlive && t.IsGroupedPlayer).ToList();

                if (activeTeammates != null && activeTeammates.Count > 0)
                {
                    // Loot is shared among all participants
                    int participants = activeTeammates.Count + 1; // Player + teammates
                    // Integer division drops the remainder. 1150 gold among 3 participants gives
                    // 383 each, and 1 gold isn't paid out.
                    long sharePerPerson = loot / participants;

                    // Give player their share
                    player.Gold += sharePerPerson;
                    // Besides gold, each participant gets up to 3 healing potions, capped at their
                    // own MaxPotions.
                    player.Healing = Math.Min(player.MaxPotions, player.Healing + 3);
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("dungeon.merchant_loot_split", sharePerPerson, participants));

                    // Give each teammate their share through the teammate system
                    foreach (var teammate in activeTeammates)
                    {
                        teammate.Gold += sharePerPerson;
                        teammate.Healing = Math.Min(teammate.MaxPotions, teammate.Healing + 3);
                        // Each teammate takes the same alignment hit as the leader
                        AlignmentSystem.Instance.ChangeAlignment(teammate, 10, false, "dungeon.merchant_rob_group");
                        // The gold change is recorded for each teammate's statistics, if that
                        // object exists.
                        teammate.Statistics?.RecordGoldChange(teammate.Gold);

                        // Send messages to teammate if they have a remote connection
                        if (teammate.RemoteTerminal != null)
                        {
                            teammate.RemoteTerminal.SetColor("yellow");
                            teammate.RemoteTerminal.WriteLine(Loc.Get("dungeon.merchant_loot", sharePerPerson));
                            teammate.RemoteTerminal.SetColor("red");
                            teammate.RemoteTerminal.WriteLine(Loc.Get("dungeon.merchant_darkness"));
                        }
                    }
                }
                else
                {
                    // Solo adventurer gets all the loot
                    player.Gold += loot;
                    player.Healing = Math.Min(player.MaxPotions, player.Healing + 3);
                    gms.SetColor("yellow");
                    gms.WriteLine(Loc.Get("dungeon.merchant_loot", loot));
                }
            }

            // Runs for every attack that doesn't end in a Temple return, won or not, so the leader
            // always takes this darkness for the attempt.
            AlignmentSystem.Instance.ChangeAlignment(player, 10, false, "dungeon.merchant_rob_leader");
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("dungeon.merchant_darkness"));
        }
        else
        {
            gms.SetColor("gray");
            gms.WriteLine(Loc.Get("dungeon.merchant_goodbye"));
        }

        await gms.PressAnyKey();
    }
}
