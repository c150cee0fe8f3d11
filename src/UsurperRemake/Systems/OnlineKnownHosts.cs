using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UsurperRemake.Systems;

/// <summary>
/// Gates this machine has introduced itself to. Lives beside the saved
/// logins, one line per gate so it stays readable.
/// </summary>
static class OnlineKnownHosts
{
    internal const string FileName = "online_known_hosts.txt";
    internal static string DefaultPath => Path.Combine(OnlineLoginStore.DirectoryPath, FileName);

    /// <summary>[host]:port, lower-cased host, ssh-keyscan's own entry form.</summary>
    internal static string EntryName(string host, int port)
        => $"[{OnlineLoginStore.NormalizeHost(host)}]:{port}";

    /// <summary>The recorded (type, sha256) for a gate, or null if unknown.</summary>
    internal static (string Type, string Sha256)? Find(string path, string host, int port)
    {
        string name = EntryName(host, port);
        foreach (string raw in ReadLines(path) ?? new List<string>())
        {
            // line format is exactly "name type sha256"
            string[] fields = raw.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Lines with any other field count are skipped, not treated as errors. The first match
            // wins; duplicates can only come from hand edits, since Add keeps one line per entry.
            if (fields.Length == 3 && fields[0] == name)
                return (fields[1], fields[2]);
        }
        return null;
    }

    /// <summary>
    /// Record a gate, replacing any old line for it. Written atomically -- a
    /// new file fully formed, then moved over the old -- so an interrupted
    /// write leaves the previous file intact. Returns false (with a log line)
    /// when the file cannot be written: the gate stays a first-use every boot.
    /// </summary>
    internal static bool Add(string path, string host, int port, string type, string fingerprint)
    {
        string name = EntryName(host, port);
        List<string> lines = ReadLines(path);
        // Null means the read failed, as distinct from a missing file, which yields an empty list.
        if (lines == null)
            return false; // unreadable now; do not overwrite what we could not read
        // Drops every line whose first field is this entry, malformed ones included, so the
        // rewritten file holds exactly one line for it. Other lines, even malformed ones, are kept
        // as they were.
        List<string> updated = lines.Where(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() != name).ToList();
        updated.Add($"{name} {type} {fingerprint}");

        // one-of-a-kind temp name: two processes remembering different gates
        // at once must not share (and corrupt) the same .tmp
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            byte[] bytes = Encoding.UTF8.GetBytes(string.Join("\n", updated) + "\n");
            var options = new FileStreamOptions
            {
                Mode = FileMode.CreateNew, Access = FileAccess.Write, Share = FileShare.None
            };
            if (!OperatingSystem.IsWindows())
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            using (var stream = new FileStream(temp, options))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush(flushToDisk: true);
            }
            // The rename replaces the old file in one step. Readers see either the old list or the
            // new one.
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            try { if (File.Exists(temp)) File.Delete(temp); } catch { }
            DebugLogger.Instance.LogWarning("ONLINE_PLAY", $"Could not write {path} ({ex.GetType().Name})");
            return false;
        }
    }

    private static List<string> ReadLines(string path)
    {
        try
        {
            return File.Exists(path)
                ? File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToList()
                : new List<string>();
        }
        catch (Exception ex)
        {
            DebugLogger.Instance.LogWarning("ONLINE_PLAY", $"Could not read {path} ({ex.GetType().Name})");
            return null;
        }
    }
}
