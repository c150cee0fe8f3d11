using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>Members of every location whose jobs come with later work.</summary>
public abstract partial class BaseLocation
{
    protected Task ShowInventory() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowActiveQuests() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowJournal() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowProgressionRoadmap() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowGoldStatus() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowHealthStatus() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowMaterials() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowTownHall() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowFounderHubMenu() => throw new NotImplementedException("Player screens and the global commands");
    protected void ShowGameTime() => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowGearWithTeamSelection() => throw new NotImplementedException("Player screens and the global commands");
    protected void ShowDetailedGear(Character? target) => throw new NotImplementedException("Player screens and the global commands");
    protected Task ShowPreferencesMenu() => throw new NotImplementedException("Player screens and the global commands");
    protected Task HandleSettingsCommand(string args) => throw new NotImplementedException("Player screens and the global commands");
    protected Task UseQuickPotion() => throw new NotImplementedException("Player screens and the global commands");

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
