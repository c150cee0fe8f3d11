using System.Text.Json;

namespace UsurperRemake.Systems;

/// <summary>Single-player saves: one JSON file per character in the data folder's saves/.</summary>
public class FileSaveBackend : ISaveBackend
{
    private readonly string folder;

    public FileSaveBackend(string folder)
    {
        this.folder = folder;
        Directory.CreateDirectory(folder);
    }

    private string PathFor(string key)
        => Path.Combine(folder, string.Concat(key.Select(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_' ? ch : '_')) + ".json");

    public async Task<SaveGameData?> ReadGameData(string key)
    {
        var path = PathFor(key);
        if (!File.Exists(path)) return null;
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<SaveGameData>(stream, SaveSystem.JsonOptions);
    }

    public async Task WriteGameData(string key, SaveGameData data)
    {
        // Written beside the save and moved over it, so a failed write leaves the old save whole.
        var path = PathFor(key);
        var temp = path + ".tmp";
        await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(data, SaveSystem.JsonOptions));
        File.Move(temp, path, true);
    }

    public Task DeleteGameData(string key)
    {
        File.Delete(PathFor(key));
        return Task.CompletedTask;
    }

    public List<string> ListSaves()
        => new DirectoryInfo(folder).GetFiles("*.json").OrderByDescending(f => f.LastWriteTimeUtc)
            .Select(f => Path.GetFileNameWithoutExtension(f.Name)).ToList();
}
