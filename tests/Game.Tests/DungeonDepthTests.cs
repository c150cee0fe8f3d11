/*
 * Walks the dungeon through scripted input to check floor travel and counting. It covers
 * descending to the last floor at the level cap, portals that move the party up and lay out the
 * arrival floor, a shrine meeting on floor 15, and the monster kill tally. DungeonWalk.ReadyFor
 * supplies a prepared player, the floor, the chosen room and the moves to reach it.
 */
using UsurperRemake.Locations;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class DungeonDepthTests
{
    [Fact]
    public async Task AtTheLevelCapTheLastFloorCanBeReached()
    {
        var player = TestSupport.NewGame();
        player.Level = LevelMasterLocation.MaxLevel;
        // These are the special floors that must be marked cleared before the deepest floors will
        // open.
        player.ClearedSpecialFloors.UnionWith(new[] { 25, 40, 55, 70, 85, 95 });
        // "L" then "100" asks to travel straight to floor 100.
        await TestSupport.Play(player, GameLocation.Dungeons, "", "L", "100", "", "", "", "Q", "Y");
        Assert.Equal(GameConfig.MaxDungeonLevel, player.LastDungeonFloor);
    }

    [Fact]
    public async Task APortalLaysOutTheFloorItLeadsToAndThatFloorIsSaved()
    {
        var (player, floor, _, path) = DungeonWalk.ReadyFor(r => r.HasEvent && r.EventType == DungeonEventType.Trap);
        // The room's event is the portal (14 of 16); stepping in carries the party up (60) three floors (0).
        ((DungeonLocation)LocationManager.Instance.GetLocation(GameLocation.Dungeons)!).Dice = new TestSupport.SequenceRandom(14, 60, 0);
        var output = await TestSupport.Play(player, GameLocation.Dungeons, new[] { "", "E" }.Concat(path).Concat(new[] { "V", "E", "", "Q", "Y" }).ToArray());
        // The portal goes three floors up but never above floor 1. For example, floor 2 leads to
        // floor 1, and floor 10 leads to floor 7.
        var arrival = DungeonGenerator.GenerateFloor(Math.Max(1, floor.Level - 3));
        // The arrival must be announced as a fresh floor, with none of its rooms explored or
        // cleared.
        Assert.Contains(Loc.Get("dungeon.floor_progress", 0, arrival.Rooms.Count, 0, arrival.Rooms.Count(r => r.HasMonsters)), output);
        Assert.Equal(arrival.Level, player.LastDungeonFloor);
        Assert.NotEmpty(player.DungeonFloorStates[arrival.Level].RoomStates);
        // Room-state keys carry a prefix with their floor number, so the saved states belong to
        // the arrival floor and not the one left behind.
        Assert.All(player.DungeonFloorStates[arrival.Level].RoomStates.Keys, id => Assert.StartsWith($"f{arrival.Level}_", id));
    }

    [Fact]
    public async Task LyrisIsMetAtTheShrineOfTheFifteenthFloor()
    {
        var shrine = DungeonGenerator.GenerateFloor(15).Rooms.Single(r => r.HasEvent && r.EventType == DungeonEventType.Shrine);
        // Floor 15 has exactly one shrine room; Single fails the test if that ever changes.
        var (player, _, _, path) = DungeonWalk.ReadyFor(r => r.Id == shrine.Id);
        player.Level = 15;
        await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, "", "V", "R"));
        Assert.True(CompanionSystem.Instance.GetCompanion(CompanionId.Lyris)!.IsRecruited);
    }

    [Fact]
    public async Task EveryMonsterSlainIsCounted()
    {
        var (player, _, _, path) = DungeonWalk.ReadyFor(r => r.HasMonsters && !r.IsBossRoom, fight: true);
        var output = await TestSupport.Play(player, GameLocation.Dungeons, DungeonWalk.Script(path, Enumerable.Repeat("A", 20).ToArray()));
        // Splitting the output on the "slain" text gives one more piece than there are matches.
        // For example, 3 kills give 4 pieces.
        int slain = output.Split(Loc.Get("combat.slain", "")).Length - 1;
        Assert.True(slain > 0);
        Assert.Equal(slain, player.MKills);
    }
}
