/*
 * Draws the town's central menu and turns one letter into a move to the inn, the level master, the
 * temple or the dungeons, a status view, or a save and exit. The base location calls
 * DisplayLocation to draw the screen and ProcessChoice for each input. A true result means the
 * player has left, and a false one means the menu is drawn again. Global commands are tried before
 * the local letters, so a letter a global command claims never reaches the switch. StreetTextKey
 * picks the "_classic" form of a text key when compact mode is on and that form exists; compact
 * mode is the player's setting, or the game default when there is no player.
 */
using UsurperRemake.Server;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>Main Street: the hub of the town, with the way to every other place.</summary>
public class MainStreetLocation : BaseLocation
{
    public MainStreetLocation() : base(GameLocation.MainStreet, "Main Street",
        "The main street of the town, busy with traders, travellers and townsfolk.")
    {
    }

    protected override void SetupLocation()
    {
        // Lists the same four places that the travel letters in ProcessChoice lead to.
        PossibleExits = new List<GameLocation> { GameLocation.TheInn, GameLocation.Master, GameLocation.Temple, GameLocation.Dungeons };
    }

    /// <summary>
    /// The key of a text that tells the way along the street: the compact street's own
    /// wording when the player uses the compact layout and such a text exists.
    /// </summary>
    public static string StreetTextKey(string key, Character? player)
        => (player?.CompactMode ?? GameConfig.CompactMode) && Loc.Has(key + "_classic") ? key + "_classic" : key;

    protected override void DisplayLocation()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("main_street.header"), "bright_cyan", 77);
        gms.WriteLine("");
        gms.WriteLine(Loc.Get("main_street.description"), "white");
        gms.WriteLine("");
        ShowNPCsInLocation();
        WriteSRMenuOption("I", Loc.Get("main_street.inn"));
        WriteSRMenuOption("L", Loc.Get("main_street.level_master"));
        WriteSRMenuOption("T", Loc.Get("main_street.temple"));
        WriteSRMenuOption("D", Loc.Get("main_street.dungeon"));
        WriteSRMenuOption("S", Loc.Get("menu.action.status"));
        WriteSRMenuOption("Q", Loc.Get("main_street.quit"));
        ShowBBSFooter();
        // The web client gets the same six choices as one labelled group; the lambda builds the
        // group only when Emit invokes it.
        WebClientMenu.Emit(WebClientMenu.MainStreet, () => new[]
        {
            new WebMenuGroup
            {
                Label = Loc.Get("main_street.header"),
                Items = new() { ("I", Loc.Get("main_street.inn"), true), ("L", Loc.Get("main_street.level_master"), true), ("T", Loc.Get("main_street.temple"), true),
                    ("D", Loc.Get("main_street.dungeon"), true), ("S", Loc.Get("menu.action.status"), true), ("Q", Loc.Get("main_street.quit"), true) },
            },
        });
    }

    protected override async Task<bool> ProcessChoice(string choice)
    {
        // A handled global command keeps the player here, so the menu is redrawn.
        var (handled, _) = await TryProcessGlobalCommand(choice);
        if (handled) return false;
        // Trimming and upper-casing means " d" and "d" both pick the dungeons.
        switch (choice.Trim().ToUpperInvariant())
        {
            case "I":
                await NavigateToLocation(GameLocation.TheInn);
                return true;
            case "L":
                await NavigateToLocation(GameLocation.Master);
                return true;
            case "T":
                await NavigateToLocation(GameLocation.Temple);
                return true;
            case "D":
                await NavigateToLocation(GameLocation.Dungeons);
                return true;
            case "S":
                await ShowStatus();
                return false;
            case "Q":
                gms.WriteLine(Loc.Get("main_street.saving"), "yellow");
                await GameEngine.Instance.SaveCurrentGame();
                // Quitting saves first and then leaves by throwing toward NoWhere instead of
                // returning a value.
                throw new LocationExitException(GameLocation.NoWhere);
            // Blank input, after trimming, just redraws without an error line.
            case "":
                return false;
            default:
                gms.WriteLine(Loc.Get("ui.invalid_choice"), "red");
                // Pauses briefly so the error stays readable before the menu is cleared and
                // redrawn.
                await Pacing.Wait(800);
                return false;
        }
    }
}
