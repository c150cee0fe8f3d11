namespace UsurperRemake.Systems;

/// <summary>
/// Chat between online players: every line goes into the shared database, and each player's
/// process shows the lines newer than the last it showed at the player's next prompt.
/// </summary>
public class OnlineChatSystem
{
    public static OnlineChatSystem Instance { get; } = new();

    /// <summary>Running only in online mode, once started.</summary>
    public static bool IsActive { get; private set; }

    /// <summary>At most this many lines are shown at once, the newest; also the length of /history.</summary>
    private const int MaxLines = 20;

    private SqlSaveBackend? database;
    private long lastShown;

    private static string Key => OnlineStateManager.Instance.OnlineKey;

    /// <summary>
    /// Starts chat for this process's player. The lines said since the player's last game are
    /// still to come; a player new to online play starts with none.
    /// </summary>
    public void Start(SqlSaveBackend database)
    {
        this.database = database;
        lastShown = database.GetChatSeen(Key) ?? database.LastChatId();
        database.SetChatSeen(Key, lastShown);
        IsActive = true;
    }

    public void Stop() => IsActive = false;

    /// <summary>Handles the chat commands (/say, /shout, /gossip, /emote, /tell, /who, /history); false for any other input.</summary>
    public async Task<bool> TryProcessCommand(string input, TerminalEmulator terminal)
    {
        if (database == null) return false;
        var parts = input.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string command = parts[0].TrimStart('/').ToLowerInvariant();
        string text = parts.Length > 1 ? parts[1].Trim() : "";
        string me = GameEngine.Instance.CurrentPlayer?.DisplayName ?? Key;
        switch (command)
        {
            case "say":
            case "shout":
            case "gossip":
            case "emote":
                if (text.Length == 0) await Notice(terminal, Loc.Get("chat.say_what"));
                else database.AddChat(Key, me, null, null, command, text);
                return true;
            case "tell":
                var words = text.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2) { await Notice(terminal, Loc.Get("chat.tell_usage")); return true; }
                var target = (await OnlineStateManager.Instance.GetOnlinePlayers()).FirstOrDefault(p =>
                    p.Username.Equals(words[0], StringComparison.OrdinalIgnoreCase) || p.DisplayName.Equals(words[0], StringComparison.OrdinalIgnoreCase));
                if (target == null) await Notice(terminal, Loc.Get("chat.not_online", words[0]));
                else database.AddChat(Key, me, target.Username, target.DisplayName, "tell", words[1].Trim());
                return true;
            case "who":
            case "online":
                terminal.WriteLine(Loc.Get("chat.who_header"), "bright_white");
                foreach (var p in await OnlineStateManager.Instance.GetOnlinePlayers())
                    terminal.WriteLine(Loc.Get("chat.who_line", p.DisplayName, p.Location), "cyan");
                return true;
            case "history":
                terminal.WriteLine(Loc.Get("chat.history_header"), "bright_white");
                foreach (var (_, line) in database.GetChat(Key, 0, MaxLines))
                    Show(terminal, line);
                return true;
            default:
                return false;
        }
    }

    /// <summary>Shows the lines said since the last shown, the player's own too (they echo what was said).</summary>
    public void DisplayPendingMessages(TerminalEmulator terminal)
    {
        if (database == null) return;
        var lines = database.GetChat(Key, lastShown, MaxLines);
        if (lines.Count == 0) return;
        foreach (var (_, line) in lines)
            Show(terminal, line);
        lastShown = lines[^1].Id;
        database.SetChatSeen(Key, lastShown);
    }

    /// <summary>A short notice, held a moment since the location is drawn again right after.</summary>
    private static async Task Notice(TerminalEmulator terminal, string text)
    {
        terminal.WriteLine(text, "gray");
        await Pacing.Wait(1500);
    }

    private static void Show(TerminalEmulator terminal, ChatMessage line)
    {
        if (line.Type == "tell")
            terminal.WriteLine("  " + Loc.Get("chat.tell", line.From, line.To, line.Text), "bright_magenta");
        else
            terminal.WriteLine("  " + line.Type switch
            {
                "shout" => Loc.Get("chat.shout", line.From, line.Text),
                "gossip" => Loc.Get("chat.gossip", line.From, line.Text),
                "emote" => Loc.Get("chat.emote", line.From, line.Text),
                _ => Loc.Get("chat.say", line.From, line.Text),
            }, "bright_cyan");
    }
}
