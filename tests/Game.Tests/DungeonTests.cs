/*
 * Checks that dungeon floors are generated the same way every time and are fully connected. It
 * also checks that clearing a room, taking treasure and using the stairs persist across visits and
 * saves. SweptFirstFloor pre-fills the saved state of floor 1 so that a walk meets only the one
 * room under test. ProbedSaves wraps the save backend to watch what each save holds.
 */
using UsurperRemake.Locations;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class DungeonTests
{
    /// <summary>
    /// A text fingerprint of a floor: every room's contents and every exit's target and hidden
    /// flag. Two generations compare equal only if the layouts match in full.
    /// </summary>
    private static string Layout(DungeonFloor floor) => string.Join("|", floor.Rooms.Select(r =>
        $"{r.Id}:{r.Type}:{r.HasMonsters}{r.HasTreasure}{r.HasTrap}{r.EventType}{r.IsBossRoom}{r.HasStairsDown}:" +
        string.Join(",", r.Exits.Select(e => $"{e.Key}>{e.Value.TargetRoomId}{e.Value.IsHidden}"))));

    /// <summary>A first floor the player has already swept, but for one room: every room explored, cleared and its trap sprung.</summary>
    private static DungeonFloor SweptFirstFloor(Character player, string unvisited = "")
    {
        var floor = DungeonGenerator.GenerateFloor(1);
        // Building the floor state with its traps already sprung and its rooms cleared keeps the
        // walk free of fights and traps everywhere except the unvisited room.
        player.DungeonFloorStates[1] = new DungeonFloorState
        {
            FloorLevel = 1, LastVisitedAt = DateTime.Now,
            RoomStates = floor.Rooms.Where(r => r.Id != unvisited).ToDictionary(r => r.Id,
                r => new DungeonRoomState { RoomId = r.Id, IsExplored = true, IsCleared = true, TrapTriggered = true }),
        };
        return floor;
    }

    /// <summary>Notes a probe of each save as it is written, and lets the next automatic save through at once.</summary>
    private sealed class ProbedSaves(ISaveBackend inner, Func<SaveGameData, string> probe) : ISaveBackend
    {
        public List<string> Seen { get; } = new();
        public Task<SaveGameData?> ReadGameData(string key) => inner.ReadGameData(key);
        public Task DeleteGameData(string key) => inner.DeleteGameData(key);
        public List<string> ListSaves() => inner.ListSaves();

        public Task WriteGameData(string key, SaveGameData data)
        {
            Seen.Add(probe(data));
            // Resetting the throttle before each write lets the very next automatic save happen,
            // so every save point in a run is seen.
            SaveSystem.Instance.ResetAutoSaveThrottle();
            return inner.WriteGameData(key, data);
        }
    }

    [Fact]
    public void AFloorIsTheSameEveryTimeAndEveryRoomCanBeReached()
    {
        // Samples levels 1, 34, 67 and so on up to the maximum.
        for (int level = 1; level <= GameConfig.MaxDungeonLevel; level += 33)
        {
            var floor = DungeonGenerator.GenerateFloor(level);
            Assert.Equal(Layout(floor), Layout(DungeonGenerator.GenerateFloor(level)));
            // PathTo is called for every room, so a room with no route from the entrance fails the
            // test.
            Assert.All(floor.Rooms, r => DungeonWalk.PathTo(floor, r.Id));
            Assert.Single(floor.Rooms, r => r.IsBossRoom);
            Assert.Single(floor.Rooms, r => r.HasStairsDown);
            Assert.All(floor.Rooms.SelectMany(r => r.Exits.Values), e => Assert.NotNull(floor.GetRoom(e.TargetRoomId)));
        }
    }

    [Fact]
    public async Task EnteringMovingAndFightingClearsTheRoomAndItStaysCleared()
    {
        var player = TestSupport.NewGame();
        player.Level = 5;
        player.BaseStrength = player.BaseDefence = 40;
        player.RecalculateStats();
        player.HP = player.MaxHP;
        // The target room holds monsters but no boss, trap or event, so the fight is the only
        // thing that happens there.
        var target = DungeonGenerator.GenerateFloor(1).Rooms.First(r => r.HasMonsters && !r.IsBossRoom && !r.HasTrap && !r.HasEvent);
        var floor = SweptFirstFloor(player, target.Id);
        var path = DungeonWalk.PathTo(floor, target.Id);
        var fight = Enumerable.Repeat("A", 30);
        // Each save as written: whether it holds the fight's experience, and the room cleared.
        var saves = new ProbedSaves(SaveSystem.Instance.Backend, d => $"{d.Player!.Experience > 0}:" +
            (d.Player.DungeonFloorStates[1].RoomStates.TryGetValue(target.Id, out var r) && r.IsCleared));
        SaveSystem.Instance.Backend = saves;
        await TestSupport.Play(player, GameLocation.Dungeons, new[] { "", "E" }.Concat(path).Concat(fight).Concat(new[] { "Q", "Q", "Y" }).ToArray());

        Assert.True(player.Experience > 0);
        Assert.True(player.DungeonFloorStates[1].RoomStates[target.Id].IsCleared);
        Assert.Contains("True:True", saves.Seen);
        // No save may record the fight's experience while the room is still uncleared. Otherwise a
        // reload could repeat a fight that was already paid for.
        Assert.DoesNotContain("True:False", saves.Seen);
        var output = await TestSupport.Play(player, GameLocation.Dungeons, new[] { "", "E" }.Concat(path).Concat(new[] { "Q", "Q", "Y" }).ToArray());
        // A second walk to the cleared room must bring no combat prompt.
        Assert.DoesNotContain(Loc.Get("combat.action_prompt"), output);
    }

    [Fact]
    public async Task TreasureIsTakenOnlyOnce()
    {
        var player = TestSupport.NewGame();
        var floor = SweptFirstFloor(player);
        var path = DungeonWalk.PathTo(floor, floor.Rooms.First(r => r.HasTreasure).Id);
        string[] script = new[] { "", "E" }.Concat(path).Concat(new[] { "G", "", "Q", "Q", "Y" }).ToArray();
        await TestSupport.Play(player, GameLocation.Dungeons, script);
        long goldAfterFirst = player.Gold;
        await TestSupport.Play(player, GameLocation.Dungeons, script);
        // Gold above the starting 100 proves the first pickup paid out; the equal amount after the
        // second walk proves it paid only once.
        Assert.True(goldAfterFirst > 100);
        Assert.Equal(goldAfterFirst, player.Gold);
    }

    [Fact]
    public async Task TheStairsLeadDownToTheSecondFloor()
    {
        var player = TestSupport.NewGame();
        var floor = SweptFirstFloor(player);
        var path = DungeonWalk.PathTo(floor, floor.StairsDownRoomId);
        await TestSupport.Play(player, GameLocation.Dungeons, new[] { "", "E" }.Concat(path).Concat(new[] { "D", "", "" }).ToArray());
        Assert.Equal(2, player.LastDungeonFloor);
        // Going down the stairs must also create a saved state for floor 2.
        Assert.True(player.DungeonFloorStates.ContainsKey(2));
    }
}
