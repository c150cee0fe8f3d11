/*
 * Runs the inn screens for a player's recruited companions: choosing which companions are active,
 * a menu for each companion, and the screens that menu opens for the personal quest, romance,
 * gifts, history and equipment. Each screen draws through the shared terminal, reads one input,
 * and passes most changes to CompanionSystem.Instance, such as activation, quest start, loyalty
 * and romance advance. Three changes are made here directly: the romance screen sets
 * RomancedToday, the gift screen takes gold from currentPlayer, and the equipment screen rewrites
 * the companion's item map. CreateCompanionCharacterWrapper builds a temporary Character from a
 * companion's stats and gear. That wrapper is used to show stats and to run the equipment editor,
 * after which the gear is copied back and the game is saved.
 */
using UsurperRemake.Systems;
using UsurperRemake.BBS;
using UsurperRemake.UI;
using UsurperRemake.Utils;

namespace UsurperRemake.Locations;

/// <summary>
/// "The Knife Edge" - Ancient Inn
/// </summary>
public partial class InnLocation : BaseLocation
{
    /// <summary>
    /// Lists every companion with a 1-based number and marks the active ones. It then reads a
    /// space-separated list of numbers and passes the matching ids to SetActiveCompanions. It
    /// returns early, after a short pause, when the input is blank or gives no usable number, so
    /// SetActiveCompanions is only called with at least one id.
    /// </summary>
    private async Task SwitchActiveCompanions(List<UsurperRemake.Systems.Companion> allCompanions)
    {
        terminal.ClearScreen();
        WriteBoxHeader(UsurperRemake.Systems.Loc.Get("inn.select_companions"), "cyan", 78);
        terminal.WriteLine("");
        terminal.SetColor("gray");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.companion_limit", CompanionSystem.MaxActive));
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.companion_warning"));
        terminal.WriteLine("");
        terminal.SetColor("yellow");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.select_to_activate"));
        terminal.WriteLine("");

        // Display numbers start at 1, so a number n typed below maps to allCompanions[n - 1].
        int index = 1;
        foreach (var companion in allCompanions)
        {
            bool isActive = companion.IsActive;
            terminal.SetColor(isActive ? "bright_green" : "white");
            terminal.Write($"  [{index}] {companion.Name}");
            terminal.SetColor("gray");
            terminal.Write($" ({RoleName(companion.CombatRole)})");
            if (isActive)
            {
                terminal.SetColor("bright_green");
                terminal.Write(UsurperRemake.Systems.Loc.Get("inn.active_label"));
            }
            terminal.WriteLine("");
            index++;
        }

        terminal.WriteLine("");
        terminal.SetColor("yellow");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.example_activate"));
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.enter_nothing"));
        terminal.WriteLine("");

        var input = await terminal.GetInput(UsurperRemake.Systems.Loc.Get("inn.activate_prompt"));

        if (string.IsNullOrWhiteSpace(input))
        {
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.no_changes"), "gray");
            await UsurperRemake.Pacing.Wait(1000);
            return;
        }

        // Parse selected indices
        var inputParts = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var selectedIds = new List<CompanionId>();

        // Tokens that are not integers, or that lie outside 1..allCompanions.Count, are skipped
        // without a message. Once MaxActive ids are collected, later tokens are ignored, so the
        // first valid numbers win. Example with four companions: "2 x 9 3" gives the ids of
        // companions 2 and 3, because "x" fails to parse and 9 is above the count. Only spaces
        // separate tokens, so "1,2" is one token and fails to parse.
        foreach (var part in inputParts)
        {
            if (int.TryParse(part.Trim(), out int idx) && idx > 0 && idx <= allCompanions.Count)
            {
                if (selectedIds.Count < CompanionSystem.MaxActive)
                {
                    selectedIds.Add(allCompanions[idx - 1].Id);
                }
            }
        }

        if (selectedIds.Count == 0)
        {
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.no_valid_selected"), "yellow");
            await UsurperRemake.Pacing.Wait(1500);
            return;
        }

        // SetActiveCompanions decides whether the change took effect. On true, each chosen
        // companion is looked up again by id and listed; a null lookup just leaves the name blank.
        if (CompanionSystem.Instance.SetActiveCompanions(selectedIds))
        {
            terminal.SetColor("bright_green");
            terminal.WriteLine("");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.party_updated"));
            foreach (var id in selectedIds)
            {
                var comp = CompanionSystem.Instance.GetCompanion(id);
                terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.now_active", comp?.Name));
            }
        }
        else
        {
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.update_failed"), "red");
        }

        await UsurperRemake.Pacing.Wait(2000);
    }

    /// <summary>
    /// Talk to a recruited companion
    /// </summary>
    private async Task TalkToRecruitedCompanion(UsurperRemake.Systems.Companion companion)
    {
        // Shows one companion's profile, stats, abilities and an option menu, then runs the chosen
        // screen and returns. Any key not matched in the final switch, including 0, simply leaves.
        // Options Q and R appear only when their conditions hold, and the switch checks those
        // conditions again.
        terminal.ClearScreen();
        WriteBoxHeader($"{companion.Name} - {companion.LocTitle}", "bright_cyan", 76);
        terminal.WriteLine("");

        terminal.SetColor("white");
        UsurperRemake.UI.UIHelper.WriteWrapped(terminal, companion.LocDescription, "", 79);
        terminal.WriteLine("");

        terminal.SetColor("gray");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.background"));
        terminal.SetColor("dark_cyan");
        UsurperRemake.UI.UIHelper.WriteWrapped(terminal, companion.LocBackstory, "", 79);
        terminal.WriteLine("");

        // Companion says something based on loyalty
        terminal.SetColor("cyan");
        var dialogue = GetCompanionDialogue(companion);
        UsurperRemake.UI.UIHelper.WriteWrapped(terminal, $"\"{dialogue}\"", "", 79);
        terminal.WriteLine("");

        // Show companion stats
        var companionChar = CreateCompanionCharacterWrapper(companion);
        // Stats come from the temporary Character built by CreateCompanionCharacterWrapper, so
        // they include equipped items after RecalculateStats. The attack and defence figures shown
        // are its Strength and Defence.
        terminal.SetColor("yellow");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.stats"));
        terminal.SetColor("white");
        terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.level_role", companion.Level, RoleName(companion.CombatRole)));
        terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.hp_atk_def", companionChar.MaxHP, companionChar.Strength, companionChar.Defence));
        terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.stat_row_physical", companionChar.Strength, companionChar.Dexterity, companionChar.Agility, companionChar.Constitution));
        terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.stat_row_mental", companionChar.Intelligence, companionChar.Wisdom, companionChar.Charisma, companionChar.Stamina));

        // Show equipped items count
        if (companion.EquippedItems.Count > 0)
        {
            terminal.SetColor("gray");
            // The plural suffix is passed as an argument: "s" for any count other than one.
            terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.items_equipped", companion.EquippedItems.Count, companion.EquippedItems.Count != 1 ? "s" : ""));
        }

        // Show abilities
        var companionClass = companion.Id switch
        {
            UsurperRemake.Systems.CompanionId.Lyris => CharacterClass.Ranger,
            _ => companion.CombatRole switch
            {
                UsurperRemake.Systems.CombatRole.Tank => CharacterClass.Warrior,
                UsurperRemake.Systems.CombatRole.Healer => CharacterClass.Cleric,
                UsurperRemake.Systems.CombatRole.Damage => CharacterClass.Assassin,
                UsurperRemake.Systems.CombatRole.Hybrid => CharacterClass.Ranger,
                UsurperRemake.Systems.CombatRole.Bard => CharacterClass.Bard,
                _ => CharacterClass.Warrior
            }
        };
        // The class picked by the switch above is mapped separately from the one in
        // CreateCompanionCharacterWrapper, so the ability list and the stats shown agree only
        // while both mappings match. Abilities are looked up from a throwaway Character that
        // carries only class and level. If that returns nothing, the companion's own localized
        // ability names are shown instead.
        var companionAbilities = ClassAbilitySystem.GetAvailableAbilities(new Character { Class = companionClass, Level = companion.Level });
        if (companionAbilities.Count > 0)
        {
            terminal.SetColor("white");
            WriteUnder("  ", UsurperRemake.Systems.Loc.Get("inn.abilities_count_label", companionAbilities.Count, string.Join(", ", companionAbilities.Select(a => a.DisplayName))));
        }
        else
        {
            terminal.SetColor("white");
            WriteUnder("  ", UsurperRemake.Systems.Loc.Get("inn.abilities_label", string.Join(", ", companion.LocAbilities)));
        }
        terminal.WriteLine("");

        // Interaction options
        terminal.SetColor("yellow");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.options"));
        terminal.SetColor("white");

        var screenReaderMode = GameConfig.ScreenReaderMode;

        // The quest option has two forms. It is an offer when the quest is not started and loyalty
        // is at least 50, and a progress talk when the quest is started but not completed. After
        // completion no Q line is shown.
        if (!companion.PersonalQuestStarted && companion.LoyaltyLevel >= 50)
        {
            // In screen-reader mode each option is written as one plain line such as "Q. text"
            // with its colour passed along, instead of a separately coloured bracketed key.
            if (screenReaderMode)
            {
                terminal.WriteLine("  Q. " + UsurperRemake.Systems.Loc.Get("inn.begin_quest", companion.LocQuestName), "bright_magenta");
            }
            else
            {
                terminal.SetColor("bright_yellow");
                terminal.Write("  [Q]");
                terminal.SetColor("bright_magenta");
                terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.begin_quest", companion.LocQuestName));
            }
        }
        else if (companion.PersonalQuestStarted && !companion.PersonalQuestCompleted)
        {
            if (screenReaderMode)
            {
                terminal.WriteLine("  Q. " + UsurperRemake.Systems.Loc.Get("inn.discuss_progress"), "magenta");
            }
            else
            {
                terminal.SetColor("bright_yellow");
                terminal.Write("  [Q]");
                terminal.SetColor("magenta");
                terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.discuss_progress"));
            }
        }

        if (companion.RomanceAvailable)
        {
            // RomancedToday takes precedence over the level cap, so a level-10 companion already
            // seen today shows the "today" label in dark gray.
            var label = companion.RomancedToday ? UsurperRemake.Systems.Loc.Get("inn.deepen_bond_today") :
                       companion.RomanceLevel >= 10 ? UsurperRemake.Systems.Loc.Get("inn.spend_time_max") : UsurperRemake.Systems.Loc.Get("inn.deepen_bond");
            var color = companion.RomancedToday ? "dark_gray" :
                       companion.RomanceLevel >= 10 ? "gray" : "bright_magenta";
            if (screenReaderMode)
            {
                terminal.WriteLine($"  R. {label}", color);
            }
            else
            {
                terminal.SetColor("bright_yellow");
                terminal.Write("  [R]");
                terminal.SetColor(color);
                terminal.WriteLine($" {label}");
            }
        }

        if (screenReaderMode)
        {
            terminal.WriteLine("  G. " + UsurperRemake.Systems.Loc.Get("inn.give_a_gift"), "white");
            terminal.WriteLine("  H. " + UsurperRemake.Systems.Loc.Get("inn.view_history"), "white");
            terminal.WriteLine("  E. " + UsurperRemake.Systems.Loc.Get("inn.manage_equipment"), "white");
        }
        else
        {
            terminal.SetColor("bright_yellow");
            terminal.Write("  [G]");
            terminal.SetColor("white");
            terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.give_a_gift"));

            terminal.SetColor("bright_yellow");
            terminal.Write("  [H]");
            terminal.SetColor("white");
            terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.view_history"));

            terminal.SetColor("bright_yellow");
            terminal.Write("  [E]");
            terminal.SetColor("white");
            terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.manage_equipment"));
        }

        // The [A] and [0] lines use the bracket form in both display modes.
        terminal.SetColor("bright_yellow");
        terminal.Write("  [A]");
        terminal.SetColor("white");
        terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.manage_skills"));

        terminal.SetColor("bright_yellow");
        terminal.Write("  [0]");
        terminal.SetColor("yellow");
        terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.return"));

        terminal.WriteLine("");
        // Input is upper-cased so that lower-case keys match the cases below.
        var input = (await terminal.GetInput(UsurperRemake.Systems.Loc.Get("ui.choice"))).ToUpper();

        switch (input)
        {
            case "Q":
                // Q is accepted even when the option was not listed, so the same conditions are
                // checked again here.
                if (companion.PersonalQuestStarted ? !companion.PersonalQuestCompleted : companion.LoyaltyLevel >= 50)
                    await HandlePersonalQuestInteraction(companion);
                break;
            case "R":
                if (companion.RomanceAvailable)
                    await HandleRomanceInteraction(companion);
                break;
            case "G":
                await HandleGiveGift(companion);
                break;
            case "H":
                await ShowCompanionHistory(companion);
                break;
            case "E":
                await ManageCompanionEquipment(companion);
                break;
            case "A":
                await ManageCompanionAbilities(companion);
                break;
        }
    }

    /// <summary>
    /// Picks what a companion says on the talk screen by loyalty band. Loyalty of 80 and above, and
    /// loyalty of 50 to 79, each use a localized line per companion, with a default for any other
    /// id. Below 50 it falls back to the companion's own dialogue hints.
    /// </summary>
    private string GetCompanionDialogue(UsurperRemake.Systems.Companion companion)
    {
        var companionId = companion.Id;

        if (companion.LoyaltyLevel >= 80)
        {
            return companionId switch
            {
                UsurperRemake.Systems.CompanionId.Lyris => UsurperRemake.Systems.Loc.Get("inn.companion_high_lyris"),
                UsurperRemake.Systems.CompanionId.Aldric => UsurperRemake.Systems.Loc.Get("inn.companion_high_aldric"),
                UsurperRemake.Systems.CompanionId.Mira => UsurperRemake.Systems.Loc.Get("inn.companion_high_mira"),
                UsurperRemake.Systems.CompanionId.Vex => UsurperRemake.Systems.Loc.Get("inn.companion_high_vex"),
                UsurperRemake.Systems.CompanionId.Melodia => UsurperRemake.Systems.Loc.Get("inn.companion_high_melodia"),
                _ => UsurperRemake.Systems.Loc.Get("inn.companion_high_default")
            };
        }
        else if (companion.LoyaltyLevel >= 50)
        {
            return companionId switch
            {
                UsurperRemake.Systems.CompanionId.Lyris => UsurperRemake.Systems.Loc.Get("inn.companion_mid_lyris"),
                UsurperRemake.Systems.CompanionId.Aldric => UsurperRemake.Systems.Loc.Get("inn.companion_mid_aldric"),
                UsurperRemake.Systems.CompanionId.Mira => UsurperRemake.Systems.Loc.Get("inn.companion_mid_mira"),
                UsurperRemake.Systems.CompanionId.Vex => UsurperRemake.Systems.Loc.Get("inn.companion_mid_vex"),
                UsurperRemake.Systems.CompanionId.Melodia => UsurperRemake.Systems.Loc.Get("inn.companion_mid_melodia"),
                _ => UsurperRemake.Systems.Loc.Get("inn.companion_mid_default")
            };
        }
        else
        {
            // Below 50 the hint index is loyalty / 20 with integer division, capped at the last
            // hint, so loyalties 0–49 reach only indices 0 to 2. Example: loyalty 45 with five
            // hints gives 45 / 20 = 2; with two hints it is capped at 1. With no hints the
            // companion says "...".
            if (companion.DialogueHints.Length > 0)
            {
                // Use dialogue hints for low loyalty
                var hintIndex = Math.Min(companion.LoyaltyLevel / 20, companion.DialogueHints.Length - 1);
                return companion.LocDialogueHint(hintIndex);
            }
            return "...";
        }
    }

    /// <summary>
    /// Handle personal quest interaction with companion
    /// </summary>
    private async Task HandlePersonalQuestInteraction(UsurperRemake.Systems.Companion companion)
    {
        // Either offers the personal quest or, once it is started, repeats its description as a
        // progress note. Accepting calls StartPersonalQuest and adds 10 loyalty only if that
        // returns true. Declining, or a false return, leaves everything unchanged and shows no
        // message before the key press.
        terminal.ClearScreen();
        WriteSectionHeader(companion.LocQuestName, "bright_magenta");
        terminal.WriteLine("");

        if (!companion.PersonalQuestStarted)
        {
            // Offer personal quest
            terminal.SetColor("white");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.speaks_quietly", companion.Name));
            terminal.WriteLine("");

            terminal.SetColor("cyan");
            UsurperRemake.UI.UIHelper.WriteWrapped(terminal, $"\"{companion.LocQuestDescription}\"", "", 79);
            terminal.WriteLine("");

            terminal.SetColor("bright_yellow");
            terminal.Write("[Y]");
            terminal.SetColor("yellow");
            terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.accept_quest"));
            terminal.SetColor("bright_yellow");
            terminal.Write("[N]");
            terminal.SetColor("yellow");
            terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.not_yet"));
            terminal.WriteLine("");

            // The [Y] and [N] lines above are display only; the answer is read by AskYesNoAsync.
            var response = await terminal.AskYesNoAsync(UsurperRemake.Systems.Loc.Get("inn.will_you_help"));
            if (response)
            {
                if (CompanionSystem.Instance.StartPersonalQuest(companion.Id))
                {
                    terminal.SetColor("bright_green");
                    terminal.WriteLine("");
                    terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.quest_begun", companion.LocQuestName));
                    terminal.WriteLine("");
                    terminal.SetColor("white");
                    terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.nods_gratefully", companion.Name));

                    // Loyalty boost for accepting
                    CompanionSystem.Instance.ModifyLoyalty(companion.Id, 10, "accepted_personal_quest");
                }
            }
        }
        else
        {
            terminal.SetColor("white");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.quest_in_progress"));
            terminal.WriteLine("");

            terminal.SetColor("gray");
            UsurperRemake.UI.UIHelper.WriteWrapped(terminal, $"\"{companion.LocQuestDescription}\"", "", 79);
            terminal.WriteLine("");

            terminal.SetColor("yellow");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.seek_clues"));
        }

        await terminal.PressAnyKey();
    }

    /// <summary>
    /// Handle romance interaction with companion
    /// </summary>
    private async Task HandleRomanceInteraction(UsurperRemake.Systems.Companion companion)
    {
        // Uses up the companion's one romance interaction for the day and may raise RomanceLevel
        // by one through CompanionSystem.
        terminal.ClearScreen();
        WriteSectionHeader(UsurperRemake.Systems.Loc.Get("inn.quiet_moment"), "bright_magenta");
        terminal.WriteLine("");

        if (companion.RomancedToday)
        {
            terminal.SetColor("white");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.already_spent_time", companion.Name));
            terminal.SetColor("gray");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.perhaps_tomorrow"));
            await terminal.PressAnyKey();
            return;
        }

        // Mark as romanced today
        companion.RomancedToday = true;

        // RomancedToday is already set by the line above, so the day is used up even when the roll
        // below fails or loyalty is too low. A level below 1 shows the opening scene with the
        // first dialogue hint. Levels 1 to 5 each have their own text, and higher levels share a
        // default.
        if (companion.RomanceLevel < 1)
        {
            // First time actually engaging romance path — entering "Romancing" state
            terminal.SetColor("white");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.quiet_corner", companion.Name));
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.tavern_fades"));
            terminal.WriteLine("");
            terminal.SetColor("cyan");
            UsurperRemake.UI.UIHelper.WriteWrapped(terminal, $"\"{companion.LocDialogueHint(0)}\"", "", 79);
        }
        else
        {
            var romanceDialogue = companion.RomanceLevel switch
            {
                1 => UsurperRemake.Systems.Loc.Get("inn.romance_1", companion.Name),
                2 => UsurperRemake.Systems.Loc.Get("inn.romance_2"),
                3 => UsurperRemake.Systems.Loc.Get("inn.romance_3", companion.Name),
                4 => UsurperRemake.Systems.Loc.Get("inn.romance_4"),
                5 => UsurperRemake.Systems.Loc.Get("inn.romance_5", companion.Name),
                _ => UsurperRemake.Systems.Loc.Get("inn.romance_default", companion.Name)
            };
            terminal.SetColor("white");
            terminal.WriteLine(romanceDialogue);
        }

        terminal.WriteLine("");

        // At level 10 or above no roll is made. Below that, the roll needs loyalty of at least 60.
        if (companion.RomanceLevel >= 10)
        {
            terminal.SetColor("bright_magenta");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.bond_max", companion.Name));
        }
        else if (companion.LoyaltyLevel >= 60)
        {
            // Chance to advance romance (30% + CHA bonus, max 80%)
            var cha = (int)(currentPlayer?.Charisma ?? 10) ;
            // Example: Charisma 25 gives min(80, 55) = 55. Random.Shared.Next(100) returns 0–99,
            // so rolls 0–54 succeed, a 55% chance. Charisma 50 or more hits the 80 cap, and with
            // no current player the default of 10 gives 40%. Charisma is cast to int before the
            // sum.
            var advanceChance = Math.Min(80, 30 + cha); // 30% base + 1% per CHA
            var roll = Random.Shared.Next(100);
            if (roll < advanceChance)
            {
                // When AdvanceRomance returns false, nothing is written for this successful roll.
                if (CompanionSystem.Instance.AdvanceRomance(companion.Id, 1))
                {
                    terminal.SetColor("bright_magenta");
                    terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.bond_stronger"));
                    terminal.SetColor("gray");
                    terminal.WriteLine("  " + UsurperRemake.Systems.Loc.Get("inn.romance_level_tag", companion.RomanceLevel));
                }
            }
            else
            {
                terminal.SetColor("white");
                terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.seems_distracted", companion.Name));
                terminal.SetColor("gray");
                terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.higher_cha"));
            }
        }
        else
        {
            terminal.SetColor("gray");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.build_trust"));
        }

        await terminal.PressAnyKey();
    }

    /// <summary>
    /// Give a gift to companion for loyalty
    /// </summary>
    private async Task HandleGiveGift(UsurperRemake.Systems.Companion companion)
    {
        // Sells loyalty gifts in three tiers: 50 gold for +3, 200 for +8 and 500 for +15. A player
        // with under 50 gold is turned away before the menu.
        terminal.ClearScreen();
        WriteSectionHeader(UsurperRemake.Systems.Loc.Get("inn.give_gift"), "yellow");
        terminal.WriteLine("");

        if (currentPlayer.Gold < 50)
        {
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("ui.not_enough_gold_gift_need"), "red");
            await terminal.PressAnyKey();
            return;
        }

        terminal.SetColor("white");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.gift_options"));
        terminal.WriteLine("");
        terminal.SetColor("bright_yellow");
        terminal.Write("  [1]");
        terminal.SetColor("white");
        terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.gift_simple"));
        terminal.SetColor("bright_yellow");
        terminal.Write("  [2]");
        terminal.SetColor("white");
        terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.gift_fine"));
        // Tier 3 is listed only when affordable, while tier 2 is always listed. Both are checked
        // again against gold when chosen.
        if (currentPlayer.Gold >= 500)
        {
            terminal.SetColor("bright_yellow");
            terminal.Write("  [3]");
            terminal.SetColor("white");
            terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.gift_rare"));
        }
        terminal.SetColor("bright_yellow");
        terminal.Write("  [0]");
        terminal.SetColor("white");
        terminal.WriteLine(" " + UsurperRemake.Systems.Loc.Get("inn.cancel"));
        terminal.WriteLine("");

        var choice = await terminal.GetInput(UsurperRemake.Systems.Loc.Get("inn.choose"));

        // cost stays 0 for cancel, unknown input or an unaffordable tier, and the check below
        // treats that as no purchase, printing nothing. Example: with 150 gold, choosing 2 leaves
        // cost at 0 and no gold is taken.
        int cost = 0;
        int loyaltyBonus = 0;
        string itemName = "";

        switch (choice)
        {
            case "1":
                cost = 50;
                loyaltyBonus = 3;
                itemName = UsurperRemake.Systems.Loc.Get("inn.gift_trinket");
                break;
            case "2":
                if (currentPlayer.Gold >= 200)
                {
                    cost = 200;
                    loyaltyBonus = 8;
                    itemName = UsurperRemake.Systems.Loc.Get("inn.gift_jewelry");
                }
                break;
            case "3":
                if (currentPlayer.Gold >= 500)
                {
                    cost = 500;
                    loyaltyBonus = 15;
                    itemName = UsurperRemake.Systems.Loc.Get("inn.gift_artifact");
                }
                break;
        }

        if (cost > 0 && currentPlayer.Gold >= cost)
        {
            currentPlayer.Gold -= cost;
            // The loyalty reason is a fixed English prefix joined to the localized item name.
            CompanionSystem.Instance.ModifyLoyalty(companion.Id, loyaltyBonus, "Received gift: " + itemName);

            terminal.SetColor("bright_green");
            terminal.WriteLine("");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.give_gift_desc", companion.Name, itemName));
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.gift_smile", companion.Name, loyaltyBonus));
        }

        await terminal.PressAnyKey();
    }

    /// <summary>
    /// Show companion history with the player
    /// </summary>
    private async Task ShowCompanionHistory(UsurperRemake.Systems.Companion companion)
    {
        // Lists at most the ten most recent history entries, newest first, then the total loyalty.
        // With no entries it shows a single opening line instead.
        terminal.ClearScreen();
        WriteSectionHeader(UsurperRemake.Systems.Loc.Get("inn.history_with", companion.Name), "cyan");
        terminal.WriteLine("");

        if (companion.History.Count == 0)
        {
            terminal.SetColor("gray");
            terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.journey_begun"));
        }
        else
        {
            terminal.SetColor("white");
            // TakeLast(10) keeps the last ten in stored order, and Reverse puts the latest at the
            // top.
            foreach (var evt in companion.History.TakeLast(10).Reverse())
            {
                terminal.SetColor("gray");
                var prefix = "  " + GameConfig.FormatShortDate(evt.Timestamp, currentPlayer.DateFormatPreference) + " - ";
                terminal.Write(prefix);
                terminal.SetColor("white");
                // The label is wrapped to 79 columns counting the prefix. The first piece follows
                // the prefix already written, and later pieces are indented by the prefix length
                // so they line up under the text. Example: a 14-character prefix gives
                // continuation lines that start with 14 spaces.
                var wrapped = UsurperRemake.UI.UIHelper.WrapAfterPrefix(
                    prefix,
                    CompanionSystem.HistoryLabel(companion, evt),
                    79);

                for (int i = 0; i < wrapped.Count; i++)
                {
                    if (i == 0)
                        terminal.WriteLine(wrapped[i]);
                    else
                        terminal.WriteLine(new string(' ', prefix.Length) + wrapped[i]);
                }
            }
        }

        terminal.WriteLine("");
        terminal.SetColor("yellow");
        terminal.WriteLine(UsurperRemake.Systems.Loc.Get("inn.total_loyalty", companion.LoyaltyLevel));
        await terminal.PressAnyKey();
    }

    /// <summary>
    /// Create a minimal Character wrapper for a companion (for UI display and equipment management)
    /// </summary>
    private Character CreateCompanionCharacterWrapper(UsurperRemake.Systems.Companion companion)
    {
        // Builds a new Character on each call from the companion's base stats, so edits to it
        // reach the companion only when copied back, as ManageCompanionEquipment does. Lyris is
        // fixed to Ranger; every other companion gets a class from its combat role.
        var companionClass = companion.Id switch
        {
            UsurperRemake.Systems.CompanionId.Lyris => CharacterClass.Ranger,
            _ => companion.CombatRole switch
            {
                UsurperRemake.Systems.CombatRole.Tank => CharacterClass.Warrior,
                UsurperRemake.Systems.CombatRole.Healer => CharacterClass.Cleric,
                UsurperRemake.Systems.CombatRole.Damage => CharacterClass.Assassin,
                UsurperRemake.Systems.CombatRole.Hybrid => CharacterClass.Ranger,
                UsurperRemake.Systems.CombatRole.Bard => CharacterClass.Bard,
                _ => CharacterClass.Warrior
            }
        };

        // Speed feeds both Dexterity and Agility, Charisma is fixed at 10, Constitution and
        // Stamina are 10 plus level, and base mana is five times MagicPower. Example: level 12
        // with MagicPower 8 gives Constitution 22, Stamina 22 and base mana 40.
        var wrapper = new Character
        {
            Name2 = companion.Name,
            Level = companion.Level,
            Class = companionClass,
            BaseStrength = companion.BaseStats.Attack,
            BaseDefence = companion.BaseStats.Defense,
            BaseDexterity = companion.BaseStats.Speed,
            BaseAgility = companion.BaseStats.Speed,
            BaseIntelligence = companion.BaseStats.MagicPower,
            BaseWisdom = companion.BaseStats.HealingPower,
            BaseCharisma = 10,
            BaseConstitution = 10 + companion.Level,
            BaseStamina = 10 + companion.Level,
            BaseMaxHP = companion.BaseStats.HP,
            BaseMaxMana = companion.BaseStats.MagicPower * 5,
            IsCompanion = true,
            CompanionId = companion.Id
        };

        // Copy equipped items
        foreach (var kvp in companion.EquippedItems)
        {
            wrapper.EquippedItems[kvp.Key] = kvp.Value;
        }

        // RecalculateStats runs after the gear is copied, so MaxHP and MaxMana include it. HP and
        // Mana are then filled to those maxima, so the display shows a full-strength companion.
        wrapper.RecalculateStats();
        wrapper.HP = wrapper.MaxHP;
        wrapper.Mana = wrapper.MaxMana;

        return wrapper;
    }

    /// <summary>
    /// Manage companion equipment
    /// </summary>
    private async Task ManageCompanionEquipment(UsurperRemake.Systems.Companion companion)
    {
        // Runs the shared equipment editor on a wrapper, then replaces the companion's gear with
        // the wrapper's. It then saves the player and, in online mode, the shared state.
        var wrapper = CreateCompanionCharacterWrapper(companion);
        await ManageCompanionCharacterEquipment(wrapper);

        // Sync equipped items back to companion
        companion.EquippedItems.Clear();
        // The companion's item map is cleared first and only entries above 0 are copied back, so a
        // slot emptied in the editor is dropped rather than stored.
        foreach (var kvp in wrapper.EquippedItems)
        {
            if (kvp.Value > 0)
            {
                companion.EquippedItems[kvp.Key] = kvp.Value;
            }
        }

        // Save player character after equipment change (force to avoid throttle)
        // Then propagate to companion save slot in shared state
        SaveSystem.Instance.ResetAutoSaveThrottle();
        // Resetting the throttle first makes this AutoSave write now, instead of possibly being
        // skipped as too soon after an earlier save.
        await SaveSystem.Instance.AutoSave(currentPlayer);

        // Online mode: write equipment changes to shared companion state immediately
        if (DoorMode.IsOnlineMode && OnlineStateManager.Instance != null)
        {
            // A failure here is logged and swallowed, so the player save above stands and the
            // screen returns normally.
            try
            {
                await OnlineStateManager.Instance.SaveAllSharedState();
            }
            catch (Exception ex)
            {
                UsurperRemake.Systems.DebugLogger.Instance.LogError("INN", $"SaveAllSharedState failed after companion equipment change: {ex.Message}");
            }
        }
    }
}
