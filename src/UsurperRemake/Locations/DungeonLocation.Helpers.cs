using UsurperRemake.Data;
using UsurperRemake.Server;
using UsurperRemake.Systems;
using UsurperRemake.UI;

namespace UsurperRemake.Locations;

/// <summary>
/// The dungeon's shared helpers: the party's share of rewards and news, traps, the theme's
/// look, the map's layout and glyphs, the journal's sections and the small encounters' parts.
/// </summary>
public partial class DungeonLocation
{
    /// <summary>Recurring duelists by player, kept with the save.</summary>
    private static readonly Dictionary<string, RecurringDuelist> _playerDuelists = new();
    private const int MaxPlayerDuelists = 500;

    /// <summary>A world loaded or begun anew has no rivals until its save brings them.</summary>
    internal static void ForgetDuelists() => _playerDuelists.Clear();

    private static readonly string[] ThemeNameKeys =
    {
        "dungeon.theme_catacombs", "dungeon.theme_sewers", "dungeon.theme_caverns", "dungeon.theme_ruins",
        "dungeon.theme_demon_lair", "dungeon.theme_frozen", "dungeon.theme_volcanic", "dungeon.theme_abyss",
    };
    private static readonly string[] ThemeFlavorKeys =
    {
        "dungeon.flavor_catacombs", "dungeon.flavor_sewers", "dungeon.flavor_caverns", "dungeon.flavor_ruins",
        "dungeon.flavor_demon_lair", "dungeon.flavor_frozen", "dungeon.flavor_volcanic", "dungeon.flavor_abyss",
    };
    private static readonly string[] ThemeColors = { "gray", "green", "yellow", "bright_yellow", "red", "bright_cyan", "bright_red", "magenta" };

    private static string GetThemeShortName(DungeonTheme theme) => Loc.Get(ThemeNameKeys[(int)theme]);
    private static string GetThemeShortNameIn(DungeonTheme theme, string lang) => Loc.GetIn(lang, ThemeNameKeys[(int)theme]);
    private static string GetThemeColor(DungeonTheme theme) => ThemeColors[(int)theme];
    private static string GetFloorFlavorText(DungeonTheme theme) => Loc.Get(ThemeFlavorKeys[(int)theme]);

    /// <summary>Text in a colour, as escape codes; plain for screen readers.</summary>
    private static string ColorText(string text, string? color)
        => color == null || GameConfig.ScreenReaderMode ? text : TerminalEmulator.AnsiFor(color) + text + UsurperRemake.Utils.AnsiColors.Reset;

    // ---- The party: grouped players hear the news and share the spoils ----

    private List<Character> GroupedPlayers() => PresentTeammates().Where(t => t.IsGroupedPlayer && t.IsAlive).ToList();

    /// <summary>Tells every grouped player, each in their own language.</summary>
    private void BroadcastDungeonEvent(Func<string, string> message)
    {
        foreach (var member in GroupedPlayers())
        {
            var session = GroupSystem.GetSession(member.GroupPlayerUsername ?? "");
            session?.EnqueueMessage(message(session.Context?.Language ?? "en"));
        }
    }

    private void BroadcastDungeonEvent(string message) => BroadcastDungeonEvent(_ => message);

    /// <summary>
    /// Splits a reward among the party: the player and every teammate present take an equal
    /// share of gold and experience (companions through the companion system). Returns the
    /// player's share.
    /// </summary>
    private (long Exp, long Gold) AwardDungeonReward(long exp, long gold, string sourceKey, bool isBoss = false)
    {
        var player = GetCurrentPlayer();
        var party = PresentTeammates().Where(t => t.IsAlive && !t.IsEcho).ToList();
        long expShare = exp / (1 + party.Count), goldShare = gold / (1 + party.Count);
        player.Experience += expShare;
        player.Gold += goldShare;
        foreach (var member in party)
        {
            if (member.IsCompanion) CompanionSystem.Instance.AwardSpecificCompanionXP(member.DisplayName, expShare, gms);
            else { member.Experience += expShare; member.Gold += goldShare; }
        }
        string color = isBoss ? "\u001b[1;33m" : "\u001b[33m";
        BroadcastDungeonEvent(lang => $"{color}  {Loc.GetIn(lang, "dungeon.bc_reward_share", Loc.GetIn(lang, sourceKey), goldShare, expShare)}\u001b[0m");
        return (expShare, goldShare);
    }

    /// <summary>What the player found alone is matched for each grouped player, experience scaled by level.</summary>
    private void ShareEventRewardsWithGroup(Character player, long gold, long exp, string sourceKey)
    {
        var grouped = GroupedPlayers();
        if (grouped.Count == 0) return;
        int highestLevel = Math.Max(player.Level, grouped.Max(t => t.Level));
        foreach (var member in grouped)
        {
            long xp = (long)(exp * GroupSystem.GetGroupXPMultiplier(member.Level, highestLevel));
            member.Gold += gold;
            member.Experience += xp;
            var session = GroupSystem.GetSession(member.GroupPlayerUsername ?? "");
            string lang = session?.Context?.Language ?? "en";
            session?.EnqueueMessage($"\u001b[33m  {Loc.GetIn(lang, "dungeon.bc_reward_share", Loc.GetIn(lang, sourceKey), gold, xp)}\u001b[0m");
        }
    }

    /// <summary>Grouped players who fell in a fight leave the party.</summary>
    private void DropFallenGroupedPlayers()
    {
        lock (teammates) teammates.RemoveAll(t => t != null && t.IsGroupedPlayer && !t.IsAlive);
    }

    /// <summary>Townspeople who were in the stored party but are no longer in it are free again.</summary>
    private void DropMarksOfLeavers()
    {
        var stillHere = teammates.OfType<NPC>().Select(n => n.ID).ToHashSet();
        foreach (var id in GameEngine.Instance.DungeonPartyNPCIds.Where(id => !stillHere.Contains(id)))
            foreach (var npc in NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.ID == id)) npc.IsInConversation = false;
    }

    private void EndAllWaits()
    {
        foreach (var t in teammates.Where(t => t != null)) t.IsWaiting = false;
    }

    /// <summary>Teammates left waiting in this room fall in again.</summary>
    private void RejoinWaitersIn(string roomId)
    {
        foreach (var t in WaitingTeammates().Where(t => t.CurrentLocation == roomId)) t.IsWaiting = false;
    }

    private void PushRoomToFollowers(DungeonRoom room)
        => BroadcastDungeonEvent(lang => $"\u001b[36m  {Loc.GetIn(lang, "dungeon.bc_room", room.Name)}\u001b[0m");

    /// <summary>A save key that is the viewer's own is never loaded as an echo.</summary>
    private static bool SelfEchoGuard(string key, string viewerKey)
        => !string.IsNullOrEmpty(viewerKey) && key.Equals(viewerKey, StringComparison.OrdinalIgnoreCase);

    /// <summary>The web client's buttons for an encounter's choices.</summary>
    private static void EmitChoices(string id, string title, params (string Key, string Label, string Kind)[] choices)
        => WebClientMenu.Emit("dungeon_" + id, () => new[]
        {
            new WebMenuGroup { Label = title, Items = choices.Select(c => (c.Key, c.Label, true)).ToList() },
        });

    // ---- Traps ----

    /// <summary>The chance, in percent, of leaping clear of a trap: the base chance and half the agility, at most 90.</summary>
    private static int GetTrapEvasionChance(Character player, int baseChance = 50) => Math.Min(90, baseChance + (int)player.Agility / 2);

    private bool TryEvadeTrap(Character player, int baseChance = 50) => dungeonRandom.Next(100) < GetTrapEvasionChance(player, baseChance);

    /// <summary>A stat check that halves a trap's harm: the stat in percent, at most half the time.</summary>
    private bool TrapMitigationCheck(Character player, long stat, string statKey)
    {
        if (dungeonRandom.Next(100) >= Math.Min(50, stat)) return false;
        gms.WriteLine(Loc.Get("dungeon.trap_mitigated", Loc.Get(statKey)), "cyan");
        return true;
    }

    /// <summary>
    /// A careful look at a chest before opening it: a trap is found and disarmed, a mimic shows
    /// itself, and a plain chest is known safe. A dexterous hand finds more.
    /// </summary>
    private int SearchChestForTraps(Character player, int chestRoll)
    {
        bool found = dungeonRandom.Next(100) < 40 + (int)player.Dexterity;
        if (chestRoll < 7 || !found)
        {
            gms.WriteLine(Loc.Get("dungeon.chest_search_nothing"), "gray");
            return chestRoll;
        }
        if (chestRoll == 9)
        {
            gms.WriteLine(Loc.Get("dungeon.chest_search_mimic"), "bright_red");
            return chestRoll;
        }
        gms.WriteLine(Loc.Get("dungeon.chest_search_disarmed"), "bright_green");
        return 0;
    }

    // ---- Fights: divine wrath, materials, artifacts ----

    /// <summary>A god the player angered strikes through their foes: 10% more damage for each level of wrath.</summary>
    private async Task<(bool Punished, int DamagePercent, string God)> CheckDivinePunishment(Character player)
    {
        if (player.DivineWrathLevel <= 0 || string.IsNullOrEmpty(player.AngeredGodName)) return (false, 0, "");
        int percent = player.DivineWrathLevel * 10;
        gms.WriteLine(Loc.Get("dungeon.divine_wrath", player.AngeredGodName, percent), "bright_red");
        await Pacing.Wait(1000);
        return (true, percent, player.AngeredGodName);
    }

    /// <summary>A crafting material of the floor: always from a boss, half the time from a mini-boss, else one fight in ten.</summary>
    private async Task CheckForMaterialDrop(Character player, bool isBoss, bool isMiniBoss)
    {
        var materials = GameConfig.GetMaterialsForFloor(currentDungeonLevel);
        int chance = isBoss ? 100 : isMiniBoss ? 50 : 10;
        if (materials.Count == 0 || dungeonRandom.Next(100) >= chance) return;
        var material = materials[dungeonRandom.Next(materials.Count)];
        player.AddMaterial(material.Id);
        gms.WriteLine(Loc.Get("dungeon.material_found", material.LocName), material.Color);
        await Pacing.Wait(800);
    }

    /// <summary>
    /// The floor boss of an old god's floor guards the god's artifact once the god no longer
    /// holds it: defeated, saved or allied; the 90th floor's boss guards the Sunforged Blade.
    /// </summary>
    private async Task CheckArtifactDrop(Character player, int floor)
    {
        // The Sunforged Blade that saves Aurelion lies with the floor boss of the 90th floor once his quest is taken.
        if (floor == 90 && StoryProgressionSystem.Instance.HasStoryFlag("aurelion_save_quest") && ArtifactSystem.Instance.Collect(ArtifactType.SunforgedBlade))
        {
            gms.WriteLine(Loc.Get("dungeon.artifact_found", new Artifact(ArtifactType.SunforgedBlade).LocName()), "bright_magenta");
            return;
        }
        var god = OldGodsData.GetAllOldGods().FirstOrDefault(g => g.DungeonFloor == floor);
        if (god == null || ArtifactSystem.Instance.HasArtifact(god.ArtifactDropped)) return;
        if (!StoryProgressionSystem.Instance.OldGodStates.TryGetValue(god.Type, out var state)
            || state.Status is not (GodStatus.Defeated or GodStatus.Saved or GodStatus.Allied)) return;
        ArtifactSystem.Instance.Collect(god.ArtifactDropped);
        gms.WriteLine(Loc.Get("dungeon.artifact_found", new Artifact(god.ArtifactDropped).LocName()), "bright_magenta");
        await Pacing.Wait(1500);
    }

    /// <summary>Now and then a companion points out a way the party has not tried.</summary>
    private async Task TryCompanionNavigationComment(DungeonRoom room)
    {
        var companion = PresentTeammates().FirstOrDefault(t => t.IsCompanion && t.IsAlive);
        var untried = currentFloor!.GetVisibleExits().Where(e => currentFloor.GetRoom(e.Value.TargetRoomId)?.IsExplored == false).ToList();
        if (companion == null || untried.Count == 0 || dungeonRandom.Next(100) >= 30) return;
        var way = untried[dungeonRandom.Next(untried.Count)].Key;
        gms.WriteLine(Loc.Get("dungeon.companion_nav", companion.DisplayName, Loc.Get("dungeon.dir_" + way.ToString().ToLowerInvariant())), "cyan");
        await Pacing.Wait(800);
    }

    // ---- Descending and resting ----

    /// <summary>A mind near breaking is warned before going deeper; true goes on.</summary>
    private async Task<bool> ConfirmMentalDescent(Character? player, bool viaPortal = false)
    {
        if (player == null || player.Mental >= 25) return true;
        gms.WriteLine(Loc.Get(viaPortal ? "dungeon.mental_portal_warning" : "dungeon.mental_descent_warning", player.Mental), "bright_magenta");
        return await gms.AskYesNoAsync(Loc.Get("dungeon.mental_descent_confirm"));
    }

    private void ApplyRestMentalRecovery(int amount)
    {
        int before = currentPlayer.Mental;
        MentalUi.ReportGain(gms, currentPlayer, before, MentalSystem.Change(currentPlayer, amount));
    }

    private async Task ShowStoryMoment(TerminalEmulator term, string title, string[] lines, string color)
    {
        term.WriteLine("");
        WriteBoxHeader(title, color, 60);
        foreach (var line in lines) UIHelper.WriteWrapped(term, line, "  ", 77);
        term.WriteLine("");
        await term.PressAnyKey();
    }

    /// <summary>
    /// A companion's personal quest ends in the depths: with the companion in the party, ten
    /// floors below the level at which they join, the matter is settled. The floors whose
    /// guidance speaks of a hard choice (25 and 65) put it to the player while it is open.
    /// </summary>
    private async Task CheckQuestDependentFloorEvents(Character player, TerminalEmulator term)
    {
        string? paradox = currentDungeonLevel switch { 25 => "possessed_child", 65 => "velouras_cure", _ => null };
        if (paradox != null && MoralParadoxSystem.Instance.IsParadoxAvailable(paradox, player))
            await MoralParadoxSystem.Instance.PresentParadox(paradox, player, term);
        foreach (var c in CompanionSystem.Instance.GetRecruitedCompanions()
                     .Where(c => c.IsActive && c.PersonalQuestStarted && !c.PersonalQuestCompleted && c.RecruitLevel + 10 == currentDungeonLevel).ToList())
        {
            c.PersonalQuestCompleted = true;
            CompanionSystem.Instance.ModifyLoyalty(c.Id, 25, c.LocQuestName);
            await ShowStoryMoment(term, c.LocQuestName, new[] { Loc.Get("dungeon.companion_quest_done", c.Name) }, "bright_green");
        }
    }

    private Task DisplayScriptedStrangerEncounterInDungeon(StrangerEncounter encounter, Character player, TerminalEmulator term)
        => DisplayScriptedStrangerEncounter(encounter);

    // ---- The map ----

    /// <summary>Grid positions of the rooms, walked from the entrance: north is up, west is left.</summary>
    private Dictionary<string, (int x, int y)> BuildRoomPositionMap()
    {
        var positions = new Dictionary<string, (int x, int y)>();
        if (currentFloor == null || currentFloor.Rooms.Count == 0) return positions;
        string start = string.IsNullOrEmpty(currentFloor.EntranceRoomId) ? currentFloor.Rooms[0].Id : currentFloor.EntranceRoomId;
        positions[start] = (0, 0);
        var queue = new Queue<string>(new[] { start });
        var taken = new HashSet<(int, int)> { (0, 0) };
        while (queue.Count > 0)
        {
            var id = queue.Dequeue();
            var (x, y) = positions[id];
            foreach (var (direction, exit) in currentFloor.GetRoom(id)?.Exits ?? new())
            {
                var next = direction switch
                {
                    Direction.North => (x, y - 1), Direction.South => (x, y + 1), Direction.East => (x + 1, y), _ => (x - 1, y),
                };
                if (!positions.ContainsKey(exit.TargetRoomId) && taken.Add(next))
                {
                    positions[exit.TargetRoomId] = next;
                    queue.Enqueue(exit.TargetRoomId);
                }
            }
        }
        return positions;
    }

    private static readonly (char Glyph, string Color, string Key)[] MapLegend =
    {
        ('@', "bright_white", "dungeon.map_legend_you"), ('?', "darkgray", "dungeon.map_legend_unknown"),
        ('B', "bright_red", "dungeon.map_legend_boss"), ('>', "bright_cyan", "dungeon.map_legend_stairs"),
        ('M', "red", "dungeon.map_legend_monsters"), ('$', "bright_yellow", "dungeon.map_legend_treasure"),
        ('!', "bright_magenta", "dungeon.map_legend_event"), ('.', "green", "dungeon.map_legend_cleared"),
        ('#', "white", "dungeon.map_legend_room"),
    };

    private int MapLegendIndex(DungeonRoom room)
    {
        if (room.Id == currentFloor?.CurrentRoomId) return 0;
        if (!room.IsExplored) return 1;
        if (room.IsBossRoom && !room.IsCleared) return 2;
        if (room.HasStairsDown) return 3;
        if (room.HasMonsters && !room.IsCleared) return 4;
        if (room.HasTreasure && !room.TreasureLooted) return 5;
        if (room.HasEvent && !room.EventCompleted) return 6;
        return room.IsCleared ? 7 : 8;
    }

    private char GetRoomMapChar(DungeonRoom room) => MapLegend[MapLegendIndex(room)].Glyph;
    private string GetRoomMapColor(DungeonRoom room) => MapLegend[MapLegendIndex(room)].Color;

    /// <summary>One legend line beside the map, padded out to its column; rows past the legend stay empty.</summary>
    private void RenderLegendEntry(int index, int column)
    {
        terminal.Write("   ");
        if (index == 0) terminal.Write(Loc.Get("dungeon.map_legend_title"), "white");
        if (index < 1 || index > MapLegend.Length) return;
        var (glyph, color, key) = MapLegend[index - 1];
        terminal.Write(glyph.ToString(), color);
        terminal.Write(" " + Loc.Get(key), "gray");
    }

    /// <summary>The map in words: where the player stands, the ways out and where each leads.</summary>
    private async Task ShowDungeonNavigator()
    {
        var room = currentFloor!.GetCurrentRoom();
        terminal.WriteLine(Loc.Get("dungeon.nav_header", currentDungeonLevel, GetThemeShortName(currentFloor.Theme),
            currentFloor.Rooms.Count(r => r.IsExplored), currentFloor.Rooms.Count));
        terminal.WriteLine(Loc.Get("dungeon.nav_here", room?.Name ?? Loc.Get("dungeon.unknown")));
        foreach (var (direction, exit) in currentFloor.GetVisibleExits())
        {
            var target = currentFloor.GetRoom(exit.TargetRoomId);
            string what = target == null || !target.IsExplored ? Loc.Get("dungeon.map_legend_unknown") : $"{target.Name} ({Loc.Get(MapLegend[MapLegendIndex(target)].Key)})";
            terminal.WriteLine(Loc.Get("dungeon.nav_exit", Loc.Get("dungeon.dir_" + direction.ToString().ToLowerInvariant()), what));
        }
        if (TryFindNearestFightDirection(out var step, out int distance))
            terminal.WriteLine(Loc.Get("dungeon.nav_nearest_fight", Loc.Get("dungeon.dir_" + step.ToString().ToLowerInvariant()), distance));
        await terminal.PressAnyKey();
    }

    /// <summary>The floor map drawn small under the room (the automatic map).</summary>
    private void ShowMapGrid()
    {
        var positions = BuildRoomPositionMap();
        if (positions.Count == 0 || GameConfig.ScreenReaderMode) return;
        var byPosition = positions.ToDictionary(p => p.Value, p => currentFloor!.GetRoom(p.Key));
        for (int y = positions.Values.Min(p => p.y); y <= positions.Values.Max(p => p.y); y++)
        {
            terminal.Write("  ");
            for (int x = positions.Values.Min(p => p.x); x <= positions.Values.Max(p => p.x); x++)
            {
                if (byPosition.TryGetValue((x, y), out var room) && room != null) terminal.Write(GetRoomMapChar(room) + " ", GetRoomMapColor(room));
                else terminal.Write("  ");
            }
            terminal.WriteLine("");
        }
    }

    // ---- The story journal's sections ----

    private void ShowOldGodStatus(StoryProgressionSystem story)
    {
        WriteSectionHeader(Loc.Get("dungeon.section_old_gods"), "bright_red");
        int deepest = currentPlayer.Statistics.DeepestDungeonLevel;
        foreach (var god in OldGodsData.GetAllOldGods())
        {
            var status = story.OldGodStates.TryGetValue(god.Type, out var s) ? s.Status : GodStatus.Unknown;
            string key = status switch
            {
                GodStatus.Defeated => "dungeon.god_defeated",
                GodStatus.Saved => "dungeon.god_saved",
                GodStatus.Allied => "dungeon.god_allied",
                GodStatus.Consumed => "dungeon.god_consumed",
                GodStatus.Awakened => "dungeon.god_awakened",
                _ => deepest >= god.DungeonFloor ? "dungeon.god_waiting" : "dungeon.god_unknown",
            };
            gms.WriteLine("  " + Loc.Get(key, god.Type, god.DungeonFloor), "white");
        }
    }

    private void ShowTownStoriesProgress()
    {
        WriteSectionHeader(Loc.Get("dungeon.section_town_stories"), "bright_cyan");
        foreach (var (name, story) in TownNPCStorySystem.MemorableNPCs)
            gms.WriteLine("  " + Loc.Get("dungeon.town_story_row", name, currentPlayer.TownStoryProgress.GetValueOrDefault(name), story.Stages), "white");
    }

    private void ShowCompanionStatus()
    {
        WriteSectionHeader(Loc.Get("dungeon.section_companions"), "bright_green");
        var companions = CompanionSystem.Instance.GetRecruitedCompanions();
        if (companions.Count == 0) gms.WriteLine("  " + Loc.Get("dungeon.no_companions"), "gray");
        foreach (var c in companions)
            gms.WriteLine("  " + Loc.Get(c.PersonalQuestCompleted ? "dungeon.companion_row_done" : c.PersonalQuestStarted ? "dungeon.companion_row_quest" : "dungeon.companion_row",
                c.Name, c.Level, c.LoyaltyLevel, c.LocQuestName), "white");
    }

    // ---- Monsters of the small encounters ----

    /// <summary>The dead the ancient scroll raises: an undead of the floor's depth.</summary>
    private Monster CreateUndeadMonster() => Monster.CreateMonster(
        currentDungeonLevel, "Risen Dead", currentDungeonLevel * 10, currentDungeonLevel * 3, currentDungeonLevel,
        Loc.Get("dungeon.cry.join_me"), true, true, Loc.Get("dungeon.gear.rusty_blade"), Loc.Get("dungeon.gear.tattered_armor"),
        false, false, currentDungeonLevel * 5, currentDungeonLevel * 20, currentDungeonLevel);

    /// <summary>The wandering merchant, when the player turns on them: tough, and carrying their takings.</summary>
    private Monster CreateMerchantMonster() => Monster.CreateMonster(
        currentDungeonLevel + 3, "Merchant", currentDungeonLevel * 15, currentDungeonLevel * 4, currentDungeonLevel * 2,
        Loc.Get("dungeon.cry.thief"), false, false, Loc.Get("dungeon.gear.merchant_staff"), Loc.Get("dungeon.gear.merchant_coat"),
        false, true, currentDungeonLevel * 100, currentDungeonLevel * 25, currentDungeonLevel * 2);
}
