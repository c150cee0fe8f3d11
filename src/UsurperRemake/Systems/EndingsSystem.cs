namespace UsurperRemake.Systems;

/// <summary>
/// How the story ends once Manwe's fate is decided, from what the player made of the old gods,
/// the seals and their own heart; the ending is shown, remembered across playthroughs, and may
/// lead on to an ascension or a new game.
/// </summary>
public class EndingsSystem
{
    public static EndingsSystem Instance { get; } = new();

    /// <summary>
    /// Secret: Manwe spared by one who has gathered the whole of the ocean's teaching.
    /// TrueEnding: Manwe spared, all seven seals held and more gods spared (saved or allied)
    /// than slain. Savior: Manwe spared by a good heart or one who spared more than slew.
    /// Usurper: Manwe slain by a dark heart or one who slew more than spared. Defiant: the rest.
    /// </summary>
    public EndingType DetermineEnding(Character player)
    {
        var story = StoryProgressionSystem.Instance;
        bool manweSlain = story.OldGodStates.TryGetValue(OldGodType.Manwe, out var manwe) && manwe.Status == GodStatus.Defeated;
        var others = story.OldGodStates.Where(g => g.Key != OldGodType.Manwe).Select(g => g.Value.Status).ToList();
        int spared = others.Count(s => s is GodStatus.Saved or GodStatus.Allied);
        int slain = others.Count(s => s == GodStatus.Defeated);
        var heart = AlignmentSystem.Instance.GetAlignment(player);

        if (!manweSlain && OceanPhilosophySystem.Instance.AwakeningLevel >= 7) return EndingType.Secret;
        if (!manweSlain && spared > slain && story.CollectedSeals.Count >= Enum.GetValues<SealType>().Length) return EndingType.TrueEnding;
        if (!manweSlain && (spared > slain || heart is AlignmentSystem.AlignmentType.Good or AlignmentSystem.AlignmentType.Holy)) return EndingType.Savior;
        if (manweSlain && (slain > spared || heart is AlignmentSystem.AlignmentType.Dark or AlignmentSystem.AlignmentType.Evil)) return EndingType.Usurper;
        return EndingType.Defiant;
    }

    /// <summary>
    /// Shows the ending and records it. The Usurper may take the Maker's empty seat (an
    /// immortal ascension); the True and Secret endings offer to begin the cycle anew.
    /// </summary>
    public async Task TriggerEnding(Character player, EndingType ending, TerminalEmulator terminal)
    {
        string key = $"ending.{ending.ToString().ToLowerInvariant()}";
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get(key + ".title"), "bright_yellow");
        terminal.WriteLine("");
        foreach (var line in Loc.Get(key + ".text").Split('\n'))
        {
            terminal.WriteLine("  " + line, "white");
            await Pacing.Wait(1500);
        }

        StoryProgressionSystem.Instance.AdvanceChapter(StoryChapter.Epilogue);
        MetaProgressionSystem.Instance.RecordEnding(ending);
        NewsSystem.Instance.Newsy(true, Loc.Get("ending.news", player.Name2, Loc.Get(key + ".title")));

        terminal.WriteLine("");
        if (ending == EndingType.Usurper)
            GameEngine.Instance.PendingImmortalAscension = await terminal.AskYesNoAsync(Loc.Get("ending.ascend_prompt"));
        else if (ending is EndingType.TrueEnding or EndingType.Secret)
            GameEngine.Instance.PendingNewGamePlus = await terminal.AskYesNoAsync(Loc.Get("ending.new_game_plus_prompt"));
        await terminal.PressAnyKey();
    }
}
