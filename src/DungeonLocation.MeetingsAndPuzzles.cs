/*
 * Runs the dungeon's NPC encounters and puzzle rooms, rolling outcomes on dungeonRandom and
 * changing the current player's gold, HP, mana, buffs, alignment or experience directly.
 * NPCEncounter picks one of five scenes, some of which ask for a letter choice. PuzzleEncounter
 * splits evenly between a riddle presented by RiddleDatabase and a puzzle generated by
 * PuzzleSystem. FullPuzzleEncounter loops over the puzzle's attempts and sends each one to a
 * handler for the puzzle type, which reads input and returns whether it matched. Rewards and
 * failure damage scale with currentDungeonLevel and a difficulty derived from it, and
 * ShareEventRewardsWithGroup and BroadcastDungeonEvent pass some outcomes on to other players.
 */
using UsurperRemake.Systems;
using UsurperRemake.Utils;
using UsurperRemake.Data;
using static UsurperRemake.Systems.GameConfig;

namespace UsurperRemake.Locations;

/// <summary>
/// Special Encounters, Puzzles, and Treasure
/// </summary>
public partial class DungeonLocation
{
	/// <summary>
	/// Shows one encounter for the player from GetCurrentPlayer and applies its effects, then
	/// pauses two seconds and waits for a key. The one early exit is in the rival case, when the
	/// combat result sends the player to the Temple; that path skips the final pause and key wait.
	/// </summary>
	private async Task NPCEncounter()
    {
        gms.ClearScreen();
        gms.SetColor("cyan");
        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.encounter_header"));
        gms.WriteLine("");

        var player = GetCurrentPlayer();

        // Next(5) yields 0 to 4 with equal odds, one value per case below. The case labels and
        // their bodies show which scene each value runs.
        var encounterType = dungeonRandom.Next(5); // 0=magic, 1=helpful, 2=bandit, 3=wounded, 4=cloaked

        switch (encounterType)
        {
            case 0: // Magic encounter - Pixie bad date
                gms.SetColor("bright_magenta");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_appears"));
                gms.SetColor("magenta");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_giggles"));
                gms.WriteLine("");

                gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("C"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_catch"));
                gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("L"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_leave"));

                // Input validation: retry up to 3 times for pixie choice
                string pixieChoice = "";
                for (int pixieTry = 0; pixieTry < 3; pixieTry++)
                {
                    // Input is trimmed and upper-cased, so " c " counts as C.
                    pixieChoice = (await gms.GetInput(UsurperRemake.Systems.Loc.Get("ui.choice"))).Trim().ToUpper();
                    // Empty input counts as valid, so a bare Enter leaves the loop at once and
                    // ends up on the leave branch.
                    if (pixieChoice is "C" or "L" or "") break;
                    gms.SetColor("red");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("ui.invalid_choice"));
                    await UsurperRemake.Pacing.Wait(1000);
                }
                // After three invalid tries the last answer is still something other than C or L.
                // Clearing it keeps the value limited to C, L or empty. Anything but C falls
                // through to the else branch at the bottom, the same outcome as choosing to leave.
                if (pixieChoice is not "C" and not "L") pixieChoice = "";

                if (pixieChoice == "C")
                {
                    // Challenge success chance scales with the player's
                    // Dexterity stat (35% base + 1% per DEX, capped at 85%),
                    // so even maxed-DEX has a 15% chance to be tricked.
                    var pixieSuccessChance = Math.Min(85, 35 + (int)player.Dexterity);
                    // Next(100) yields 0 to 99, so a chance of N succeeds on N of the 100 values.
                    // For example, Dexterity 20 gives 35 + 20 = 55 percent.
                    bool challengeSuccess = dungeonRandom.Next(100) < pixieSuccessChance;
                    gms.WriteLine("");

                    if (challengeSuccess)
                    {
                        gms.SetColor("bright_magenta");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_caught"));
                        gms.WriteLine("");
                        gms.SetColor("magenta");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_eyes"));
                        gms.SetColor("bright_magenta");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_kiss_quote"));
                        gms.WriteLine("");

                        // Set HP and Mana to MAX
                        player.HP = player.MaxHP;
                        player.Mana = player.MaxMana;
                        gms.SetColor("bright_green");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_restored"));

                        // Well Rested buff: 5 combats of bonus loot
                        if (player.WellRestedCombats <= 0)
                        {
                            // A fresh buff grants 5 combats at a 0.15 bonus. An active buff keeps
                            // its current bonus and only gains 3 more combats.
                            player.WellRestedCombats = 5;
                            player.WellRestedBonus = 0.15f;
                            gms.SetColor("cyan");
                            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_blessing"));
                        }
                        else
                        {
                            // Already rested — extend duration
                            player.WellRestedCombats += 3;
                            gms.SetColor("cyan");
                            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_blessing_stronger"));
                        }

                        // Random gold reward
                        var goldReward = currentDungeonLevel * 100 + dungeonRandom.Next(200);
                        // On floor 4 this adds 400 plus 0 to 199, so the player gains 400 to 599
                        // gold.
                        player.Gold += goldReward;
                        gms.SetColor("yellow");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_gold", goldReward));
                        gms.SetColor("magenta");
                        gms.WriteLine("");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_vanish"));

                        // The same gold amount, with zero experience, is handed on for group
                        // sharing after the player has already been paid.
                        ShareEventRewardsWithGroup(player, goldReward, 0, "dungeon.reward_src_pixie_gift");
                        BroadcastDungeonEvent(lang => $"\u001b[35m  {UsurperRemake.Systems.Loc.GetIn(lang, "dungeon.bc_pixie_blessing", player.Name2)}\u001b[0m");
                    }
                    else
                    {
                        gms.SetColor("bright_red");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_dodge"));
                        gms.SetColor("magenta");
                        gms.WriteLine("");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_clumsy"));
                        gms.WriteLine("");
                        gms.SetColor("dark_magenta");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_dust"));

                        // Poison effect (player takes damage over time)
                        if (player.TryResistPoison())
                        {
                            gms.SetColor("bright_green");
                            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.toad_resist_poison"));
                        }
                        else
                        {
                            // Max keeps any existing poison or longer duration rather than
                            // shortening it. The turn count uses integer division: floor 10 gives
                            // at least 5 + 2 = 7 turns, and floor 4 gives 5.
                            player.Poison = Math.Max(player.Poison, 1);
                            player.PoisonTurns = Math.Max(player.PoisonTurns, 5 + currentDungeonLevel / 5); // Scales with floor depth
                            gms.SetColor("green");
                            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_poisoned"));
                        }

                        // Minor gold loss as fee
                        var goldLoss = Math.Min(player.Gold, currentDungeonLevel * 50 + dungeonRandom.Next(100));
                        // Capping at current gold means the loss never drives gold below zero. A
                        // player with no gold loses nothing and sees no message.
                        if (goldLoss > 0)
                        {
                            player.Gold -= goldLoss;
                            gms.SetColor("red");
                            gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_steals", goldLoss));
                        }

                        gms.SetColor("magenta");
                        gms.WriteLine("");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_cackles"));

                        BroadcastDungeonEvent(lang => $"\u001b[31m  {UsurperRemake.Systems.Loc.GetIn(lang, "dungeon.bc_pixie_cursed", player.Name2)}\u001b[0m");
                    }
                }
                else
                {
                    gms.SetColor("magenta");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_watch"));
                    gms.SetColor("gray");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.pixie_alone"));
                }
                break;

            case 1: // Wounded adventurer
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.wounded_adventurer"), "red");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.wounded_adventurer_map"), "yellow");
                gms.WriteLine("");

                // Reveal half the floor
                var roomsToReveal = currentFloor.Rooms.Take(currentFloor.Rooms.Count / 2);
                // Take uses the first half of the Rooms list in its stored order, with Count / 2
                // rounded down, so a floor of 9 rooms reveals 4. Rooms without monsters are also
                // marked cleared; rooms with monsters stay uncleared.
                foreach (var room in roomsToReveal)
                {
                    room.IsExplored = true;
                    if (!room.HasMonsters) room.IsCleared = true;
                }

                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.gain_knowledge"), "green");

                // Chance to discover a seal in the current room
                if (player != null)
                {
                    // The seal check uses the room the player currently stands in, not one of the
                    // rooms just revealed.
                    var encRoom = currentFloor.GetCurrentRoom();
                    if (encRoom != null)
                        await TryDiscoverSeal(player, encRoom);
                }
                BroadcastDungeonEvent(lang => $"\u001b[32m  {UsurperRemake.Systems.Loc.GetIn(lang, "dungeon.bc_map_revealed", player.Name2)}\u001b[0m");
                break;

            case 2: // Rival adventurer
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rival_blocks"), "red");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rival_mine"), "yellow");
                gms.WriteLine("");

                var choice = await gms.GetInput(UsurperRemake.Systems.Loc.Get("dungeon.rival_fight_prompt"));
                // Only F or N, in either case, does anything. Any other answer lets the rival go
                // with no effect.
                if (choice.ToUpper() == "F")
                {
                    // Floor 0 or below is raised to level 1, so each linear stat formula below
                    // starts from a positive base. For example, on floor 5 the first numeric
                    // formula gives 80 + 5 * 38 = 270.
                    var rivalLevel = Math.Max(1, currentDungeonLevel);
                    var rival = Monster.CreateMonster(
                        rivalLevel,
                        "Rival Adventurer",
                        80 + rivalLevel * 38,
                        10 + rivalLevel * 3,
                        5 + rivalLevel * 2,
                        Loc.Get("dungeon.phrase_default_3"),
                        false, false,
                        Loc.Get("dungeon.gear.steel_sword"), Loc.Get("item.chain_mail"),
                        false, false,
                        5 + rivalLevel * 3,
                        3 + rivalLevel * 2,
                        3 + rivalLevel * 2
                    );
                    rival.Level = rivalLevel;

                    var combatEngine = new CombatEngine(gms);
                    // The fight runs to completion here. Only a result that asks for a Temple
                    // return changes what happens next.
                    var combatResult = await combatEngine.PlayerVsMonster(player, rival, teammates, true, false);
                    if (combatResult.ShouldReturnToTemple)
                    {
                        gms.SetColor("yellow");
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.awaken_temple"));
                        await UsurperRemake.Pacing.Wait(2000);
                        // Returning right after navigation skips the pause and key wait at the end
                        // of the method.
                        await NavigateToLocation(GameLocation.Temple);
                        return;
                    }
                }
                else if (choice.ToUpper() == "N")
                {
                    // The bribe is a flat 200 per floor, for example 1,000 gold on floor 5. If the
                    // player can't pay, their gold is untouched and the encounter simply ends.
                    var bribe = currentDungeonLevel * 200;
                    if (player.Gold >= bribe)
                    {
                        player.Gold -= bribe;
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rival_bribe", bribe), "yellow");
                    }
                    else
                    {
                        gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rival_no_gold"), "red");
                    }
                }
                break;

            case 3: // Lost explorer - moral choice
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.lost_explorer"), "white");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.lost_explorer_thanks"), "yellow");
                gms.WriteLine("");
                gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("G"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.guide_to_safety"));
                gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("R"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rob_and_leave"));
                gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("L"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.leave_them"));

                var explorerChoice = await gms.GetInput(UsurperRemake.Systems.Loc.Get("ui.choice"));
                // Any answer other than R or L, including empty input, counts as guiding the
                // explorer to safety.
                if (explorerChoice.ToUpper() == "R")
                {
                    // Evil choice - rob the explorer
                    var stolen = currentDungeonLevel * 200;
                    gms.WriteLine("");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rob_explorer"), "red");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rob_explorer_cry"), "yellow");
                    player.Gold += stolen;
                    // Robbing shifts alignment by 25 with the false flag, and guiding shifts it by
                    // 20 with the true flag. Each call passes a reason key along with the amount.
                    AlignmentSystem.Instance.ChangeAlignment(player, 25, false, "dungeon.rob_explorer");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.rob_explorer_gold", stolen), "red");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.darkness_increases"), "dark_magenta");
                    // As with the pixie gift, the stolen amount is shared as gold only, with zero
                    // experience.
                    ShareEventRewardsWithGroup(player, stolen, 0, "dungeon.reward_src_robbed_explorer");
                    BroadcastDungeonEvent(lang => $"\u001B[31m  {UsurperRemake.Systems.Loc.GetIn(lang, "dungeon.bc_explorer_robbed", player.Name2, stolen)}\u001B[0m");
                }
                else if (explorerChoice.ToUpper() != "L")
                {
                    // Good choice - help them
                    gms.WriteLine("");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.guide_explorer"), "green");
                    // Guiding pays 150 per floor, less than the 200 per floor from robbing; floor
                    // 3 pays 450 against 600.
                    var gratitude = currentDungeonLevel * 150;
                    player.Gold += gratitude;
                    AlignmentSystem.Instance.ChangeAlignment(player, 20, true, "dungeon.guide_explorer");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.explorer_reward", gratitude), "yellow");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.chivalry_increases"), "white");
                    ShareEventRewardsWithGroup(player, gratitude, 0, "dungeon.reward_src_lost_explorer_rescue");
                    BroadcastDungeonEvent(lang => $"\u001B[33m  {UsurperRemake.Systems.Loc.GetIn(lang, "dungeon.bc_explorer_rescued", player.Name2, gratitude)}\u001B[0m");
                }
                else
                {
                    gms.WriteLine("");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.leave_explorer"), "gray");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.explorer_plea"), "yellow");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.explorer_fades"), "gray");
                }
                break;

            case 4: // Mysterious cloaked figure
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.cloaked_figure"), "magenta");
                gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.cloaked_figure_fate"), "yellow");
                gms.WriteLine("");

                // An even split: half the time the figure heals, and otherwise only the warning
                // messages appear.
                if (dungeonRandom.NextDouble() < 0.5)
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.cloaked_blessing"), "green");
                    // Heals half of MaxHP, using integer division, but never above MaxHP. At MaxHP
                    // 100, 30 HP becomes 80 and 70 HP becomes 100.
                    player.HP = Math.Min(player.MaxHP, player.HP + player.MaxHP / 2);
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.cloaked_revitalized"));
                }
                else
                {
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.cloaked_beware"), "red");
                    gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.cloaked_vanish"));
                }
                break;
        }

        await UsurperRemake.Pacing.Wait(2000);
        await gms.PressAnyKey();
    }

	/// <summary>
	/// Chooses a riddle or a full puzzle for the current player with equal odds: Next(100) below 50
	/// gives a riddle.
	/// </summary>
	private async Task PuzzleEncounter()
	{
	gms.ClearScreen();
	var player = GetCurrentPlayer();

	// Decide which type of encounter
	if (dungeonRandom.Next(100) < 50)
	{
	// Riddle encounter (50% chance)
	await RiddleEncounter(player);
	}
	else
	{
	// Full puzzle encounter (50% chance)
	await FullPuzzleEncounter(player);
	}
	}

	// Riddle encounter - classic D&D riddle
	private async Task RiddleEncounter(Character player)
	{
	// Picks a riddle matching the difficulty and the floor theme and lets RiddleDatabase present
	// it and read the answer. Gold and experience are paid only on success.
	gms.SetColor("cyan");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.riddle_header"));
	gms.WriteLine("");

	// Difficulty based on floor level
	int difficulty = Math.Min(5, 1 + currentDungeonLevel / 20);

	// Difficulty rises one step every 20 floors and caps at 5: floor 1 gives 1, floor 40 gives 3,
	// and floor 80 or deeper gives 5. With no current floor, the theme passed is null.
	var riddle = RiddleDatabase.Instance.GetRandomRiddle(difficulty, currentFloor?.Theme);

	// The callback sends any damage from the riddle through ApplyTrapResistBuff, so the player's
	// trap-resistance buff reduces it first.
	var riddleResult = await RiddleDatabase.Instance.PresentRiddle(riddle, player, gms, dmg => ApplyTrapResistBuff(player, dmg));

	if (riddleResult.Solved)
	{
	// Reward for solving
	gms.SetColor("green");
	gms.WriteLine("");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.mechanism_unlocks"));

	// On floor 40 at difficulty 3 this gives 40 * 50 + 3 * 40 * 20 = 2,000 + 2,400 = 4,400 gold.
	var goldReward = currentDungeonLevel * 50 + difficulty * currentDungeonLevel * 20;
	// Experience grows with floor to the power 1.5. Floor 40 at difficulty 3 gives about 252.98 *
	// 15 * 2.5 ≈ 9,486.8, which the cast truncates to 9,486.
	var expReward = (long)(Math.Pow(currentDungeonLevel, 1.5) * 15 * (1 + difficulty * 0.5));

	player.Gold += goldReward;
	player.Experience += expReward;

	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.puzzle_gold_xp", goldReward, expReward));
	// Sharing happens after the solver is paid, using the same amounts that were just shown.
	ShareEventRewardsWithGroup(player, goldReward, expReward, "dungeon.reward_src_riddle_solved");

	// Bonus wave fragment for harder riddles
	if (difficulty >= 3 && dungeonRandom.Next(100) < 30)
	{
	gms.WriteLine("");
	gms.SetColor("bright_cyan");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.riddle_truth"));

	// Give a random uncollected fragment
	var uncollectedFragments = Enum.GetValues<WaveFragment>().Where(f => !OceanPhilosophySystem.Instance.CollectedFragments.Contains(f)).ToList();
	// Once every fragment has been collected, nothing extra is given, although the truth message
	// above still prints.
	if (uncollectedFragments.Count > 0)
	{
	// The pick comes only from enum values not yet in CollectedFragments, so a fragment the player
	// already holds is never handed out again.
	var fragment = uncollectedFragments[dungeonRandom.Next(uncollectedFragments.Count)];
	OceanPhilosophySystem.Instance.CollectFragment(fragment);
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.ocean_wisdom"), "bright_magenta");
	}
	}
	}
	else
	{
	// Failure
	gms.SetColor("red");
	gms.WriteLine("");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.gate_sealed"));
	}

	await gms.PressAnyKey();
	}

	// Full puzzle encounter
	private async Task FullPuzzleEncounter(Character player)
	{
	// Generates a puzzle, shows its description and hints, and gives the player up to
	// AttemptsRemaining tries. Success pays gold and experience and records the puzzle as solved;
	// failure springs a trap sized from MaxHP.
	gms.SetColor("cyan");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.puzzle_header"));
	gms.WriteLine("");

	// Difficulty based on floor level
	int difficulty = Math.Min(5, 1 + currentDungeonLevel / 15);

	// Get procedurally generated puzzle
	var puzzleType = PuzzleSystem.Instance.GetRandomPuzzleType(currentDungeonLevel);
	// Difficulty here rises every 15 floors, faster than for riddles: floor 30 gives 3, and floor
	// 60 or deeper gives 5. With no current floor the theme falls back to Catacombs.
	var theme = currentFloor?.Theme ?? DungeonTheme.Catacombs;
	var puzzle = PuzzleSystem.Instance.GeneratePuzzle(puzzleType, difficulty, theme);

	// Show the puzzle
	gms.WriteLine(puzzle.Description, "white");
	gms.WriteLine("");

	if (puzzle.Hints.Count > 0)
	{
	gms.SetColor("cyan");
	foreach (var hint in puzzle.Hints)
	gms.WriteLine(hint);
	gms.WriteLine("");
	}

	bool puzzleSolved = false;
	// Attempts are counted in this local copy; decrementing it leaves the puzzle's own field
	// untouched.
	int attempts = puzzle.AttemptsRemaining;

	// If AttemptsRemaining is zero or less the loop never runs, the puzzle counts as failed, and
	// the trap below fires straight away.
	while (attempts > 0 && !puzzleSolved)
	{
	gms.SetColor("yellow");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.attempts_remaining", attempts));
	gms.WriteLine("");

	// Handle by puzzle type
	switch (puzzle.Type)
	{
	// Each handler reads one answer and returns whether it matched. Types without their own case
	// fall back to the chance-based simple puzzle.
	case PuzzleType.LeverSequence:
	puzzleSolved = await HandleLeverPuzzle(puzzle, player);
	break;
	case PuzzleType.SymbolAlignment:
	puzzleSolved = await HandleSymbolPuzzle(puzzle, player);
	break;
	case PuzzleType.NumberGrid:
	puzzleSolved = await HandleNumberPuzzle(puzzle, player);
	break;
	case PuzzleType.MemoryMatch:
	puzzleSolved = await HandleMemoryPuzzle(puzzle, player);
	break;
	case PuzzleType.PressurePlates:
	puzzleSolved = await HandlePressurePlatesPuzzle(puzzle, player);
	break;
	default:
	puzzleSolved = await HandleSimplePuzzle(puzzle, player);
	break;
	}

	if (!puzzleSolved)
	{
	attempts--;
	// Hints are repeated only when another attempt remains. After the last miss the loop ends and
	// the failure branch below runs.
	if (attempts > 0)
	{
	gms.SetColor("red");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.not_quite_right"));
	gms.WriteLine("");

	if (puzzle.Hints.Count > 0)
	{
	gms.SetColor("cyan");
	foreach (var hint in puzzle.Hints)
	gms.WriteLine(hint);
	gms.WriteLine("");
	}
	}
	}
	}

	// Results
	if (puzzleSolved)
	{
	gms.SetColor("green");
	gms.WriteLine("");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.puzzle_solved_header"));

	// On floor 30 at difficulty 3 this gives 900 + 1,350 = 2,250 gold. A riddle with the same
	// floor and difficulty would give 3,300.
	var goldReward = currentDungeonLevel * 30 + difficulty * currentDungeonLevel * 15;
	// The experience multiplier adds 0.3 per difficulty step, where the riddle formula adds 0.5.
	var expReward = (long)(Math.Pow(currentDungeonLevel, 1.5) * 15 * (1 + difficulty * 0.3));

	player.Gold += goldReward;
	player.Experience += expReward;

	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.puzzle_gain_gold_xp", goldReward, expReward));
	ShareEventRewardsWithGroup(player, goldReward, expReward, "dungeon.reward_src_puzzle_solved");

	// The puzzle is recorded by floor and title, and only after a success.
	PuzzleSystem.Instance.MarkPuzzleSolved(currentDungeonLevel, puzzle.Title);
	}
	else
	{
	gms.SetColor("red");
	gms.WriteLine("");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.puzzle_failed"));

	// Damage is a percentage of MaxHP before trap resistance reduces it; for example, 20 percent
	// of 150 is 30.
	var damage = (int)(player.MaxHP * (puzzle.FailureDamagePercent / 100.0));
	damage = ApplyTrapResistBuff(player, damage);
	if (damage > 0)
	{
	// HP is floored at 1, so a failed puzzle can wound the player but never kill them.
	player.HP = Math.Max(1, player.HP - damage);
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.trap_springs", damage));
	}
	}

	await gms.PressAnyKey();
	}

	/// <summary>
	/// Builds the sample answer shown in the prompts; a count of 4 gives "1,2,3,4".
	/// </summary>
	private static string BuildSequenceExample(int count) =>
	string.Join(",", Enumerable.Range(1, count));

	/// <summary>
	/// Read a comma-separated sequence of <paramref name="count"/> items from
	/// the player. Returns null if the player entered nothing; retries on
	/// wrong count. Used by the lever and pressure plate puzzles.
	/// </summary>
	private async Task<List<string>?> ReadSequenceInput(int count, string promptKey)
	{
	// Loops until the number of entries matches or the input is empty. There is no limit on these
	// retries, so entering the wrong count never uses up a puzzle attempt.
	while (true)
	{
	gms.WriteLine(UsurperRemake.Systems.Loc.Get(promptKey, count, BuildSequenceExample(count)), "white");

	var input = await gms.GetInput("> ");
	// Commas and spaces both split the input and empty entries are dropped, so "1, 2  3" becomes
	// three parts.
	var parts = input.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
	.Select(s => s.Trim())
	.Where(s => !string.IsNullOrEmpty(s))
	.ToList();

	if (parts.Count == 0) return null;          // empty Enter cancels
	if (parts.Count == count) return parts;

	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.puzzle_wrong_count", count, parts.Count), "yellow");
	}
	}

	private async Task<bool> HandleLeverPuzzle(PuzzleInstance puzzle, Character player)
	{
	// The expected length comes from the solution, so the prompt asks for exactly as many entries
	// as the solution holds.
	int leverCount = puzzle.Solution.Count;
	var parts = await ReadSequenceInput(leverCount, "dungeon.lever_puzzle");
	// A cancelled, empty entry returns false, and the caller's loop counts that as a used attempt.
	if (parts == null) return false;

	for (int i = 0; i < leverCount; i++)
	{
	// Parsing and then converting back to a string normalizes the entry, so "03" or "+3" matches a
	// solution entry of "3". Any entry that isn't a number fails the whole attempt.
	if (!int.TryParse(parts[i], out int idx)) return false;
	if (idx.ToString() != puzzle.Solution[i]) return false;
	}
	return true;
	}

	private async Task<bool> HandlePressurePlatesPuzzle(PuzzleInstance puzzle, Character player)
	{
	// Works like the lever puzzle with a different prompt key; a cancelled entry likewise returns
	// false and costs an attempt.
	int plateCount = puzzle.Solution.Count;
	var parts = await ReadSequenceInput(plateCount, "dungeon.pressure_plates_prompt");
	if (parts == null) return false;

	for (int i = 0; i < plateCount; i++)
	{
	if (!int.TryParse(parts[i], out int plate)) return false;
	if (plate.ToString() != puzzle.Solution[i]) return false;
	}
	return true;
	}

	private async Task<bool> HandleSymbolPuzzle(PuzzleInstance puzzle, Character player)
	{
	// Both sides are lowercased, so symbols match regardless of case. Unlike the sequence reader,
	// a wrong number of entries fails the attempt at once instead of asking again.
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.symbol_puzzle", string.Join(", ", puzzle.AvailableChoices)), "white");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.symbol_enter", puzzle.Solution.Count), "white");

	var input = await gms.GetInput("> ");
	var parts = input.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
	.Select(s => s.Trim().ToLower())
	.Where(s => !string.IsNullOrEmpty(s))
	.ToList();

	if (parts.Count != puzzle.Solution.Count) return false;

	for (int i = 0; i < parts.Count; i++)
	{
	if (parts[i] != puzzle.Solution[i].ToLower()) return false;
	}
	return true;
	}

	private async Task<bool> HandleNumberPuzzle(PuzzleInstance puzzle, Character player)
	{
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.number_target", puzzle.TargetNumber), "white");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.number_available", string.Join(", ", puzzle.AvailableNumbers)), "white");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.number_enter"), "white");

	var input = await gms.GetInput("> ");
	// Plus signs also split the input, so "3+4+5" and "3 4 5" are read the same way.
	var parts = input.Split(new[] { ',', ' ', '+' }, StringSplitOptions.RemoveEmptyEntries)
	.Select(s => s.Trim())
	.Where(s => !string.IsNullOrEmpty(s))
	.ToList();

	// Sum player's selected numbers
	int sum = 0;
	// Parts that don't parse are skipped rather than rejected, and the numbers are not checked
	// against AvailableNumbers. Only the total is compared, so a target of 12 accepts "5,7" or
	// simply "12".
	foreach (var part in parts)
	{
	if (int.TryParse(part, out int num))
	sum += num;
	}

	return sum == puzzle.TargetNumber;
	}

	private async Task<bool> HandleMemoryPuzzle(PuzzleInstance puzzle, Character player)
	{
	// Show the sequence briefly, clear the screen, then ask for the symbol
	// at randomly chosen positions of the solution.
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.memorize"), "yellow");
	gms.WriteLine("");

	gms.SetColor("bright_cyan");
	gms.WriteLine("  " + string.Join(" - ", puzzle.Solution));

	// Display time scales with the length of the sequence
	await Task.Delay(2000 + puzzle.Solution.Count * 500);

	// The sequence stays on screen for 2 seconds plus half a second per symbol; 5 symbols show for
	// 4.5 seconds. The screen is then cleared before any question.
	gms.ClearScreen();
	gms.SetColor("cyan");
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.memory_puzzle_header"));
	gms.WriteLine("");

	// At most two questions are asked, or one for a single-symbol sequence. Positions come from
	// Random.Shared, and the do-while below retries until it draws a position not yet asked. It
	// always finds one, because questionsNeeded never exceeds the solution's Count.
	int questionsNeeded = Math.Min(2, puzzle.Solution.Count);
	var askedPositions = new HashSet<int>();

	for (int q = 0; q < questionsNeeded; q++)
	{
	int pos;
	do { pos = Random.Shared.Next(puzzle.Solution.Count); } while (askedPositions.Contains(pos));
	askedPositions.Add(pos);

	// Positions are shown to the player counting from 1.
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.memory_what_symbol", pos + 1), "white");
	var input = await gms.GetInput("> ");

	// A blank or wrong answer ends the attempt at once. The comparison ignores case and
	// surrounding spaces.
	if (string.IsNullOrWhiteSpace(input) ||
	    !input.Trim().Equals(puzzle.Solution[pos], StringComparison.OrdinalIgnoreCase))
	{
	return false;
	}

	// No "correct" message follows the last question; the caller's result message comes next
	// instead.
	if (q < questionsNeeded - 1)
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.correct"), "bright_green");
	}

	return true;
	}

	private async Task<bool> HandleSimplePuzzle(PuzzleInstance puzzle, Character player)
	{
	// All three choices are settled by a roll, not by the player's answer to the puzzle. Choosing
	// 3, or entering anything other than 1 or 2, fails.
	gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.careful_thought"), "white");
	gms.WriteLine("");
	gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("1"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.examine_carefully"));
	gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("2"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.try_random"));
	gms.SetColor("darkgray"); gms.Write("["); gms.SetColor("bright_yellow"); gms.Write("3"); gms.SetColor("darkgray"); gms.Write("] "); gms.SetColor("white"); gms.WriteLine(UsurperRemake.Systems.Loc.Get("dungeon.give_up"));

	var input = await gms.GetInput("> ");

	if (input == "1")
	{
	// Intelligence-based success
	int bonus = (int)((player.Intelligence - 10) / 2);
	// Intelligence 20 gives a bonus of 5 and a 45 percent chance. Below 10 the bonus is negative,
	// so Intelligence 4 gives 40 - 3 = 37 percent.
	int successChance = 40 + bonus;
	return dungeonRandom.Next(100) < successChance;
	}
	else if (input == "2")
	{
	return dungeonRandom.Next(100) < 20; // 20% chance with guessing
	}

	return false;
	}

}
