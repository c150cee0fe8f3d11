namespace UsurperRemake.Systems;

/// <summary>Players asleep at the Inn in online mode, their guards and the attacks on them.</summary>
public partial class SqlSaveBackend
{
    // One row a sleeper (guards as JSON); the attacks on a sleeper in order, read when they wake.
    private const string SleeperSchema = @"
            CREATE TABLE IF NOT EXISTS sleepers (username TEXT PRIMARY KEY COLLATE NOCASE, location TEXT NOT NULL,
                is_dead INTEGER NOT NULL DEFAULT 0, guards TEXT NOT NULL, inn_defense_boost INTEGER NOT NULL, slept_at TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS sleep_attacks (id INTEGER PRIMARY KEY AUTOINCREMENT, username TEXT NOT NULL COLLATE NOCASE,
                entry TEXT NOT NULL, created_at TEXT NOT NULL);";

    /// <summary>Every sleeper, the longest asleep first.</summary>
    public Task<List<SleepingPlayer>> GetSleepingPlayers()
        => Task.FromResult(Query("SELECT username, location, is_dead, guards, inn_defense_boost FROM sleepers ORDER BY slept_at")
            .Select(r => new SleepingPlayer((string)r[0]!, (string)r[1]!, (long)r[2]! != 0, (string)r[3]!, (long)r[4]! != 0)).ToList());

    /// <summary>The player goes to sleep: alive, with these guards, and with no attacks yet to read.</summary>
    public Task RegisterSleeper(string username, string location, string guardsJson, bool innDefenseBoost)
    {
        Execute("DELETE FROM sleep_attacks WHERE username = $p0", username);
        Execute("INSERT OR REPLACE INTO sleepers (username, location, is_dead, guards, inn_defense_boost, slept_at) VALUES ($p0, $p1, 0, $p2, $p3, $p4)",
            username, location, guardsJson, innDefenseBoost ? 1 : 0, Now());
        return Task.CompletedTask;
    }

    /// <summary>
    /// The player wakes: the sleeper's row and its attacks are cleared, and returned (whether
    /// they were killed, the attacks oldest first); null when the player was not asleep.
    /// </summary>
    public Task<(bool WasKilled, List<string> Attacks)?> WakeSleeper(string username)
    {
        var rows = Query("SELECT is_dead FROM sleepers WHERE username = $p0", username);
        var attacks = Query("SELECT entry FROM sleep_attacks WHERE username = $p0 ORDER BY id", username).Select(r => (string)r[0]!).ToList();
        Execute("DELETE FROM sleepers WHERE username = $p0", username);
        Execute("DELETE FROM sleep_attacks WHERE username = $p0", username);
        return Task.FromResult(rows.Count == 0 ? null : ((bool, List<string>)?)((long)rows[0][0]! != 0, attacks));
    }

    public Task UpdateSleeperGuards(string username, string guardsJson)
    {
        Execute("UPDATE sleepers SET guards = $p1 WHERE username = $p0", username, guardsJson);
        return Task.CompletedTask;
    }

    public Task AppendSleepAttackLog(string username, string entryJson)
    {
        Execute("INSERT INTO sleep_attacks (username, entry, created_at) VALUES ($p0, $p1, $p2)", username, entryJson, Now());
        return Task.CompletedTask;
    }

    /// <summary>Takes gold from a player's save, never below none.</summary>
    public Task DeductGoldFromPlayer(string username, long amount)
    {
        Execute("UPDATE game_saves SET data = json_set(data, '$.Player.Gold', MAX(0, json_extract(data, '$.Player.Gold') - $p1)), updated_at = $p2 WHERE username = $p0",
            username, amount, Now());
        return Task.CompletedTask;
    }

    /// <summary>The sleeper was killed: no one can attack them again before they wake.</summary>
    public Task MarkSleepingPlayerDead(string username)
    {
        Execute("UPDATE sleepers SET is_dead = 1 WHERE username = $p0", username);
        return Task.CompletedTask;
    }
}
