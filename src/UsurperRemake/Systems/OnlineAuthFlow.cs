/*
 * Runs the login exchange with the online server over an already-open transport before the game
 * loop takes over. RunAsync reads the saved-login store to decide whether to probe the server's
 * capabilities. On the first pass it tries a stored token or a legacy saved password, then falls
 * back to an interactive login, register or quit menu. Each attempt writes one AUTH line, and
 * ReadReplyAsync with MatchReply turns the server's text into OK, ERR, None or Unknown. A failed
 * attempt disposes Transport and swaps in a fresh one from the reconnect delegate. After an OK,
 * Leftover holds the trailing bytes and TakeTokenAsync may pull a TOKEN: line off its front to
 * save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using UsurperRemake.BBS;
using UsurperRemake.Server;
using UsurperRemake.Utils;
using UsurperRemake.UI;

namespace UsurperRemake.Systems;

/// <summary>
/// The online door's account flow: token login, saved-password login and 
/// the interactive menu, driving an already-dialed socket.
/// </summary>
internal sealed class OnlineAuthFlow
{
    /// <summary>
    /// Counts passes of RunAsync's loop, not just replies from the server: a blank username, blank
    /// password, bad menu key or failed client-side check each uses up one of the five.
    /// </summary>
    internal const int MaxAttempts = 5;
    /// <summary>The server's CLS, which marks the arrival of its menu.</summary>
    internal const string MenuClear = "\x1b[2J";

    private readonly TerminalEmulator terminal;
    private readonly string server;
    private readonly int port;
    private readonly bool directTcp;
    private readonly string connectionType;
    private readonly string clientVersion;
    /// <summary>
    /// Used by ReconnectAsync after a refused or broken attempt; a null result ends the whole flow
    /// as Failed.
    /// </summary>
    private readonly Func<Task<IOnlineAuthTransport>> reconnect;
    /// <summary>
    /// Keeps the no-remember warning to a single showing, since RunAsync and LegacyLoginAsync can
    /// both ask for it.
    /// </summary>
    private bool noRememberShown;

    /// <summary>
    /// These timeouts are static, so changing one affects every instance. ProbeTimeout bounds the
    /// whole probe, quiet reads included.
    /// </summary>
    internal static TimeSpan ProbeTimeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Per-read wait once the menu has arrived; a silence this long ends the probe.
    /// </summary>
    internal static TimeSpan MenuQuiet = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// Total time ReadReplyAsync waits for one OK or ERR line.
    /// </summary>
    internal static TimeSpan ReplyTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Total time TakeTokenAsync waits for a partial TOKEN: line to finish.
    /// </summary>
    internal static TimeSpan TokenLineTimeout = TimeSpan.FromSeconds(2);

    public OnlineAuthFlow(TerminalEmulator terminal, IOnlineAuthTransport transport, string server,
        int port, bool directTcp, string connectionType, string clientVersion,
        Func<Task<IOnlineAuthTransport>> reconnect)
    {
        this.terminal = terminal;
        Transport = transport;
        this.server = server;
        this.port = port;
        this.directTcp = directTcp;
        this.connectionType = connectionType;
        this.clientVersion = clientVersion;
        this.reconnect = reconnect;
    }

    /// <summary>
    /// Replaced by ReconnectAsync, so callers should read this after RunAsync rather than keep the
    /// instance passed to the constructor.
    /// </summary>
    public IOnlineAuthTransport Transport { get; private set; }
    /// <summary>Bytes that came in behind the reply, left for the game loop.</summary>
    public string Leftover { get; private set; }
    /// <summary>What the server said about its own capabilities; null when it was never asked.</summary>
    public bool? TokenCapable { get; private set; }

    public async Task<OnlineAuthOutcome> RunAsync()
    {
        // Direct TCP and a refused store skip saved logins entirely: the file is empty, and saved
        // and legacy stay null.
        bool useStore = !directTcp && !OnlineLoginStore.Refused;
        OnlineLoginFile loginFile = useStore ? OnlineLoginStore.Load() : new OnlineLoginFile();
        OnlineLoginEntry saved = useStore ? OnlineLoginStore.Find(loginFile, server, port) : null;
        LegacyOnlineLogin legacy = useStore ? OnlineLoginStore.PrepareLegacy() : null;
        // Either the new file or a legacy record can carry the never-ask flag, and either one
        // suppresses the remember prompt.
        bool neverAsk = useStore && (loginFile.NeverAskToSave || (legacy != null && legacy.NeverAskToSave));

        // A legacy record for another server or port is ignored here but not erased.
        if (legacy != null && !legacy.IsFor(server, port))
            legacy = null;
        bool tokenUsable = saved != null && saved.HasUsableToken(DateTime.UtcNow);
        // A usable token makes the legacy password redundant, so the legacy record is erased (its
        // never-ask flag kept) instead of tried.
        if (legacy != null && tokenUsable) {
            OnlineLoginStore.EraseLegacy(legacy.NeverAskToSave);
            legacy = null;
        }

        // Becomes the bracketed default in the username prompts; in direct TCP mode it comes from
        // DoorMode, otherwise from the saved entry, then from the legacy record.
        string savedName = directTcp ? DoorMode.GetPlayerName() : saved?.Username;
        if (string.IsNullOrEmpty(savedName))
            savedName = legacy?.Username;

        // The probe runs only when something depends on its answer: a token to use, a legacy
        // password to upgrade, or a remember prompt to offer. When skipped, TokenCapable stays
        // null, and GetValueOrDefault reads that as false.
        if (useStore && (tokenUsable || legacy != null || !neverAsk)) {
            TokenCapable = await ProbeAsync();
            if (!TokenCapable.GetValueOrDefault() && tokenUsable)
                ShowNoRemember();
        }

        bool authenticated = false;
        int attempt = 0;
        while (!authenticated && attempt < MaxAttempts) {
            attempt++;

            // Saved logins are tried only on the first pass, the token ahead of the legacy
            // password. A Continue result falls through to the menu in the same pass, on the
            // reconnected transport.
            if (attempt == 1 && tokenUsable && TokenCapable.GetValueOrDefault()) {
                Step step = await TokenLoginAsync(saved);
                if (step == Step.Authenticated) return OnlineAuthOutcome.Authenticated;
                if (step == Step.Failed) return OnlineAuthOutcome.Failed;
            } else if (attempt == 1 && legacy != null) {
                Step step = await LegacyLoginAsync(legacy);
                // Cleared so the legacy password is never sent a second time, even if the loop is
                // extended.
                legacy = null;
                if (step == Step.Authenticated) return OnlineAuthOutcome.Authenticated;
                if (step == Step.Failed) return OnlineAuthOutcome.Failed;
            }

            // Screen reader mode leaves out the decorative rules and shows the keys as plain "L."
            // text instead of coloured brackets.
            if (!GameConfig.ScreenReaderMode) {
                terminal.SetColor("bright_cyan");
                terminal.WriteLine("  ──────────────────────────────────────");
            }
            terminal.SetColor("bright_white");
            terminal.WriteLine(Loc.Get("online.account_login"));
            if (!GameConfig.ScreenReaderMode) {
                terminal.SetColor("bright_cyan");
                terminal.WriteLine("  ──────────────────────────────────────");
            }
            terminal.WriteLine("");
            if (GameConfig.ScreenReaderMode) {
                terminal.WriteLine($"  L. {Loc.Get("online.login_existing")}", "white");
                terminal.WriteLine($"  R. {Loc.Get("online.register_new")}", "white");
                terminal.WriteLine($"  Q. {Loc.Get("online.quit")}", "gray");
            } else {
                terminal.SetColor("darkgray"); terminal.Write("  [", null); terminal.SetColor("bright_cyan"); terminal.Write("L", null); terminal.SetColor("darkgray"); terminal.Write("] ", null); terminal.SetColor("white"); terminal.WriteLine(Loc.Get("online.login_existing"));
                terminal.SetColor("darkgray"); terminal.Write("  [", null); terminal.SetColor("bright_green"); terminal.Write("R", null); terminal.SetColor("darkgray"); terminal.Write("] ", null); terminal.SetColor("white"); terminal.WriteLine(Loc.Get("online.register_new"));
                terminal.SetColor("darkgray"); terminal.Write("  [", null); terminal.SetColor("bright_red"); terminal.Write("Q", null); terminal.SetColor("darkgray"); terminal.Write("] ", null); terminal.SetColor("gray"); terminal.WriteLine(Loc.Get("online.quit"));
            }
            terminal.WriteLine("");

            terminal.SetColor("bright_white");
            // Trimmed and upper-cased so "l" works like "L"; blank input quits just as Q does.
            string choice = (await terminal.GetInput($"  {Loc.Get("ui.choice")}")).Trim().ToUpper();

            if (choice == "Q" || string.IsNullOrEmpty(choice))
                return OnlineAuthOutcome.Quit;

            string username = null, password = null;
            bool isRegistration = false;

            // Login: a blank username takes the saved name shown in brackets. A blank with no
            // saved name, or a blank password, starts a new pass and uses up an attempt.
            if (choice == "L") {
                terminal.WriteLine("");
                terminal.SetColor("bright_white");
                string usernamePrompt = string.IsNullOrEmpty(savedName)
                    ? $"  {Loc.Get("online.username_prompt")}" : $"  {Loc.Get("online.username_prompt")}[{savedName}] ";
                username = (await terminal.GetInput(usernamePrompt)).Trim();
                if (string.IsNullOrEmpty(username)) {
                    if (string.IsNullOrEmpty(savedName)) continue;
                    username = savedName;
                }

                terminal.Write($"  {Loc.Get("online.password_prompt")}", "bright_white");
                password = (await terminal.GetMaskedInput("")).Trim();
                if (string.IsNullOrEmpty(password))
                    continue;
            } else if (choice == "R") {
                terminal.WriteLine("");
                terminal.SetColor("bright_green");
                string newUsernamePrompt = string.IsNullOrEmpty(savedName)
                    ? $"  {Loc.Get("online.choose_username")}" : $"  {Loc.Get("online.choose_username")}[{savedName}] ";
                username = (await terminal.GetInput(newUsernamePrompt)).Trim();
                if (string.IsNullOrEmpty(username)) {
                    if (string.IsNullOrEmpty(savedName)) continue;
                    username = savedName;
                }

                // Client-side registration rules: a username of 2 to 20 characters, so "Al" passes
                // and "A" fails, and a password of at least 8 characters, typed twice to match.
                if (username.Length < 2 || username.Length > 20) {
                    terminal.SetColor("bright_red");
                    terminal.WriteLine(Loc.Get("online.username_length"));
                    terminal.WriteLine("");
                    continue;
                }

                terminal.Write($"  {Loc.Get("online.choose_password")}", "bright_green");
                password = (await terminal.GetMaskedInput("")).Trim();
                if (string.IsNullOrEmpty(password))
                    continue;

                if (password.Length < 8) {
                    terminal.SetColor("bright_red");
                    terminal.WriteLine(Loc.Get("online.password_length"));
                    terminal.WriteLine("");
                    continue;
                }

                terminal.Write($"  {Loc.Get("online.confirm_password")}", "bright_green");
                string confirm = (await terminal.GetMaskedInput("")).Trim();
                if (password != confirm) {
                    terminal.SetColor("bright_red");
                    terminal.WriteLine(Loc.Get("online.passwords_no_match"));
                    terminal.WriteLine("");
                    continue;
                }

                isRegistration = true;
            } else {
                // Any other key just redraws the menu, which still counts as an attempt.
                continue;
            }

            bool remember = false;
            // Offered only when the store is in use, the probe found token=1, and the user has not
            // opted out. An affirmative answer asks the server for a token, and "D" saves
            // never-ask for good and for the rest of this flow.
            if (useStore && TokenCapable.GetValueOrDefault() && !neverAsk) {
                terminal.SetColor("gray");
                string answer = (await terminal.GetInput($"  {Loc.Get("online.remember_prompt")}")).Trim().ToUpper();
                if (GameConfig.IsAffirmative(answer)) remember = true;
                else if (answer == "D") {
                    OnlineLoginStore.SetNeverAsk();
                    neverAsk = true;
                    terminal.SetColor("green");
                    terminal.WriteLine(Loc.Get("online.credentials_never_ask"));
                }
            }

            // A failed write ends the flow without reconnecting, unlike an ERR reply.
            bool writeFailed = false;
            try {
                Transport.Write(PasswordLine(username, password, isRegistration, remember) + "\n");
            } catch {
                writeFailed = true;
            }
            if (writeFailed) {
                terminal.SetColor("bright_red");
                terminal.WriteLine(Loc.Get("online.lost_connection"));
                await terminal.PressAnyKey(null);
                return OnlineAuthOutcome.Failed;
            }

            var reply = await ReadReplyAsync();
            // None means no bytes arrived before the timeout or the end of the stream.
            if (reply.Kind == OnlineAuthReply.ReplyKind.None) {
                terminal.SetColor("bright_red");
                terminal.WriteLine(Loc.Get("online.server_closed"));
                await terminal.PressAnyKey(null);
                return OnlineAuthOutcome.Failed;
            }
            // The server's reason is shown as sent, and the session is replaced before the next
            // pass; if no new session can be had, the flow fails.
            if (reply.Kind == OnlineAuthReply.ReplyKind.Err) {
                terminal.SetColor("bright_red");
                terminal.WriteLine($"  {reply.ErrText}");
                terminal.WriteLine("");
                if (!await ReconnectAsync())
                    return OnlineAuthOutcome.Failed;
                continue;
            } else if (reply.Kind == OnlineAuthReply.ReplyKind.Ok) {
                // Leftover keeps whatever followed the OK line for the game loop; when a token was
                // requested, TakeTokenAsync may strip a TOKEN: line from its front.
                authenticated = true;
                Leftover = reply.Leftover;
                terminal.SetColor("bright_green");
                terminal.WriteLine(Loc.Get("online.authenticated"));
                if (remember)
                    await TakeTokenAsync(username);
            } else {
                // Unknown means text arrived with no OK or ERR line in it; only its length is
                // logged, never its content.
                terminal.SetColor("bright_red");
                terminal.WriteLine(Loc.Get("online.unexpected_response"));
                DebugLogger.Instance.LogError("ONLINE_PLAY", $"Unexpected auth response ({reply.Length} bytes)");
                return OnlineAuthOutcome.Failed;
            }
            username = password = null;
        }

        // Reached only after MaxAttempts passes with no OK.
        if (!authenticated) {
            terminal.SetColor("bright_red");
            terminal.WriteLine(Loc.Get("online.too_many_attempts"));
            await terminal.PressAnyKey(null);
            return OnlineAuthOutcome.Failed;
        }
        return OnlineAuthOutcome.Authenticated;
    }

    /// <summary>The AUTH line for a password login or a registration.</summary>
    internal string PasswordLine(string username, string password, bool isRegistration, bool remember)
    {
        // Remember adds ";token=1" to the connection-type field. With connectionType "door", a
        // login reads "AUTH:bob:pw:door;token=1:ver", and a registration reads
        // "AUTH:bob:pw:REGISTER:door;token=1" with no client version.
        string type = remember ? connectionType + ";token=1" : connectionType;
        if (!isRegistration)
            return $"AUTH:{username}:{password}:{type}:{clientVersion}";
        return $"AUTH:{username}:{password}:REGISTER:{type}";
    }

    /// <summary>Result of one saved login attempt.</summary>
    private enum Step { Authenticated, Continue, Failed }

    /// <summary>
    /// Sends the stored token once. Drain first discards stale input so the reply read is this
    /// login's. An exception while writing or reading counts as a lost connection. Every failure
    /// ends in a reconnect, and Continue lets the menu take over.
    /// </summary>
    private async Task<Step> TokenLoginAsync(OnlineLoginEntry entry)
    {
        terminal.SetColor("gray");
        terminal.WriteLine(Loc.Get("online.logging_in_as", entry.Username));
        OnlineAuthReply reply;
        try {
            Transport.Drain();
            Transport.Write(LoginTokenProtocol.FormatTokenLogin(entry.Token, connectionType, clientVersion) + "\n");
            reply = await ReadReplyAsync();
        } catch { reply = new OnlineAuthReply { Kind = OnlineAuthReply.ReplyKind.None }; }

        if (reply.Kind == OnlineAuthReply.ReplyKind.Ok) {
            // A TOKEN: line at the front is dropped instead of being handed to the game loop as
            // text.
            Leftover = StripTokenLine(reply.Leftover, out _);
            terminal.SetColor("bright_green");
            terminal.WriteLine(Loc.Get("online.logged_in"));
            return Step.Authenticated;
        }
        if (reply.Kind == OnlineAuthReply.ReplyKind.Err && reply.TokenRefused) {
            // Only a refusal tagged by the server clears the token; a plain ERR or a dropped line
            // leaves it stored.
            OnlineLoginStore.ClearToken(server, port);  // a stale token is worse than none
            terminal.SetColor("yellow");
            terminal.WriteLine(Loc.Get("online.token_refused"));
        } else if (reply.Kind == OnlineAuthReply.ReplyKind.Err) {
            terminal.SetColor("bright_red");
            terminal.WriteLine("  " + reply.ErrText);
        } else {
            terminal.SetColor("yellow");
            terminal.WriteLine(Loc.Get("online.lost_connection"));
        }
        terminal.WriteLine("");
        return await ReconnectAsync() ? Step.Continue : Step.Failed;
    }

    /// <summary>
    /// Sends the legacy saved password once, asking for a token when the probe found support. The
    /// finally block erases the legacy record whatever the outcome, an exception included, keeping
    /// its never-ask flag. Success converts the record to a token or a saved username. Failure
    /// keeps the username as the prompt default and then reconnects.
    /// </summary>
    private async Task<Step> LegacyLoginAsync(LegacyOnlineLogin legacy)
    {
        terminal.SetColor("gray");
        terminal.WriteLine(Loc.Get("online.logging_in_as", legacy.Username));
        bool remember = TokenCapable.GetValueOrDefault();
        OnlineAuthReply reply;
        try {
            Transport.Drain();
            Transport.Write(PasswordLine(legacy.Username, legacy.Password, false, remember) + "\n");
            reply = await ReadReplyAsync();
        } catch { reply = new OnlineAuthReply { Kind = OnlineAuthReply.ReplyKind.None }; }
        finally { OnlineLoginStore.EraseLegacy(legacy.NeverAskToSave); }

        if (reply.Kind == OnlineAuthReply.ReplyKind.Ok) {
            Leftover = reply.Leftover;
            terminal.SetColor("bright_green");
            terminal.WriteLine(Loc.Get("online.logged_in"));
            if (remember)
                await TakeTokenAsync(legacy.Username);
            else {
                OnlineLoginStore.SetUsername(server, port, legacy.Username);
                ShowNoRemember();
            }
            return Step.Authenticated;
        }

        OnlineLoginStore.SetUsername(server, port, legacy.Username);
        // Falls back to the trimmed lost-connection text when there is no ERR reason to show.
        string why = reply.Kind == OnlineAuthReply.ReplyKind.Err
            ? reply.ErrText : Loc.Get("online.lost_connection").Trim();
        terminal.SetColor("yellow");
        terminal.WriteLine(Loc.Get("online.saved_login_failed", why));
        terminal.WriteLine(Loc.Get("online.login_manually"));
        terminal.WriteLine("");
        return await ReconnectAsync() ? Step.Continue : Step.Failed;
    }

    /// <summary>True when a CAPS: line in the text lists token=1.</summary>
    internal static bool HasTokenCapability(string text)
    {
        // Each line is trimmed and must start with "CAPS:" exactly, case included. The
        // comma-separated words must equal "token=1" whole, so "CAPS: a, token=1" passes and
        // "token=10" does not.
        foreach (var raw in text.Split('\n')) {
            var line = raw.Trim();
            if (!line.StartsWith("CAPS:", StringComparison.Ordinal))
                continue;
            foreach (string word in line.Substring(5).Split(','))
                if (word.Trim() == "token=1")
                    return true;
        }
        return false;
    }

    /// <summary>
    /// Harvest a TOKEN: line after the server starts carrying one, joining a message our
    /// newline split away. Waits only while the text is still on its way: once a line is
    /// clearly something else it stays put for the game loop.
    /// </summary>
    private async Task TakeTokenAsync(string username)
    {
        // Reads more only while no newline has come and the text so far could still become a
        // TOKEN: line. An empty rest qualifies, because "TOKEN:" starts with the empty string, so
        // "" and "TOK" wait for more bytes while "Welcome" stops at once.
        string rest = Leftover ?? "";
        var deadline = DateTime.UtcNow + TokenLineTimeout;
        while (rest.IndexOf('\n') < 0 && MayBeTokenLine(rest)) {
            var left = deadline - DateTime.UtcNow;
            if (left <= TimeSpan.Zero)
                break;
            string chunk;
            try { chunk = await Transport.ReadAsync(left); } catch { chunk = null; }
            if (chunk == null)
                break;
            rest += chunk;
        }

        // When no TOKEN: line was found, line stays null and the parse fails, so only the username
        // is saved and the user is told remembering failed.
        Leftover = StripTokenLine(rest, out string line);
        if (TryParseTokenLine(line, out string token, out DateTime expires)) {
            OnlineLoginStore.SetToken(server, port, username, token, expires);
            terminal.SetColor("green");
            terminal.WriteLine(Loc.Get("online.remembered"));
        } else {
            OnlineLoginStore.SetUsername(server, port, username);
            terminal.SetColor("yellow");
            terminal.WriteLine(Loc.Get("online.remember_failed"));
        }
    }

    /// <summary>
    /// Prefix test that works in both directions: "TOKEN:abc" passes because it starts with the
    /// marker, "TOK" passes because the marker starts with it, and "TOx" fails.
    /// </summary>
    private static bool MayBeTokenLine(string text)
    {
        if (text.Length >= "TOKEN:".Length)
            return text.StartsWith("TOKEN:", StringComparison.Ordinal);
        return "TOKEN:".StartsWith(text, StringComparison.Ordinal);
    }

    /// <summary>Pull a TOKEN: line off the front; returns the text after it, or null if none.</summary>
    internal static string StripTokenLine(string text, out string tokenLine)
    {
        // Empty input gives null with no token, and text that does not start with "TOKEN:" comes
        // back untouched. "TOKEN:a:5\r\nHi" gives tokenLine "TOKEN:a:5" and returns "Hi". A line
        // with no newline takes up all the text, and an empty remainder becomes null, matching how
        // MatchReply reports no leftover.
        tokenLine = null;
        if (string.IsNullOrEmpty(text))
            return null;
        if (!text.StartsWith("TOKEN:", StringComparison.Ordinal))
            return text;
        int newline = text.IndexOf('\n');
        tokenLine = (newline >= 0 ? text.Substring(0, newline) : text).TrimEnd('\r');
        string rest = newline >= 0 ? text.Substring(newline + 1) : "";
        return rest.Length > 0 ? rest : null;
    }

    /// <summary>"TOKEN:" ++ token ++ ":" ++ unixexpiry. False on anything we cannot trust.</summary>
    internal static bool TryParseTokenLine(string line, out string token, out DateTime expiresUtc)
    {
        // The split is at the last colon, so the token itself may contain colons: "TOKEN:x:y:60"
        // gives raw "x:y", which expires 60 seconds after the Unix epoch. A colon at position 0
        // means an empty token and is rejected, and LoginTokenProtocol must accept the raw form.
        token = "";
        expiresUtc = default;
        if (line == null || !line.StartsWith("TOKEN:", StringComparison.Ordinal))
            return false;

        string rest = line.Substring("TOKEN:".Length);
        int colon = rest.LastIndexOf(':');
        if (colon <= 0)
            return false;
        string raw = rest.Substring(0, colon);
        if (!LoginTokenProtocol.TrySplitToken(raw, out _, out _))
            return false;
        // NumberStyles.None rejects signs, spaces and separators, so a negative or padded expiry
        // fails. A value beyond DateTimeOffset's range throws, and that is caught below.
        if (!long.TryParse(rest.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out long seconds))
            return false;
        try { expiresUtc = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime; }
        catch (ArgumentOutOfRangeException) { return false; }

        token = raw;
        return true;
    }

    /// <summary>
    /// Ask for AUTH:CAPS and read until the server's menu has arrived and gone quiet,
    /// then report whether any CAPS: line offered tokens.
    /// </summary>
    internal async Task<bool> ProbeAsync()
    {
        // The first loop reads until the menu's clear-screen appears, the deadline passes or a
        // read yields null. Once the menu has arrived, the second loop keeps reading under the
        // same deadline until a read yields null. The final Drain leaves no menu bytes behind to
        // be mistaken for a login reply, and any exception reports no capability.
        var text = new StringBuilder();
        try {
            Transport.Drain();
            Transport.Write(LoginTokenProtocol.CapsLine + "\n");

            var deadline = DateTime.UtcNow + ProbeTimeout;
            while (text.ToString().IndexOf(MenuClear, StringComparison.Ordinal) < 0) {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    break;
                var chunk = await Transport.ReadAsync(left);
                if (chunk == null)
                    break;
                text.Append(chunk);
            }
            // The menu is here. Read until the server stops talking, not until the clock does.
            if (text.ToString().IndexOf(MenuClear, StringComparison.Ordinal) >= 0) {
                while (true) {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        break;
                    // Each wait is capped at MenuQuiet: with 1 s left it waits 250 ms, and with
                    // 100 ms left it waits 100 ms.
                    var chunk = await Transport.ReadAsync(left < MenuQuiet ? left : MenuQuiet);
                    if (chunk == null)
                        break;
                    text.Append(chunk);
                }
            }
            Transport.Drain();
        } catch {
            return false;
        }

        return HasTokenCapability(text.ToString());
    }

    /// <summary>
    /// Read the server's verdict on one login: the bare OK, or ERR: with the reason.
    /// </summary>
    internal async Task<OnlineAuthReply> ReadReplyAsync()
    {
        // Matching runs before every read, so a reply already complete in the buffer returns at
        // once. After a timeout or a null read, one last match treats a trailing partial line as
        // complete. If nothing matches, empty text gives None and any other text gives Unknown
        // with its length.
        var text = new StringBuilder();
        var deadline = DateTime.UtcNow + ReplyTimeout;
        while (true) {
            var match = MatchReply(text.ToString(), complete: false);
            if (match != null)
                return match;
            var left = deadline - DateTime.UtcNow;
            if (left <= TimeSpan.Zero)
                break;
            var chunk = await Transport.ReadAsync(left);
            if (chunk == null)
                break;
            text.Append(chunk);
        }
        return MatchReply(text.ToString(), complete: true)
            ?? new OnlineAuthReply { Kind = text.Length == 0
                ? OnlineAuthReply.ReplyKind.None : OnlineAuthReply.ReplyKind.Unknown, Length = text.Length };
    }

    /// <summary>Split an accumulated reply into its verdict and whatever came in behind it.</summary>
    internal static OnlineAuthReply MatchReply(string text, bool complete)
    {
        // Walks the text line by line, skipping any line that is neither OK nor ERR, such as a
        // banner. Only the first OK or ERR line found decides the reply.
        int pos = 0;
        while (pos < text.Length) {
            int newline = text.IndexOf('\n', pos);
            if (newline < 0 && !complete)
                return null;  // a partial line can still grow into the reply we are waiting for

            int end = newline < 0 ? text.Length : newline;
            string line = text.Substring(pos, end - pos).Trim();
            int next = newline < 0 ? text.Length : newline + 1;

            if (line == LoginTokenProtocol.OkLine) {
                // Skips the blank line breaks after OK so Leftover starts with real content;
                // StripTokenLine needs "TOKEN:" at position 0.
                while (next < text.Length && (text[next] == '\r' || text[next] == '\n'))
                    next++;
                return new OnlineAuthReply {
                    Kind = OnlineAuthReply.ReplyKind.Ok,
                    Leftover = next < text.Length ? text.Substring(next) : null,
                    Length = text.Length
                };
            }
            if (line.StartsWith(LoginTokenProtocol.ErrPrefix, StringComparison.Ordinal)) {
                // The qualifier says the token was refused, so the client forgets only that.
                bool refused = line.StartsWith(LoginTokenProtocol.TokenRefusedPrefix.TrimEnd(), StringComparison.Ordinal);
                string errText = refused
                    ? line.Substring(LoginTokenProtocol.TokenRefusedPrefix.TrimEnd().Length).Trim()
                    : line.Substring(LoginTokenProtocol.ErrPrefix.Length).Trim();
                return new OnlineAuthReply { Kind = OnlineAuthReply.ReplyKind.Err, ErrText = errText,
                    TokenRefused = refused, Length = text.Length };
            }
            // Any other pre-auth text: keep looking.
            pos = next;
        }
        return null;
    }

    private void ShowNoRemember()
    {
        if (noRememberShown)
            return;
        noRememberShown = true;
        terminal.SetColor("yellow");
        terminal.WriteLine(Loc.Get("online.no_remember_server"));
    }

    /// <summary>Open a fresh session after a refused attempt; false when none could be had.</summary>
    private async Task<bool> ReconnectAsync()
    {
        // The spent session is closed before a fresh one is dialled.
        Transport.Dispose();
        // The old transport is disposed first. When the delegate returns null, Transport still
        // holds the disposed instance, and the caller ends the flow as Failed after a keypress.
        var fresh = await reconnect();
        if (fresh == null) {
            await terminal.PressAnyKey(null);
            return false;
        }
        Transport = fresh;
        return true;
    }
}
