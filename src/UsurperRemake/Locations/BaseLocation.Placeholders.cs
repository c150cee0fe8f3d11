using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>Members of every location whose jobs come with later work.</summary>
public abstract partial class BaseLocation
{
    protected Task ShowMailbox() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    protected Task ShowTradeMenu() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private string BountyHeader() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static string Cell(string text, int width) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static string BountyAmountCell(long amount) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private static int BountyPlacedByWidth(string goldCell) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private string AuctionListHeader() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private Task ShowAuctionItemDetails(AuctionListing listing, Item item, string username, SqlSaveBackend backend) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private Task SellOnAuction(SqlSaveBackend backend) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    private Task ShowMyAuctions(SqlSaveBackend backend) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
