/*
 * Runs the client's OnlineAuthFlow over loopback TCP against a LoginGate whose Handover puts the
 * accepted user name into a channel instead of starting a game. Each test instance opens its own
 * listener on a free port, its own database and its own saved-login folder, and Dispose tears them
 * down. Player() waits for the next handed-over name, so a test can see which account got in. An
 * empty channel shows that nobody did.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;
using UsurperRemake.LoginServer;
using UsurperRemake.Server;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

/// <summary>
/// The online client's real login flow over real TCP against the login stand-in, which hands
/// each login to a recorder instead of the game.
/// </summary>
public class OnlineLoginTests : IDisposable
{
    private readonly string database = TestSupport.OnlineDatabase();
    /// <summary>
    /// Port 0 has the OS pick a free port, which is read back after Start.
    /// </summary>
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource stop = new();
    /// <summary>
    /// Unbounded, so TryWrite in Handover always succeeds and the gate is never held up.
    /// </summary>
    private readonly Channel<string> handedOver = Channel.CreateUnbounded<string>();
    private readonly int port;

    public OnlineLoginTests()
    {
        OnlineTestGuard.Active = true;
        // Saved logins in a folder of this test's own.
        string store = Path.Combine(TestSupport.DataDir, "login-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(store);
        // Both store locations point at the same fresh folder, so saved logins never leak between
        // tests.
        OnlineLoginStore.DirectoryOverride = OnlineLoginStore.LegacyDirectoryOverride = () => store;
        // Handover returns the TryWrite result, wrapped as the Task<bool> the gate expects.
        var gate = new LoginGate(database) { Handover = (user, _, _) => Task.FromResult(handedOver.Writer.TryWrite(user)) };
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The accept loop runs in the background until the token is cancelled in Dispose.
        _ = gate.ListenAsync(listener, stop.Token);
    }

    public void Dispose()
    {
        // Cancelling first ends the accept loop, then stopping the listener closes the socket. The
        // overrides go back to null for other test classes.
        stop.Cancel();
        listener.Stop();
        OnlineLoginStore.DirectoryOverride = OnlineLoginStore.LegacyDirectoryOverride = null;
    }

    /// <summary>
    /// Runs the flow with scripted answers. Direct TCP skips saved logins; otherwise the flow
    /// uses them as on the SSH path, still over TCP.
    /// </summary>
    private async Task<(OnlineAuthOutcome Outcome, string Output)> Run(bool directTcp, params string[] lines)
    {
        var (terminal, output) = TestSupport.Scripted(lines);
        // The same factory opens the first connection and is handed to the flow for any new
        // connection it needs later.
        Func<Task<IOnlineAuthTransport>> connect = () => OnlineTransport.ConnectRealAsync("127.0.0.1", port, true);
        var flow = new OnlineAuthFlow(terminal, await connect(), "127.0.0.1", port, directTcp, "TCP", "test", connect);
        var outcome = await flow.RunAsync();
        // Disposes flow.Transport rather than the first connection, since the flow may have moved
        // to a newer one.
        flow.Transport.Dispose();
        return (outcome, output.ToString());
    }

    /// <summary>
    /// Fails with a TimeoutException if no login is handed over within five seconds.
    /// </summary>
    private Task<string> Player() => handedOver.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5));

    /// <summary>
    /// Sets the password straight through the backend so the account exists before the flow runs.
    /// </summary>
    private void Account(string user, string password) => new SqlSaveBackend(database).SetPassword(user, password);

    [Fact]
    public async Task ANewAccountIsRegisteredAndPlays()
    {
        // Registers ("R") with the password typed twice.
        var (outcome, _) = await Run(true, "R", "Newcomer", "password1", "password1");
        Assert.Equal(OnlineAuthOutcome.Authenticated, outcome);
        Assert.Equal("Newcomer", await Player());
    }

    [Fact]
    public async Task AnAccountLogsIn()
    {
        Account("ann", "password1");
        var (outcome, _) = await Run(true, "L", "ann", "password1");
        Assert.Equal(OnlineAuthOutcome.Authenticated, outcome);
        Assert.Equal("ann", await Player());
    }

    [Fact]
    public async Task AWrongPasswordIsRefusedAndTheMenuComesBackOnAFreshConnection()
    {
        Account("ann", "password1");
        // After the refusal the menu returns, and "Q" quits, so the outcome is Quit and the
        // channel stays empty.
        var (outcome, output) = await Run(true, "L", "ann", "password2", "Q");
        Assert.Equal(OnlineAuthOutcome.Quit, outcome);
        Assert.Contains("Wrong name or password.", output);
        Assert.False(handedOver.Reader.TryRead(out _));
    }

    [Fact]
    public async Task ARememberedLoginLogsInNextTimeWithoutAPassword()
    {
        Account("ann", "password1");
        // With direct TCP off, the flow offers to remember the login, and "Y" stores a token.
        var (first, output) = await Run(false, "L", "ann", "password1", "Y");
        Assert.Equal(OnlineAuthOutcome.Authenticated, first);
        Assert.Contains(Loc.Get("online.remembered"), output);
        Assert.Equal("ann", await Player());

        // No scripted lines: the stored token alone signs ann in.
        var (second, _) = await Run(false);
        Assert.Equal(OnlineAuthOutcome.Authenticated, second);
        Assert.Equal("ann", await Player());
    }

    [Fact]
    public async Task ARefusedTokenIsForgottenAndThePasswordLogsIn()
    {
        Account("ann", "password1");
        // A freshly made token the server never issued, saved as if it were remembered, so the
        // gate refuses it.
        var (selector, verifier, _) = LoginTokenProtocol.NewToken();
        OnlineLoginStore.SetToken("127.0.0.1", port, "ann", $"{selector}.{verifier}", DateTime.UtcNow.AddDays(1));
        // A blank name takes the saved one.
        var (outcome, output) = await Run(false, "L", "", "password1", "N");
        Assert.Equal(OnlineAuthOutcome.Authenticated, outcome);
        Assert.Contains(Loc.Get("online.token_refused"), output);
        Assert.Equal("ann", await Player());
        // The entry for this host and port is kept, but its token is cleared.
        Assert.Null(OnlineLoginStore.Find("127.0.0.1", port)?.Token);
    }
}
