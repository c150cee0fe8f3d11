using UsurperRemake.BBS;
using UsurperRemake.Server;
using UsurperRemake.Systems;
using UsurperRemake.UI;

namespace UsurperRemake.Locations;

/// <summary>
/// The parts of every location that the location loop, the menus and the talk screens rely
/// on: the hooks subclasses override, the status chrome, the people present and the
/// per-turn events.
/// </summary>
public abstract partial class BaseLocation
{
    /// <summary>The location's terminal, under the name much of the code uses for gms.</summary>
    protected TerminalEmulator terminal => gms;

    private int _lastCompanionDeathCheckDay;

    /// <summary>The dice for the loop's chance events (NPC approaches, ambient lines); tests fix them.</summary>
    internal static Random Chance { get; set; } = new();
    private Random _ambientRng => Chance;
    private Random _npcRandom => Chance;

    /// <summary>Draws the location: its header, description, the people here and the quick commands.</summary>
    protected virtual void DisplayLocation()
    {
        gms.ClearScreen();
        WriteBoxHeader(Name, "bright_cyan", 77);
        gms.WriteLine("");
        UIHelper.WriteWrapped(gms, Description, "  ", 79);
        gms.WriteLine("");
        ShowNPCsInLocation();
        ShowBBSFooter();
    }

    /// <summary>Handles one line of input; true leaves the location. The base knows only the global commands.</summary>
    protected virtual async Task<bool> ProcessChoice(string choice)
    {
        await TryProcessGlobalCommand(choice);
        return false;
    }

    /// <summary>Leaves for another location (NavigateTo's message, then the exit).</summary>
    protected virtual Task NavigateToLocation(GameLocation destination) => NavigateTo(destination);

    /// <summary>Where the player is, for headers.</summary>
    protected virtual string GetBreadcrumbPath() => Name;

    /// <summary>The status line every location draws under its menu.</summary>
    protected void ShowStatusLine() => ShowBBSStatusLine();

    protected void ShowBBSHeader(string title)
    {
        WriteBoxHeader(title, "bright_cyan", 77);
    }

    /// <summary>One line naming the people here.</summary>
    protected void ShowBBSNPCs()
    {
        var here = GetLiveNPCsAtLocation();
        if (here.Count == 0) return;
        gms.SetColor("gray");
        gms.Write(" " + Loc.Get("base.people_here") + ": ");
        gms.SetColor("cyan");
        gms.WriteLine(string.Join(", ", here.Select(n => n.Name2)));
    }

    /// <summary>The people here, each with level and class.</summary>
    protected void ShowNPCsInLocation()
    {
        var here = GetLiveNPCsAtLocation();
        if (here.Count == 0) return;
        gms.SetColor("gray");
        gms.WriteLine(Loc.Get("base.people_here") + ":");
        foreach (var npc in here)
            gms.WriteLine($"  {npc.Name2} ({Loc.Get("base.guard_level")} {npc.Level} {npc.ClassName})", "cyan");
        gms.WriteLine("");
    }

    protected void EmitNPCsInLocationToElectron() => ElectronBridge.EmitNPCs(GetLiveNPCsAtLocation().Select(n => n.Name2).ToList());

    /// <summary>Writes the segments on one line, joined by the separator, after indent spaces.</summary>
    protected void WriteChromeSegments(List<List<ChromeRun>> rows, int indent, int gap, string separator, bool wrap)
    {
        gms.Write(new string(' ', indent));
        for (int i = 0; i < rows.Count; i++)
        {
            if (i > 0) gms.Write(separator + new string(' ', Math.Max(0, gap - 1)), "darkgray");
            foreach (var run in rows[i]) gms.Write(run.Text, string.IsNullOrEmpty(run.Color) ? null : run.Color);
        }
        gms.WriteLine("");
    }

    /// <summary>The living townspeople at this location, and its own characters.</summary>
    protected List<NPC> GetLiveNPCsAtLocation()
        => NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.IsAlive && !n.IsDead && n.CurrentLocation == Name).ToList();

    public static string GetLocationName(GameLocation location) => Loc.Get($"location.{location.ToString().ToLowerInvariant()}");

    /// <summary>Colour and words for how someone feels about the player.</summary>
    protected (string color, string text, string extra) GetRelationshipDisplayInfo(int level) => level switch
    {
        <= -50 => ("bright_red", Loc.Get("base.relation_enemy"), Loc.Get("base.relation_hostile_tag")),
        < 0 => ("red", Loc.Get("base.relation_unfriendly"), ""),
        < 20 => ("white", Loc.Get("base.relation_stranger"), ""),
        < 60 => ("bright_green", Loc.Get("base.relation_friendly"), ""),
        _ => ("bright_cyan", Loc.Get("base.relation_close"), ""),
    };

    protected string GetAlignmentDisplay(NPC npc)
        => Loc.Get("base.alignment_label", Loc.Get($"alignment.{AlignmentSystem.Instance.GetAlignment(npc).ToString().ToLowerInvariant()}"));

    protected void AddNPC(NPC npc) => LocationNPCs.Add(npc);

    /// <summary>Writes text wrapped to the line, continuation lines under the first one's text.</summary>
    protected void WriteUnder(string indent, string text)
    {
        foreach (var line in UIHelper.WordWrap(text, 79 - indent.Length, 0)) gms.WriteLine(indent + line);
    }

    /// <summary>Chat commands whose output the player needs a moment to read.</summary>
    protected static bool IsInfoDisplayCommand(string command) => command is "who" or "online" or "history" or "help";

    /// <summary>A line of the day's mood, by the hour.</summary>
    protected void ShowImmersionText()
    {
        gms.WriteLine(Loc.Get($"time.immersion_{DailySystemManager.TimePeriod(DailySystemManager.Instance.MinuteOfDay)}"), "darkgray");
    }

    /// <summary>The mind gives way: the player wakes later, shaken, with some peace regained.</summary>
    protected async Task HandleMentalCollapse()
    {
        gms.ClearScreen();
        gms.WriteLine(Loc.Get("mental.collapse"), "bright_red");
        gms.WriteLine(Loc.Get("mental.collapse_wake"), "gray");
        currentPlayer.Mental = 25;
        DailySystemManager.Instance.AdvanceGameTime(currentPlayer, 120);
        await gms.PressAnyKey();
    }

    /// <summary>Strangers and memorable townspeople who may seek the player out here.</summary>
    protected Task CheckNarrativeEncounters() => TryShowStrangerEncounter();

    /// <summary>Poison does its work each turn until it wears off.</summary>
    protected async Task ApplyPoisonDamage()
    {
        if (currentPlayer.Poison <= 0 && !currentPlayer.HasStatus(StatusEffect.Poisoned)) return;
        long damage = Math.Max(1, currentPlayer.Poison > 0 ? currentPlayer.Poison : currentPlayer.MaxHP / 20);
        currentPlayer.HP = Math.Max(1, currentPlayer.HP - damage);
        gms.WriteLine(Loc.Get("base.poison_damage", damage), "green");
        if (--currentPlayer.PoisonTurns <= 0)
        {
            currentPlayer.Poison = 0;
            currentPlayer.PoisonTurns = 0;
            currentPlayer.RemoveStatus(StatusEffect.Poisoned);
            gms.WriteLine(Loc.Get("base.poison_worn_off"), "bright_green");
        }
        await Pacing.Wait(500);
    }

    /// <summary>Someone here comes over to greet the player.</summary>
    protected async Task TryNPCApproach()
    {
        var here = GetLiveNPCsAtLocation().Where(n => !n.IsInConversation).ToList();
        if (here.Count == 0) return;
        var npc = here[_npcRandom.Next(here.Count)];
        gms.WriteLine("");
        gms.WriteLine("  " + Loc.Get("base.npc_approaches", npc.Name2), "yellow");
        foreach (var line in NPCDialogueGenerator.QuotedRows(npc.GetGreeting(currentPlayer)))
            gms.WriteLine(line, "white");
        await gms.PressAnyKey();
        _skipNextRedraw = false;
    }

    /// <summary>The town lives on while the player acts.</summary>
    protected Task RunWorldSimulationTick() => WorldSimulator.Instance.RunWorldSimulationTick();

    /// <summary>The character sheet.</summary>
    protected async Task ShowStatus()
    {
        var p = currentPlayer;
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("status.title", p.DisplayName), "bright_cyan", 77);
        gms.WriteLine("");
        gms.WriteLine("  " + Loc.Get("status.identity", GameConfig.GetLocalizedRaceName(p.Race), p.ClassName, p.Level), "white");
        gms.WriteLine("  " + Loc.Get("status.experience", p.Experience, GameConfig.GetExperienceForLevel(p.Level + 1)), "white");
        gms.WriteLine("  " + Loc.Get("status.vitals", p.HP, p.MaxHP, p.Mana, p.MaxMana, p.CurrentCombatStamina, p.MaxCombatStamina), "white");
        gms.WriteLine("  " + Loc.Get("status.stats_physical", p.Strength, p.Defence, p.Dexterity, p.Agility, p.Constitution), "white");
        gms.WriteLine("  " + Loc.Get("status.stats_mental", p.Intelligence, p.Wisdom, p.Charisma, p.Stamina), "white");
        gms.WriteLine("  " + Loc.Get("status.wealth", p.Gold, p.Healing, p.Antidotes), "yellow");
        gms.WriteLine("  " + Loc.Get("status.standing", Loc.Get($"alignment.{AlignmentSystem.Instance.GetAlignment(p).ToString().ToLowerInvariant()}"),
            string.IsNullOrEmpty(p.WorshippedGod) ? Loc.Get("status.no_god") : p.WorshippedGod, p.Mental), "cyan");
        gms.WriteLine("  " + Loc.Get("status.day", DailySystemManager.Instance.CurrentDay,
            Loc.Get($"time.{DailySystemManager.TimePeriod(DailySystemManager.Instance.MinuteOfDay)}")), "gray");
        gms.WriteLine("");
        await gms.PressAnyKey();
    }

    /// <summary>A story meeting with the stranger, answered like any other.</summary>
    protected Task DisplayScriptedStrangerEncounter(StrangerEncounter encounter) => DisplayStrangerEncounter(encounter);

    /// <summary>A memorable townsperson tells the next chapter of their story.</summary>
    private async Task DisplayTownNPCEncounter(TownNPCEncounter encounter, TownNPCStage stage, string npcName)
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("town_story.header", npcName), "bright_cyan", 77);
        gms.WriteLine("");
        foreach (var line in Loc.Get(stage.TextKey).Split('\n'))
        {
            gms.WriteLine("  " + line, "white");
            await Pacing.Wait(800);
        }
        TownNPCStorySystem.Instance.CompleteStage(npcName, currentPlayer);
        var npc = NPCSpawnSystem.Instance.GetNPCByName(npcName);
        if (npc != null) RelationshipSystem.UpdateRelationship(currentPlayer, npc, 1, 5);
        await gms.PressAnyKey();
    }

    // ---- The help screen's rows ----

    /// <summary>One row of the help box, run by run.</summary>
    protected void HelpRow(ChromeRun[] runs)
    {
        foreach (var run in runs) gms.Write(run.Text, string.IsNullOrEmpty(run.Color) ? null : run.Color);
        gms.WriteLine("");
    }

    /// <summary>A boxed row: the command part, then the description, padded to the box's 78 columns.</summary>
    private void HelpBoxRow(string command, string description)
    {
        string desc = description.Length > 78 - command.Length ? description[..Math.Max(0, 78 - command.Length)] : description;
        HelpRow(new[] { new ChromeRun("bright_cyan", "║"), new ChromeRun("bright_yellow", command),
            new ChromeRun("gray", desc + new string(' ', Math.Max(0, 78 - command.Length - desc.Length))), new ChromeRun("bright_cyan", "║") });
    }

    protected void HelpCmdRow3(string command, string alias, string description) => HelpBoxRow($"  {command,-12}{alias,-9}", description);
    protected void HelpCmdRow2(string command, string description) => HelpBoxRow($"  {command,-20}", description);
    protected void HelpCmdRow3Plain(string commandWithArgs, string description) => HelpBoxRow($"  {commandWithArgs,-24}", description);
    protected void HelpKeyRow(string key, string description) => HelpBoxRow($"    {key,-16}", description);

    /// <summary>The help as plain lines, for screen readers.</summary>
    protected async Task ShowQuickCommandsHelpSR()
    {
        gms.WriteLine(Loc.Get("base.quick_commands"));
        gms.WriteLine(Loc.Get("base.help_commands_work"));
        foreach (var (command, key) in new[] { ("/stats, %", "base.help_stats"), ("/inventory, *", "base.help_inventory"),
            ("/quests", "base.help_quests"), ("/journal", "journal.help"), ("/roadmap", "base.help_path"), ("/train", "base.help_train"),
            ("/gold", "base.help_gold"), ("/health", "base.help_health"), ("/gear", "base.help_gear"), ("/potion", "base.help_potion"),
            ("/herb", "base.help_herb"), ("/materials", "base.help_materials"), ("/time", "base.help_time"), ("/prefs, ~", "base.help_prefs"),
            ("/mail", "base.help_mail"), ("/trade", "base.help_trade"), ("/auction", "base.help_auction"), ("/boss", "base.help_boss"),
            ("/town", "base.help_town"), ("/compact", "base.help_compact"), ("/bug, !", "base.help_bug") })
            gms.WriteLine($"{command}: {Loc.Get(key)}");
        await gms.PressAnyKey();
    }
}
