using UsurperRemake.Items;
using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The bounty board's and the auction house's table cells and screens.</summary>
public abstract partial class BaseLocation
{
    /// <summary>A bounty row fills the board's divider: two spaces and 60 columns.</summary>
    private const int BountyRowWidth = 62;
    /// <summary>What comes before the gold cell: indent, number (4), target (20) and their spaces.</summary>
    private const int BountyGoldColumn = 28;
    private const int BountyGoldWidth = 13;
    private const int DefaultAuctionHours = 24;

    /// <summary>The board's column names; a screen reader gets them as a sentence, as it hears no alignment.</summary>
    private string BountyHeader() => IsScreenReader
        ? Loc.Get("base.bounty_columns_sr")
        : $"  {"#",-4} {Cell(Loc.Get("base.bounty_col_target"), 20)} {Loc.Get("base.bounty_col_reward").PadLeft(BountyGoldWidth)} {Loc.Get("base.bounty_col_placed_by")}";

    /// <summary>Text cut to the width and padded to it.</summary>
    private static string Cell(string text, int width) => Truncate(text, width).PadRight(width);

    /// <summary>The reward, right-aligned, and the space after it.</summary>
    private static string BountyAmountCell(long amount) => Loc.Get("base.bounty_amount_cell", amount.ToString("N0")).PadLeft(BountyGoldWidth) + " ";

    /// <summary>The placer's column takes what the gold cell leaves of the row (a huge reward leaves less).</summary>
    private static int BountyPlacedByWidth(string goldCell) => Math.Max(8, BountyRowWidth - BountyGoldColumn - goldCell.Length);

    /// <summary>The listing table's column names, aligned with BrowseAuctions' rows; a sentence for a screen reader.</summary>
    private string AuctionListHeader() => IsScreenReader
        ? Loc.Get("base.auction_columns_sr")
        : $"  {"#",-4} {Cell(Loc.Get("base.auction_col_item"), AuctionItemWidth)} {Cell(Loc.Get("base.auction_col_stats"), 16)} " +
          $"{Loc.Get("base.auction_col_price"),10} {Cell(Loc.Get("base.auction_col_seller"), AuctionSellerWidth)} {Loc.Get("base.auction_col_time")}";

    /// <summary>One listing up close; anyone but its seller may buy it.</summary>
    private async Task ShowAuctionItemDetails(AuctionListing listing, Item item, string username, SqlSaveBackend backend)
    {
        gms.ClearScreen();
        WriteBoxHeader(Truncate(listing.ItemName, 70), "bright_cyan");
        if (item == null)
        {
            gms.WriteLine(Loc.Get("base.auction_item_unreadable"), "red");
            await gms.PressAnyKey();
            return;
        }
        gms.WriteLine(Loc.Get("base.auction_detail_kind", GetItemTypeName(item.Type), GetItemStatsCompact(item)), "white");
        if (item.MinLevel > 0) gms.WriteLine(Loc.Get("base.auction_detail_level", item.MinLevel), "white");
        if (item.IsCursed) gms.WriteLine(Loc.Get("base.auction_detail_cursed"), "bright_red");
        gms.WriteLine(Loc.Get("base.auction_detail_offer", listing.Seller, listing.Price.ToString("N0")), "bright_yellow");
        gms.WriteLine("");
        if (listing.Seller.Equals(username, StringComparison.OrdinalIgnoreCase))
        {
            gms.WriteLine(Loc.Get("base.auction_own_listing"), "gray");
            await gms.PressAnyKey();
            return;
        }
        if (!await gms.AskYesNoAsync(Loc.Get("base.auction_buy_prompt", listing.Price.ToString("N0")))) return;

        // The row is claimed last: once it is marked sold the seller is owed, so the buyer must be able to pay.
        string? refusal = currentPlayer.Gold < listing.Price ? "base.auction_too_poor"
            : currentPlayer.IsInventoryFull ? "base.auction_pack_full"
            : !backend.BuyAuction(listing.Id, currentPlayer.DisplayName) ? "base.auction_gone"
            : null;
        if (refusal != null)
        {
            gms.WriteLine(Loc.Get(refusal), "red");
            await Pacing.Wait(1500);
            return;
        }
        currentPlayer.Gold -= listing.Price;
        currentPlayer.Inventory.Add(item);
        await GameEngine.Instance.SaveCurrentGame();
        gms.WriteLine(Loc.Get("base.auction_bought", ItemLabel(item), listing.Price.ToString("N0")), "bright_green");
        await Pacing.Wait(1500);
    }

    /// <summary>Puts an item from the pack up for sale at a price, for DefaultAuctionHours.</summary>
    private async Task SellOnAuction(SqlSaveBackend backend)
    {
        string key = SaveSystem.SaveKey(currentPlayer);
        var pack = currentPlayer.Inventory;
        if (pack.Count == 0)
        {
            gms.WriteLine(Loc.Get("base.auction_nothing_to_sell"), "red");
            await Pacing.Wait(1500);
            return;
        }

        gms.ClearScreen();
        WriteSectionHeader(Loc.Get("base.auction_sell_header"), "bright_cyan");
        for (int i = 0; i < pack.Count; i++)
            WriteSRMenuOption((i + 1).ToString(), $"{ItemLabel(pack[i])} ({GetItemStatsCompact(pack[i])})");
        int n = await gms.GetValidNumber(Loc.Get("base.auction_sell_which"), pack.Count);
        if (n == 0) return;
        var item = pack[n - 1];

        var priceText = (await gms.GetInput(Loc.Get("base.auction_price_prompt"))).Trim();
        // Only a positive whole number of gold is a price.
        if (!long.TryParse(priceText, out long price) || price < 1)
        {
            gms.WriteLine(Loc.Get("base.auction_bad_price"), "red");
            await Pacing.Wait(1500);
            return;
        }

        backend.ListAuction(key, currentPlayer.DisplayName, ItemLabel(item), ItemJson.Store(item), price, DefaultAuctionHours);
        pack.Remove(item);
        // Saved at once, so the item is never both listed and still in the saved pack.
        await GameEngine.Instance.SaveCurrentGame();
        gms.WriteLine(Loc.Get("base.auction_listed", ItemLabel(item), price.ToString("N0"), DefaultAuctionHours), "bright_green");
        await Pacing.Wait(1500);
    }

    /// <summary>
    /// The player's listings. The gold of sales is paid out and unsold items whose time ended come
    /// back to the pack (while it has room); any listing not yet sold can be taken back.
    /// </summary>
    private async Task ShowMyAuctions(SqlSaveBackend backend)
    {
        string key = SaveSystem.SaveKey(currentPlayer);
        gms.ClearScreen();
        WriteSectionHeader(Loc.Get("base.auction_mine_header"), "bright_cyan");
        foreach (var (name, price, buyer) in backend.CollectAuctionProceeds(key))
        {
            currentPlayer.Gold += price;
            gms.WriteLine(Loc.Get("base.auction_sold", name, buyer, price.ToString("N0")), "bright_green");
        }
        foreach (var ended in backend.GetMyAuctionListings(key).Where(l => l.ExpiresAt <= DateTime.UtcNow))
            if (TakeBackAuction(backend, ended, key))
                gms.WriteLine(Loc.Get("base.auction_returned", ended.ItemName), "yellow");
        await GameEngine.Instance.SaveCurrentGame();

        var mine = backend.GetMyAuctionListings(key);
        if (mine.Count == 0)
        {
            gms.WriteLine(Loc.Get("base.auction_none_listed"), "gray");
            await gms.PressAnyKey();
            return;
        }
        for (int i = 0; i < mine.Count; i++)
        {
            var left = mine[i].ExpiresAt - DateTime.UtcNow;
            string time = left <= TimeSpan.Zero ? Loc.Get("base.auction_ended") : Loc.Get("base.auction_hours_left", Math.Ceiling(left.TotalHours));
            WriteSRMenuOption((i + 1).ToString(), Loc.Get("base.auction_my_entry", mine[i].ItemName, mine[i].Price.ToString("N0"), time));
        }
        int n = await gms.GetValidNumber(Loc.Get("base.auction_take_back_which"), mine.Count);
        if (n == 0) return;
        if (TakeBackAuction(backend, mine[n - 1], key))
        {
            await GameEngine.Instance.SaveCurrentGame();
            gms.WriteLine(Loc.Get("base.auction_returned", mine[n - 1].ItemName), "bright_green");
        }
        else gms.WriteLine(Loc.Get(currentPlayer.IsInventoryFull ? "base.auction_pack_full" : "base.auction_gone"), "red");
        await Pacing.Wait(1500);
    }

    /// <summary>Brings an unsold listing's item back to the pack; false when the pack is full or it was sold meanwhile.</summary>
    private bool TakeBackAuction(SqlSaveBackend backend, AuctionListing listing, string key)
    {
        if (currentPlayer.IsInventoryFull) return false;
        // Read before the row goes, so an unreadable item stays listed rather than vanishing.
        var item = ItemJson.ReadStore(listing.ItemJson);
        if (!backend.TakeBackAuction(listing.Id, key)) return false;
        currentPlayer.Inventory.Add(item);
        return true;
    }
}
