/*
 * Covers the Old God storyline: a full boss fight reached by walking the dungeon, sparing and then
 * saving a god, the paradox that grants the Loom, and how god statuses and seals select the
 * ending. Status is read from the shared StoryProgressionSystem, and artifacts from the shared
 * ArtifactSystem.
 */
using UsurperRemake.Locations;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class OldGodTests
{
    /// <summary>
    /// Reads a god's current status from the shared story state.
    /// </summary>
    private static GodStatus StatusOf(OldGodType god) => StoryProgressionSystem.Instance.OldGodStates[god].Status;

    [Fact]
    public async Task AnOldGodFoughtInItsChamberFallsAndLeavesItsArtifact()
    {
        var player = TestSupport.NewGame();
        // ZeroRandom fixes the boss system's dice so the fight unfolds the same way every run.
        OldGodBossSystem.Instance.Random = new TestSupport.ZeroRandom();
        player.Level = 30;
        // High level, strength and defence plus full HP let the scripted attacks win without the
        // player dying.
        player.BaseStrength = player.BaseDefence = 3000;
        player.RecalculateStats();
        player.HP = player.MaxHP;
        player.LastDungeonFloor = 25;
        StoryProgressionSystem.Instance.SetStoryFlag("dungeon_floor_25_visited", true);
        StoryProgressionSystem.Instance.SetStoryFlag("possessed_child_spared", true);
        // The test generates floor 25 itself and relies on getting the same layout the dungeon
        // will build, so the chamber and path match.
        var floor = DungeonGenerator.GenerateFloor(25);
        var chamber = floor.Rooms.Single(r => r.IsBossRoom);
        // Every room except the boss chamber is marked explored, cleared and trap-sprung, so the
        // walk meets nothing before the god.
        player.DungeonFloorStates[25] = new DungeonFloorState
        {
            FloorLevel = 25, LastVisitedAt = DateTime.Now,
            RoomStates = floor.Rooms.Where(r => r != chamber).ToDictionary(r => r.Id,
                r => new DungeonRoomState { RoomId = r.Id, IsExplored = true, IsCleared = true, TrapTriggered = true }),
        };

        // Enters the dungeon, follows the computed path to the chamber, then plays the fight and
        // the exit prompts.
        await TestSupport.Play(player, GameLocation.Dungeons, new[] { "", "E" }.Concat(DungeonWalk.PathTo(floor, chamber.Id))
            .Concat(new[] { "Y", "1", "A", "A", "A", "", "Q", "Q", "Y" }).ToArray());

        Assert.Equal(GodStatus.Defeated, StatusOf(OldGodType.Maelketh));
        Assert.True(ArtifactSystem.Instance.HasArtifact(ArtifactType.CrownOfWar));
        // The news entry uses the same news and title keys, so wording changes do not break the
        // check.
        Assert.Contains(NewsSystem.Instance.Items, n => n.Text.Contains(Loc.Get("gods.news_defeated", player.Name2, Loc.Get("dungeon.god_title_maelketh"))));
        Assert.Equal(StoryChapter.FirstGod, StoryProgressionSystem.Instance.CurrentChapter);
        // The experience reward is at least 30 levels times RewardPerLevel.
        Assert.True(player.Experience >= 30 * OldGodBossSystem.RewardPerLevel);
    }

    [Fact]
    public async Task ASparedGodIsSavedOnlyWithItsArtifact()
    {
        var player = TestSupport.NewGame();
        player.Level = 34;
        // Veloura needs level 35; at 34 she cannot be encountered.
        Assert.False(OldGodBossSystem.Instance.CanEncounterBoss(player, OldGodType.Veloura));
        player.Level = 35;
        Assert.True(OldGodBossSystem.Instance.CanEncounterBoss(player, OldGodType.Veloura));

        var (terminal, _) = TestSupport.Scripted("3");
        // Choice "3" spares her, so no fight takes place.
        var spared = await OldGodBossSystem.Instance.StartBossEncounter(player, OldGodType.Veloura, terminal, new());
        Assert.Equal(BossOutcome.NotFought, spared.Outcome);
        // Sparing leaves her Awakened and closes further encounters, and the save quest also
        // refuses while the Loom is not held.
        Assert.Equal(GodStatus.Awakened, StatusOf(OldGodType.Veloura));
        Assert.False(OldGodBossSystem.Instance.CanEncounterBoss(player, OldGodType.Veloura));
        Assert.Equal(BossOutcome.NotFought, (await OldGodBossSystem.Instance.CompleteSaveQuest(player, OldGodType.Veloura, terminal)).Outcome);

        // Holding the Loom reopens the encounter. The save quest then succeeds, marks her Saved
        // and closes her for good.
        ArtifactSystem.Instance.Collect(ArtifactType.SoulweaversLoom);
        Assert.True(OldGodBossSystem.Instance.CanEncounterBoss(player, OldGodType.Veloura));
        var saved = await OldGodBossSystem.Instance.CompleteSaveQuest(player, OldGodType.Veloura, terminal);
        Assert.Equal(BossOutcome.Saved, saved.Outcome);
        Assert.Equal(GodStatus.Saved, StatusOf(OldGodType.Veloura));
        Assert.False(OldGodBossSystem.Instance.CanEncounterBoss(player, OldGodType.Veloura));
    }

    [Fact]
    public async Task TakingTheLoomIsRecordedAndOfferedOnlyOnce()
    {
        var player = TestSupport.NewGame();
        // The paradox is offered only when both hold: the player has reached floor 65 and Veloura
        // is Awakened.
        player.LastDungeonFloor = 65;
        Assert.False(MoralParadoxSystem.Instance.IsParadoxAvailable("velouras_cure", player));
        StoryProgressionSystem.Instance.OldGodStates[OldGodType.Veloura].Status = GodStatus.Awakened;
        Assert.True(MoralParadoxSystem.Instance.IsParadoxAvailable("velouras_cure", player));

        // Choice "1" takes the Loom, and the blank answers the closing pause.
        var (terminal, _) = TestSupport.Scripted("1", "");
        await MoralParadoxSystem.Instance.PresentParadox("velouras_cure", player, terminal);

        Assert.True(StoryProgressionSystem.Instance.HasStoryFlag("velouras_cure_taken"));
        Assert.True(ArtifactSystem.Instance.HasArtifact(ArtifactType.SoulweaversLoom));
        // From a new game's zero Darkness, taking the Loom adds exactly one AlignmentShift.
        Assert.Equal(MoralParadoxSystem.AlignmentShift, player.Darkness);
        // The taken flag keeps the paradox from being offered again.
        Assert.False(MoralParadoxSystem.Instance.IsParadoxAvailable("velouras_cure", player));
    }

    [Fact]
    public async Task TheEndingFollowsWhatThePlayerMadeOfTheGods()
    {
        var player = TestSupport.NewGame();
        var story = StoryProgressionSystem.Instance;
        // With Manwe and Maelketh defeated, the Usurper ending is chosen.
        story.OldGodStates[OldGodType.Manwe].Status = GodStatus.Defeated;
        story.OldGodStates[OldGodType.Maelketh].Status = GodStatus.Defeated;
        Assert.Equal(EndingType.Usurper, EndingsSystem.Instance.DetermineEnding(player));

        // Turning gods to Saved or Allied gives Savior, and holding every seal type on top of that
        // gives TrueEnding.
        story.OldGodStates[OldGodType.Manwe].Status = GodStatus.Saved;
        story.OldGodStates[OldGodType.Veloura].Status = GodStatus.Saved;
        story.OldGodStates[OldGodType.Noctura].Status = GodStatus.Allied;
        Assert.Equal(EndingType.Savior, EndingsSystem.Instance.DetermineEnding(player));
        story.CollectedSeals = Enum.GetValues<SealType>().ToHashSet();
        Assert.Equal(EndingType.TrueEnding, EndingsSystem.Instance.DetermineEnding(player));

        // Triggering an ending writes meta progression under the user data folder. The finally
        // block deletes that file and clears PendingNewGamePlus on the shared engine so later
        // tests start clean.
        var metaFile = Path.Combine(UserDataPaths.Get(), "meta_progression.json");
        try
        {
            var (terminal, _) = TestSupport.Scripted("Y", "");
            await EndingsSystem.Instance.TriggerEnding(player, EndingType.TrueEnding, terminal);
            Assert.Contains(EndingType.TrueEnding, MetaProgressionSystem.Instance.EndingsSeen);
            Assert.True(GameEngine.Instance.PendingNewGamePlus);
        }
        finally
        {
            GameEngine.Instance.PendingNewGamePlus = false;
            File.Delete(metaFile);
        }
    }
}
