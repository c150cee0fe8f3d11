using System.Text.Json;
using UsurperRemake.BBS;
using UsurperRemake.Items;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The Inn's rooms in online mode: renting one to sleep in, and the sleepers' guards, attackers and mail.</summary>
public partial class InnLocation
{
    /// <summary>A room costs this much gold per level of the sleeper.</summary>
    private const int RoomCostPerLevel = 75;
    /// <summary>No more guards than this watch one room.</summary>
    private const int MaxGuards = 3;

    /// <summary>The guards for hire: type (HeadlessCombatResolver's), price and hit points, both before the level multiplier.</summary>
    private static readonly (string Type, int Cost, int Hp)[] HireableGuards =
    {
        ("rookie", 100, 40), ("veteran", 250, 70), ("elite", 500, 100), ("hound", 150, 50), ("troll", 800, 150), ("drake", 1500, 220),
    };

    /// <summary>A guard as the sleeper's row keeps it.</summary>
    private sealed record SleeperGuard(string Type, string? Name, int Hp, int MaxHp);

    /// <summary>An attack as the sleeper's log keeps it (see AttackInnSleepingPlayer): attacker, outcome, gold, item, experience.</summary>
    private sealed record SleepAttack(string Msg, string O, long G, string? I, long X);

    /// <summary>
    /// A room for the night, online: Level x 75 gold, and guards if wanted. The player sleeps at
    /// the Inn, where others may come for them while they are away, and play ends.
    /// </summary>
    private async Task RentRoomAndLogOut()
    {
        if (SaveSystem.Instance.Backend is not SqlSaveBackend backend) return;
        long cost = (long)currentPlayer.Level * RoomCostPerLevel;
        if (currentPlayer.Gold < cost)
        {
            terminal.WriteLine(Loc.Get("inn.room_no_gold", cost), "red");
            await Pacing.Wait(1000);
            return;
        }
        if (!await terminal.AskYesNoAsync(Loc.Get("inn.room_confirm", cost))) return;
        currentPlayer.Gold -= cost;
        var guards = await HireGuards();
        // A room at the Inn has a locked door: one who reaches the sleeper finds them harder to kill.
        await backend.RegisterSleeper(DoorMode.OnlineUsername, "inn", AttackedGuardsJson(guards), innDefenseBoost: true);
        terminal.WriteLine(Loc.Get("inn.sleep_room_shown"), "white");
        terminal.WriteLine(guards.Count == 0 ? Loc.Get("inn.room_sleep_alone") : Loc.Get("inn.room_sleep_guarded", guards.Count), "gray");
        await GameEngine.Instance.SaveCurrentGame();
        await terminal.PressAnyKey();
        throw new LocationExitException(GameLocation.NoWhere);
    }

    /// <summary>Guards hired one at a time until the player stops or the room is full; each costs more than the last.</summary>
    private async Task<List<(string Type, string? StoredName, int Hp, int MaxHp)>> HireGuards()
    {
        var guards = new List<(string Type, string? StoredName, int Hp, int MaxHp)>();
        float levelMultiplier = 1f + currentPlayer.Level / 10f;
        while (guards.Count < MaxGuards)
        {
            terminal.WriteLine("");
            terminal.WriteLine(Loc.Get("inn.room_guards_title", guards.Count, MaxGuards, currentPlayer.Gold), "cyan");
            for (int i = 0; i < HireableGuards.Length; i++)
            {
                var (type, baseCost, hp) = HireableGuards[i];
                WriteSRMenuOption((i + 1).ToString(), Loc.Get("inn.room_guard_offer", GuardName(type, null), (int)(hp * levelMultiplier),
                    GetGuardCost(baseCost, levelMultiplier, guards.Count)));
            }
            if (!int.TryParse(await terminal.GetInput(Loc.Get("inn.room_guard_prompt")), out int n) || n < 1 || n > HireableGuards.Length) break;
            var hire = HireableGuards[n - 1];
            int price = GetGuardCost(hire.Cost, levelMultiplier, guards.Count);
            if (currentPlayer.Gold < price)
            {
                terminal.WriteLine(Loc.Get("inn.room_guard_no_gold", price), "red");
                continue;
            }
            currentPlayer.Gold -= price;
            int maxHp = (int)(hire.Hp * levelMultiplier);
            guards.Add((hire.Type, null, maxHp, maxHp));
            terminal.WriteLine(Loc.Get("inn.room_guard_hired", GuardName(hire.Type, null), price), "green");
        }
        return guards;
    }

    /// <summary>
    /// Back from a night at the Inn (called as play starts online): the sleeper's row is cleared
    /// and the player reads what came for them while they slept. One killed in their sleep wakes
    /// at the Temple.
    /// </summary>
    public static async Task WakeFromRoom(TerminalEmulator terminal, Player player)
    {
        if (SaveSystem.Instance.Backend is not SqlSaveBackend backend || await backend.WakeSleeper(DoorMode.OnlineUsername) is not { } night) return;
        terminal.WriteLine(Loc.Get("inn.wake_title"), "bright_yellow");
        if (night.Attacks.Count == 0) terminal.WriteLine(Loc.Get("inn.wake_quiet"), "green");
        foreach (var json in night.Attacks)
        {
            var attack = JsonSerializer.Deserialize<SleepAttack>(json)!;
            if (attack.O != "attacker_won")
            {
                terminal.WriteLine(Loc.Get("inn.wake_guards_repelled", attack.Msg), "yellow");
                continue;
            }
            terminal.WriteLine(Loc.Get("inn.wake_attacked", attack.Msg, attack.G, attack.X), "red");
            if (attack.I != null) terminal.WriteLine(Loc.Get("inn.wake_item_taken", ItemNames.DisplayIn(GameConfig.Language, attack.I)), "red");
        }
        if (night.WasKilled)
        {
            player.HP = 0;
            player.Location = (int)GameLocation.Temple;
        }
        await terminal.PressAnyKey();
    }

    /// <summary>
    /// Murder in the night: the sleeping townsperson wakes and fights. Slain, their purse is taken
    /// and the murder weighs and is known as any murder in town, though no one saw it done and no
    /// guard comes. A beaten attacker wakes at the Temple.
    /// </summary>
    private async Task AttackInnSleepingNPC(string npcName)
    {
        var npc = NPCSpawnSystem.Instance.GetNPCByName(npcName);
        if (npc == null || npc.IsDead)
        {
            terminal.WriteLine(Loc.Get("inn.atk_no_such_sleeper"), "red");
            await Pacing.Wait(1000);
            return;
        }
        terminal.ClearScreen();
        terminal.WriteLine(Loc.Get("inn.atk_sneak_toward", npc.Name2), "bright_red");
        await Pacing.Wait(1500);
        RelationshipSystem.UpdateRelationship(npc, currentPlayer, -1, 100, true);
        var result = await new CombatEngine(terminal).PlayerVsPlayer(currentPlayer, npc);
        if (result.ShouldReturnToTemple)
        {
            await NavigateToLocation(GameLocation.Temple);
            return;
        }
        if (result.Outcome != CombatOutcome.Victory)
        {
            terminal.WriteLine(Loc.Get("inn.atk_player_fought_off", npc.Name2), "cyan");
            await terminal.PressAnyKey();
            return;
        }
        RecordMurder(npc);
        // A murder, and one done unseen.
        GodDeedSystem.Record(currentPlayer, GodAct.Murder, terminal);
        GodDeedSystem.Record(currentPlayer, GodAct.StealthKill, terminal);
        terminal.WriteLine(Loc.Get("inn.atk_leave_body", npc.Name2), "dark_red");
        await terminal.PressAnyKey();
    }

    /// <summary>A numbered row of the sleepers' list, wrapped under its text.</summary>
    private static IEnumerable<string> SleeperRows(int number, string label)
    {
        var prefix = $"  {number}. ";
        return UsurperRemake.UI.UIHelper.WrapAfterPrefix(prefix, label, 79)
            .Select((line, i) => (i == 0 ? prefix : new string(' ', prefix.Length)) + line);
    }

    /// <summary>A sleeper's guards from their row; unreadable JSON is no guards.</summary>
    private static List<(string Type, string? StoredName, int Hp, int MaxHp)> ParseAttackGuards(string guardsJson)
    {
        try
        {
            return (JsonSerializer.Deserialize<List<SleeperGuard>>(guardsJson) ?? new())
                .Select(g => (g.Type, g.Name, g.Hp, g.MaxHp)).ToList();
        }
        catch (JsonException) { return new(); }
    }

    /// <summary>A guard's name: the name of its type, or the stored name (else "guard") for a type without one.</summary>
    private static string GuardName(string type, string? storedName)
    {
        var key = "inn.guard_" + type;
        return GuardNameKeys.Contains(key) ? Loc.Get(key) : storedName ?? Loc.Get("inn.guard_default");
    }

    /// <summary>The guards as the sleeper's row keeps them.</summary>
    private static string AttackedGuardsJson(List<(string Type, string? StoredName, int Hp, int MaxHp)> guards)
        => JsonSerializer.Serialize(guards.Select(g => new SleeperGuard(g.Type, g.StoredName, g.Hp, g.MaxHp)));

    /// <summary>The mail to one killed in their sleep, in their language.</summary>
    private static string SleepMurderMail(string lang, string murderer, long gold, string? item, string? family)
        => Loc.GetIn(lang, "inn.mail_sleep_murder", murderer, gold.ToString("N0"))
            + (item == null ? "" : " " + Loc.GetIn(lang, "inn.mail_sleep_murder_item", ItemNames.DisplayIn(lang, item, family)));
}
