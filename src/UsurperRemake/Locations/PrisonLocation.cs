/*
 * Holds a sentenced player in a cell menu where each wait takes one day off DaysInPrison. When it
 * reaches zero, the player is told of the release and sent to Main Street. The only other place
 * reachable is the yard, which leads back here. Status and global commands leave the player in the
 * cell.
 */
using UsurperRemake.BBS;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The royal prison: a prisoner waits out the days of the sentence, then walks free onto Main Street.</summary>
public class PrisonLocation : BaseLocation
{
    public PrisonLocation() : base(GameLocation.Prison, "Prison", "")
    {
    }

    protected override void SetupLocation()
    {
        PossibleExits = new List<GameLocation> { GameLocation.PrisonWalk };
    }

    protected override void DisplayLocation()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("prison.header"), "gray", 77);
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("prison.description"), "white");
        // The remaining DaysInPrison fills the days_left text.
        gms.WriteLine(Loc.Get("prison.days_left", currentPlayer.DaysInPrison), "yellow");
        gms.WriteLine("");
        WriteSRMenuOption("W", Loc.Get("prison.wait"));
        WriteSRMenuOption("Y", Loc.Get("prison.yard"));
        WriteSRMenuOption("S", Loc.Get("menu.action.status"));
        ShowBBSFooter();
    }

    protected override async Task<bool> ProcessChoice(string choice)
    {
        var (handled, _) = await TryProcessGlobalCommand(choice);
        if (handled) return false;
        switch (choice.Trim().ToUpperInvariant())
        {
            case "W":
                await WaitADay();
                // Days still remain, so the player stays in the cell and the menu is redrawn.
                if (currentPlayer.DaysInPrison > 0) return false;
                gms.WriteLine(Loc.Get("prison.released"), "bright_green");
                await gms.PressAnyKey();
                // Reached only once the count is zero: with one day left, one wait drops it to 0
                // and the player goes free.
                await NavigateToLocation(GameLocation.MainStreet);
                return true;
            case "Y":
                await NavigateToLocation(GameLocation.PrisonWalk);
                return true;
            case "S":
                await ShowStatus();
                // Status, like any unknown letter, ends at the false below, so the cell menu is
                // shown again.
                break;
        }
        return false;
    }

    /// <summary>A night in the cell: the sentence is a day shorter and the morning comes; online the real clock keeps the day.</summary>
    private async Task WaitADay()
    {
        // Clamped at zero so the count never goes negative.
        currentPlayer.DaysInPrison = Math.Max(0, currentPlayer.DaysInPrison - 1);
        // Offline, the wait also rests the player and moves the game to the next morning; online
        // the day counter is left alone, so the day printed below may not change.
        if (!DoorMode.IsOnlineMode) await DailySystemManager.Instance.RestAndAdvanceToMorning(currentPlayer);
        gms.WriteLine(Loc.Get("prison.day_passes", DailySystemManager.Instance.CurrentDay), "gray");
    }
}
