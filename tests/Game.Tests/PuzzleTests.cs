/*
 * Plays dungeon puzzles and riddles end to end. AtEvent walks to the first room holding the event
 * on a floor where every room is already cleared, starts the event and feeds the answers. The
 * expected solution comes from generating the same puzzle or riddle with the same zero dice.
 */
using UsurperRemake.Data;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class PuzzleTests
{
    /// <summary>On a swept floor, walks to the first room holding the event, starts it, answers with the script, and leaves.</summary>
    private static async Task<string> AtEvent(Player player, int level, DungeonEventType type, params string[] answers)
    {
        // The floor is generated here and again by the dungeon, and both must give the same layout
        // for the path to fit.
        var floor = DungeonGenerator.GenerateFloor(level);
        player.Level = 3;
        player.HP = player.MaxHP;
        player.LastDungeonFloor = level;
        // Every room is marked explored, cleared and trap-sprung, so nothing but the event touches
        // the player's gold or HP.
        player.DungeonFloorStates[level] = new DungeonFloorState
        {
            FloorLevel = level, LastVisitedAt = DateTime.Now,
            RoomStates = floor.Rooms.ToDictionary(r => r.Id,
                r => new DungeonRoomState { RoomId = r.Id, IsExplored = true, IsCleared = true, TrapTriggered = true }),
        };
        var path = DungeonWalk.PathTo(floor, floor.Rooms.First(r => r.EventType == type).Id);
        return await TestSupport.Play(player, GameLocation.Dungeons,
            new[] { "", "E" }.Concat(path).Append("V").Concat(answers).Concat(new[] { "", "Q", "Q", "Y" }).ToArray());
    }

    /// <summary>The lever puzzle of floor 4 as the room will make it with the same dice.</summary>
    private static PuzzleInstance FloorFourLevers()
    {
        // ZeroRandom on the puzzle system reproduces the lever order the floor-4 room will roll.
        PuzzleSystem.Instance.Random = new TestSupport.ZeroRandom();
        return PuzzleSystem.Instance.GeneratePuzzle(PuzzleType.LeverSequence, 1, DungeonGenerator.GenerateFloor(4).Theme);
    }

    [Fact]
    public async Task PullingTheLeversInTheirOrderSolvesThePuzzleAndPays()
    {
        var player = TestSupport.NewGame();
        var levers = FloorFourLevers();
        long gold = player.Gold;
        // The answer is the solution's lever numbers joined by commas.
        var output = await AtEvent(player, 4, DungeonEventType.Puzzle, string.Join(",", levers.Solution));
        Assert.Contains(Loc.Get("dungeon.puzzle_solved_header"), output);
        Assert.True(player.Gold > gold);
        // Solving pays gold and costs no HP.
        Assert.Equal(player.MaxHP, player.HP);
    }

    [Fact]
    public async Task AWrongOrderEveryTryFailsThePuzzleAndHurts()
    {
        var player = TestSupport.NewGame();
        var levers = FloorFourLevers();
        // "9,9,9" is given once for each attempt, so every try fails.
        var output = await AtEvent(player, 4, DungeonEventType.Puzzle, Enumerable.Repeat("9,9,9", levers.AttemptsRemaining).ToArray());
        Assert.Contains(Loc.Get("dungeon.puzzle_failed"), output);
        Assert.True(player.HP < player.MaxHP);
    }

    [Fact]
    public async Task TheRightAnswerOpensTheRiddleGate()
    {
        var player = TestSupport.NewGame();
        RiddleDatabase.Instance.Random = new TestSupport.ZeroRandom();
        var riddle = RiddleDatabase.Instance.GetRandomRiddle(1, null);
        long gold = player.Gold;
        // Leading and trailing spaces and upper case still match, so answers are trimmed and
        // compared case-insensitively.
        var output = await AtEvent(player, 2, DungeonEventType.Riddle, "  " + riddle.Answers[0].ToUpperInvariant() + " ");
        Assert.Contains(Loc.Get("dungeon.mechanism_unlocks"), output);
        Assert.True(player.Gold > gold);
    }

    [Fact]
    public async Task ThreeWrongAnswersKeepTheGateSealedAndTellTheAnswer()
    {
        var player = TestSupport.NewGame();
        RiddleDatabase.Instance.Random = new TestSupport.ZeroRandom();
        var riddle = RiddleDatabase.Instance.GetRandomRiddle(1, null);
        long gold = player.Gold;
        // Three wrong answers keep the gate sealed, reveal the first stored answer and pay
        // nothing.
        var output = await AtEvent(player, 2, DungeonEventType.Riddle, "stone", "wind", "gold");
        Assert.Contains(Loc.Get("dungeon.gate_sealed"), output);
        Assert.Contains(Loc.Get("riddle.answer_was", riddle.Answers[0]), output);
        Assert.Equal(gold, player.Gold);
    }
}
