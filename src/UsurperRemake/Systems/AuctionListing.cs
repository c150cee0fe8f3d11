namespace UsurperRemake.Systems;

/// <summary>An item for sale in the auction house.</summary>
public sealed record AuctionListing(long Id, string Seller, string ItemName, string ItemJson, long Price, DateTime ExpiresAt);
