using System.Collections.Generic;

/// <summary>An object a character carries: gear, food, drink, potions, trinkets.</summary>
[System.Text.Json.Serialization.JsonDerivedType(typeof(Item), "item")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(Equipment), "equipment")]
public class Item
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public ObjType Type { get; set; }
    public long Value { get; set; }
    public int MinLevel { get; set; }
    public bool IsIdentified { get; set; } = true;
    public bool IsCursed { get; set; }

    // What the item adds while worn or when used
    public int Attack { get; set; }
    public int Armor { get; set; }
    public int HP { get; set; }
    public int Mana { get; set; }
    public int Strength { get; set; }
    public int Defence { get; set; }
    public int Dexterity { get; set; }
    public int Agility { get; set; }
    public int Wisdom { get; set; }
    public int Charisma { get; set; }
    public int Stamina { get; set; }
    /// <summary>Extra effects of dungeon loot as (effect, amount) pairs; null when there are none.</summary>
    public List<(int Effect, int Amount)>? LootEffects { get; set; }
}
