using System.Globalization;

namespace UsurperRemake.Systems;

/// <summary>The shared market of online mode: bounties, the auction house and the list of players.</summary>
public partial class SqlSaveBackend
{
    /// <summary>
    /// A bounty stands once posted. An auction is 'active' until bought ('sold', the buyer named)
    /// or past its time ('expired'); sold and expired rows wait for the seller, who collects the
    /// gold or takes the item back in their own process: a save written by another process would
    /// be overwritten by the seller's next one.
    /// </summary>
    private const string MarketSchema = @"
            CREATE TABLE IF NOT EXISTS bounties (id INTEGER PRIMARY KEY AUTOINCREMENT, placed_by TEXT NOT NULL COLLATE NOCASE,
                target TEXT NOT NULL COLLATE NOCASE, amount INTEGER NOT NULL, created_at TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS auctions (id INTEGER PRIMARY KEY AUTOINCREMENT, seller_key TEXT NOT NULL COLLATE NOCASE,
                seller TEXT NOT NULL, item_name TEXT NOT NULL, item_json TEXT NOT NULL, price INTEGER NOT NULL,
                expires_at TEXT NOT NULL, status TEXT NOT NULL DEFAULT 'active', buyer TEXT);";

    private const string ListingColumns = "id, seller, item_name, item_json, price, expires_at";

    // ---- Bounties ----

    /// <summary>The largest bounties first.</summary>
    public Task<List<BountyInfo>> GetActiveBounties(int limit)
        => Task.FromResult(Bounties("SELECT id, target, amount, placed_by FROM bounties ORDER BY amount DESC, id LIMIT $p0", limit));

    public int GetActiveBountyCount(string placedBy)
        => Convert.ToInt32(Query("SELECT COUNT(*) FROM bounties WHERE placed_by = $p0", placedBy)[0][0]);

    public Task<List<BountyInfo>> GetBountiesOnPlayer(string target)
        => Task.FromResult(Bounties("SELECT id, target, amount, placed_by FROM bounties WHERE target = $p0 ORDER BY amount DESC, id", target));

    public Task PlaceBounty(string placedBy, string target, long amount)
    {
        Execute("INSERT INTO bounties (placed_by, target, amount, created_at) VALUES ($p0, $p1, $p2, $p3)", placedBy, target, amount, Now());
        return Task.CompletedTask;
    }

    private List<BountyInfo> Bounties(string sql, object value)
        => Query(sql, value).Select(r => new BountyInfo((long)r[0]!, (string)r[1]!, (long)r[2]!, (string)r[3]!)).ToList();

    /// <summary>Every saved character: account, the name shown in the world and level.</summary>
    public Task<List<PlayerSummary>> GetAllPlayerSummaries()
        => Task.FromResult(Query("SELECT username, json_extract(data, '$.Player.DisplayName'), json_extract(data, '$.Player.Level') FROM game_saves " +
                                 "WHERE json_extract(data, '$.Player.DisplayName') IS NOT NULL ORDER BY username")
            .Select(r => new PlayerSummary((string)r[0]!, (string)r[1]!, Convert.ToInt32(r[2] ?? 1L))).ToList());

    // ---- Auction house ----

    /// <summary>Unsold listings past their time leave the hall and wait for their sellers (see MarketSchema).</summary>
    public Task CleanupExpiredAuctions()
    {
        Execute("UPDATE auctions SET status = 'expired' WHERE status = 'active' AND expires_at <= $p0", Now());
        return Task.CompletedTask;
    }

    /// <summary>What is for sale, the soonest to end first.</summary>
    public Task<List<AuctionListing>> GetActiveAuctionListings(int limit)
        => Task.FromResult(Listings($"SELECT {ListingColumns} FROM auctions WHERE status = 'active' ORDER BY expires_at, id LIMIT $p0", limit));

    /// <summary>A seller's listings not yet bought, on sale or expired.</summary>
    public List<AuctionListing> GetMyAuctionListings(string sellerKey)
        => Listings($"SELECT {ListingColumns} FROM auctions WHERE seller_key = $p0 AND status <> 'sold' ORDER BY expires_at, id", sellerKey);

    public void ListAuction(string sellerKey, string seller, string itemName, string itemJson, long price, int hours)
        => Execute("INSERT INTO auctions (seller_key, seller, item_name, item_json, price, expires_at) VALUES ($p0, $p1, $p2, $p3, $p4, $p5)",
            sellerKey, seller, itemName, itemJson, price, DateTime.UtcNow.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss"));

    /// <summary>Marks a listing sold to the buyer; false when it was sold, taken back or ended meanwhile.</summary>
    public bool BuyAuction(long id, string buyer)
        => Execute("UPDATE auctions SET status = 'sold', buyer = $p1 WHERE id = $p0 AND status = 'active' AND expires_at > $p2", id, buyer, Now()) == 1;

    /// <summary>Takes an unsold listing off the books for its seller; false when it was sold meanwhile.</summary>
    public bool TakeBackAuction(long id, string sellerKey)
        => Execute("DELETE FROM auctions WHERE id = $p0 AND seller_key = $p1 AND status <> 'sold'", id, sellerKey) == 1;

    /// <summary>The seller's sales since he last looked, removed as they are handed over.</summary>
    public List<(string ItemName, long Price, string Buyer)> CollectAuctionProceeds(string sellerKey)
    {
        var sales = new List<(string ItemName, long Price, string Buyer)>();
        foreach (var row in Query("DELETE FROM auctions WHERE seller_key = $p0 AND status = 'sold' RETURNING item_name, price, buyer", sellerKey))
        {
            string itemName = (string)row[0]!;
            long price = Convert.ToInt64(row[1]);
            string buyer = (string?)row[2] ?? "";
            sales.Add((itemName, price, buyer));
        }
        return sales;
    }

    private List<AuctionListing> Listings(string sql, object value)
        => Query(sql, value).Select(r => new AuctionListing((long)r[0]!, (string)r[1]!, (string)r[2]!, (string)r[3]!, (long)r[4]!,
            DateTime.ParseExact((string)r[5]!, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal))).ToList();
}
