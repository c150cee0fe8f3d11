/*
 * Provides the two network links the online login runs over: an SSH shell through the play
 * gateway, or a plain TCP socket. Both offer the same Write, ReadAsync, Drain and Dispose shape.
 * Callers go through OnlineTransport.Factory, which by default picks TCP or SSH from a flag, and
 * tests can swap the delegate. Each connect path first asks OnlineTestGuard to check the host, and
 * it disposes the half-built client on any failure before rethrowing. Each transport keeps one
 * UTF-8 decoder across reads, so a multi-byte character split between two reads is carried over
 * instead of lost.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace UsurperRemake.Systems;

/// <summary>
/// Test guard for the online transports: while active, nothing may connect to a non-local host.
/// </summary>
internal static class OnlineTestGuard
{
    /// <summary>
    /// Volatile so that a flag set on a test thread is seen by connects running on other threads.
    /// </summary>
    internal static volatile bool Active;

    /// <summary>Throws when the guard is active and the host is not a loopback address.</summary>
    internal static void CheckHost(string host)
    {
        if (!Active) return;
        // Only a literal IP address passes, so a host name such as "localhost" fails TryParse and
        // is refused even though it resolves to loopback.
        if (IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)) return;
        throw new InvalidOperationException("Online Play under test connects only to a loopback address.");
    }
}

/// <summary>Factory seam for the online transport. Tests may substitute the Factory delegate.</summary>
internal static class OnlineTransport
{
    /// <summary>Real factory: true -> TCP path; false -> SSH path.</summary>
    internal static async Task<IOnlineAuthTransport> ConnectRealAsync(string host, int port, bool directTcp)
    {
        // The TCP path awaits an async connect, while the SSH connect below is synchronous and
        // blocks the caller until it succeeds or times out.
        if (directTcp) return await TcpAuthTransport.ConnectAsync(host, port);
        return SshAuthTransport.Connect(host, port);
    }

    /// <summary>Test seam: substitute a transport factory.</summary>
    internal static Func<string, int, bool, Task<IOnlineAuthTransport>> Factory = ConnectRealAsync;
}

/// <summary>
/// SSH transport through the play gateway.
/// </summary>
internal sealed class SshAuthTransport : IOnlineAuthTransport
{
    // The play gateway logs every player in as this same account.
    private const string GatewayUser = "usurper";
    private const string GatewayPass = "play";

    internal SshClient Client { get; }
    internal ShellStream Stream { get; }
    private readonly System.Text.Decoder _decoder = new UTF8Encoding(false).GetDecoder();

    private SshAuthTransport(SshClient client, ShellStream stream)
    {
        Client = client;
        Stream = stream;
    }

    /// <summary>
    /// Uses the game's default host key policy.
    /// </summary>
    internal static SshAuthTransport Connect(string host, int port)
        => Connect(host, port, Systems.OnlineHostKeyPolicy.ForGame());

    internal static SshAuthTransport Connect(string host, int port, Systems.OnlineHostKeyPolicy policy)
    {
        OnlineTestGuard.CheckHost(host);

        var client = new SshClient(host, port, GatewayUser, GatewayPass);
        // Captured so the catch can tell a refused host key apart from other connect failures.
        Systems.HostKeyCheck? verdict = null;
        client.HostKeyReceived += (_, e) =>
        {
            // Callback fires on the SSH receive thread: return the verdict, never block.
            verdict = policy.Check(host, port, e.HostKey);
            e.CanTrust = verdict.Trusted;
        };

        try
        {
            // Set before Connect so that the ten seconds bound the handshake itself.
            client.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
            client.Connect();

            // ECHO 0 turns off echo on the remote terminal, so text sent with Write is not read
            // back as server output.
            var modes = new System.Collections.Generic.Dictionary<TerminalModes, uint> { { TerminalModes.ECHO, 0 } };
            // Terminal of 80x24 characters and 800x600 pixels, with a 4096-byte stream buffer.
            var stream = client.CreateShellStream("xterm", 80, 24, 800, 600, 4096, modes);

            return new SshAuthTransport(client, stream);
        }
        catch
        {
            try { client.Dispose(); } catch { }
            // Whatever exception followed a refused key is replaced by HostKeyRefusedException
            // carrying the verdict; any other failure is rethrown unchanged.
            if (verdict is { Trusted: false } refused) throw new Systems.HostKeyRefusedException(refused);
            throw;
        }
    }

    public void Write(string text)
    {
        Stream.Write(text);
        Stream.Flush();
    }

    public async Task<string?> ReadAsync(TimeSpan timeout)
    {
        try
        {
            var deadline = DateTime.UtcNow + timeout;
            var buffer = new byte[4096];
            var chars = new char[buffer.Length + 1];

            // Polls every 50 ms until the deadline and returns the first chunk that decodes to at
            // least one character.
            while (DateTime.UtcNow < deadline)
            {
                if (Stream.DataAvailable)
                {
                    int n = Stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0) continue;
                    int c = _decoder.GetChars(buffer, 0, n, chars, 0);
                    // c is 0 when the bytes are only the start of a multi-byte character; the
                    // decoder keeps them and the loop reads on.
                    if (c <= 0) continue;
                    return new string(chars, 0, c);
                }

                if (!Client.IsConnected) return null;
                await Task.Delay(50);
            }
        }
        catch { }

        // Null covers timeout, disconnect and any swallowed exception alike.
        return null;
    }

    /// <summary>
    /// Discards only what is already buffered and never waits for more.
    /// </summary>
    public void Drain()
    {
        try
        {
            var buffer = new byte[4096];
            while (Stream.DataAvailable) Stream.Read(buffer, 0, buffer.Length);
        }
        catch { }
    }

    public void Dispose()
    {
        // The shell stream is closed before the client that owns its connection.
        try { Stream.Dispose(); } catch { }
        try { Client.Dispose(); } catch { }
    }
}

/// <summary>
/// Direct TCP transport, the alternative to the SSH gateway.
///
/// Connect, read and write are bounded by timeouts so a session that has gone dead cannot block forever.
/// </summary>
internal sealed class TcpAuthTransport : IOnlineAuthTransport
{
    internal TcpClient Client { get; }
    internal NetworkStream Stream { get; }
    private readonly System.Text.Decoder _decoder = new UTF8Encoding(false).GetDecoder();

    private TcpAuthTransport(TcpClient client, NetworkStream stream)
    {
        Client = client;
        Stream = stream;
    }

    internal static async Task<TcpAuthTransport> ConnectAsync(string host, int port)
    {
        OnlineTestGuard.CheckHost(host);
        var client = new TcpClient { NoDelay = true };
        try
        {
            var connect = client.ConnectAsync(host, port);
            // Races the connect against a 10-second delay; on timeout the catch disposes the
            // client.
            if (await Task.WhenAny(connect, Task.Delay(10_000)) != connect)
                throw new TimeoutException();
            // Rethrows the connect's own exception if it faulted.
            await connect;

            var stream = client.GetStream();
            // ReadTimeout bounds synchronous reads such as those in Drain; ReadAsync relies on its
            // own token instead.
            stream.ReadTimeout = 30_000;
            stream.WriteTimeout = 10_000;
            return new TcpAuthTransport(client, stream);
        }
        catch
        {
            try { client.Dispose(); } catch { }
            throw;
        }
    }

    public void Write(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        Stream.Write(bytes, 0, bytes.Length);
        Stream.Flush();
    }

    public async Task<string?> ReadAsync(TimeSpan timeout)
    {
        try
        {
            var buffer = new byte[4096];
            // When the token fires or the read fails, the catch returns null, the same result as a
            // closed connection (n == 0).
            using var cts = new System.Threading.CancellationTokenSource(timeout);
            int n = await Stream.ReadAsync(buffer, 0, buffer.Length, cts.Token);
            if (n == 0) return null;
            var chars = new char[n + 1];
            // Unlike the SSH path, this can return an empty string when only part of a multi-byte
            // character arrived.
            int c = _decoder.GetChars(buffer, 0, n, chars, 0);
            return new string(chars, 0, c);
        }
        catch { return null; }
    }

    public void Drain()
    {
        try
        {
            var buffer = new byte[4096];
            while (Stream.DataAvailable) Stream.Read(buffer, 0, buffer.Length);
        }
        catch { }
    }

    public void Dispose()
    {
        // Disposing the TcpClient also closes the NetworkStream taken from it.
        try { Client.Dispose(); } catch { }
    }
}
