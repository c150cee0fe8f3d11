/*
 * Runs the dungeon: entering picks a floor the player may reach, restores or generates it,
 * rebuilds the party and fires floor events before calling the base EnterLocation. The screen
 * shows either the floor overview or the current room, depending on inRoomMode. RoomActions builds
 * the room's menu, and ProcessRoomChoice reads the typed key, moving through an exit or
 * dispatching to fighting, looting, events, resting, searching and the rest. Move is where
 * exploration state changes: current room, explored count, cleared flag and the run of monster
 * rooms. ManageTeam and AddAllyToParty edit the shared teammates list, locking it on each change.
 */
using UsurperRemake.Procedural;
using UsurperRemake.Server;
using UsurperRemake.Systems;
using UsurperRemake.UI;

namespace UsurperRemake.Locations;

/// <summary>
/// The dungeon's heart: entering it at a floor, the overview of the floor, and the room the
/// party stands in, with the ways out, what the room holds, and what can be done there.
/// </summary>
public partial class DungeonLocation : BaseLocation
{
    /// <summary>Floors where an old god waits, and floors where a seal lies.</summary>
    internal static readonly int[] OldGodFloors = { 25, 40, 55, 70, 85, 95, 100 };
    internal static readonly int[] SealFloors = { 15, 30, 45, 60, 80, 99 };
    /// <summary>Floors with a hidden, stronger guardian.</summary>
    internal static readonly int[] SecretBossFloors = { 20, 50, 75, 90 };

    /// <summary>How many floors past their own level a player may go: up to level MaxLevel, Allowance floors.</summary>
    private static readonly (int MaxLevel, int Allowance)[] FloorReachBands = { (10, 2), (30, 5), (60, 8) };
    private const int FloorReachTopAllowance = 10;

    /// <summary>
    /// These are localization keys, not the message text itself.
    /// </summary>
    private static readonly string[] DungeonRespawnMessages = { "dungeon.respawn_news_1", "dungeon.respawn_news_2", "dungeon.respawn_news_3" };
    /// <summary>
    /// Static, so one timestamp is shared by every DungeonLocation instance; DateTime.MinValue
    /// marks that no broadcast has happened yet.
    /// </summary>
    private static DateTime _lastDungeonRespawnBroadcast = DateTime.MinValue;
    private static readonly object _respawnBroadcastLock = new();

    /// <summary>
    /// Each listed theme has three names; a theme missing from this dictionary has no entry at all.
    /// </summary>
    private static readonly Dictionary<DungeonTheme, string[]> BossNamePool = new()
    {
        [DungeonTheme.Catacombs] = new[] { "The Bone Warden", "Lord of the Crypt", "The Hollow King" },
        [DungeonTheme.Sewers] = new[] { "The Rat Mother", "Bloated Horror", "The Drowned One" },
        [DungeonTheme.Caverns] = new[] { "Stone Colossus", "The Deep Wyrm", "Cave Titan" },
        [DungeonTheme.AncientRuins] = new[] { "The Last Sentinel", "Rune Golem", "The Forgotten King" },
        [DungeonTheme.DemonLair] = new[] { "Pit Lord", "The Flayer", "Horned Tyrant" },
        [DungeonTheme.FrozenDepths] = new[] { "The Frost Giant", "Ice Wraith Queen", "Winter's Heart" },
        [DungeonTheme.VolcanicPit] = new[] { "The Magma Beast", "Fire Drake", "Lord of Cinders" },
        [DungeonTheme.AbyssalVoid] = new[] { "The Nameless", "Void Walker", "The Hunger Below" },
    };

    /// <summary>
    /// True shows the current room and its action menu; false shows the floor overview. Entering
    /// resets it to false and the room's Q action clears it.
    /// </summary>
    private bool inRoomMode;
    /// <summary>
    /// Recounted from the floor's explored rooms on entry and raised by Move on each first visit;
    /// the overview shows it as progress.
    /// </summary>
    private int roomsExploredThisFloor;
    /// <summary>
    /// Counts moves in a row into rooms whose monsters are still alive, and drops to 0 on entering
    /// any other room or on entry.
    /// </summary>
    private int consecutiveMonsterRooms;
    /// <summary>A floor is loaded and belongs in the save.</summary>
    private bool floorActiveForSave;
    private DungeonTerrain currentTerrain = DungeonTerrain.Underground;
    private DungeonRoom? _roomEventAwaitingChoice;
    private readonly HashSet<string> _declinedCautious = new();

    /// <summary>The dice of the dungeon's chances (traps, fights, finds); a test may load them.</summary>
    internal Random Dice { set => dungeonRandom = value; }

    public DungeonLocation() : base(GameLocation.Dungeons, "Dungeons", "")
    {
    }

    protected override void SetupLocation()
    {
        // Main Street is the only listed way out of this location.
        PossibleExits = new List<GameLocation> { GameLocation.MainStreet };
    }

    protected override string GetMudPromptName() => GetBreadcrumbPath();

    /// <summary>
    /// Goes down to the floor the player last reached (within what their level allows), lays
    /// the floor out as it was left, gathers the party, and runs the floor's first-visit events.
    /// </summary>
    public override async Task EnterLocation(Character player, TerminalEmulator term)
    {
        gms = term;
        currentPlayer = player;
        // The reach is the player's level plus the allowance, capped at the deepest floor. For
        // example, if level 8 gets an allowance of 2, the reach is 10.
        int reach = Math.Min(maxDungeonLevel, player.Level + GetFloorReachAllowance(player.Level));
        // With a reach of 10, a stored last floor of 14 is clamped to 10 and a stored 0 is clamped
        // to 1. GetMaxAccessibleFloor then has the final say.
        currentDungeonLevel = GetMaxAccessibleFloor(player, Math.Clamp(player.LastDungeonFloor, 1, reach));
        var result = GenerateOrRestoreFloor(player, currentDungeonLevel);
        currentFloor = result.Floor;
        // The floor actually entered is written back, so the next entry starts from it.
        player.LastDungeonFloor = currentDungeonLevel;
        // Counted from the restored rooms, so progress survives leaving and returning.
        roomsExploredThisFloor = currentFloor.Rooms.Count(r => r.IsExplored);
        // Taken from the restored floor, so leaving and re-entering does not grant a fresh rest.
        hasCampedThisFloor = result.RestedOnThisFloor;
        consecutiveMonsterRooms = 0;
        inRoomMode = false;
        floorActiveForSave = true;

        // The party is rebuilt from scratch each entry: companions, pet, mercenaries, NPC
        // teammates and player teammates are added in turn. Deduplication comes only after every
        // source has added its members.
        lock (teammates) teammates.Clear();
        await AddCompanionsToParty(player, term);
        AddActivePetToParty(player, term);
        AddRoyalMercenariesToParty(player, term);
        await RestoreNPCTeammates(term);
        await RestorePlayerTeammates(term);
        DeduplicateTeammates();
        SyncNPCTeammatesToGameEngine();
        // Seals are reconciled with cleared floors before quest and story events for this floor
        // run.
        SyncCollectedSealsWithClearedFloors(player);
        QuestSystem.OnDungeonFloorReached(player, currentDungeonLevel);
        await CheckFloorStoryEvents(player, term);
        await base.EnterLocation(player, term);
    }

    protected override void DisplayLocation()
    {
        // Falls back to the overview when room mode is off or the floor has no current room.
        if (inRoomMode && currentFloor?.GetCurrentRoom() is { } room) DisplayRoom(room);
        else DisplayOverview();
    }

    private void DisplayOverview()
    {
        gms.ClearScreen();
        WriteBoxHeader(Loc.Get("dungeon.overview_header", currentDungeonLevel, GetThemeShortName(currentFloor!.Theme)), GetThemeColor(currentFloor.Theme), 77);
        gms.WriteLine("");
        gms.WriteLine("  " + GetFloorFlavorText(currentFloor.Theme), "gray");
        // Arguments are explored rooms, total rooms, cleared monster rooms and monster rooms. For
        // example, 5 of 12 explored with 3 of 7 monster rooms cleared gives 5, 12, 3 and 7.
        gms.WriteLine("  " + Loc.Get("dungeon.floor_progress", roomsExploredThisFloor, currentFloor.Rooms.Count,
            currentFloor.Rooms.Count(r => r.HasMonsters && r.IsCleared), currentFloor.Rooms.Count(r => r.HasMonsters)), "white");
        gms.WriteLine("");
        ShowFloorGuidance(currentDungeonLevel);
        ShowLevelEligibilityMessage();
        WriteSRMenuOption("E", Loc.Get("dungeon.menu_enter"));
        WriteSRMenuOption("L", Loc.Get("dungeon.menu_change_level"));
        WriteSRMenuOption("J", Loc.Get("dungeon.menu_journal"));
        WriteSRMenuOption("T", Loc.Get("dungeon.menu_team", PresentTeammates().Count));
        WriteSRMenuOption("S", Loc.Get("menu.action.status"));
        WriteSRMenuOption("Q", Loc.Get("dungeon.menu_leave"));
        ShowBBSFooter();
    }

    /// <summary>The room: what it is, what is in it, the ways out, and what can be done.</summary>
    private void DisplayRoom(DungeonRoom room)
    {
        gms.ClearScreen();
        WriteSectionHeader(GetBreadcrumbPath(), GetThemeColor(currentFloor!.Theme));
        UIHelper.WriteWrapped(gms, room.Description, "  ", 79);
        if (!string.IsNullOrEmpty(room.AtmosphereText)) gms.WriteLine("  " + room.AtmosphereText, "darkgray");
        gms.WriteLine("");
        if (room.HasMonsters && !room.IsCleared) gms.WriteLine("  " + Loc.Get("dungeon.room_monsters"), "bright_red");
        if (room.HasTreasure && !room.TreasureLooted) gms.WriteLine("  " + Loc.Get("dungeon.room_treasure"), "bright_yellow");
        if (room.HasEvent && !room.EventCompleted) gms.WriteLine("  " + Loc.Get("dungeon.room_event"), "bright_magenta");
        if (room.HasStairsDown) gms.WriteLine("  " + Loc.Get("dungeon.room_stairs"), "bright_cyan");
        if (HasExaminableFeatures(room)) gms.WriteLine("  " + Loc.Get("dungeon.room_features", string.Join(", ", ExaminableFeatures(room).Select(ResolveFeatureName))), "cyan");
        var exits = currentFloor.GetVisibleExits();
        // An exit gets a "?" unless its target room is found and explored; a missing room also
        // shows "?".
        gms.WriteLine("  " + Loc.Get("dungeon.room_exits", string.Join(", ", exits.Select(e =>
            Loc.Get("dungeon.dir_" + e.Key.ToString().ToLowerInvariant()) + (currentFloor.GetRoom(e.Value.TargetRoomId)?.IsExplored == true ? "" : "?")))), "white");
        ShowFirstFightGuidance(room, currentPlayer);
        gms.WriteLine("");
        // The map grid appears only when the player has auto-map turned on.
        if (currentPlayer.DungeonAutoMap) ShowMapGrid();
        var actions = RoomActions(room);
        // The terminal menu and the web menu are both built from the same list, so their keys
        // match.
        foreach (var (key, label, _) in actions) WriteSRMenuOption(key, label);
        ShowBBSFooter();
        EmitWebMapForRoom();
        WebClientMenu.Emit(WebClientMenu.DungeonRoom, () => new[]
        {
            new WebMenuGroup { Label = room.Name, Items = actions.Select(a => (a.Key, a.Label, true)).ToList() },
        });
    }

    /// <summary>The actions this room offers, with their keys.</summary>
    private List<(string Key, string Label, bool Move)> RoomActions(DungeonRoom room)
    {
        var actions = new List<(string, string, bool)>();
        foreach (var exit in currentFloor!.GetVisibleExits())
        {
            // The key is the first letter of the direction's enum name, such as "N" for North.
            // ProcessRoomChoice matches exits this same way.
            string key = exit.Key.ToString()[..1];
            actions.Add((key, Loc.Get("dungeon.action_go", Loc.Get("dungeon.dir_" + exit.Key.ToString().ToLowerInvariant())), true));
        }
        if (room.HasMonsters && !room.IsCleared) actions.Add(("F", Loc.Get("dungeon.action_fight"), false));
        // Treasure and events are offered only after the room is cleared; until then only Fight
        // appears for a room with living monsters.
        if (room.HasTreasure && !room.TreasureLooted && room.IsCleared) actions.Add(("G", Loc.Get("dungeon.action_treasure"), false));
        if (room.HasEvent && !room.EventCompleted && room.IsCleared) actions.Add(("V", Loc.Get("dungeon.action_event"), false));
        if (HasExaminableFeatures(room)) actions.Add(("X", Loc.Get("dungeon.action_examine"), false));
        if (room.HasStairsDown) actions.Add(("D", Loc.Get("dungeon.action_descend"), false));
        // Rest is always listed, but after camping on this floor its label changes and
        // ProcessRoomChoice refuses it.
        actions.Add(("0", Loc.Get(hasCampedThisFloor ? "dungeon.action_rest_done" : "dungeon.action_rest"), false));
        actions.Add(("M", Loc.Get("dungeon.action_map"), false));
        actions.Add(("H", Loc.Get("dungeon.action_search"), false));
        // The willow draught option appears only while the player has at least one.
        if (currentPlayer.WillowDraughts > 0) actions.Add(("K", Loc.Get("dungeon.action_willow"), false));
        actions.Add(("Q", Loc.Get("dungeon.action_overview"), false));
        return actions;
    }

    /// <summary>One action in the room; true leaves the dungeon.</summary>
    private async Task<bool> ProcessRoomChoice(string choice)
    {
        var room = currentFloor!.GetCurrentRoom();
        // If there is no current room, the player drops back to the overview.
        if (room == null) { inRoomMode = false; return false; }
        // For a key-value pair, FirstOrDefault yields a default pair with a null Value when
        // nothing matches, which the next line tests. Exits are checked before the switch, so an
        // exit letter takes precedence over any action with the same key.
        var exit = currentFloor.GetVisibleExits().FirstOrDefault(e => e.Key.ToString()[..1] == choice);
        if (exit.Value != null)
        {
            await Move(room, exit.Key, exit.Value);
            return false;
        }
        switch (choice)
        {
            // Each guarded case falls to the default message when its condition fails; pressing F
            // in a cleared room, for example, says "cannot do that".
            case "F" when room.HasMonsters && !room.IsCleared:
                // A placed target is tried first, and the room's ordinary monsters are fought only
                // if that returns false.
                if (!await TryFightPlacedTarget(room)) await FightRoomMonsters(room);
                break;
            case "G" when room.HasTreasure && !room.TreasureLooted:
                // The cleared check is repeated here, so a typed G still gets refused while guards
                // remain.
                if (!room.IsCleared) await ExplainNoAction("dungeon.guarded");
                else await CollectTreasure(room);
                break;
            case "V" when room.HasEvent && !room.EventCompleted:
                if (!room.IsCleared) await ExplainNoAction("dungeon.guarded");
                else await HandleRoomEvent(room);
                break;
            case "X":
                if (HasExaminableFeatures(room)) await ExamineFeatures(room);
                else await ExplainNoAction("dungeon.nothing_to_examine");
                break;
            case "D":
                if (room.HasStairsDown) await DescendStairs();
                else await ExplainNoAction("dungeon.no_stairs");
                break;
            case "0":
                // Resting is refused if the party has already camped on this floor or monsters
                // here are alive. Otherwise the rest is recorded before it takes place.
                if (hasCampedThisFloor) await ExplainNoAction("dungeon.already_camped");
                else if (room.HasMonsters && !room.IsCleared) await ExplainNoAction("dungeon.cannot_rest_monsters");
                else
                {
                    MarkRestedOnThisFloor(currentPlayer);
                    await RestInRoom();
                }
                break;
            case "M":
                await ShowDungeonMap();
                break;
            case "H":
                await SearchForSecrets(room);
                break;
            case "K":
                await DrinkWillowDraught();
                break;
            case "Q":
                // This only returns to the overview; the location itself is not left.
                inRoomMode = false;
                break;
            default:
                await ExplainNoAction("dungeon.cannot_do_that");
                break;
        }
        return false;
    }

    /// <summary>
    /// Walks through an exit. A locked door or a room still held by monsters bars the way on
    /// into the unknown. A first visit explores the room,
    /// springs its trap, and lets its monsters attack.
    /// </summary>
    private async Task Move(DungeonRoom from, Direction direction, RoomExit exit)
    {
        var target = currentFloor!.GetRoom(exit.TargetRoomId);
        // An exit to a room the floor cannot find does nothing and shows no message.
        if (target == null) return;
        if (exit.IsLocked)
        {
            await ExplainNoAction("dungeon.exit_locked");
            return;
        }
        // Living monsters block only the way into unexplored rooms, so retreating to an explored
        // room stays possible.
        if (from.HasMonsters && !from.IsCleared && !target.IsExplored)
        {
            await ExplainNoAction("dungeon.monsters_block");
            return;
        }
        // The current room is set first, so the rejoin, follower push and map emit that follow all
        // see the new room.
        currentFloor.CurrentRoomId = target.Id;
        RejoinWaitersIn(target.Id);
        bool firstVisit = !target.IsExplored;
        if (firstVisit)
        {
            target.IsExplored = true;
            roomsExploredThisFloor++;
            // A room with no monsters counts as cleared on first entry, which unlocks its treasure
            // and event actions.
            if (!target.HasMonsters) target.IsCleared = true;
        }
        // For example, three monster rooms entered in a row give 3, and stepping into a cleared
        // room resets it to 0.
        consecutiveMonsterRooms = target.HasMonsters && !target.IsCleared ? consecutiveMonsterRooms + 1 : 0;
        PushRoomToFollowers(target);
        EmitWebMapForRoom();
        // A trap fires on any visit, not just the first, until it has been triggered.
        if (target.HasTrap && !target.TrapTriggered) await TriggerTrap(target);
        await TryDiscoverSeal(currentPlayer, target);
        // Only a first visit starts a fight by itself. Next(100) < 15 accepts the values 0 to 14,
        // a 15% chance of an ambush.
        if (firstVisit && target.HasMonsters && !target.IsCleared && !await TryFightPlacedTarget(target))
            await FightRoomMonsters(target, isAmbush: dungeonRandom.Next(100) < 15);
    }

    /// <summary>Searches the walls for a hidden way; a sharp-eyed character finds it more easily.</summary>
    private async Task SearchForSecrets(DungeonRoom room)
    {
        var hidden = room.Exits.Where(e => e.Value.IsHidden && !e.Value.IsRevealed).ToList();
        // The chance is 40 plus Wisdom percent. Wisdom 25 gives 65%, and Wisdom 60 or more always
        // succeeds when a hidden exit remains.
        if (hidden.Count > 0 && dungeonRandom.Next(100) < 40 + (int)currentPlayer.Wisdom)
        {
            // Each success reveals only the first unrevealed hidden exit; more need further
            // searches.
            currentFloor!.RevealHiddenExit(room.Id, hidden[0].Key);
            currentPlayer.Statistics.RecordSecretFound();
            gms.WriteLine("  " + Loc.Get("dungeon.secret_found", Loc.Get("dungeon.dir_" + hidden[0].Key.ToString().ToLowerInvariant())), "bright_green");
        }
        else
            gms.WriteLine("  " + Loc.Get("dungeon.secret_none"), "gray");
        await Pacing.Wait(1200);
    }

    /// <summary>The party: who follows, their health, and how each fights (stance).</summary>
    private async Task ManageTeam()
    {
        // The screen is redrawn after each handled input, and any input not recognized below
        // leaves it.
        while (true)
        {
            var party = PresentTeammates();
            gms.ClearScreen();
            WriteBoxHeader(Loc.Get("dungeon.team_header"), "bright_cyan", 77);
            if (party.Count == 0) gms.WriteLine("  " + Loc.Get("dungeon.team_none"), "gray");
            for (int i = 0; i < party.Count; i++)
                WriteSRMenuOption((i + 1).ToString(), Loc.Get("dungeon.team_row", party[i].DisplayName, party[i].Level, party[i].HP, party[i].MaxHP,
                    Loc.Get(TeammateStances.NameKey(TeammateStances.Get(currentPlayer, party[i])))));
            WriteSRMenuOption("A", Loc.Get("dungeon.team_add"));
            WriteSRMenuOption("D", Loc.Get("dungeon.team_dismiss"));
            WriteSRMenuOption("I", Loc.Get("gear.party_packs"));
            WriteSRMenuOption("0", Loc.Get("ui.return"));
            var input = (await gms.GetInput(Loc.Get("dungeon.team_prompt"))).Trim().ToUpperInvariant();
            if (input == "I") await ShowPartyInventoryViewer(party);
            else if (input == "A") await AddAllyToParty();
            else if (input == "D" && party.OfType<NPC>().ToList() is { Count: > 0 } npcs)
            {
                int pick = await gms.GetValidNumber(Loc.Get("dungeon.team_dismiss_prompt", string.Join(", ", npcs.Select((n, i) => $"{i + 1} {n.DisplayName}"))), npcs.Count);
                // A pick below 1 cancels and redraws the team screen.
                if (pick < 1) continue;
                lock (teammates) teammates.Remove(npcs[pick - 1]);
                SyncNPCTeammatesToGameEngine();
            }
            else if (int.TryParse(input, out int n) && n >= 1 && n <= party.Count && TeammateStances.TakesOrders(party[n - 1]))
            {
                // Cycles through three stances: (value + 1) % 3 wraps 2 back to 0.
                var next = (TeammateStance)(((int)TeammateStances.Get(currentPlayer, party[n - 1]) + 1) % 3);
                TeammateStances.Set(currentPlayer, TeammateStances.KeyFor(party[n - 1]), next);
            }
            else return;
        }
    }

    /// <summary>
    /// Brings along one who will come: a recruited companion not yet in the party, a member of
    /// the player's team, or the player's spouse.
    /// </summary>
    private async Task AddAllyToParty()
    {
        // Existing members are matched by display name, so an NPC sharing a member's name is left
        // out.
        var inParty = teammates.Select(t => t.DisplayName).ToHashSet();
        var companions = CompanionSystem.Instance.GetRecruitedCompanions().Where(c => !c.IsActive && c.IsAlive).ToList();
        var allies = NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.IsAlive && !n.IsDead && !inParty.Contains(n.DisplayName)
            && ((!string.IsNullOrEmpty(n.Team) && n.Team == currentPlayer.Team) || n.Name2 == currentPlayer.SpouseName)).ToList();
        // Companions are numbered first, then NPCs. With 2 companions and 3 allies, pick 4 maps to
        // allies[4 - 1 - 2], which is allies[1].
        var names = companions.Select(c => c.Name).Concat(allies.Select(n => n.DisplayName)).ToList();
        if (names.Count == 0)
        {
            await ExplainNoAction("dungeon.team_no_allies");
            return;
        }
        int pick = await gms.GetValidNumber(Loc.Get("dungeon.team_add_prompt", string.Join(", ", names.Select((n, i) => $"{i + 1} {n}"))), names.Count);
        if (pick < 1) return;
        if (pick <= companions.Count) await AddCompanionToParty(companions[pick - 1]);
        else
        {
            // NPCs are added under the lock and synced to the engine; companions go through
            // AddCompanionToParty instead.
            lock (teammates) teammates.Add(allies[pick - 1 - companions.Count]);
            SyncNPCTeammatesToGameEngine();
        }
    }
}
