namespace UsurperRemake.Systems;

/// <summary>
/// The town's news: what happened, newest last. The Inn's gossip and the bartender draw on
/// it; important items also reach the player as a notice on the next location entry.
/// </summary>
public class NewsSystem
{
    public static NewsSystem Instance { get; } = new();

    public const int MaxItems = 100;

    public List<NewsItem> Items { get; set; } = new();

    public void Newsy(string text) => Newsy(false, text);

    /// <summary>
    /// Records a piece of news; an important one is also queued as a notice. Online it goes to
    /// the shared news, which every online player reads, and comes back from there into this list.
    /// </summary>
    public void Newsy(bool important, string text)
    {
        if (OnlineStateManager.IsActive)
            OnlineStateManager.Instance.ShareNews(text);
        else
            Keep(text);
        if (important) GameEngine.PendingNotifications.Enqueue(text);
    }

    /// <summary>Keeps an item in the player's own news, the oldest dropping out past the limit.</summary>
    public void Keep(string text)
    {
        Items.Add(new NewsItem(DailySystemManager.Instance.CurrentDay, text));
        if (Items.Count > MaxItems) Items.RemoveAt(0);
    }

    /// <summary>The newest items, newest first.</summary>
    public List<string> GetRecentGossip(int count)
        => Items.AsEnumerable().Reverse().Take(count).Select(n => n.Text).ToList();
}
