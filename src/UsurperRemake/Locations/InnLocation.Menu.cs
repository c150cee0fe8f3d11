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

    /// <summary>The Aldric scene can come as the player walks in, before the Inn is drawn.</summary>
    protected override async Task LocationLoop()
    {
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

    private Task ChallengeSethAble() => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");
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
