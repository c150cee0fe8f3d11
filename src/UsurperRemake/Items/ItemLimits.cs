using UsurperRemake.Locations;
using UsurperRemake.Systems;

namespace UsurperRemake.Items;

/// <summary>Bounds items are kept within when they change hands.</summary>
public static class ItemLimits
{
    /// <summary>The most any one bonus may add; the best loot of the deepest floor stays well below it.</summary>
    public const int MaxBonus = 1000;
    public const long MaxValue = 1_000_000;

    /// <summary>
    /// Brings a traded item's values within bounds: nothing below zero, no bonus above MaxBonus,
    /// no worth above MaxValue, no level above the highest. Each change is logged with its source.
    /// </summary>
    public static void Heal(Item item, string source)
    {
        long Bound(string what, long value, long max)
        {
            long healed = Math.Clamp(value, 0, max);
            if (healed != value) DebugLogger.Instance.LogWarning("ITEMS", $"[{source}] {item.Name}: {what} {value} -> {healed}");
            return healed;
        }
        int Bonus(string what, int value) => (int)Bound(what, value, MaxBonus);

        item.Value = Bound("Value", item.Value, MaxValue);
        item.MinLevel = (int)Bound("MinLevel", item.MinLevel, LevelMasterLocation.MaxLevel);
        item.Attack = Bonus("Attack", item.Attack);
        item.Armor = Bonus("Armor", item.Armor);
        item.HP = Bonus("HP", item.HP);
        item.Mana = Bonus("Mana", item.Mana);
        item.Strength = Bonus("Strength", item.Strength);
        item.Defence = Bonus("Defence", item.Defence);
        item.Dexterity = Bonus("Dexterity", item.Dexterity);
        item.Agility = Bonus("Agility", item.Agility);
        item.Wisdom = Bonus("Wisdom", item.Wisdom);
        item.Charisma = Bonus("Charisma", item.Charisma);
        item.Stamina = Bonus("Stamina", item.Stamina);
        item.LootEffects = item.LootEffects?.Select(e => (e.Effect, Bonus("effect " + e.Effect, e.Amount))).ToList();
    }
}
