using UsurperRemake.BBS;

namespace UsurperRemake.Systems;

/// <summary>
/// Saving and loading the game through the backend in use: JSON files in the data folder
/// single-player, the shared SQLite database in online mode.
/// </summary>
public class SaveSystem
{
    public static SaveSystem Instance { get; } = new();

    public ISaveBackend Backend { get; set; } = new FileSaveBackend(Path.Combine(UserDataPaths.Get(), "saves"));

    /// <summary>The key a player is saved under: the account online, the character's name otherwise.</summary>
    public static string SaveKey(Character player) => DoorMode.IsOnlineMode ? DoorMode.OnlineUsername : player.Name1;

    public async Task SaveGame(Player player)
    {
        await Backend.WriteGameData(SaveKey(player), new SaveGameData
        {
            SavedAt = DateTime.UtcNow,
            Player = player,
            CurrentDay = DailySystemManager.Instance.CurrentDay,
        });
    }

    /// <summary>Loads a save and restores the world it holds; null when there is none.</summary>
    public async Task<Player?> LoadGame(string key)
    {
        var data = await Backend.ReadGameData(key);
        if (data?.Player == null) return null;
        DailySystemManager.Instance.CurrentDay = data.CurrentDay;
        return data.Player;
    }
}
