namespace UsurperRemake.Systems;

/// <summary>
/// The world boss all online players fight together. Its HP lives in the shared database;
/// each bout through the combat engine takes a slice of it, and whatever damage the player
/// deals comes off the shared HP. When it falls, everyone who struck it shares the reward by
/// damage dealt, claimed at their next visit to /boss; a new boss rises the next day.
/// </summary>
public class WorldBossSystem
{
    public static WorldBossSystem Instance { get; } = new();

    public const long BossHP = 20000;
    /// <summary>The HP one bout can take off the boss: a few rounds of fighting.</summary>
    public const long BoutHP = 300;
    /// <summary>Shared out among the fighters by damage dealt.</summary>
    public const long GoldPool = 20000, ExperiencePool = 100000;

    private static SqlSaveBackend? Backend => SaveSystem.Instance.Backend as SqlSaveBackend;

    /// <summary>The current boss; a new one rises when none ever did or the last fell on an earlier day.</summary>
    private static (long Id, string Name, long HP, long MaxHP, string? DefeatedAt)? Current(SqlSaveBackend backend)
    {
        var boss = backend.GetWorldBoss();
        if (boss == null || (boss.Value.HP == 0 && string.CompareOrdinal(boss.Value.DefeatedAt, DateTime.UtcNow.ToString("yyyy-MM-dd")) < 0))
        {
            var names = new[] { Loc.Get("boss.name_wyrm"), Loc.Get("boss.name_titan"), Loc.Get("boss.name_lich") };
            backend.SpawnWorldBoss(names[DateTime.UtcNow.DayOfYear % names.Length], BossHP);
            boss = backend.GetWorldBoss();
        }
        return boss;
    }

    public (bool Active, long HP) Snapshot
    {
        get
        {
            var boss = Backend is { } backend ? Current(backend) : null;
            return (boss?.HP > 0, boss?.HP ?? 0);
        }
    }

    /// <summary>Main Street's line about the boss; null outside online play.</summary>
    public string? TownLine()
    {
        if (Backend is not { } backend || Current(backend) is not { } boss) return null;
        return boss.HP > 0 ? Loc.Get("boss.town_active", boss.Name, boss.HP, boss.MaxHP) : Loc.Get("boss.town_fallen", boss.Name);
    }

    public async Task ShowWorldBossUI(Character player, TerminalEmulator terminal)
    {
        if (Backend is not { } backend || Current(backend) is not { } boss) return;
        string key = OnlineStateManager.Instance.OnlineKey;
        terminal.ClearScreen();
        terminal.WriteLine(Loc.Get("boss.header"), "bright_red");
        terminal.WriteLine("");
        PayShares(player, terminal, backend, key);
        if (boss.HP == 0)
        {
            terminal.WriteLine(Loc.Get("boss.fallen", boss.Name), "yellow");
            await terminal.PressAnyKey();
            return;
        }
        terminal.WriteLine(Loc.Get("boss.status", boss.Name, boss.HP, boss.MaxHP), "bright_red");
        if (!await terminal.AskYesNoAsync(Loc.Get("boss.fight_prompt")))
            return;

        long bout = Math.Min(BoutHP, boss.HP);
        var monster = new Monster
        {
            Name = boss.Name, IsProperName = true, IsBoss = true, Level = 30, HP = bout, MaxHP = bout,
            Strength = 30, Defence = 20, WeapPow = 20, ArmPow = 10, MonsterColor = "bright_red",
        };
        var result = await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { monster });
        long dealt = bout - monster.HP;
        if (dealt > 0)
        {
            var (hp, felled) = backend.DamageWorldBoss(boss.Id, key, dealt);
            terminal.WriteLine(Loc.Get("boss.dealt", dealt, boss.Name, hp), "bright_yellow");
            if (felled)
            {
                terminal.WriteLine(Loc.Get("boss.slain", boss.Name), "bright_green");
                PayShares(player, terminal, backend, key);
            }
        }
        if (result.ShouldReturnToTemple) terminal.WriteLine(Loc.Get("dungeon.awaken_temple"), "yellow");
        await terminal.PressAnyKey();
        if (result.ShouldReturnToTemple) throw new LocationExitException(GameLocation.Temple);
    }

    /// <summary>Pays the player's shares of fallen bosses: gold and experience by the part of the damage dealt.</summary>
    private static void PayShares(Character player, TerminalEmulator terminal, SqlSaveBackend backend, string key)
    {
        foreach (var (name, damage, total) in backend.ClaimWorldBossShares(key))
        {
            long gold = GoldPool * damage / total, exp = ExperiencePool * damage / total;
            player.Gold += gold;
            player.Experience += exp;
            terminal.WriteLine(Loc.Get("boss.reward", name, gold, exp), "bright_green");
        }
    }
}
