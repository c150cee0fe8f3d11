using UsurperRemake.Locations;
using UsurperRemake.Systems;

namespace UsurperRemake.Procedural;

/// <summary>
/// Lays out a dungeon floor: rooms on a grid joined by two-way passages, some of them secret,
/// with an entrance, stairs down, a boss lair and what lies in between. The same level always
/// gives the same floor, so a saved floor's state can be laid back onto it.
/// </summary>
public static class DungeonGenerator
{
    private static readonly (RoomType Type, string NameKey, string DescKey)[] RoomKinds =
    {
        (RoomType.Chamber, "dungeon.room_chamber", "dungeon.room_chamber_desc"),
        (RoomType.Corridor, "dungeon.room_corridor", "dungeon.room_corridor_desc"),
        (RoomType.Hall, "dungeon.room_hall", "dungeon.room_hall_desc"),
        (RoomType.Alcove, "dungeon.room_alcove", "dungeon.room_alcove_desc"),
        (RoomType.Crypt, "dungeon.room_crypt", "dungeon.room_crypt_desc"),
        (RoomType.Shrine, "dungeon.room_shrine", "dungeon.room_shrine_desc"),
        (RoomType.LoreLibrary, "dungeon.room_library", "dungeon.room_library_desc"),
        (RoomType.MeditationChamber, "dungeon.room_meditation", "dungeon.room_meditation_desc"),
        (RoomType.SecretVault, "dungeon.room_vault", "dungeon.room_vault_desc"),
        (RoomType.TrapGauntlet, "dungeon.room_gauntlet", "dungeon.room_gauntlet_desc"),
    };

    private static readonly (string NameKey, string DescKey, FeatureInteraction Interaction)[] FeatureKinds =
    {
        ("dungeon.feature_altar", "dungeon.feature_altar_desc", FeatureInteraction.Examine),
        ("dungeon.feature_bookshelf", "dungeon.feature_bookshelf_desc", FeatureInteraction.Read),
        ("dungeon.feature_skeleton", "dungeon.feature_skeleton_desc", FeatureInteraction.Search),
        ("dungeon.feature_statue", "dungeon.feature_statue_desc", FeatureInteraction.Examine),
        ("dungeon.feature_fountain", "dungeon.feature_fountain_desc", FeatureInteraction.Use),
        ("dungeon.feature_crate", "dungeon.feature_crate_desc", FeatureInteraction.Break),
    };

    private static readonly DungeonEventType[] Events =
    {
        DungeonEventType.TreasureChest, DungeonEventType.Merchant, DungeonEventType.Shrine, DungeonEventType.NPCEncounter,
        DungeonEventType.Puzzle, DungeonEventType.RestSpot, DungeonEventType.MysteryEvent, DungeonEventType.Riddle,
        DungeonEventType.LoreDiscovery, DungeonEventType.Trap, DungeonEventType.MemoryFlash, DungeonEventType.Settlement,
    };

    /// <summary>The theme deepens every thirteen floors, from the catacombs down to the abyss.</summary>
    public static DungeonTheme ThemeFor(int level) => (DungeonTheme)Math.Clamp((level - 1) / 13, 0, 7);

    public static DungeonFloor GenerateFloor(int level)
    {
        var random = new Random(level * 7919 + 13);
        var discoveryRandom = new Random(level);
        var discoveries = DiscoveryCatalog.All.Where(d => d.MinFloor <= level).ToList();
        var floor = new DungeonFloor { Level = level, Theme = ThemeFor(level), DangerLevel = level };
        var cells = new Dictionary<(int X, int Y), DungeonRoom>();
        var positions = new List<(int X, int Y)>();

        DungeonRoom AddRoom((int X, int Y) position)
        {
            var room = new DungeonRoom { Id = $"f{level}_r{floor.Rooms.Count}", Theme = floor.Theme, DangerRating = level };
            floor.Rooms.Add(room);
            cells[position] = room;
            positions.Add(position);
            return room;
        }

        // A random walk from the entrance: each new room opens off one already there, so every
        // room can be reached through open passages.
        int target = Math.Min(24, 8 + level / 4);
        floor.EntranceRoomId = AddRoom((0, 0)).Id;
        while (floor.Rooms.Count < target)
        {
            var from = positions[random.Next(positions.Count)];
            var direction = (Direction)random.Next(4);
            var to = Step(from, direction);
            if (cells.ContainsKey(to) || Math.Abs(to.X) > 4 || Math.Abs(to.Y) > 3) continue;
            Link(cells[from], AddRoom(to), direction, false);
        }
        // Extra passages between neighbours make loops; a third of them are secret.
        foreach (var position in positions)
            foreach (var direction in new[] { Direction.East, Direction.South })
                if (cells.TryGetValue(Step(position, direction), out var neighbour) && !cells[position].Exits.ContainsKey(direction)
                    && random.Next(100) < 25)
                    Link(cells[position], neighbour, direction, random.Next(3) == 0);

        // The boss keeps to the room farthest from the entrance, the stairs to the next farthest.
        var byDistance = Distances(floor).OrderByDescending(d => d.Value).Select(d => floor.GetRoom(d.Key)).ToList();
        var boss = byDistance[0];
        var stairs = byDistance[1];
        floor.BossRoomId = boss.Id;
        floor.StairsDownRoomId = stairs.Id;
        stairs.HasStairsDown = true;
        // Every floor has its treasure room; other rooms may hold treasure too.
        floor.TreasureRoomId = byDistance[2 + random.Next(byDistance.Count - 3)].Id;

        foreach (var room in floor.Rooms)
        {
            var kind = RoomKinds[random.Next(RoomKinds.Length)];
            if (room.Id == floor.EntranceRoomId) kind = (RoomType.Hall, "dungeon.room_entrance", "dungeon.room_entrance_desc");
            else if (room == boss) kind = (RoomType.BossAntechamber, "dungeon.room_boss_lair", "dungeon.room_boss_lair_desc");
            room.Type = kind.Type;
            room.Name = Loc.Get(kind.NameKey);
            room.Description = Loc.Get(kind.DescKey);
            if (room.Id == floor.EntranceRoomId) continue;

            room.IsBossRoom = room == boss;
            room.HasMonsters = room.IsBossRoom || random.Next(100) < 55;
            room.MonsterCount = room.IsBossRoom ? 1 : 1 + random.Next(3);
            room.HasTreasure = room.Id == floor.TreasureRoomId || (!room.IsBossRoom && random.Next(100) < 20);
            room.TreasureQuality = (TreasureQuality)Math.Min(5, random.Next(3) + level / 20);
            room.HasTrap = !room.IsBossRoom && random.Next(100) < 15;
            if (!room.IsBossRoom && random.Next(100) < 20)
            {
                room.HasEvent = true;
                // Memories surface from the tenth floor on, settlements from the twentieth.
                int choices = level >= 20 ? Events.Length : level >= 10 ? Events.Length - 1 : Events.Length - 2;
                room.EventType = Events[random.Next(choices)];
            }
            if (random.Next(100) < 30)
            {
                var feature = FeatureKinds[random.Next(FeatureKinds.Length)];
                var roomFeature = new RoomFeature(Loc.Get(feature.NameKey), Loc.Get(feature.DescKey), feature.Interaction);
                // A third of the features hold one of the named discoveries that suit the floor.
                if (discoveryRandom.Next(3) == 0) roomFeature.DiscoveryId = discoveries[discoveryRandom.Next(discoveries.Count)].Id;
                room.Features.Add(roomFeature);
            }
        }

        // A seal floor keeps its seal in a shrine, a library, a vault or a meditation chamber.
        if (DungeonLocation.SealFloors.Contains(level))
        {
            var sealTypes = new[] { RoomType.Shrine, RoomType.LoreLibrary, RoomType.SecretVault, RoomType.MeditationChamber };
            var sealRoom = byDistance.FirstOrDefault(r => sealTypes.Contains(r.Type)) ?? byDistance[2];
            if (!sealTypes.Contains(sealRoom.Type)) (sealRoom.Type, sealRoom.Name, sealRoom.Description) = (RoomType.Shrine, Loc.Get("dungeon.room_shrine"), Loc.Get("dungeon.room_shrine_desc"));
            floor.SealRoomId = sealRoom.Id;
        }

        // Lyris waits at a shrine on the fifteenth floor (MysteriousShrine); the seal's room holds it.
        if (level == 15)
        {
            var shrine = floor.GetRoom(floor.SealRoomId);
            shrine.HasEvent = true;
            shrine.EventType = DungeonEventType.Shrine;
        }

        // A secret boss waits on its floors, in a room of its own.
        if (DungeonLocation.SecretBossFloors.Contains(level))
        {
            var lair = byDistance.FirstOrDefault(r => !r.IsBossRoom && !r.HasStairsDown && r.Id != floor.EntranceRoomId) ?? stairs;
            lair.HasEvent = true;
            lair.EventType = DungeonEventType.SecretBoss;
            lair.HasSecretBoss = true;
            floor.HasSecretBoss = true;
            floor.SecretBossRoomId = lair.Id;
        }
        return floor;
    }

    private static (int X, int Y) Step((int X, int Y) from, Direction direction) => direction switch
    {
        Direction.North => (from.X, from.Y - 1),
        Direction.South => (from.X, from.Y + 1),
        Direction.East => (from.X + 1, from.Y),
        _ => (from.X - 1, from.Y),
    };

    private static void Link(DungeonRoom a, DungeonRoom b, Direction direction, bool hidden)
    {
        string description = Loc.Get(hidden ? "dungeon.exit_secret" : "dungeon.exit_passage");
        a.Exits[direction] = new RoomExit(b.Id, description) { IsHidden = hidden, IsRevealed = !hidden };
        // Direction pairs opposites as 0/1 and 2/3, so ^ 1 gives the way back from b to a.
        b.Exits[(Direction)((int)direction ^ 1)] = new RoomExit(a.Id, description) { IsHidden = hidden, IsRevealed = !hidden };
    }

    /// <summary>Steps from the entrance to every room through open passages.</summary>
    private static Dictionary<string, int> Distances(DungeonFloor floor)
    {
        var distance = new Dictionary<string, int> { [floor.EntranceRoomId] = 0 };
        var queue = new Queue<string>(new[] { floor.EntranceRoomId });
        while (queue.Count > 0)
        {
            var id = queue.Dequeue();
            foreach (var exit in floor.GetRoom(id).Exits.Values.Where(e => !e.IsHidden))
                if (distance.TryAdd(exit.TargetRoomId, distance[id] + 1)) queue.Enqueue(exit.TargetRoomId);
        }
        return distance;
    }
}
