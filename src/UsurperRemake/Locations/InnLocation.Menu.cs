using UsurperRemake.BBS;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The Inn's keys, the drink at the bar, and the Inn's pieces that come with later work.</summary>
public partial class InnLocation
{
    /// <summary>Price of a drink at the bar.</summary>
    public const int DrinkPrice = 5;
    /// <summary>How long a drink's courage lasts, in turns.</summary>
    public const int AleBuffTurns = 20;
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
    private Task PlayDrinkingGame() => throw new NotImplementedException("The Inn's remaining activities and the companions");
    private Task OrderFood() => throw new NotImplementedException("The Inn's remaining activities and the companions");
    private Task Gamble() => throw new NotImplementedException("The Inn's remaining activities and the companions");
    private Task ApproachStranger() => throw new NotImplementedException("The Inn's remaining activities and the companions");
    private Task ManageParty() => throw new NotImplementedException("The Inn's remaining activities and the companions");
    private Task ManageCompanionAbilities(Companion companion) => throw new NotImplementedException("The Inn's remaining activities and the companions");

    private Task RentRoomAndLogOut() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private Task AttackInnSleepingNPC(string npcName) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static IEnumerable<string> SleeperRows(int number, string label) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static List<(string Type, string? StoredName, int Hp, int MaxHp)> ParseAttackGuards(string guardsJson) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static string GuardName(string type, string? storedName) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static string AttackedGuardsJson(List<(string Type, string? StoredName, int Hp, int MaxHp)> guards) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static string SleepMurderMail(string lang, string murderer, long gold, string? item, string? family) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
