/*
 * Implements the training hall reached from Main Street, where a character whose experience
 * reaches the next level's threshold is raised one level, up to MaxLevel. Three masters are shown,
 * and the one matching the character's alignment speaks in the messages. RaiseLevel holds the
 * level-up rules and is shared by Train and by CheckAutoLevelUp, which can raise several levels at
 * once. EnsureClassStatsForLevel separately lifts base stats to a floor set by the level.
 */
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>
/// The Level Master: three masters, one for each way of life; the one matching the player's
/// alignment raises them a level once their experience reaches the next threshold.
/// </summary>
public class LevelMasterLocation : BaseLocation
{
    public const int MaxLevel = 100;

    /// <summary>
    /// Index 0 serves Holy and Good alignments, index 2 Dark and Evil, and index 1 every other, as
    /// MasterFor picks them. Reordering the array changes who trains whom.
    /// </summary>
    internal static readonly MasterInfo[] Masters =
    {
        new("Elder Celestine", "", "bright_cyan", PlayerAlignment.Good),
        new("Master Halvard", "", "white", PlayerAlignment.Neutral),
        new("Morvane the Black", "", "red", PlayerAlignment.Evil),
    };

    public LevelMasterLocation() : base(GameLocation.Master, "Level Master",
        "A quiet hall of practice yards where the masters train those ready to rise.")
    {
    }

    protected override void SetupLocation()
    {
        PossibleExits = new List<GameLocation> { GameLocation.MainStreet };
    }

    /// <summary>The master for a character's alignment.</summary>
    internal static MasterInfo MasterFor(Character c) => AlignmentSystem.Instance.GetAlignment(c) switch
    {
        AlignmentSystem.AlignmentType.Holy or AlignmentSystem.AlignmentType.Good => Masters[0],
        AlignmentSystem.AlignmentType.Dark or AlignmentSystem.AlignmentType.Evil => Masters[2],
        _ => Masters[1],
    };

    /// <summary>Raises one level: every stat grows, health and mana fill, and two training points are earned.</summary>
    internal static void RaiseLevel(Character c)
    {
        // The level rises first. The HP gain uses Constitution before its +1, so Constitution 20
        // adds 5 + 20/4 = 10 base HP.
        c.Level++;
        c.BaseMaxHP += 5 + c.BaseConstitution / 4;
        // Only mana classes gain mana: Intelligence 25 adds 5 + 25/5 = 10, again before
        // Intelligence grows.
        if (c.IsManaClass) c.BaseMaxMana += 5 + c.BaseIntelligence / 5;
        c.BaseStrength++; c.BaseDefence++; c.BaseDexterity++; c.BaseAgility++;
        c.BaseConstitution++; c.BaseWisdom++; c.BaseIntelligence++; c.BaseStamina++;
        c.TrainingPoints += 2;
        // Stats are recalculated before the refill, so HP, Mana and combat stamina fill to the new
        // maximums.
        c.RecalculateStats();
        c.HP = c.MaxHP;
        c.Mana = c.MaxMana;
        c.CurrentCombatStamina = c.MaxCombatStamina;
    }

    /// <summary>Raises as many levels as the experience already earns; returns how many.</summary>
    public static int CheckAutoLevelUp(Character c)
    {
        int gained = 0;
        // Loops one level at a time while the next threshold is met and the cap is not reached. A
        // level 5 character with experience past the thresholds for 6 and 7, but not 8, gains 2.
        // Nothing is saved here.
        while (c.Level < MaxLevel && c.Experience >= GameConfig.GetExperienceForLevel(c.Level + 1))
        {
            RaiseLevel(c);
            gained++;
        }
        return gained;
    }

    /// <summary>Brings a character's base stats up to at least what its level calls for.</summary>
    public static void EnsureClassStatsForLevel(Character c)
    {
        // Each stat is only raised, never lowered. At level 10 the floors are 120 HP, 25 strength,
        // 23 defence, and 15 for agility and dexterity.
        c.BaseMaxHP = Math.Max(c.BaseMaxHP, 20 + c.Level * 10);
        c.BaseStrength = Math.Max(c.BaseStrength, 5 + c.Level * 2);
        c.BaseDefence = Math.Max(c.BaseDefence, 3 + c.Level * 2);
        c.BaseAgility = Math.Max(c.BaseAgility, 5 + c.Level);
        c.BaseDexterity = Math.Max(c.BaseDexterity, 5 + c.Level);
        c.RecalculateStats();
    }

    protected override void DisplayLocation()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("level_master.header"), "bright_yellow", 77);
        gms.WriteLine("");
        foreach (var m in Masters)
        {
            gms.WriteLine($"  {m.Name}", m.Color);
            gms.WriteLine($"    {m.LocDescription}", "gray");
        }
        gms.WriteLine("");
        var master = MasterFor(currentPlayer);
        gms.WriteLine(Loc.Get("level_master.your_master", master.Name), master.Color);
        long next = GameConfig.GetExperienceForLevel(currentPlayer.Level + 1);
        gms.WriteLine(Loc.Get("level_master.progress", currentPlayer.Level, currentPlayer.Experience, next), "white");
        gms.WriteLine("");
        WriteSRMenuOption("T", Loc.Get("level_master.train"));
        WriteSRMenuOption("S", Loc.Get("menu.action.status"));
        WriteSRMenuOption("R", Loc.Get("level_master.return"));
        ShowBBSFooter();
    }

    protected override async Task<bool> ProcessChoice(string choice)
    {
        // Global commands are tried first and, when handled, keep the player here.
        var (handled, _) = await TryProcessGlobalCommand(choice);
        if (handled) return false;
        switch (choice.Trim().ToUpperInvariant())
        {
            case "T":
                await Train();
                return false;
            case "S":
                await ShowStatus();
                return false;
            case "R":
                await NavigateToLocation(GameLocation.MainStreet);
                // Only leaving for Main Street returns true; every other choice keeps the
                // location.
                return true;
            default:
                return false;
        }
    }

    private async Task Train()
    {
        var master = MasterFor(currentPlayer);
        long next = GameConfig.GetExperienceForLevel(currentPlayer.Level + 1);
        // The level cap is checked before experience. A player short of the threshold is told how
        // much is still needed: 1000 needed with 850 earned shows 150.
        if (currentPlayer.Level >= MaxLevel)
            gms.WriteLine(Loc.Get("level_master.max_level", master.Name), "yellow");
        else if (currentPlayer.Experience < next)
            gms.WriteLine(Loc.Get("level_master.not_ready", master.Name, next - currentPlayer.Experience), "yellow");
        else
        {
            RaiseLevel(currentPlayer);
            gms.WriteLine(Loc.Get("level_master.raised", master.Name, currentPlayer.Level), "bright_green");
            gms.WriteLine(Loc.Get("level_master.gains", currentPlayer.MaxHP, currentPlayer.TrainingPoints), "white");
            // Saved straight after the raise; the refusals change nothing and save nothing.
            await GameEngine.Instance.SaveCurrentGame();
        }
        await gms.PressAnyKey();
    }
}
