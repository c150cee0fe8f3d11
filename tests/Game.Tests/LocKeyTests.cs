/*
 * Scans the game's source trees for quoted strings shaped like dotted localisation keys and
 * requires each one to resolve through Loc.Has. A second test pins Loc's fallbacks: an unknown key
 * echoes back, and arguments are filled in order.
 */
using System.Text.RegularExpressions;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class LocKeyTests
{
    /// <summary>
    /// Walks up from the test binary's folder until it finds a folder holding Game.csproj. If it
    /// reaches the filesystem root first, GetDirectoryName yields null and Path.Combine throws.
    /// </summary>
    private static string RepoRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    /// <summary>Every literal key in the compiled sources has English text.</summary>
    [Fact]
    public void EveryLiteralKeyInCompiledSourcesHasEnglishText()
    {
        var root = RepoRoot();
        var files = new[] { "src", "stubs" }.Select(d => Path.Combine(root, d))
            .SelectMany(d => Directory.GetFiles(d, "*.cs", SearchOption.AllDirectories));
        // A match needs lower-case dot-separated segments, at least one dot and a final segment
        // ending in a letter or digit. For example, "inn.drink_no_gold" matches, while "Inn.x" and
        // "inn." do not.
        var key = new Regex("\"([a-z][a-z0-9_]*(?:\\.[a-z0-9_]*[a-z0-9])+)\"");
        // Final segments that mark file extensions or web domains, such as "save.json", so those
        // literals are not taken for keys.
        var notKeys = new HashSet<string> { "json", "txt", "log", "tmp", "db", "cs", "md", "sqlite", "example", "com", "org", "net" };
        // Only lines that begin with // are skipped; a comment trailing code on the same line is
        // still scanned.
        var missing = files.SelectMany(f => File.ReadLines(f).Where(l => !l.TrimStart().StartsWith("//"))
                .SelectMany(l => key.Matches(l).Select(m => m.Groups[1].Value)))
            .Where(k => !notKeys.Contains(k[(k.LastIndexOf('.') + 1)..]) && !Loc.Has(k))
            .Distinct().ToList();
        Assert.Empty(missing);
    }

    [Fact]
    public void UnknownKeyShowsTheKeyAndArgumentsAreFilled()
    {
        // A key with no text comes back unchanged, so a missing entry shows on screen as its key.
        Assert.Equal("no.such.key", Loc.Get("no.such.key"));
        // The expected sentence is English, so the German lookup for this key ends in the English
        // wording, with "Ann" and 3 placed in order.
        Assert.Equal("Welcome back, Ann (level 3).", Loc.GetIn("de", "main_menu.loaded", "Ann", 3));
    }
}
