using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>
/// The Temple of the gods: the defeated wake here, and here a character prays, chooses or
/// changes its god (paying for the one it leaves), or desecrates an altar.
/// </summary>
public class TempleLocation : BaseLocation
{
    /// <summary>Favor a daily prayer earns.</summary>
    public const int PrayerFavor = 5;

    public TempleLocation() : base(GameLocation.Temple, "The Temple", "")
    {
    }

    protected override void SetupLocation()
    {
        PossibleExits = new List<GameLocation> { GameLocation.MainStreet };
    }

    /// <summary>One brought here beaten wakes on a temple cot with a quarter of their health.</summary>
    public override async Task EnterLocation(Character player, TerminalEmulator term)
    {
        if (player.HP <= 0)
        {
            player.HP = Math.Max(1, player.MaxHP / 4);
            term.WriteLine("");
            term.WriteLine(Loc.Get("temple.wake_defeated", player.HP), "bright_yellow");
            await term.PressAnyKey();
        }
        await base.EnterLocation(player, term);
    }

    private static List<string> Gods => Enum.GetNames<OldGodType>().Concat(GodSystem.Instance.ImmortalGods).ToList();

    protected override void DisplayLocation()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("temple.header"), "bright_white", 77);
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("temple.description"), "white");
        gms.WriteLine("");
        gms.WriteLine(string.IsNullOrEmpty(currentPlayer.WorshippedGod) ? Loc.Get("temple.no_god")
            : Loc.Get("temple.your_god", currentPlayer.WorshippedGod, currentPlayer.GodFavor), "cyan");
        gms.WriteLine("");
        WriteSRMenuOption("P", Loc.Get("temple.pray"));
        WriteSRMenuOption("W", Loc.Get("temple.worship"));
        WriteSRMenuOption("D", Loc.Get("temple.desecrate"));
        if (AurelionWaits) WriteSRMenuOption("A", Loc.Get("temple.aurelion"));
        WriteSRMenuOption("R", Loc.Get("temple.return"));
        ShowBBSFooter();
    }

    /// <summary>Aurelion, spared in the deep, waits here for the one who will save him.</summary>
    private static bool AurelionWaits => StoryProgressionSystem.Instance.OldGodStates[OldGodType.Aurelion].Status == GodStatus.Awakened;

    protected override async Task<bool> ProcessChoice(string choice)
    {
        var (handled, _) = await TryProcessGlobalCommand(choice);
        if (handled) return false;
        switch (choice.Trim().ToUpperInvariant())
        {
            case "P": await Pray(); break;
            case "W": await Worship(); break;
            case "D": await Desecrate(); break;
            case "A" when AurelionWaits:
                var saved = await OldGodBossSystem.Instance.CompleteSaveQuest(currentPlayer, OldGodType.Aurelion, gms);
                await OldGodBossSystem.Instance.RecordOutcome(saved, currentPlayer, gms);
                await gms.PressAnyKey();
                break;
            case "R":
                await NavigateToLocation(GameLocation.MainStreet);
                return true;
        }
        return false;
    }

    /// <summary>Asks which god; null when the answer names none.</summary>
    private async Task<string?> ChooseGod(string promptKey)
    {
        var gods = Gods;
        for (int i = 0; i < gods.Count; i++) WriteSRMenuOption((i + 1).ToString(), gods[i]);
        int n = await gms.GetValidNumber(Loc.Get(promptKey), gods.Count);
        return n == 0 ? null : gods[n - 1];
    }

    /// <summary>A prayer once a day brings favor and a little peace.</summary>
    private async Task Pray()
    {
        if (string.IsNullOrEmpty(currentPlayer.WorshippedGod))
            gms.WriteLine(Loc.Get("temple.pray_no_god"), "gray");
        else if (currentPlayer.MentalSourcesToday.HasFlag(MentalDailySource.TemplePrayer))
            gms.WriteLine(Loc.Get("temple.prayed_today"), "gray");
        else
        {
            currentPlayer.MentalSourcesToday |= MentalDailySource.TemplePrayer;
            currentPlayer.GodFavor += PrayerFavor;
            MentalSystem.Change(currentPlayer, 5);
            gms.WriteLine(Loc.Get("temple.prayed", currentPlayer.WorshippedGod, PrayerFavor), "bright_cyan");
        }
        await gms.PressAnyKey();
    }

    /// <summary>Takes up a god; leaving one shows the price first and asks before paying it.</summary>
    private async Task Worship()
    {
        var god = await ChooseGod("temple.worship_which");
        if (god == null) return;
        var cost = GodSwitchSystem.Preview(currentPlayer, god);
        if (cost.LeavesAGod)
        {
            if (cost.OldGod.Equals(god, StringComparison.OrdinalIgnoreCase))
            {
                gms.WriteLine(Loc.Get("temple.already_yours", god), "gray");
                await gms.PressAnyKey();
                return;
            }
            gms.WriteLine(Loc.Get("temple.switch_cost", cost.OldGod, cost.FavorLost), "yellow");
            if (cost.WrathLevel > 0) gms.WriteLine(Loc.Get("temple.switch_wrath", cost.OldGod, cost.WrathLevel), "red");
            if (cost.SmiteDamage > 0) gms.WriteLine(Loc.Get("temple.switch_smite", cost.OldGod, cost.SmiteDamage), "red");
            if (!await gms.AskYesNoAsync(Loc.Get("temple.switch_confirm", god))) return;
        }
        var paid = GodSwitchSystem.Switch(currentPlayer, god, GodChangeBy.Player);
        GodSwitchSystem.NameBetrayedFor(currentPlayer, paid, god);
        gms.WriteLine(Loc.Get(paid == null ? "temple.switch_refused" : "temple.now_worship", god), paid == null ? "red" : "bright_green");
        await GameEngine.Instance.SaveCurrentGame();
        await gms.PressAnyKey();
    }

    /// <summary>Defiles a god's altar: darkness for the character, disfavor for the god this week.</summary>
    private async Task Desecrate()
    {
        var god = await ChooseGod("temple.desecrate_which");
        if (god == null || !await gms.AskYesNoAsync(Loc.Get("temple.desecrate_confirm", god))) return;
        GodStandingPenalty.RecordDesecration(currentPlayer, god);
        AlignmentSystem.Instance.ChangeAlignment(currentPlayer, 50, false, "desecration");
        GodDeedSystem.Record(currentPlayer, GodAct.Desecration, gms);
        gms.WriteLine(Loc.Get("temple.desecrated", god), "dark_red");
        await gms.PressAnyKey();
    }
}
