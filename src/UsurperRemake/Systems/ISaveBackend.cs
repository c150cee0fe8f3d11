namespace UsurperRemake.Systems;

/// <summary>Where saves are kept: JSON files single-player, the SQLite database online.</summary>
public interface ISaveBackend
{
    Task<SaveGameData?> ReadGameData(string key);
    Task WriteGameData(string key, SaveGameData data);
    Task DeleteGameData(string key);
    /// <summary>The keys of the saves kept, most recently written first.</summary>
    List<string> ListSaves();
}
