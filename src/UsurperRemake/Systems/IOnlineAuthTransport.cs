/*
 * Declares a disposable text channel with timed reads, writes and draining.
 */
using System.Net.WebSockets;

namespace UsurperRemake.Systems;

internal interface IOnlineAuthTransport : IDisposable
{
    void Write(string text);
    Task<string> ReadAsync(TimeSpan timeout);
    void Drain();
}
