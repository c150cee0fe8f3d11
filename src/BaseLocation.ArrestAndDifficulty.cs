/*
 * Handles a murder arrest and an in-game difficulty change. After a murder the deed is recorded
 * and royal guards confront the player. Surrendering or losing the fight leads to a 50% roll
 * between execution and prison, and a mental collapse skips that roll and always leads to prison.
 * Execution calls Die on the player and, in online mode, throws an exception. Prison halves gold,
 * resets escape state and leaves by LocationExitException, while beating the guards returns
 * normally. Changing difficulty shows a menu, asks for confirmation before Nightmare, then writes
 * the choice to the player and DifficultySystem and saves.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Spectre.Console;
using UsurperRemake;
using UsurperRemake.BBS;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>
/// Base class for all locations in the game
/// </summary>
public abstract partial class BaseLocation
{
    /// <summary>
    /// Records the murder, then the royal guard confronts the player: surrender or fight,
    /// followed by a possible death sentence or prison.
    /// </summary>
    private async Task CommitMurderAndArrest(Character player, NPC victim)
    {
        // Recorded before any prompt or combat, so the murder is logged whichever outcome follows.
        GodDeedSystem.Record(player, GodAct.Murder, gms);

        await Pacing.Wait(1500);

        gms.SetColor("bright_red");
        gms.WriteLine("");
        gms.WriteLine("  ══════════════════════════════════════════");
        gms.WriteLine("         " + Loc.Get("base.crowns_justice"));
        gms.WriteLine("  ══════════════════════════════════════════");
        gms.WriteLine("");
        gms.SetColor("white");
        gms.WriteLine("  " + Loc.Get("base.guards_surround"));
        gms.SetColor("red");
        gms.WriteLine("  \"" + Loc.Get("base.arrest_for_murder", victim.Name2 ?? victim.Name) + "\"");
        gms.WriteLine("");

        await Pacing.Wait(2000);

        gms.SetColor("red");
        gms.WriteLine(Loc.Get("street_encounter.guard.halt"));
        gms.SetColor("magenta");
        gms.WriteLine(Loc.Get("street_encounter.guard.looking_for_you", player.Darkness));
        gms.WriteLine("");
        gms.Write("  [", "white");
        gms.Write("S", "bright_yellow");
        gms.Write("]" + Loc.Get("street_encounter.guard.opt_surrender") + "  [", "white");
        gms.Write("F", "bright_yellow");
        gms.Write("]" + Loc.Get("street_encounter.hostile.opt_fight"), "white");

        bool playerSurrendered = false;
        bool collapseEscape = false;
        // Reads keys until S or F arrives; ToUpperInvariant makes lower case count, and every
        // other key is ignored with no way to cancel.
        while (true)
        {
            string choice = (await gms.GetKeyInput()).ToUpperInvariant();
            if (choice == "S") { playerSurrendered = true; break; }
            if (choice == "F") break;
        }

        if (playerSurrendered)
        {
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("street_encounter.guard.arrested"));
            gms.WriteLine("");
            // A due collapse sets collapseEscape, which blocks the death roll below, so this
            // player always goes to prison instead.
            if (MentalSystem.CollapseDue(currentPlayer))
                collapseEscape = true;
        }

        // Player fights the royal guard — they're much tougher than a random street enemy
        bool guardVictory;
        if (!playerSurrendered)
        {
            Monster[] guardMonsters = new Monster[5];
            // Five identical guards five levels above the player. At player level 10, guardLevel
            // is 15: HP is 1500 + 15^1.4 × 25, about 2607. Strength is 63, Defence 45, WeapPow 30
            // and ArmPow 20, since integer division gives 30 / 3 = 10.
            int guardLevel = currentPlayer.Level + 5;
            for (int i = 0; i < 5; i++)
            {
                long guardHp = (long)(100 * guardLevel + Math.Pow(guardLevel, 1.4) * 25);
                guardMonsters[i] = new Monster
                {
                    Name = MonsterNames.FromKey("base.royal_guard"),
                    Level = guardLevel,
                    HP = guardHp,
                    MaxHP = guardHp,
                    Strength = 18 + guardLevel * 3,
                    Defence = 15 + guardLevel * 2,
                    WeapPow = 15 + guardLevel,
                    ArmPow = 10 + guardLevel * 2 / 3,
                    WeaponName = "Halberd",
                    ArmorName = "Half-Plate",
                };
            }

            // Set only for the length of this combat; the finally block resets it.
            player.IsArrestCombat = true;

            CombatResult guardResult;
            try
            {
                var guardCombatEngine = new CombatEngine(gms);
                guardResult = await guardCombatEngine.PlayerVsMonsters(
                    player, guardMonsters.ToList(), null, true, false, false);
            }
            finally
            {
                // Always cleared, so a thrown exception must not leave it set.
                player.IsArrestCombat = false;
            }

            // Only CombatOutcome.Victory counts as a win; every other outcome falls into the
            // overpowered branch unless a collapse is reported.
            guardVictory = guardResult.Outcome == CombatOutcome.Victory;
            // Collapse is checked before victory, so a collapse overrides any other combat result
            // and blocks the death roll.
            if (guardResult.MentalCollapseNotFought)
            {
                // Mental collapse during the fight: treated as arrested.
                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("mental.collapse_before_fight"));
                playerSurrendered = true;
                collapseEscape = true;
            }
            else if (guardVictory)
            {
                // Player killed the royal guard — a dark act
                AlignmentSystem.Instance.ChangeAlignment(player, 100, false, "murder");
                gms.SetColor("red");
                gms.WriteLine(Loc.Get("street_encounter.guard.darkness_guards"));

                // With playerSurrendered false, neither sentence branch runs, and the method
                // returns after the key press with the player left where they were.
                playerSurrendered = false;
                await gms.PressAnyKey();
            }
            else
            {
                gms.SetColor("yellow");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("street_encounter.guard.overpowered"));
                playerSurrendered = true;
            }
        }

        // Death sentence: 50% chance if player was arrested
        bool deathSentence = !collapseEscape && Random.Shared.Next(100) < 50 && playerSurrendered;

        if (deathSentence)
        {
            gms.SetColor("bright_red");
            gms.WriteLine("  ══════════════════════════════════════════");
            gms.WriteLine("              " + Loc.Get("base.death_sentence"));
            gms.WriteLine("  ══════════════════════════════════════════");
            gms.WriteLine("");
            gms.SetColor("red");
            gms.WriteLine("  " + Loc.Get("base.magistrate_verdict"));
            gms.WriteLine("");
            gms.SetColor("bright_red");
            gms.WriteLine("  \"" + Loc.Get("base.sentenced_to_death_1"));
            gms.WriteLine("   " + Loc.Get("base.sentenced_to_death_2") + "\"");
            gms.WriteLine("");
            gms.SetColor("dark_red");
            gms.WriteLine("  " + Loc.Get("base.executioner_axe"));
            gms.WriteLine("");

            await Pacing.Wait(3000);

            // News is posted only in online mode.
            if (DoorMode.IsOnlineMode)
            {
                NewsSystem.Instance?.Newsy($"⚖ {Loc.Get("base.news_executed", player.Name2, victim.Name2 ?? victim.Name)}");
            }

            // Only a Player is killed. For any other Character the verdict text is shown, and the
            // method returns without dying or going to prison.
            if (player is Player executedPlayer)
            {
                if (DoorMode.IsOnlineMode)
                {
                    // Online, a failure inside Die is logged and swallowed, so the key prompt and
                    // the exit exception below still run.
                    try
                    {
                        executedPlayer.Die();
                        DebugLogger.Instance?.Log(DebugLogger.LogLevel.Info, "MURDER", $"Executed player {executedPlayer.Name2}");
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.Instance?.Log(DebugLogger.LogLevel.Error, "MURDER", $"Failed to Kill executed player: {ex.Message}");
                    }
                }
                else
                {
                    executedPlayer.Die();
                }

                gms.SetColor("gray");
                gms.WriteLine("  " + Loc.Get("base.press_key_exit"));
                await gms.PressAnyKey();

                if (DoorMode.IsOnlineMode)
                {
                    // Online play leaves through a plain Exception whose message is
                    // "CHARACTER_EXECUTED"; offline, the method simply returns after the key
                    // press.
                    throw new Exception("CHARACTER_EXECUTED");
                }
            }
        }
        else if (playerSurrendered)
        {
            gms.SetColor("bright_yellow");
            gms.WriteLine("  ══════════════════════════════════════════");
            gms.WriteLine("              " + Loc.Get("base.life_spared"));
            gms.WriteLine("  ══════════════════════════════════════════");
            gms.WriteLine("");
            gms.SetColor("white");
            gms.WriteLine("  " + Loc.Get("base.magistrate_mercy"));
            gms.SetColor("yellow");
            gms.WriteLine("");
            gms.WriteLine("  \"" + Loc.Get("base.sentenced_prison_1"));
            gms.WriteLine("   " + Loc.Get("base.sentenced_prison_2") + "\"");
            gms.WriteLine("");
            gms.SetColor("red");
            gms.WriteLine("  \"" + Loc.Get("base.possessions_confiscated") + "\"");
            gms.WriteLine("");

            await Pacing.Wait(2000);

            // Imprison: seize half the gold and set the days in prison
            if (player is Player prisonPlayer)
            {
                // goldTaken is read before the halving, and both use integer division on the same
                // value: 101 gold reports 50 taken and leaves 50.
                long goldTaken = prisonPlayer.Gold / 2;
                prisonPlayer.Gold /= 2;
                // Sets a two-day sentence.
                prisonPlayer.DaysInPrison = 2;
                GodDeedSystem.Record(prisonPlayer, GodAct.Imprisoned, gms);

                // Fresh murder conviction resets the escape state
                prisonPlayer.IsMurderConvict = true;
                // Escape count and cell door are reset so a new conviction starts from a closed
                // cell with no escapes.
                prisonPlayer.PrisonEscapes = 0;
                prisonPlayer.CellDoorOpen = false;

                // Recalculated after gold and prison state change, so the derived stats reflect
                // the confiscation.
                prisonPlayer.RecalculateStats();

                gms.SetColor("gray");
                gms.WriteLine(Loc.Get("base.gold_confiscated", goldTaken));
                gms.WriteLine("");
                gms.SetColor("bright_red");
                gms.WriteLine("  " + Loc.Get("base.dragged_to_prison"));
                gms.WriteLine("  " + Loc.Get("base.no_escape"));
                gms.WriteLine("");
            }

            if (DoorMode.IsOnlineMode)
            {
                NewsSystem.Instance?.Newsy($"⚖ {Loc.Get("base.news_imprisoned", player.Name2, victim.Name2 ?? victim.Name)}");
            }

            gms.SetColor("gray");
            gms.WriteLine("  " + Loc.Get("base.press_key_continue"));
            await gms.PressAnyKey();

            // Thrown outside the Player check, so a non-Player character who surrenders is also
            // sent to the Prison location.
            throw new LocationExitException(GameLocation.Prison);
        }
    }

    /// <summary>
    /// Lets the player pick a new difficulty; Nightmare asks for confirmation first.
    /// </summary>
    private async Task ChangeDifficulty()
    {
        gms.ClearScreen();
        // Screen readers get the plain header line instead of the 78-wide box drawing.
        if (IsScreenReader)
            gms.WriteLine(Loc.Get("prefs.difficulty_header"));
        else
            WriteBoxHeader(Loc.Get("prefs.difficulty_header"), "bright_yellow", 78);
        gms.WriteLine("");
        gms.SetColor("white");
        gms.Write(Loc.Get("prefs.difficulty_current") + " ");
        gms.SetColor(DifficultySystem.GetColor(currentPlayer.Difficulty));
        gms.WriteLine(DifficultySystem.GetLocalizedName(currentPlayer.Difficulty));
        gms.WriteLine("");

        // This table drives only the display; the switch below maps the same four keys separately,
        // so both must be changed together.
        var options = new (string Key, DifficultyMode Mode)[]
        {
            ("E", DifficultyMode.Easy),
            ("N", DifficultyMode.Normal),
            ("H", DifficultyMode.Hard),
            ("!", DifficultyMode.Nightmare),
        };
        foreach (var (key, mode) in options)
        {
            if (IsScreenReader)
            {
                // Screen-reader format puts key, name and description on one plain line with no
                // colour changes.
                gms.WriteLine($"{key}. {DifficultySystem.GetLocalizedName(mode)} - {DifficultySystem.GetLocalizedDescription(mode)}");
            }
            else
            {
                gms.SetColor("darkgray");
                gms.Write("[");
                gms.SetColor("bright_yellow");
                gms.Write(key);
                gms.SetColor("darkgray");
                gms.Write("] ");
                gms.SetColor(DifficultySystem.GetColor(mode));
                // Names are left-padded to 11 characters so the descriptions line up in one
                // column.
                gms.Write($"{DifficultySystem.GetLocalizedName(mode),-11}");
                gms.SetColor("gray");
                gms.WriteLine(DifficultySystem.GetLocalizedDescription(mode));
            }
        }
        gms.WriteLine("");
        gms.SetColor("white");

        // Trim and ToUpperInvariant let "e" or " E " select Easy.
        string input = (await gms.GetInput(Loc.Get("prefs.difficulty_prompt"))).Trim().ToUpperInvariant();
        DifficultyMode? chosen = input switch
        {
            "E" => DifficultyMode.Easy,
            "N" => DifficultyMode.Normal,
            "H" => DifficultyMode.Hard,
            "!" => DifficultyMode.Nightmare,
            _ => null,
        };

        // Unknown input, or choosing the current mode, returns without changing or saving
        // anything.
        if (!chosen.HasValue || chosen.Value == currentPlayer.Difficulty)
        {
            gms.WriteLine(Loc.Get("prefs.difficulty_unchanged"), "gray");
            await Pacing.Wait(800);
            return;
        }

        if (chosen.Value == DifficultyMode.Nightmare)
        {
            gms.WriteLine("");
            gms.SetColor("bright_red");
            gms.WriteLine(Loc.Get("creation.difficulty.nightmare_desc1"));
            gms.WriteLine(Loc.Get("creation.difficulty.nightmare_desc2"));
            gms.WriteLine(Loc.Get("creation.difficulty.nightmare_desc3"));
            gms.SetColor("red");
            gms.WriteLine(Loc.Get("prefs.difficulty_nightmare_note"));
            gms.WriteLine("");
            gms.SetColor("white");
            // Declining the Nightmare confirmation returns before any field is set, so nothing is
            // saved.
            if (!await gms.AskYesNoAsync(Loc.Get("creation.difficulty.nightmare_confirm"), false))
            {
                gms.WriteLine(Loc.Get("creation.difficulty.nightmare_wise"), "green");
                await Pacing.Wait(1200);
                return;
            }
        }

        currentPlayer.Difficulty = chosen.Value;
        // Nightmare stores the current level as its start level, raised to at least 1: level 0
        // stores 1, level 12 stores 12. Every other mode resets it to 0.
        currentPlayer.NightmareStartLevel = chosen.Value == DifficultyMode.Nightmare ? Math.Max(1, currentPlayer.Level) : 0;
        // The global setting is updated together with the player field, so both agree before the
        // save.
        DifficultySystem.CurrentDifficulty = chosen.Value;
        // Saved straight away, so the new difficulty persists without waiting for a later save.
        await GameEngine.Instance.SaveCurrentGame();

        gms.WriteLine("");
        gms.SetColor(DifficultySystem.GetColor(chosen.Value));
        gms.WriteLine(Loc.Get("prefs.difficulty_set", DifficultySystem.GetLocalizedName(chosen.Value)));
        await Pacing.Wait(1500);
    }
}
