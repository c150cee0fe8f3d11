using System.Text.Json;
using UsurperRemake.Systems;

namespace UsurperRemake.Items;

/// <summary>Items as stored in the shared database.</summary>
public static class ItemJson
{
    /// <summary>The item as JSON, gear marked as gear so it reads back as Equipment.</summary>
    public static string Store(Item item) => JsonSerializer.Serialize(item, SaveSystem.JsonOptions);

    /// <summary>
    /// An item read back from its JSON. Gear loses its id: that numbered it among the old
    /// owner's gear, and the new owner's Equip gives it one of his own.
    /// </summary>
    public static Item ReadStore(string json)
    {
        var item = JsonSerializer.Deserialize<Item>(json, SaveSystem.JsonOptions) ?? throw new JsonException("no item in the stored JSON");
        if (item is Equipment gear) gear.Id = 0;
        return item;
    }
}
