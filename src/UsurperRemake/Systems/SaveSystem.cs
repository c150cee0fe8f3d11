using System.Text.Json;
using UsurperRemake.BBS;

namespace UsurperRemake.Systems;

/// <summary>
/// Saving and loading the game through the backend in use: JSON files in the data folder
/// single-player, the shared SQLite database in online mode.
/// </summary>
public class SaveSystem
{
    public static SaveSystem Instance { get; } = new();

    /// <summary>How saves are written: fields too, so tuples keep their values.</summary>
    public static readonly JsonSerializerOptions JsonOptions = new() { IncludeFields = true };

    /// <summary>Automatic saves come at most this often.</summary>
    public static readonly TimeSpan AutoSaveInterval = TimeSpan.FromSeconds(30);

    public ISaveBackend Backend { get; set; } = new FileSaveBackend(Path.Combine(UserDataPaths.Get(), "saves"));

    private DateTime lastAutoSave = DateTime.MinValue;

    /// <summary>The key a player is saved under: the account online, the character's name otherwise.</summary>
    public static string SaveKey(Character player) => DoorMode.IsOnlineMode ? DoorMode.OnlineUsername : player.Name1;

    public async Task SaveGame(Player player)
    {
        UsurperRemake.Locations.DungeonLocation.FlushActiveFloorForSave(player);
        await Backend.WriteGameData(SaveKey(player), new SaveGameData
        {
            SavedAt = DateTime.UtcNow,
            Player = player,
            CurrentDay = DailySystemManager.Instance.CurrentDay,
            MinuteOfDay = DailySystemManager.Instance.MinuteOfDay,
            News = NewsSystem.Instance.Items,
            LastNewsId = OnlineStateManager.Instance.LastNewsId,
            NPCs = NPCSpawnSystem.Instance.ActiveNPCs,
            Marriages = NPCMarriageRegistry.Instance.GetAllMarriages(),
            GrowingChildren = FamilySystem.Instance.Children,
            DyingMessages = NPCPetitionSystem.DyingMessages,
            DungeonPartyNPCIds = GameEngine.Instance.DungeonPartyNPCIds,
            DungeonPartyPlayerNames = GameEngine.Instance.DungeonPartyPlayerNames,
            Duelist = UsurperRemake.Locations.DungeonLocation.GetRecurringDuelist(player.ID ?? player.Name),
            StorySystems = new StorySystemsData
            {
                Companions = CompanionSystem.Instance.Companions,
                DepartedCompanions = CompanionSystem.Instance.Departed,
                Stranger = StrangerEncounterSystem.Instance,
                Story = StoryProgressionSystem.Instance,
                Ocean = OceanPhilosophySystem.Instance,
                Amnesia = AmnesiaSystem.Instance,
            },
        });
    }

    /// <summary>Loads a save and restores the world it holds; null when there is none.</summary>
    public async Task<Player?> LoadGame(string key)
    {
        var data = await Backend.ReadGameData(key);
        if (data?.Player == null) return null;
        Restore(data);
        return data.Player;
    }

    /// <summary>Puts the world back as a save holds it; an empty save gives a new world.</summary>
    public static void Restore(SaveGameData data)
    {
        DailySystemManager.Instance.CurrentDay = data.CurrentDay;
        DailySystemManager.Instance.MinuteOfDay = data.MinuteOfDay;
        NewsSystem.Instance.Items = data.News ?? new();
        OnlineStateManager.Instance.LastNewsId = data.LastNewsId;
        var story = data.StorySystems ?? new StorySystemsData { Companions = CompanionSystem.CreateRoster() };
        CompanionSystem.Instance.Companions = story.Companions;
        CompanionSystem.Instance.Departed = story.DepartedCompanions;
        StrangerEncounterSystem.Instance = story.Stranger;
        StoryProgressionSystem.Instance = story.Story;
        OceanPhilosophySystem.Instance = story.Ocean;
        AmnesiaSystem.Instance = story.Amnesia;
        UsurperRemake.Locations.DungeonLocation.ForgetDuelists();
        if (data.Duelist is { } d && data.Player != null)
            UsurperRemake.Locations.DungeonLocation.RestoreRecurringDuelist(data.Player.ID ?? data.Player.Name, d.Item1, d.Item2, d.Item3, d.Item4, d.Item5, d.Item6, d.Item7, d.Item8);
        NPCSpawnSystem.Instance.ActiveNPCs = data.NPCs ?? new();
        NPCMarriageRegistry.Instance.RestoreMarriages(data.Marriages ?? new());
        FamilySystem.Instance.Children = data.GrowingChildren ?? new();
        NPCPetitionSystem.DyingMessages = new(data.DyingMessages ?? new(), StringComparer.OrdinalIgnoreCase);
        GameEngine.Instance.SetDungeonPartyNPCs(data.DungeonPartyNPCIds ?? new());
        GameEngine.Instance.SetDungeonPartyPlayers(data.DungeonPartyPlayerNames ?? new());
        GameEngine.PendingNotifications.Clear();
        UsurperRemake.Locations.LocationManager.Reset();
    }

    /// <summary>Saves the player unless an automatic save was made only moments ago.</summary>
    public async Task AutoSave(Character character)
    {
        if (character is not Player player || DateTime.UtcNow - lastAutoSave < AutoSaveInterval) return;
        lastAutoSave = DateTime.UtcNow;
        await SaveGame(player);
    }

    /// <summary>Lets the next automatic save happen at once.</summary>
    public void ResetAutoSaveThrottle() => lastAutoSave = DateTime.MinValue;
}
