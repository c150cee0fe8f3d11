using System.Text.Json;

namespace UsurperRemake.Systems;

/// <summary>Messages between online players: mail, trade packages, chat and the world boss.</summary>
public partial class SqlSaveBackend
{
    private const string MessageSchema = @"
            CREATE TABLE IF NOT EXISTS messages (id INTEGER PRIMARY KEY AUTOINCREMENT, from_name TEXT NOT NULL,
                to_user TEXT NOT NULL COLLATE NOCASE, type TEXT NOT NULL, text TEXT NOT NULL, is_read INTEGER NOT NULL DEFAULT 0,
                created_at TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS trade_packages (id INTEGER PRIMARY KEY AUTOINCREMENT, from_user TEXT NOT NULL COLLATE NOCASE,
                from_name TEXT NOT NULL, to_user TEXT NOT NULL COLLATE NOCASE, item TEXT, gold INTEGER NOT NULL,
                returned INTEGER NOT NULL DEFAULT 0, created_at TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS chat (id INTEGER PRIMARY KEY AUTOINCREMENT, from_user TEXT NOT NULL COLLATE NOCASE,
                from_name TEXT NOT NULL, to_user TEXT COLLATE NOCASE, to_name TEXT, type TEXT NOT NULL, text TEXT NOT NULL,
                created_at TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS chat_seen (username TEXT PRIMARY KEY COLLATE NOCASE, last_id INTEGER NOT NULL);
            CREATE TABLE IF NOT EXISTS world_boss (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, max_hp INTEGER NOT NULL,
                hp INTEGER NOT NULL, created_at TEXT NOT NULL, defeated_at TEXT);
            CREATE TABLE IF NOT EXISTS world_boss_damage (boss_id INTEGER NOT NULL, username TEXT NOT NULL COLLATE NOCASE,
                damage INTEGER NOT NULL, claimed INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (boss_id, username));";

    // ---- Mail ----

    /// <summary>The account a name stands for: an account name, or a character's in-game name; null when neither.</summary>
    public string? ResolveAccount(string name)
        => Query("SELECT username FROM game_saves WHERE username = $p0", name).Select(r => (string?)r[0]).FirstOrDefault()
           ?? ResolvePlayerUsername(name);

    /// <summary>Mail to a player named by account or character name; only English ships, so the English text is kept.</summary>
    public Task SendMessageLocalized(string from, string to, string type, Func<string, string> message)
        => SendMessageToKeyLocalized(from, ResolveAccount(to) ?? to, type, message);

    public Task SendMessageToKeyLocalized(string from, string toKey, string type, Func<string, string> message)
    {
        Execute("INSERT INTO messages (from_name, to_user, type, text, created_at) VALUES ($p0, $p1, $p2, $p3, $p4)",
            from, toKey, type, message("en"), Now());
        return Task.CompletedTask;
    }

    /// <summary>The account's mail, newest first.</summary>
    public List<(long Id, string From, string Text, bool Read, string SentAt)> GetMessages(string key)
    {
        var messages = new List<(long Id, string From, string Text, bool Read, string SentAt)>();
        foreach (var row in Query("SELECT id, from_name, text, is_read, created_at FROM messages WHERE to_user = $p0 ORDER BY id DESC", key))
        {
            long id = Convert.ToInt64(row[0]);
            string from = (string)row[1]!;
            string text = (string)row[2]!;
            bool read = Convert.ToInt64(row[3]) != 0;
            string sentAt = (string)row[4]!;
            messages.Add((id, from, text, read, sentAt));
        }
        return messages;
    }

    public void MarkMessageRead(long id) => Execute("UPDATE messages SET is_read = 1 WHERE id = $p0", id);

    public void DeleteMessage(long id, string key) => Execute("DELETE FROM messages WHERE id = $p0 AND to_user = $p1", id, key);

    // ---- Trade packages ----

    public void SendPackage(string fromKey, string fromName, string toKey, Item? item, long gold)
        => Execute("INSERT INTO trade_packages (from_user, from_name, to_user, item, gold, created_at) VALUES ($p0, $p1, $p2, $p3, $p4, $p5)",
            fromKey, fromName, toKey, item == null ? null : JsonSerializer.Serialize(item, SaveSystem.JsonOptions), gold, Now());

    /// <summary>Packages waiting for the account, oldest first; Returned marks its own ones sent back.</summary>
    public List<(long Id, string From, Item? Item, long Gold, bool Returned)> GetPackages(string key)
    {
        var packages = new List<(long Id, string From, Item? Item, long Gold, bool Returned)>();
        foreach (var row in Query("SELECT id, from_name, item, gold, returned FROM trade_packages WHERE to_user = $p0 ORDER BY id", key))
        {
            long id = Convert.ToInt64(row[0]);
            string from = (string)row[1]!;
            // A package of gold alone carries no item.
            Item? item = null;
            if (row[2] is string json)
            {
                item = JsonSerializer.Deserialize<Item>(json, SaveSystem.JsonOptions);
            }
            long gold = Convert.ToInt64(row[3]);
            bool returned = Convert.ToInt64(row[4]) != 0;
            packages.Add((id, from, item, gold, returned));
        }
        return packages;
    }

    /// <summary>Removes a package addressed to the account; false when it is already gone.</summary>
    public bool TakePackage(long id, string key) => Execute("DELETE FROM trade_packages WHERE id = $p0 AND to_user = $p1", id, key) == 1;

    /// <summary>Sends a declined package back to its sender, who collects it at the next visit.</summary>
    public void ReturnPackage(long id, string key, string name)
        => Execute("UPDATE trade_packages SET to_user = from_user, from_user = $p1, from_name = $p2, returned = 1 " +
                   "WHERE id = $p0 AND to_user = $p1 AND returned = 0", id, key, name);

    // ---- Chat ----

    public void AddChat(string fromKey, string fromName, string? toKey, string? toName, string type, string text)
        => Execute("INSERT INTO chat (from_user, from_name, to_user, to_name, type, text, created_at) VALUES ($p0, $p1, $p2, $p3, $p4, $p5, $p6)",
            fromKey, fromName, toKey, toName, type, text, Now());

    /// <summary>The newest lines after an id the account may see (open lines, and tells to or from it), oldest first.</summary>
    public List<(long Id, ChatMessage Message)> GetChat(string key, long afterId, int limit)
        => Query("SELECT id, from_name, to_name, type, text FROM chat WHERE id > $p1 " +
                 "AND (to_user IS NULL OR to_user = $p0 OR from_user = $p0) ORDER BY id DESC LIMIT $p2", key, afterId, limit)
            .Select(r => ((long)r[0]!, new ChatMessage { From = (string)r[1]!, To = (string?)r[2] ?? "", Type = (string)r[3]!, Text = (string)r[4]! }))
            .Reverse().ToList();

    /// <summary>The last chat line the account was shown; null before its first game online.</summary>
    public long? GetChatSeen(string key) => Query("SELECT last_id FROM chat_seen WHERE username = $p0", key).Select(r => (long?)r[0]).FirstOrDefault();

    public void SetChatSeen(string key, long id)
        => Execute("INSERT INTO chat_seen (username, last_id) VALUES ($p0, $p1) ON CONFLICT(username) DO UPDATE SET last_id = excluded.last_id", key, id);

    public long LastChatId() => Query("SELECT COALESCE(MAX(id), 0) FROM chat").Select(r => (long)r[0]!).First();

    // ---- World boss ----

    /// <summary>The latest world boss; null before the first.</summary>
    public (long Id, string Name, long HP, long MaxHP, string? DefeatedAt)? GetWorldBoss()
    {
        var rows = Query("SELECT id, name, hp, max_hp, defeated_at FROM world_boss ORDER BY id DESC LIMIT 1");
        if (rows.Count == 0)
        {
            return null;
        }
        var row = rows[0];
        long id = Convert.ToInt64(row[0]);
        string name = (string)row[1]!;
        long hp = Convert.ToInt64(row[2]);
        long maxHP = Convert.ToInt64(row[3]);
        string? defeatedAt = (string?)row[4];
        return (id, name, hp, maxHP, defeatedAt);
    }

    /// <summary>A new boss, unless one is alive already (two processes may try at once).</summary>
    public void SpawnWorldBoss(string name, long hp)
        => Execute("INSERT INTO world_boss (name, max_hp, hp, created_at) SELECT $p0, $p1, $p1, $p2 " +
                   "WHERE NOT EXISTS (SELECT 1 FROM world_boss WHERE hp > 0)", name, hp, Now());

    /// <summary>
    /// Takes damage off the boss's shared HP and credits it to the account. Felled is true only
    /// for the blow that brought the HP to 0, whichever process struck it.
    /// </summary>
    public (long HP, bool Felled) DamageWorldBoss(long bossId, string key, long damage)
    {
        var rows = Query("UPDATE world_boss SET hp = MAX(0, hp - $p1), defeated_at = CASE WHEN hp <= $p1 THEN $p2 END " +
                         "WHERE id = $p0 AND hp > 0 RETURNING hp", bossId, damage, Now());
        if (rows.Count == 0) return (0, false);
        Execute("INSERT INTO world_boss_damage (boss_id, username, damage) VALUES ($p0, $p1, $p2) " +
                "ON CONFLICT(boss_id, username) DO UPDATE SET damage = damage + excluded.damage", bossId, key, damage);
        long hp = (long)rows[0][0]!;
        return (hp, hp == 0);
    }

    /// <summary>
    /// The account's unclaimed shares of fallen bosses, each marked claimed as it is returned:
    /// the boss's name, the account's damage and everyone's.
    /// </summary>
    public List<(string Name, long Damage, long Total)> ClaimWorldBossShares(string key)
    {
        var rows = Query("SELECT d.boss_id, b.name, d.damage, (SELECT SUM(t.damage) FROM world_boss_damage t WHERE t.boss_id = d.boss_id) " +
                         "FROM world_boss_damage d JOIN world_boss b ON b.id = d.boss_id WHERE d.username = $p0 AND d.claimed = 0 AND b.hp = 0", key);
        var shares = new List<(string Name, long Damage, long Total)>();
        foreach (var row in rows)
        {
            // Another process of the same account may have claimed it meanwhile.
            if (Execute("UPDATE world_boss_damage SET claimed = 1 WHERE boss_id = $p0 AND username = $p1 AND claimed = 0", row[0], key) != 1)
            {
                continue;
            }
            string name = (string)row[1]!;
            long damage = Convert.ToInt64(row[2]);
            long total = Convert.ToInt64(row[3]);
            shares.Add((name, damage, total));
        }
        return shares;
    }
}
