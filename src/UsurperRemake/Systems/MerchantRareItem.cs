namespace UsurperRemake.Systems;

/// <summary>A rare piece a wandering merchant offers, with its price, and whether it has been sold.</summary>
public class MerchantRareItem
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public long Price { get; set; }
    public string Type { get; set; } = "";
    public Item? LootItem { get; set; }
    public bool Sold { get; set; }
}
