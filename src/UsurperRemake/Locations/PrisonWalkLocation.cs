/*
 * Shows the yard with a single letter, R, which returns the player to the cell; apart from global
 * commands, any other input just redraws the yard.
 */
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The prison yard, where prisoners walk under the guards' eyes before going back to their cells.</summary>
public class PrisonWalkLocation : BaseLocation
{
    public PrisonWalkLocation() : base(GameLocation.PrisonWalk, "Prison Yard", "")
    {
    }

    protected override void SetupLocation()
    {
        PossibleExits = new List<GameLocation> { GameLocation.Prison };
    }

    protected override void DisplayLocation()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("prison.yard_header"), "gray", 77);
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("prison.yard_description"), "white");
        gms.WriteLine("");
        WriteSRMenuOption("R", Loc.Get("prison.back_to_cell"));
        ShowBBSFooter();
    }

    protected override async Task<bool> ProcessChoice(string choice)
    {
        var (handled, _) = await TryProcessGlobalCommand(choice);
        if (handled) return false;
        // Only R leaves; anything else returns false and the yard is drawn again.
        if (choice.Trim().ToUpperInvariant() != "R") return false;
        await NavigateToLocation(GameLocation.Prison);
        return true;
    }
}
