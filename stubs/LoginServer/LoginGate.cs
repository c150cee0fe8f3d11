// Stand-in for the official online server's login gate, which this program does not contain.
// It speaks the login protocol the game's online client expects (OnlineAuthFlow), keeps its
// own accounts and remembered-login tokens in one SQLite file, and after a login hands the
// connection to the game in online mode for that account.
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using UsurperRemake.Server;
using UsurperRemake.Systems;

namespace UsurperRemake.LoginServer;

/// <summary>
/// One login gate over one database: answers AUTH lines on a connection, then hands the
/// connection to the game for the account that logged in.
/// </summary>
public sealed class LoginGate
{
    /// <summary>How long a remembered login lasts.</summary>
    public static readonly TimeSpan TokenLife = TimeSpan.FromDays(30);
    private const int MaxLine = 1024;
    // What a person who connects by hand sees after the probe; the client only needs the clear.
    private const string Menu = "\x1b[2J\r\nLogin gate. Send AUTH:<name>:<password>:<type>:<version>\r\n";

    private readonly SqlSaveBackend accounts;
    private readonly string connectionString;
    private readonly object registering = new();

    /// <summary>The server's database file: accounts, tokens and the game's shared world.</summary>
    public string DatabasePath { get; }

    /// <summary>
    /// Runs the session after a login (account, connection input, connection output) and
    /// returns when it is over; by default the game in online mode. Tests replace it.
    /// </summary>
    public Func<string, Stream, Stream, Task> Handover { get; set; }

    public LoginGate(string databasePath)
    {
        DatabasePath = Path.GetFullPath(databasePath);
        accounts = new SqlSaveBackend(DatabasePath);
        connectionString = new SqliteConnectionStringBuilder { DataSource = DatabasePath, DefaultTimeout = 30 }.ToString();
        Execute("CREATE TABLE IF NOT EXISTS login_tokens (selector TEXT PRIMARY KEY, verifier_hash TEXT NOT NULL, " +
                "username TEXT NOT NULL, expires INTEGER NOT NULL)");
        Handover = PlayAsync;
    }

    /// <summary>Serves every connection the listener accepts until stopped.</summary>
    public async Task ListenAsync(TcpListener listener, CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(stop); }
            catch (Exception) when (stop.IsCancellationRequested) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            client.NoDelay = true;
            var stream = client.GetStream();
            try { await SessionAsync(stream, stream); }
            catch (IOException) { }  // the client went away
        }
    }

    /// <summary>
    /// One connection: the capability probe as often as asked, then one login line. After an
    /// ERR the session ends, since the client reconnects for its next attempt.
    /// </summary>
    public async Task SessionAsync(Stream input, Stream output)
    {
        while (await ReadLineAsync(input) is string line)
        {
            if (line.Trim().Length == 0) continue;
            if (line.Trim() == LoginTokenProtocol.CapsLine)
            {
                Send(output, LoginTokenProtocol.CapsReply + "\r\n" + Menu);
                continue;
            }
            var (user, reply) = Judge(line.Trim());
            Send(output, reply);
            if (user != null) await Handover(user, input, output);
            return;
        }
    }

    /// <summary>The verdict on one login line: the account to hand over (null after an ERR) and the reply.</summary>
    public (string? User, string Reply) Judge(string line)
    {
        if (LoginTokenProtocol.TryParseTokenLogin(line, out var selector, out var verifier, out _, out _))
        {
            string? owner = TokenOwner(selector, verifier);
            return owner == null
                ? (null, "\r\n" + LoginTokenProtocol.TokenRefusedLine("That remembered login is no longer valid.") + "\r\n")
                : (owner, "\r\nOK\r\n");
        }
        // AUTH:<user>:<pw>:<type>:<version> or AUTH:<user>:<pw>:REGISTER:<type>; the password may hold colons.
        var fields = line.StartsWith("AUTH:", StringComparison.Ordinal) ? line[5..].Split(':') : Array.Empty<string>();
        if (fields.Length < 4) return Refuse("Unknown command.");
        string user = fields[0].Trim();
        string password = string.Join(':', fields[1..^2]);
        bool register = fields[^2] == "REGISTER";
        string type = register ? fields[^1] : fields[^2];
        if (register)
        {
            if (!IsGoodName(user)) return Refuse("A name must be 2 to 20 letters, digits, spaces, _ or -, starting with a letter or digit.");
            if (password.Length < 8) return Refuse("The password must be at least 8 characters.");
            lock (registering)
            {
                if (accounts.HasPassword(user)) return Refuse("That name is taken.");
                accounts.SetPassword(user, password);
            }
        }
        else if (!accounts.PasswordMatches(user, password))
            return Refuse("Wrong name or password.");
        bool remember = type.Split(';').Contains(LoginTokenProtocol.RequestParam + "=1");
        return (user, "\r\nOK\r\n" + (remember ? IssueToken(user) : ""));
    }

    private static (string?, string) Refuse(string reason) => (null, "\r\n" + LoginTokenProtocol.ErrLine(reason) + "\r\n");

    // The name becomes a command-line argument of the game, so it may not look like an option.
    private static bool IsGoodName(string name)
        => name.Length is >= 2 and <= 20 && char.IsLetterOrDigit(name[0])
           && name.All(c => char.IsLetterOrDigit(c) || c is ' ' or '_' or '-');

    /// <summary>A new remembered login for the account, stored hashed; the TOKEN line the client takes.</summary>
    private string IssueToken(string user)
    {
        var (selector, verifier, raw) = LoginTokenProtocol.NewToken();
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), expires = now + (long)TokenLife.TotalSeconds;
        Execute("DELETE FROM login_tokens WHERE expires <= $p0", now);
        Execute("INSERT INTO login_tokens (selector, verifier_hash, username, expires) VALUES ($p0, $p1, $p2, $p3)",
            selector, LoginTokenProtocol.HashVerifier(raw), user, expires);
        return $"{LoginTokenProtocol.TokenReplyPrefix}{selector}.{verifier}:{expires}\r\n";
    }

    /// <summary>The account a token belongs to; null when it is unknown, expired or does not match.</summary>
    private string? TokenOwner(string selector, string verifier)
    {
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        using var command = Command(connection, "SELECT verifier_hash, username, expires FROM login_tokens WHERE selector = $p0", selector);
        using var reader = command.ExecuteReader();
        if (!reader.Read()) return null;
        var raw = LoginTokenProtocol.DecodeVerifier(verifier);
        bool matches = raw != null && CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(reader.GetString(0)), Encoding.ASCII.GetBytes(LoginTokenProtocol.HashVerifier(raw)));
        bool live = reader.GetInt64(2) > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return matches && live ? reader.GetString(1) : null;
    }

    private void Execute(string sql, params object[] values)
    {
        using var connection = new SqliteConnection(connectionString);
        connection.Open();
        using var command = Command(connection, sql, values);
        command.ExecuteNonQuery();
    }

    private static SqliteCommand Command(SqliteConnection connection, string sql, params object[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("$p" + i, values[i]);
        return command;
    }

    /// <summary>
    /// Reads one \n-terminated line a byte at a time, so nothing behind it is taken from the
    /// connection before the game gets it. Null when the connection ends or the line is too long.
    /// </summary>
    private static async Task<string?> ReadLineAsync(Stream input)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (bytes.Count < MaxLine)
        {
            if (await input.ReadAsync(one) == 0) return null;
            if (one[0] == '\n') return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
            bytes.Add(one[0]);
        }
        return null;
    }

    private static void Send(Stream output, string text)
    {
        lock (output)
        {
            output.Write(Encoding.UTF8.GetBytes(text));
            output.Flush();
        }
    }

    /// <summary>
    /// The game in online mode for the account, its input fed from the connection and its
    /// output written back, until either side ends: the game is stopped when the connection
    /// closes, and the session ends when the game exits.
    /// </summary>
    public async Task PlayAsync(string user, Stream input, Stream output)
    {
        // The same dotnet that runs this server, when it runs under one.
        string host = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath! : "dotnet";
        var start = new ProcessStartInfo(host)
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Game.dll"), "--online", "--user", user, "--db", DatabasePath },
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        using var game = Process.Start(start)!;
        var fromGame = Task.WhenAll(Pump(game.StandardOutput.BaseStream, output), Pump(game.StandardError.BaseStream, output));
        var exited = game.WaitForExitAsync();
        await Task.WhenAny(Pump(input, game.StandardInput.BaseStream), exited);
        if (!game.HasExited) game.Kill(entireProcessTree: true);
        await fromGame;
    }

    /// <summary>Copies until either end closes; writes are locked so two pumps into one stream do not interleave.</summary>
    private static async Task Pump(Stream from, Stream to)
    {
        var buffer = new byte[4096];
        try
        {
            int n;
            while ((n = await from.ReadAsync(buffer)) > 0)
                lock (to) { to.Write(buffer, 0, n); to.Flush(); }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException) { }
    }
}
