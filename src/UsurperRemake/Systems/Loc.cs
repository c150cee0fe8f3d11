using System.Globalization;
using System.Text.Json;

namespace UsurperRemake.Systems;

/// <summary>
/// Player-facing text by key, from the English JSON shipped inside the program. An unknown
/// key shows the key itself; arguments fill {0}, {1}, ... Only English ships, so every
/// language code answers in English.
/// </summary>
public static class Loc
{
    private static readonly Lazy<Dictionary<string, string>> Texts = new(() =>
    {
        using var stream = typeof(Loc).Assembly.GetManifestResourceStream("en.json");
        return stream == null ? new() : JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new();
    });

    public static bool Has(string key) => Texts.Value.ContainsKey(key);

    public static string Get(string key, params object[] args)
    {
        if (!Texts.Value.TryGetValue(key, out var text)) return key;
        if (args == null || args.Length == 0) return text;
        return string.Format(CultureInfo.InvariantCulture, text, args);
    }

    public static string GetIn(string lang, string key, params object[] args) => Get(key, args);
}
