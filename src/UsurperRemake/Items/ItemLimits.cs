namespace UsurperRemake.Items;

/// <summary>Bounds items are kept within when they change hands.</summary>
public static class ItemLimits
{
    public static void Heal(Item item, string source) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
