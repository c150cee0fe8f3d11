namespace UsurperRemake.Items;

/// <summary>Items as stored in the shared database.</summary>
public static class ItemJson
{
    public static Item ReadStore(string json) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
