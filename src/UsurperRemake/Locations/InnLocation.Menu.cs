using UsurperRemake.BBS;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The Inn's menu keys and its games: the drink at the bar, Seth Able, the drinking game, food, dice, strangers and the party.</summary>
public partial class InnLocation
{
    /// <summary>Price of a drink at the bar.</summary>
    public const int DrinkPrice = 5;
    /// <summary>How long a drink's courage lasts, in turns.</summary>
    public const int AleBuffTurns = 20;
    /// <summary>Entry to the drinking game; the winner takes the pot of both fees.</summary>
    public const int DrinkingGameFee = 10;
    /// <summary>Price of a meal; it restores a quarter of the diner's health.</summary>
    public const int FoodPrice = 10;
    /// <summary>The highest stake at dice is this much per level.</summary>
    public const int MaxBetPerLevel = 100;
    /// <summary>The dice of the Inn's games; tests fix them.</summary>
    internal static Random Dice { get; set; } = new();
    /// <summary>Seth Able fights at most this often in a day.</summary>
    public const int MaxSethFightsPerDay = 2;

    /// <summary>
    /// On a new day Seth Able is back at his table; and the Aldric scene can come as the
    /// player walks in, before the Inn is drawn.
    /// </summary>
    protected override async Task LocationLoop()
    {
        if (lastSethFightDay != DailySystemManager.Instance.CurrentDay)
        {
            sethAbleAvailable = true;
            sethFightsToday = 0;
        }
        await CheckAldricBanditEvent();
        await base.LocationLoop();
    }

    protected override async Task<bool> ProcessChoice(string choice)
    {
        var (handled, _) = await TryProcessGlobalCommand(choice);
        if (handled) return false;
        switch (choice.Trim().ToUpperInvariant())
        {
            case "D": await BuyDrink(); break;
            case "B": await TalkToBartender(); break;
            case "T": await TalkToNPC(); break;
            case "F": await ChallengeSethAble(); break;
            case "G": await PlayDrinkingGame(); break;
            case "U": await ListenToRumors(); break;
            case "E": await RestAtTable(); break;
            case "O": await OrderFood(); break;
            case "W": await GoToLevelMaster(); break;
            case "L": await Gamble(); break;
            case "A": await ApproachStranger(); break;
            case "P": await ManageParty(); break;
            case "N" when DoorMode.IsOnlineMode: await RentRoomAndLogOut(); break;
            case "K" when DoorMode.IsOnlineMode: await AttackInnSleeper(); break;
            case "Z" when !DoorMode.IsOnlineMode: await SleepAtInn(); break;
            case "S": await ShowStatus(); break;
            case "R":
                await NavigateToLocation(GameLocation.MainStreet);
                return true;
            case "": break;
            default:
                gms.WriteLine(Loc.Get("ui.invalid_choice"), "red");
                await Pacing.Wait(800);
                break;
        }
        return false;
    }

    /// <summary>A drink at the bar: five gold for a little courage (strength and charisma) for a while.</summary>
    private async Task BuyDrink()
    {
        if (currentPlayer.Gold < DrinkPrice)
        {
            gms.WriteLine(Loc.Get("inn.drink_no_gold", DrinkPrice), "red");
            await Pacing.Wait(1000);
            return;
        }
        currentPlayer.Gold -= DrinkPrice;
        currentPlayer.AddBuff(AleBuffSource, StatKind.Strength, 2, AleBuffTurns);
        currentPlayer.AddBuff(AleBuffSource, StatKind.Charisma, 2, AleBuffTurns);
        gms.WriteLine(Loc.Get("inn.drink_served", DrinkPrice), "bright_yellow");
        gms.WriteLine(Loc.Get("inn.drink_effect", AleBuffTurns), "yellow");
        await gms.PressAnyKey();
    }

    /// <summary>The name of a companion's part in a fight.</summary>
    internal static string RoleName(CombatRole role) => Loc.Get($"companion.role_{role.ToString().ToLowerInvariant()}");

    /// <summary>
    /// A fight with Seth Able, twice a day at most. Beaten, he sleeps it off until tomorrow
    /// and the winner takes his purse and a name in the news; the loser wakes at the Temple.
    /// </summary>
    private async Task ChallengeSethAble()
    {
        if (sethAble == null) return;
        if (!sethAbleAvailable || sethFightsToday >= MaxSethFightsPerDay)
        {
            gms.WriteLine(Loc.Get(sethAbleAvailable ? "inn.seth_enough_today" : "inn.seth_sleeping"), "gray");
            await gms.PressAnyKey();
            return;
        }
        gms.WriteLine(Loc.Get("inn.seth_warning", sethAble.Level), "red");
        if (!await gms.AskYesNoAsync(Loc.Get("inn.seth_confirm"))) return;
        lastSethFightDay = DailySystemManager.Instance.CurrentDay;
        sethFightsToday++;
        sethAble.HP = sethAble.MaxHP;
        var result = await new CombatEngine(gms).PlayerVsPlayer(currentPlayer, sethAble);
        if (result.Outcome == CombatOutcome.Victory)
        {
            long purse = sethAble.Gold / 10, exp = sethAble.Level * 100L;
            currentPlayer.Gold += purse;
            currentPlayer.Experience += exp;
            sethAbleAvailable = false;
            NewsSystem.Instance.Newsy(Loc.Get("inn.seth_news_beaten", currentPlayer.DisplayName));
            gms.WriteLine(Loc.Get("inn.seth_beaten", purse, exp), "bright_green");
            await gms.PressAnyKey();
        }
        else if (result.ShouldReturnToTemple)
        {
            gms.WriteLine(Loc.Get("inn.seth_won"), "red");
            await gms.PressAnyKey();
            await NavigateToLocation(GameLocation.Temple);
        }
        else
        {
            gms.WriteLine(Loc.Get("inn.seth_fled"), "yellow");
            await gms.PressAnyKey();
        }
    }

    /// <summary>
    /// A drinking match against a patron: the hardier drinker (constitution and stamina against
    /// the patron's level, each with a roll) takes both fees.
    /// </summary>
    private async Task PlayDrinkingGame()
    {
        if (currentPlayer.Gold < DrinkingGameFee)
        {
            gms.WriteLine(Loc.Get("inn.game_no_gold", DrinkingGameFee), "red");
            await Pacing.Wait(1000);
            return;
        }
        var patrons = GetLiveNPCsAtLocation();
        var rival = patrons.Count > 0 ? patrons[Dice.Next(patrons.Count)] : null;
        string rivalName = rival?.Name2 ?? Loc.Get("inn.game_farmer");
        currentPlayer.Gold -= DrinkingGameFee;
        long mine = currentPlayer.Constitution + currentPlayer.Stamina / 2 + Dice.Next(20);
        long theirs = 10 + (rival?.Level ?? 3) * 2 + Dice.Next(20);
        gms.WriteLine(Loc.Get("inn.game_start", rivalName, DrinkingGameFee), "yellow");
        for (int round = 1; round <= 3; round++)
        {
            gms.WriteLine(Loc.Get("inn.game_round", round), "white");
            await Pacing.Wait(600);
        }
        if (mine >= theirs)
        {
            currentPlayer.Gold += DrinkingGameFee * 2;
            currentPlayer.Experience += 5 * currentPlayer.Level;
            gms.WriteLine(Loc.Get("inn.game_won", rivalName, DrinkingGameFee * 2), "bright_green");
        }
        else
            gms.WriteLine(Loc.Get("inn.game_lost", rivalName), "red");
        await gms.PressAnyKey();
    }

    /// <summary>A hot meal: a quarter of the diner's health and some of the weariness.</summary>
    private async Task OrderFood()
    {
        if (currentPlayer.Gold < FoodPrice)
        {
            gms.WriteLine(Loc.Get("inn.food_no_gold", FoodPrice), "red");
            await Pacing.Wait(1000);
            return;
        }
        currentPlayer.Gold -= FoodPrice;
        long healed = Math.Min(currentPlayer.MaxHP - currentPlayer.HP, Math.Max(1, currentPlayer.MaxHP / 4));
        currentPlayer.HP += healed;
        currentPlayer.Fatigue = Math.Max(0, currentPlayer.Fatigue - 10);
        gms.WriteLine(Loc.Get("inn.food_served", FoodPrice, healed), "bright_green");
        await gms.PressAnyKey();
    }

    /// <summary>Dice with the house: two dice each, the player's helped by charisma; the higher total wins the stake.</summary>
    private async Task Gamble()
    {
        if (currentPlayer.Gold < 1)
        {
            gms.WriteLine(Loc.Get("inn.dice_no_gold"), "red");
            await Pacing.Wait(1000);
            return;
        }
        long max = Math.Min(currentPlayer.Gold, MaxBetPerLevel * currentPlayer.Level);
        if (!long.TryParse((await gms.GetInput(Loc.Get("inn.dice_bet", max))).Trim(), out long bet) || bet < 1 || bet > max)
        {
            gms.WriteLine(Loc.Get("inn.dice_no_bet"), "gray");
            await Pacing.Wait(800);
            return;
        }
        long mine = 2 + Dice.Next(6) + Dice.Next(6) + currentPlayer.Charisma / 20;
        long house = 2 + Dice.Next(6) + Dice.Next(6);
        gms.WriteLine(Loc.Get("inn.dice_rolls", mine, house), "white");
        if (mine > house)
        {
            currentPlayer.Gold += bet;
            gms.WriteLine(Loc.Get("inn.dice_won", bet), "bright_green");
        }
        else
        {
            currentPlayer.Gold -= bet;
            gms.WriteLine(Loc.Get("inn.dice_lost", bet), "red");
        }
        await gms.PressAnyKey();
    }

    /// <summary>Meets a stranger who is ready to travel with the player, and asks them to join.</summary>
    private async Task ApproachStranger()
    {
        var strangers = CompanionSystem.Instance.GetRecruitableCompanions(currentPlayer.Level).ToList();
        if (strangers.Count == 0)
        {
            gms.WriteLine(Loc.Get("inn.no_strangers"), "gray");
            await Pacing.Wait(1000);
            return;
        }
        for (int i = 0; i < strangers.Count; i++)
            WriteSRMenuOption((i + 1).ToString(), $"{strangers[i].Name} - {strangers[i].LocTitle} ({RoleName(strangers[i].CombatRole)})");
        int n = strangers.Count == 1 ? 1 : await gms.GetValidNumber(Loc.Get("ui.choice"), strangers.Count);
        if (n == 0) return;
        var companion = strangers[n - 1];
        gms.ClearScreen();
        WriteBoxHeader($"{companion.Name} - {companion.LocTitle}", "bright_magenta", 76);
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, companion.LocDescription, "  ", 79);
        gms.WriteLine("");
        UsurperRemake.UI.UIHelper.WriteWrapped(gms, companion.LocBackstory, "  ", 79);
        gms.WriteLine("");
        if (await gms.AskYesNoAsync(Loc.Get("inn.ask_join", companion.Name)))
        {
            if (!await CompanionSystem.Instance.RecruitCompanion(companion.Id, currentPlayer, gms))
                gms.WriteLine(Loc.Get("inn.join_refused", companion.Name), "yellow");
        }
        else
            gms.WriteLine(Loc.Get("inn.join_declined", companion.Name), "gray");
        await gms.PressAnyKey();
    }

    /// <summary>The party: talk with a companion, or choose who travels in the active party.</summary>
    private async Task ManageParty()
    {
        while (true)
        {
            var recruited = CompanionSystem.Instance.GetRecruitedCompanions();
            if (recruited.Count == 0) return;
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("inn.party_header"), "bright_cyan", 76);
            gms.WriteLine("");
            for (int i = 0; i < recruited.Count; i++)
            {
                var c = recruited[i];
                WriteSRMenuOption((i + 1).ToString(), Loc.Get("inn.party_row", c.Name, c.LocTitle, RoleName(c.CombatRole), c.LoyaltyLevel, c.HP, c.MaxHP)
                    + (c.IsActive ? Loc.Get("inn.active_label") : ""));
            }
            gms.WriteLine("");
            WriteSRMenuOption("S", Loc.Get("inn.party_switch"));
            WriteSRMenuOption("0", Loc.Get("inn.return"));
            var input = (await gms.GetInput(Loc.Get("ui.your_choice"))).Trim().ToUpperInvariant();
            if (input == "S") await SwitchActiveCompanions(recruited);
            else if (int.TryParse(input, out int n) && n >= 1 && n <= recruited.Count) await TalkToRecruitedCompanion(recruited[n - 1]);
            else return;
        }
    }

    /// <summary>Which of a companion's abilities it may use in a fight: each can be switched on or off.</summary>
    private async Task ManageCompanionAbilities(Companion companion)
    {
        while (true)
        {
            var abilities = ClassAbilitySystem.ForClass(CompanionSystem.ClassFor(companion)).Where(a => a.Level <= companion.Level).ToList();
            terminal.ClearScreen();
            WriteSectionHeader(Loc.Get("inn.skills_header", companion.Name), "bright_cyan");
            if (abilities.Count == 0)
            {
                terminal.WriteLine(Loc.Get("inn.skills_none", companion.Name), "gray");
                await terminal.PressAnyKey();
                return;
            }
            var rows = abilities.Select(a => (a.DisplayName, a.Cost.ToString(), Loc.Get("inn.skill_level", a.Level))).ToList();
            var layout = SkillLayout.For(rows);
            for (int i = 0; i < abilities.Count; i++)
            {
                string tag = "[" + Loc.Get(companion.DisabledAbilities.Contains(abilities[i].Id) ? "inn.skill_off" : "inn.skill_on") + "]";
                var (head, cont) = layout.SplitDescription(abilities[i].Description);
                terminal.WriteLine($"  [{i + 1,2}] {tag.PadRight(layout.TagWidth)} {rows[i].Item1.PadRight(layout.NameWidth)} {rows[i].Item2.PadRight(layout.CostWidth)}  {rows[i].Item3.PadRight(layout.LevelWidth)}  {head}", "white");
                foreach (var line in cont) terminal.WriteLine(new string(' ', SkillLayout.ContinuationIndent) + line, "gray");
            }
            int n = await terminal.GetValidNumber(Loc.Get("inn.skills_toggle"), abilities.Count);
            if (n == 0) return;
            var id = abilities[n - 1].Id;
            if (!companion.DisabledAbilities.Remove(id)) companion.DisabledAbilities.Add(id);
        }
    }
}
