using System.Runtime.CompilerServices;
using UsurperRemake.BBS;
using UsurperRemake.Locations;
using UsurperRemake.Procedural;
using UsurperRemake.Systems;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

/// <summary>Shared setup: a temporary data folder for the whole run, and scripted terminals.</summary>
internal static class TestSupport
{
    internal static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseTemporaryDataFolder()
    {
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable(UserDataPaths.EnvironmentVariable, DataDir);
    }

    /// <summary>A terminal that answers each prompt with the next line; output goes to the writer.</summary>
    internal static (TerminalEmulator Terminal, StringWriter Output) Scripted(params string[] lines)
    {
        DoorMode.IsDisconnected = false;
        var output = new StringWriter();
        var terminal = new TerminalEmulator(new StringReader(string.Join("\n", lines) + "\n"), output);
        GameEngine.Instance.Terminal = terminal;
        return (terminal, output);
    }

    /// <summary>Fresh single-player saves in a new folder under the temporary data folder.</summary>
    internal static string FreshSaves()
    {
        Offline();
        var dir = Path.Combine(DataDir, "saves-" + Guid.NewGuid().ToString("N"));
        SaveSystem.Instance.Backend = new FileSaveBackend(dir);
        return dir;
    }

    /// <summary>Dice that never roll a chance event: every roll is the highest possible.</summary>
    internal sealed class NeverRandom : Random
    {
        public override int Next(int maxValue) => Math.Max(0, maxValue - 1);
        public override int Next(int minValue, int maxValue) => Math.Max(minValue, maxValue - 1);
        public override double NextDouble() => 0.9999;
    }

    /// <summary>Dice that always roll the lowest: every blow is the weakest, every chance comes true.</summary>
    internal sealed class ZeroRandom : Random
    {
        public override int Next(int maxValue) => 0;
        public override int Next(int minValue, int maxValue) => minValue;
        public override double NextDouble() => 0;
    }

    /// <summary>Dice that roll the given values in turn (each kept below the roll's maximum).</summary>
    internal sealed class SequenceRandom(params int[] values) : Random
    {
        private int next;
        public override int Next(int maxValue) => Math.Min(values[next++ % values.Length], Math.Max(0, maxValue - 1));
        public override int Next(int minValue, int maxValue) => minValue + Next(maxValue - minValue);
        public override double NextDouble() => 0;
    }

    /// <summary>
    /// A new world and a new level-1 human warrior, saved in a fresh folder, with every chance
    /// event of the town switched off so a script meets only what it asks for.
    /// </summary>
    internal static Player NewGame(string name = "Tester")
    {
        FreshSaves();
        SaveSystem.Restore(new SaveGameData());
        Quiet();
        var player = Player.CreateNew(name, CharacterRace.Human, CharacterClass.Warrior);
        player.HintsShown.Add("opening_sequence");
        GameEngine.Instance.CurrentPlayer = player;
        GameEngine.Instance.IsPermadeath = false;
        return player;
    }

    /// <summary>Back to single player: online mode, its presence and its chat stopped.</summary>
    internal static void Offline()
    {
        if (OnlineStateManager.IsActive) OnlineStateManager.Instance.Stop();
        OnlineChatSystem.Instance.Stop();
        DoorMode.IsOnlineMode = false;
        DoorMode.OnlineUsername = "";
    }

    /// <summary>A new shared database file for online players.</summary>
    internal static string OnlineDatabase() => Path.Combine(DataDir, "online-" + Guid.NewGuid().ToString("N") + ".db");

    /// <summary>
    /// This process becomes an online player on the shared database, as the start makes one:
    /// the saved character, or the first time a new human warrior named after the account,
    /// with the town's chance events switched off.
    /// </summary>
    internal static async Task<Player> AsOnline(string user, string database)
    {
        UsurperRemake.Program.StartOnline(user, database);
        var player = await SaveSystem.Instance.LoadGame(user);
        if (player == null)
        {
            SaveSystem.Restore(new SaveGameData());
            player = Player.CreateNew(user, CharacterRace.Human, CharacterClass.Warrior);
            player.HintsShown.Add("opening_sequence");
            await SaveSystem.Instance.SaveGame(player);
        }
        Quiet();
        GameEngine.Instance.CurrentPlayer = player;
        GameEngine.Instance.IsPermadeath = false;
        return player;
    }

    /// <summary>Switches off every chance event of the town.</summary>
    internal static void Quiet()
    {
        var quiet = new NeverRandom();
        BaseLocation.Chance = quiet;
        StreetEncounterSystem.Instance.Random = quiet;
        NPCPetitionSystem.Instance.Random = quiet;
        StrangerEncounterSystem.Random = quiet;
        TownNPCStorySystem.Instance.Random = quiet;
        DreamSystem.Instance.Random = quiet;
        WorldSimulator.Instance.Random = quiet;
        CombatEngine.Dice = new ZeroRandom();
        VisualNovelDialogueSystem.Random = quiet;
        FamilySystem.Random = quiet;
        InnLocation.Dice = new ZeroRandom();
        RareEncounters.Random = quiet;
        ((DungeonLocation)LocationManager.Instance.GetLocation(GameLocation.Dungeons)!).Dice = quiet;
    }

    /// <summary>Plays from a location with scripted input until play ends or the script runs out; returns the output.</summary>
    internal static async Task<string> Play(Player player, GameLocation start, params string[] lines)
    {
        var (terminal, output) = Scripted(lines);
        try { await LocationManager.Instance.PlayAsync(player, terminal, start); }
        catch (EndOfStreamException) { }
        return output.ToString();
    }
}

/// <summary>Scripted walks through the generated dungeon floors.</summary>
internal static class DungeonWalk
{
    /// <summary>The moves (N, S, E, W) from a floor's entrance to a room through open passages.</summary>
    internal static List<string> PathTo(DungeonFloor floor, string roomId)
    {
        var previous = new Dictionary<string, (string From, string Move)> { [floor.EntranceRoomId] = ("", "") };
        var queue = new Queue<string>(new[] { floor.EntranceRoomId });
        while (queue.Count > 0)
        {
            var id = queue.Dequeue();
            foreach (var (direction, exit) in floor.GetRoom(id).Exits.Where(e => !e.Value.IsHidden))
                if (previous.TryAdd(exit.TargetRoomId, (id, direction.ToString()[..1]))) queue.Enqueue(exit.TargetRoomId);
        }
        var path = new List<string>();
        for (var id = roomId; id != floor.EntranceRoomId; id = previous[id].From) path.Insert(0, previous[id].Move);
        return path;
    }

    /// <summary>
    /// A level-30 player standing before the first floor (of the upper 24) whose room matches,
    /// with that floor swept (the room itself unvisited, and still held by its monsters when a
    /// fight is wanted) and its arrival story already told; returns the moves there.
    /// </summary>
    internal static (Player Player, DungeonFloor Floor, DungeonRoom Room, List<string> Path) ReadyFor(Func<DungeonRoom, bool> match, bool fight = false)
    {
        var player = TestSupport.NewGame();
        player.Level = 30;
        player.BaseStrength = player.BaseDefence = 200;
        player.BaseMaxHP = 2000;
        player.RecalculateStats();
        player.HP = player.MaxHP;
        player.Gold = 5000;
        var (floor, room) = Enumerable.Range(1, 24).Select(DungeonGenerator.GenerateFloor)
            .SelectMany(f => f.Rooms.Where(match).Select(r => (f, r))).First();
        player.LastDungeonFloor = floor.Level;
        StoryProgressionSystem.Instance.SetStoryFlag($"dungeon_floor_{floor.Level}_visited", true);
        player.DungeonFloorStates[floor.Level] = new DungeonFloorState
        {
            FloorLevel = floor.Level, LastVisitedAt = DateTime.Now, BossDefeated = !fight,
            RoomStates = floor.Rooms.ToDictionary(r => r.Id, r => new DungeonRoomState
                { RoomId = r.Id, IsExplored = r != room, IsCleared = r != room || !fight, TrapTriggered = true }),
        };
        return (player, floor, room, PathTo(floor, room.Id));
    }

    internal static string[] Script(List<string> path, params string[] inRoom)
        => new[] { "", "E" }.Concat(path).Concat(inRoom).Concat(new[] { "", "", "", "Q", "Q", "Y" }).ToArray();
}
