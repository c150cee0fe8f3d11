using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsurperRemake;
using UsurperRemake.Systems;
using UsurperRemake.UI;
using UsurperRemake.Utils;

namespace UsurperRemake.Locations;

public partial class DungeonLocation : BaseLocation
{
    /// <summary>
    /// Three renderers share this entry point: Electron gets structured data, screen-reader mode
    /// gets the navigator, and everyone else gets the text grid with the legend printed beside it.
    /// </summary>
    private async Task ShowDungeonMap()
    {
        if (currentFloor == null)
        {
            terminal.WriteLine(Loc.Get("dungeon.no_floor_map"), "gray");
            await Pacing.Wait(1500);
            return;
        }

        // Electron mode: emit structured map data
        if (GameConfig.ElectronMode)
        {
            var roomPositions = BuildRoomPositionMap();
            // With no laid-out rooms the Electron branch falls through to the screen-reader or
            // text path, which then reports the map as unavailable.
            if (roomPositions.Count > 0)
            {
                // Build room data
                var roomData = roomPositions.Select(kvp =>
                {
                    // Positions are keyed by room id; a position whose id has no matching room
                    // yields null and is filtered out below.
                    var room = currentFloor!.Rooms.FirstOrDefault(r => r.Id == kvp.Key);
                    if (room == null) return null;
                    bool isCurrent = room.Id == currentFloor.CurrentRoomId;
                    // The order of the type checks is the precedence: the current room wins, an
                    // unexplored room reveals nothing else, a boss shows only while uncleared, and
                    // stairs outrank cleared.
                    return new {
                        id = room.Id,
                        x = kvp.Value.x,
                        y = kvp.Value.y,
                        name = room.Name,
                        icon = GetRoomMapChar(room).ToString(),
                        type = isCurrent ? "player"
                             : !room.IsExplored ? "unknown"
                             : room.IsBossRoom && !room.IsCleared ? "boss"
                             : room.HasStairsDown ? "stairs"
                             : room.IsCleared ? "cleared"
                             : room.HasMonsters ? "monsters"
                             : "safe",
                        explored = room.IsExplored,
                        cleared = room.IsCleared,
                        hasMonsters = room.HasMonsters,
                        isBossRoom = room.IsBossRoom,
                        hasStairsDown = room.HasStairsDown,
                        hasTreasure = room.HasTreasure,
                        hasEvent = room.HasEvent,
                        exits = room.Exits.Keys.Select(d => d.ToString().Substring(0, 1)).ToList()
                    };
                }).Where(r => r != null).ToList();

                int exploredRooms = currentFloor.Rooms.Count(r => r.IsExplored);
                int clearedRooms = currentFloor.Rooms.Count(r => r.IsCleared);
                int totalRooms = currentFloor.Rooms.Count;

                // The counts cover every room on the floor, not only the rooms that have a
                // position.
                ElectronBridge.Emit("dungeon_map", new
                {
                    level = currentDungeonLevel,
                    theme = currentFloor.Theme.ToString(),
                    rooms = roomData,
                    explored = exploredRooms,
                    cleared = clearedRooms,
                    total = totalRooms,
                    bossDefeated = currentFloor.BossDefeated,
                    currentRoomName = currentFloor.GetCurrentRoom()?.Name ?? Loc.Get("dungeon.electron_room_unknown")
                });

                ElectronBridge.EmitPressAnyKey();
                await terminal.GetInput("");
                return;
            }
        }

        if (GameConfig.ScreenReaderMode)
        {
            await ShowDungeonMapScreenReader();
            return;
        }

        terminal.ClearScreen();

        // Build a dict of room positions (grid coordinates)
        var gridPositions = BuildRoomPositionMap();
        if (gridPositions.Count == 0)
        {
            terminal.WriteLine(Loc.Get("dungeon.map_unavailable"), "gray");
            await terminal.PressAnyKey();
            return;
        }

        // Find grid bounds
        int minX = gridPositions.Values.Min(p => p.x);
        int maxX = gridPositions.Values.Max(p => p.x);
        int minY = gridPositions.Values.Min(p => p.y);
        int maxY = gridPositions.Values.Max(p => p.y);

        // Create a reverse lookup: position -> room
        var posToRoom = new Dictionary<(int, int), DungeonRoom>();
        foreach (var kvp in gridPositions)
        {
            var room = currentFloor.Rooms.FirstOrDefault(r => r.Id == kvp.Key);
            if (room != null) posToRoom[kvp.Value] = room;
        }

        // Map visual width: each cell is 3 chars + connector = 4 chars per column
        // Box starts with 2 spaces indent, +1 for leading border char = total width
        int mapWidth = ((maxX - minX + 1) * 4) + 1; // 4 chars per cell + trailing

        // Header
        var themeColor = GetThemeColor(currentFloor.Theme);
        terminal.SetColor(themeColor);

        int exploredCount = currentFloor.Rooms.Count(r => r.IsExplored);
        int clearedCount = currentFloor.Rooms.Count(r => r.IsCleared);
        int totalCount = currentFloor.Rooms.Count;

        terminal.WriteLine(" " + Loc.Get("dungeon.map_header",
            currentDungeonLevel, GetThemeShortName(currentFloor.Theme),
            exploredCount, totalCount, clearedCount));
        terminal.SetColor("darkgray");
        terminal.WriteLine(new string('─', 78));

        // Number of legend rows interleaved with the map rows
        const int legendEntryCount = 11;
        int legendIdx = 0;
        int legendColumn = 50; // pad map rows so legend starts at consistent column

        for (int y = minY; y <= maxY; y++)
        {
            // Room row — 2-space indent keeps detail alignment
            terminal.Write("  ");
            for (int x = minX; x <= maxX; x++)
            {
                if (posToRoom.TryGetValue((x, y), out var room))
                {
                    // West connector (before the room, except first column)
                    if (x > minX && room.Exits.TryGetValue(Direction.West, out var westExit)
                        && gridPositions.TryGetValue(westExit.TargetRoomId, out var westPos)
                        && westPos == (x - 1, y) && room.IsExplored)
                    {
                        terminal.SetColor("darkgray");
                        terminal.Write("───");
                    }
                    else if (x > minX)
                    {
                        terminal.Write("   "); // 3 spaces for no-exit seam
                    }
                    else
                    {
                        // Cell widths must match the empty-cell branch: the first column is 2 + 1
                        // = 3 characters, later columns are 3 + 1 = 4, or the columns drift apart.
                        terminal.Write("  "); // 2 spaces for start alignment
                    }

                    terminal.SetColor(GetRoomMapColor(room));
                    terminal.Write(GetRoomMapChar(room).ToString());
                }
                else
                {
                    terminal.Write(x > minX ? "    " : "   "); // empty cell: 3 + seam
                }
            }

            // Legend entry for this row
            if (legendIdx < legendEntryCount)
            {
                RenderLegendEntry(legendIdx, legendColumn);
            }
            legendIdx++;
            terminal.WriteLine("");

            // Connector row (below this room row), 2-space indent to match
            if (y < maxY)
            {
                terminal.Write("  ");
                for (int x = minX; x <= maxX; x++)
                {
                    if (posToRoom.TryGetValue((x, y), out var room))
                    {
                        // South connector
                        if (room.Exits.TryGetValue(Direction.South, out var southExit)
                            && gridPositions.TryGetValue(southExit.TargetRoomId, out var southPos)
                            && southPos == (x, y + 1) && room.IsExplored)
                        {
                            terminal.SetColor("darkgray");
                            // The bar sits in the last of the cell's 3 or 4 characters, directly
                            // under the room glyph drawn in the row above.
                            if (x == minX) terminal.Write("  │");
                            else terminal.Write("   │");
                        }
                        else
                        {
                            terminal.Write(x == minX ? "   " : "    ");
                        }
                    }
                    else
                    {
                        terminal.Write(x == minX ? "   " : "    ");
                    }
                }
                // Legend for connector row too
                if (legendIdx < legendEntryCount)
                {
                    RenderLegendEntry(legendIdx, legendColumn);
                }
                legendIdx++;
                terminal.WriteLine("");
            }
        }
        // Remaining legend entries
        while (legendIdx < legendEntryCount)
        {
            // Rows after the map have no grid text, so they are padded by the map width to keep
            // the legend in its column.
            terminal.Write(new string(' ', mapWidth));
            RenderLegendEntry(legendIdx, 0);
            legendIdx++;
            terminal.WriteLine("");
        }
        terminal.SetColor("darkgray");
        terminal.WriteLine(new string('─', 78));

        // Current room info
        var currentRoom = currentFloor.GetCurrentRoom();
        terminal.SetColor("white");
        terminal.Write(" " + Loc.Get("dungeon.location_label") + ": ");
        terminal.SetColor("yellow");
        terminal.Write(currentRoom?.Name ?? Loc.Get("dungeon.unknown"));
        if (currentFloor.BossDefeated)
        {
            terminal.SetColor("bright_green");
            terminal.Write(GameConfig.ScreenReaderMode ? "  * " + Loc.Get("dungeon.boss_defeated_label") : "  ★ " + Loc.Get("dungeon.boss_defeated_label"));
        }
        terminal.WriteLine("");

        // Push a structured map snapshot to connected web clients
        EmitWebMap(gridPositions, exploredCount, totalCount, clearedCount);

        // Navigation instructions
        terminal.WriteLine("");
        terminal.SetColor("gray");
        var player = GetCurrentPlayer();
        // BBS sessions get the plain PressAnyKey path; others can toggle the auto-map with P.
        if (!IsBBSSession && player != null)
        {
            terminal.WriteLine(" " + Loc.Get("dungeon.automap_toggle_hint",
                player.DungeonAutoMap ? Loc.Get("prefs.on") : Loc.Get("prefs.off")));
            terminal.WriteLine(" " + Loc.Get("dungeon.press_enter_continue"));
            // The input is trimmed and upper-cased, so "p" also toggles. Any other input simply
            // leaves the map.
            var mapInput = (await terminal.GetInput("")).Trim().ToUpperInvariant();
            if (mapInput == "P")
            {
                player.DungeonAutoMap = !player.DungeonAutoMap;
                terminal.WriteLine(Loc.Get(player.DungeonAutoMap ? "dungeon.automap_enabled" : "dungeon.automap_disabled"), "green");
                // Saving right away keeps the new auto-map setting if the session ends before the
                // next save.
                await GameEngine.Instance.SaveCurrentGame();
                await Pacing.Wait(800);
            }
        }
        else
        {
            await terminal.PressAnyKey(Loc.Get("dungeon.press_enter_continue"));
        }
    }

    /// <summary>
    /// Re-emit the web map for the *current* floor without a modal
    /// prompt. No-op when no web client is connected or in screen
    /// reader mode.
    /// </summary>
    private void EmitWebMapForRoom()
    {
        // This runs without any prompt, so it must return quietly whenever there is nothing to
        // draw.
        if (!UsurperRemake.Server.GmcpBridge.IsWebClientActive || currentFloor == null || GameConfig.ScreenReaderMode) return;
        var roomPositions = BuildRoomPositionMap();
        if (roomPositions.Count == 0) return;
        EmitWebMap(roomPositions,
            currentFloor.Rooms.Count(r => r.IsExplored),
            currentFloor.Rooms.Count,
            currentFloor.Rooms.Count(r => r.IsCleared));
    }

    /// <summary>
    /// Web clients get the rooms the player knows: every explored room, the current room, and any
    /// room reachable through open passages from the entrance, the current room or an explored
    /// room. The walk crosses unexplored rooms too.
    /// </summary>
    private void EmitWebMap(Dictionary<string, (int x, int y)> roomPositions, int explored, int total, int cleared)
    {
        // A passage flagged hidden stays invisible until it is revealed.
        static bool Open(RoomExit e) => !e.IsHidden || e.IsRevealed;

        if (!UsurperRemake.Server.GmcpBridge.IsWebClientActive || currentFloor == null) return;

        // Compute the rooms reachable through passable exits from the
        // entrance, the current room and every explored room.
        var byId = new Dictionary<string, DungeonRoom>();
        // If ids repeat, the first room with that id is kept.
        foreach (var room in currentFloor.Rooms) byId.TryAdd(room.Id, room);

        var reachable = new HashSet<string>();
        var queue = new Queue<string>();
        void Visit(string? id)
        {
            // reachable.Add is false for an id already seen, so each room is queued at most once.
            // Ids not on the floor are ignored.
            if (id != null && byId.ContainsKey(id) && reachable.Add(id)) queue.Enqueue(id);
        }
        // An empty entrance id falls back to the first room. On an empty floor this gives null,
        // which Visit ignores.
        Visit(string.IsNullOrEmpty(currentFloor.EntranceRoomId)
            ? currentFloor.Rooms.FirstOrDefault()?.Id : currentFloor.EntranceRoomId);
        Visit(currentFloor.CurrentRoomId);
        foreach (var room in currentFloor.Rooms) if (room.IsExplored) Visit(room.Id);
        while (queue.Count > 0)
        {
            var rid = queue.Dequeue();
            // Only ids present in byId are ever queued, so this indexer cannot miss. Hidden,
            // unrevealed exits stop the walk.
            foreach (var e in byId[rid].Exits.Values) if (Open(e)) Visit(e.TargetRoomId);
        }

        // Rooms the player knows, restricted to ones that were actually
        // laid out (rooms without a position aren't drawn).
        var known = new Dictionary<string, (DungeonRoom room, int x, int y)>();
        foreach (var kvp in roomPositions)
        {
            if (!byId.TryGetValue(kvp.Key, out var room)) continue;
            // Rooms without a position never get here, since the loop runs over the laid-out
            // positions.
            if (!room.IsExplored && room.Id != currentFloor.CurrentRoomId && !reachable.Contains(kvp.Key)) continue;
            known[kvp.Key] = (room, kvp.Value.x, kvp.Value.y);
        }

        // Emit only West/South per room so a shared passage is one edge.
        // The exit must be passable and its far end actually known and
        // adjacent on the grid.
        var links = new List<object>();
        foreach (var (room, x, y) in known.Values)
        {
            // Passages leave only from explored rooms. An unexplored room still gets a link when
            // an explored neighbour to its east or north points West or South into it.
            if (!room.IsExplored) continue;
            foreach (var (dir, dx, dy) in new[] { (Direction.West, -1, 0), (Direction.South, 0, 1) })
            {
                if (room.Exits.TryGetValue(dir, out var e)
                    && Open(e)
                    && known.TryGetValue(e.TargetRoomId, out var t)
                    && t.x == x + dx && t.y == y + dy)
                {
                    links.Add(new { ax = x, ay = y, bx = t.x, by = t.y });
                }
            }
        }

        var current = currentFloor.GetCurrentRoom();
        UsurperRemake.Server.GmcpBridge.EmitWebClient("Client.Map", new
        {
            level = currentDungeonLevel,
            theme = GetThemeShortName(currentFloor.Theme),
            themeKey = currentFloor.Theme.ToString(),
            explored,
            total,
            cleared,
            currentRoomId = currentFloor.CurrentRoomId,
            currentRoomName = current?.Name ?? Loc.Get("dungeon.unknown"),
            bossDefeated = currentFloor.BossDefeated,
            rooms = known.Values.Select(t => new
            {
                id = t.room.Id,
                name = t.room.Name,
                x = t.x,
                y = t.y,
                explored = t.room.IsExplored,
                current = t.room.Id == currentFloor.CurrentRoomId,
                cleared = t.room.IsCleared,
                hasMonsters = t.room.HasMonsters && !t.room.IsCleared,
                hasStairs = t.room.HasStairsDown,
                bossRoom = t.room.IsBossRoom && !t.room.IsCleared,
                hasTreasure = t.room.HasTreasure,
                hasEvent = t.room.HasEvent,
            }).ToList(),
            links,
        });
    }

    /// <summary>
    /// Screen reader friendly map - uses the structured navigator.
    /// </summary>
    private async Task ShowDungeonMapScreenReader()
    {
        await ShowDungeonNavigator();
    }

    /// <summary>
    /// Breadth-first search from the player's current room to the nearest
    /// un-cleared room that hosts monsters. Returns the first-step direction
    /// and the distance (in rooms). Used by <see cref="ShowFirstFightGuidance"/>
    /// to point new players at the room they should head to.
    ///
    /// Doesn't require the target to be explored yet — a brand-new L1
    /// dungeon level starts mostly unexplored.
    /// </summary>
    private bool TryFindNearestFightDirection(out Direction firstStep, out int distance)
    {
        // These defaults are what the out parameters hold when false is returned.
        firstStep = Direction.North;
        distance = 0;
        if (currentFloor == null) return false;
        var cur = currentFloor.GetCurrentRoom();
        if (cur == null) return false;

        // BFS; record parent + first-step direction so we can walk back to
        // the start and return the direction into the path's first room (one
        // move toward the target), not the direction back from the target.
        var parent = new Dictionary<string, (string PrevId, Direction FirstStep)>();
        var visited = new HashSet<string> { cur.Id };
        var queue = new Queue<string>();
        queue.Enqueue(cur.Id);
        string? targetId = null;

        // A room counts as the target when it is discovered rather than dequeued. Breadth-first
        // order still makes it the fewest rooms away, and the search stops at once.
        while (queue.Count > 0 && targetId == null)
        {
            var rid = queue.Dequeue();
            var room = currentFloor.Rooms.FirstOrDefault(r => r.Id == rid);
            if (room == null) continue;

            // Walk exits in a fixed direction order so multiple equally-close
            // targets resolve deterministically.
            foreach (var exitKvp in room.Exits.OrderBy(e => e.Key))
            {
                var nextId = exitKvp.Value.TargetRoomId;
                if (visited.Contains(nextId)) continue;
                var next = currentFloor.Rooms.FirstOrDefault(r => r.Id == nextId);
                if (next == null) continue;
                // Marking a room visited on discovery keeps the first, shortest parent entry from
                // being overwritten.
                visited.Add(nextId);
                parent[nextId] = (rid, exitKvp.Key);
                if (next.HasMonsters && !next.IsCleared) { targetId = nextId; break; }
                queue.Enqueue(nextId);
            }
        }

        if (targetId == null) return false;

        // Walk back from target to find the first step out of cur.
        var path = new List<Direction>();
        var step = targetId;
        // Example: cur→A→B with B the target. The walk collects [A→B, cur→A]; after reversing, the
        // first step is cur→A and the distance is 2.
        while (step != cur.Id && parent.ContainsKey(step))
        {
            var (prevId, fromDir) = parent[step];
            path.Add(fromDir);   // direction from prevId into step
            step = prevId;
        }
        // The current room starts as visited, so the target is never cur and a found path always
        // holds at least one step.
        if (path.Count == 0) return false;
        path.Reverse();
        firstStep = path[0]; distance = path.Count;
        return true;
    }

    /// <summary>
    /// Show a non-intrusive hint to brand-new characters in L1
    /// pointing them at the room with monsters when their current room
    /// has none. Stops as soon as the player gets their first kill or
    /// reaches level 2.
    /// </summary>
    private void ShowFirstFightGuidance(DungeonRoom room, Character player)
    {
        if (player == null) return;
        // The hint appears only for a level-1 character with no monster kills on dungeon level 1.
        if (player.MKills > 0 || player.Level > 1 || currentDungeonLevel != 1) return;
        // Already in a fight-room with monsters? No hint needed.
        if (room.HasMonsters && !room.IsCleared) return;

        if (!TryFindNearestFightDirection(out var dir, out int distance)) return;
        // The localisation key is built from the lower-cased enum name, for example
        // "dungeon.dir_north".
        var dirName = Loc.Get("dungeon.dir_" + dir.ToString().ToLowerInvariant());
        terminal.SetColor("bright_yellow");
        terminal.WriteLine("  " + Loc.Get("dungeon.first_fight_guidance", dirName, distance));
        terminal.SetColor("white");
    }
}
