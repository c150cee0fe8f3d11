using UsurperRemake.BBS;

namespace UsurperRemake.Systems;

/// <summary>
/// Online mode's shared presence and state: where each online player is, the news every
/// player reads, and the player's own state written where the others see it.
/// </summary>
public class OnlineStateManager
{
    public static OnlineStateManager Instance { get; } = new();

    /// <summary>Running only in online mode, once started.</summary>
    public static bool IsActive { get; private set; }

    /// <summary>Players seen this recently count as online.</summary>
    public static readonly TimeSpan OnlineWindow = TimeSpan.FromMinutes(10);

    private SqlSaveBackend? backend;

    /// <summary>The newest shared news the player holds; kept in the save, so what came while they were away is read next time.</summary>
    public long LastNewsId { get; set; }

    /// <summary>Starts online mode for this process's player on the shared database.</summary>
    public void Start(SqlSaveBackend database)
    {
        backend = database;
        IsActive = true;
    }

    public void Stop()
    {
        backend?.ClearPresence(OnlineKey);
        IsActive = false;
    }

    /// <summary>The player's key among the online players: the account name, lower case.</summary>
    public string OnlineKey => DoorMode.OnlineUsername.ToLowerInvariant();

    /// <summary>Records where the player is, and brings in the news the others have made since.</summary>
    public void UpdateLocation(string location)
    {
        if (backend == null) return;
        backend.SetPresence(OnlineKey, GameEngine.Instance.CurrentPlayer?.DisplayName ?? DoorMode.OnlineUsername, location);
        BringInNews();
    }

    /// <summary>The shared news posted since, kept in the player's news and not posted again: the shared news holds it already.</summary>
    private void BringInNews()
    {
        foreach (var (id, text) in backend!.GetNewsAfter(LastNewsId))
        {
            NewsSystem.Instance.Keep(text);
            LastNewsId = id;
        }
    }

    public Task<List<OnlinePlayerInfo>> GetOnlinePlayers() => Task.FromResult(backend?.GetPresentPlayers(OnlineWindow) ?? new());

    /// <summary>Writes the player's state where the other players read it: the save in the shared database.</summary>
    public Task SaveAllSharedState() => GameEngine.Instance.SaveCurrentGame();

    /// <summary>News every online player reads, the player too, from the next place they go.</summary>
    public void AddNews(string text, string category) => backend?.AddNews(text, category);

    /// <summary>The player's own news: shared, and in the player's news at once, after what came in before it.</summary>
    public void ShareNews(string text)
    {
        backend!.AddNews(text, "news");
        BringInNews();
    }
}
