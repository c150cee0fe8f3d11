namespace UsurperRemake.Systems;

/// <summary>Game-wide settings and the small rules many places share.</summary>
public static class GameConfig
{
    /// <summary>Plain text for screen readers: no art, no colour codes, numbered menus.</summary>
    public static bool ScreenReaderMode { get; set; }

    /// <summary>Only English ships.</summary>
    public static string Language { get; set; } = "en";

    /// <summary>Potions heal at least 20% of MaxHP (PotionBonus).</summary>
    public static bool ScaledPotionsEnabled { get; set; } = true;

    /// <summary>The online server the client dials; the official host unless a start option sets it.</summary>
    public static string OnlineServerAddress { get; set; } = OfficialHostKeys.Host;
    public static int OnlineServerPort { get; set; } = OfficialHostKeys.Port;

    /// <summary>The compact screen layout for small terminals.</summary>
    public static bool CompactMode { get; set; }

    /// <summary>Redraw the location after every action (multi-user server mode only).</summary>
    public static bool AutoLook { get; set; }

    /// <summary>Leaves out the character and monster art.</summary>
    public static bool DisableCharacterMonsterArt { get; set; }

    /// <summary>Running inside the desktop client; this program never does.</summary>
    public static bool ElectronMode => false;

    /// <summary>Experience needed to reach a level: 50 x (level - 1) x level, so level 2 takes 100.</summary>
    public static long GetExperienceForLevel(int level) => 50L * (level - 1) * level;

    /// <summary>A short date: day/month, or month/day with preference 1.</summary>
    public static string FormatShortDate(DateTime date, int preference) => date.ToString(preference == 1 ? "MM/dd" : "dd/MM");

    /// <summary>The crafting materials of the dungeon, by the floors where each is found.</summary>
    public static readonly CraftingMaterial[] Materials =
    {
        new("iron_ore", "gray", 1, 15), new("moonsilver", "bright_white", 10, 35), new("shadow_silk", "magenta", 25, 55),
        new("ember_stone", "bright_red", 45, 75), new("starmetal", "bright_cyan", 65, 90), new("void_crystal", "bright_magenta", 85, 100),
    };

    public static List<CraftingMaterial> GetMaterialsForFloor(int floor)
        => Materials.Where(m => floor >= m.FromFloor && floor <= m.ToFloor).ToList();

    /// <summary>A name with its article: "a rookie guard", "an elite guard", or "the ..." when indefinite is false; capitalized to start a sentence.</summary>
    public static string ArticulateForLanguage(string name, bool indefinite = true, bool capitalize = false)
    {
        string article = indefinite ? GetIndefiniteArticle(name, false) : "the";
        return (capitalize ? CapitalizeFirst(article) : article) + " " + name;
    }

    /// <summary>"a" or "an" for the name; "A"/"An" when it starts a sentence.</summary>
    public static string GetIndefiniteArticle(string name, bool capitalize)
    {
        string article = "aeiouAEIOU".Contains(name.FirstOrDefault()) ? "an" : "a";
        return capitalize ? CapitalizeFirst(article) : article;
    }

    public static string CapitalizeFirst(string text) => text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>The deepest floor of the dungeon.</summary>
    public const int MaxDungeonLevel = 100;

    /// <summary>What a healing potion costs at a level: 30 gold and 5 more a level.</summary>
    public static long GetHealingPotionCost(int level) => 30 + 5L * level;

    /// <summary>A yes: Y or YES, any case.</summary>
    public static bool IsAffirmative(string? answer)
        => answer?.Trim().ToUpperInvariant() is "Y" or "YES";

    public static string GetLocalizedRaceName(CharacterRace race) => Loc.Get($"race.{race.ToString().ToLowerInvariant()}");

    public static string GetLocalizedClassName(CharacterClass cls) => Loc.Get($"class.{cls.ToString().ToLowerInvariant()}");
}
