using UsurperRemake.Data;
using UsurperRemake.Procedural;

namespace UsurperRemake.Systems;

/// <summary>
/// The old gods met in their chambers: who may face them, the answer given before the fight,
/// and how the meeting ends (slain, spared into a save quest, allied, saved), then the save
/// quest's end and the telling and recording of what happened.
/// </summary>
public class OldGodBossSystem
{
    public static OldGodBossSystem Instance { get; } = new();

    /// <summary>The dice of the gods' fights; tests load them.</summary>
    internal Random Random { get; set; } = new();

    /// <summary>How far below a god's own level a player may still face it.</summary>
    public const int LevelMargin = 10;

    /// <summary>Experience (and, for a slain god, half as much gold) per level of the god.</summary>
    public const int RewardPerLevel = 1000;

    /// <summary>
    /// What compassion makes of a god: Veloura and Aurelion, fading, can be spared and later
    /// saved with their artifact; Noctura and Terravok become allies; Manwe is saved at once.
    /// Maelketh and Thorgrim scorn it and fight.
    /// </summary>
    private static GodStatus? PeaceFor(OldGodType god) => god switch
    {
        OldGodType.Veloura or OldGodType.Aurelion => GodStatus.Awakened,
        OldGodType.Noctura or OldGodType.Terravok => GodStatus.Allied,
        OldGodType.Manwe => GodStatus.Saved,
        _ => null,
    };

    private static string Title(OldGodType god) => Loc.Get($"dungeon.god_title_{god.ToString().ToLowerInvariant()}");

    private static GodStatus StatusOf(OldGodType god)
        => StoryProgressionSystem.Instance.OldGodStates.TryGetValue(god, out var state) ? state.Status : GodStatus.Unknown;

    /// <summary>Sets a god's status and the story flag that names it ("manwe_destroyed", "noctura_ally", "aurelion_save_quest", ...).</summary>
    private static void SetStatus(OldGodType god, GodStatus status)
    {
        var story = StoryProgressionSystem.Instance;
        if (!story.OldGodStates.TryGetValue(god, out var state)) story.OldGodStates[god] = state = new OldGodState();
        state.Status = status;
        string suffix = status switch
        {
            GodStatus.Defeated => "destroyed",
            GodStatus.Saved => "saved",
            GodStatus.Allied => "ally",
            _ => "save_quest",
        };
        story.SetStoryFlag($"{god.ToString().ToLowerInvariant()}_{suffix}", true);
    }

    /// <summary>
    /// A god whose fate is settled is met no more. One spared (awakened) can be met again only
    /// to be saved, with its artifact in hand; any other is faced by one within
    /// <see cref="LevelMargin"/> levels of it.
    /// </summary>
    public bool CanEncounterBoss(Character player, OldGodType god)
    {
        var data = OldGodsData.Get(god);
        return StatusOf(god) switch
        {
            GodStatus.Defeated or GodStatus.Saved or GodStatus.Allied or GodStatus.Consumed => false,
            GodStatus.Awakened => ArtifactSystem.Instance.HasArtifact(data.ArtifactDropped),
            _ => player.Level >= data.Level - LevelMargin,
        };
    }

    /// <summary>
    /// The god is faced: the player answers it defiantly, humbly or with compassion. Compassion
    /// ends the meeting without a fight where the god allows it; otherwise the god, a boss of its
    /// own level shaped by the answer, is fought. The god's state is set here; the caller tells it.
    /// </summary>
    public async Task<BossEncounterResult> StartBossEncounter(Character player, OldGodType god, TerminalEmulator terminal, List<Character> teammates)
    {
        var data = OldGodsData.Get(god);
        var result = new BossEncounterResult { God = god };
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get("gods.encounter_header", Title(god)), "bright_white");
        var dialogue = await ChooseApproach(terminal);
        result.ApproachType = dialogue.ApproachType;

        if (dialogue.ApproachType == "compassionate")
        {
            if (PeaceFor(god) is { } peace)
            {
                SetStatus(god, peace);
                result.Success = true;
                result.Outcome = peace switch { GodStatus.Allied => BossOutcome.Allied, GodStatus.Saved => BossOutcome.Saved, _ => BossOutcome.NotFought };
                result.XPGained = data.Level * (long)RewardPerLevel;
                player.Experience += result.XPGained;
                return result;
            }
            terminal.WriteLine(Loc.Get("gods.mercy_scorned", Title(god)), "red");
        }
        if (dialogue.HasRageBoost) terminal.WriteLine(Loc.Get("gods.rage"), "bright_red");
        if (dialogue.HasInsight) terminal.WriteLine(Loc.Get("gods.insight"), "bright_cyan");

        var boss = MonsterGenerator.GenerateMonster(data.Level, true, false, Random);
        boss.Name = Title(god);
        boss.IsProperName = true;
        boss.MonsterColor = "bright_red";
        boss.Strength = (long)(boss.Strength * dialogue.BossDamageMultiplier);
        boss.Defence = (long)(boss.Defence * dialogue.BossDefenseMultiplier);
        boss.Experience = data.Level * (long)RewardPerLevel;
        boss.Gold = data.Level * (long)RewardPerLevel / 2;
        StoryProgressionSystem.Instance.SetStoryFlag($"{god.ToString().ToLowerInvariant()}_combat_start", true);

        var combat = await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { boss }, teammates, canFlee: true);
        result.Outcome = combat.Outcome switch
        {
            CombatOutcome.Victory => BossOutcome.Victory,
            CombatOutcome.PlayerEscaped => combat.MentalCollapseNotFought ? BossOutcome.NotFought : BossOutcome.Fled,
            _ => BossOutcome.PlayerDefeated,
        };
        if (result.Outcome == BossOutcome.Victory)
        {
            SetStatus(god, GodStatus.Defeated);
            result.Success = true;
            result.XPGained = boss.Experience;
            result.GoldGained = (int)boss.Gold;
        }
        return result;
    }

    /// <summary>
    /// Defiance makes both sides hit harder and the god's guard weaker; humility softens the
    /// god's blows; compassion changes nothing in a fight.
    /// </summary>
    private static async Task<BossDialogue> ChooseApproach(TerminalEmulator terminal)
    {
        terminal.WriteLine(Loc.Get("gods.approach_prompt"), "yellow");
        terminal.WriteLine("  1) " + Loc.Get("gods.approach_defiant"), "white");
        terminal.WriteLine("  2) " + Loc.Get("gods.approach_humble"), "white");
        terminal.WriteLine("  3) " + Loc.Get("gods.approach_compassionate"), "white");
        return await terminal.GetValidChoice(Loc.Get("gods.approach_choose"), new[] { "1", "2", "3" }, "1") switch
        {
            "2" => new BossDialogue { ApproachType = "humble", BossDamageMultiplier = 0.8, HasInsight = true },
            "3" => new BossDialogue { ApproachType = "compassionate" },
            _ => new BossDialogue { ApproachType = "defiant", BossDamageMultiplier = 1.2, BossDefenseMultiplier = 0.8, HasRageBoost = true },
        };
    }

    /// <summary>A spared god is saved when the player brings what the save needs: the god's own artifact.</summary>
    public async Task<BossEncounterResult> CompleteSaveQuest(Character player, OldGodType god, TerminalEmulator terminal)
    {
        var data = OldGodsData.Get(god);
        var result = new BossEncounterResult { God = god, ApproachType = "compassionate", Outcome = BossOutcome.NotFought };
        string artifact = new Artifact(data.ArtifactDropped).LocName();
        if (StatusOf(god) != GodStatus.Awakened || !ArtifactSystem.Instance.HasArtifact(data.ArtifactDropped))
        {
            terminal.WriteLine(Loc.Get("gods.save_lacking", Title(god), artifact), "gray");
            return result;
        }
        terminal.WriteLine(Loc.Get("gods.save_offer", artifact, Title(god)), "bright_cyan");
        await Pacing.Wait(1500);
        SetStatus(god, GodStatus.Saved);
        result.Success = true;
        result.Outcome = BossOutcome.Saved;
        result.XPGained = data.Level * (long)RewardPerLevel;
        player.Experience += result.XPGained;
        return result;
    }

    /// <summary>
    /// Tells how a meeting ended and records it: the news, the god's artifact for one who
    /// slew, saved or allied it, the chapter the story has reached, and the stranger's
    /// visit after the first god.
    /// </summary>
    internal async Task RecordOutcome(BossEncounterResult result, Character player, TerminalEmulator terminal)
    {
        string title = Title(result.God);
        var data = OldGodsData.Get(result.God);
        string artifact = new Artifact(data.ArtifactDropped).LocName();
        (string?, string?) keys = result.Outcome switch
        {
            BossOutcome.Victory => ("gods.outcome_defeated", "gods.news_defeated"),
            BossOutcome.Saved => ("gods.outcome_saved", "gods.news_saved"),
            BossOutcome.Allied => ("gods.outcome_allied", "gods.news_allied"),
            BossOutcome.NotFought when result.Success => ("gods.outcome_spared", "gods.news_spared"),
            BossOutcome.Fled => ("gods.outcome_fled", null),
            BossOutcome.PlayerDefeated => ("gods.outcome_player_defeated", null),
            _ => (null, null),
        };
        var (tell, news) = keys;
        if (tell == null) return;
        terminal.WriteLine("");
        terminal.WriteLine(Loc.Get(tell, title), result.Success ? "bright_yellow" : "gray");
        if (news == null) return;

        // A slain god's spoils were paid and shown by the fight.
        if (result.Outcome != BossOutcome.Victory) terminal.WriteLine(Loc.Get("gods.reward_xp", result.XPGained), "bright_green");
        // A spared god is told what its save needs; Aurelion goes up to wait at the Temple.
        if (result.Outcome == BossOutcome.NotFought)
            terminal.WriteLine(Loc.Get(result.God == OldGodType.Aurelion ? "gods.save_needs_temple" : "gods.save_needs", artifact), "bright_cyan");
        else if (ArtifactSystem.Instance.Collect(data.ArtifactDropped))
            terminal.WriteLine(Loc.Get("gods.artifact_yielded", title, artifact), "bright_magenta");
        NewsSystem.Instance.Newsy(true, Loc.Get(news, player.Name2, title));

        var story = StoryProgressionSystem.Instance;
        int met = story.OldGodStates.Values.Count(s => s.Status is GodStatus.Defeated or GodStatus.Saved or GodStatus.Allied or GodStatus.Awakened);
        story.AdvanceChapter(met >= 6 ? StoryChapter.TheChoice : met >= 3 ? StoryChapter.GodWar : StoryChapter.FirstGod);
        var stranger = StrangerEncounterSystem.Instance;
        if (!stranger.CompletedScriptedEncounters.Contains(ScriptedEncounterType.AfterFirstOldGod))
            stranger.QueueScriptedEncounter(ScriptedEncounterType.AfterFirstOldGod);
        await Pacing.Wait(1500);
    }
}
