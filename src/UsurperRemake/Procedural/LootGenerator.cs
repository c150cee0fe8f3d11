/*
 * Builds random equipment whose stats, value and name tier grow with the level it is given, using
 * the shared Random. GenerateDungeonLoot picks one of four kinds with equal odds. Each generator
 * passes its item through Finish, which sets the minimum level and whether the item starts
 * identified. GetUnidentifiedName shows only the item's type, in lowercase, through the
 * item.unidentified text.
 */
namespace UsurperRemake.Procedural;

/// <summary>Gear found in fights and treasure, better the deeper it is found.</summary>
public static class LootGenerator
{
    /// <summary>
    /// Settable within the assembly, so a seeded Random can make loot repeatable.
    /// </summary>
    internal static Random Random { get; set; } = new();

    private static readonly string[] Weapons = { "Dagger", "Short Sword", "Mace", "Long Sword", "War Axe", "Broadsword", "Halberd", "Runeblade" };
    private static readonly string[] Armors = { "Padded Vest", "Leather Armor", "Studded Leather", "Chain Mail", "Scale Mail", "Plate Armor" };

    /// <summary>
    /// The name tier is level/6 plus 0 or 1, clamped to the list. Level 13 gives index 2 or 3 (Mace
    /// or Long Sword), and level 60 always gives the last entry.
    /// </summary>
    private static T ByLevel<T>(T[] list, int level) => list[Math.Min(list.Length - 1, Math.Max(0, level / 6 + Random.Next(2)))];

    /// <summary>Most loot is known at a glance; some must be identified.</summary>
    private static Equipment Finish(Equipment e, int level)
    {
        // Levels 1 to 3 all give a minimum level of 1.
        e.MinLevel = Math.Max(1, level - 2);
        // 80 items in 100 come already identified.
        e.IsIdentified = Random.Next(100) < 80;
        return e;
    }

    public static Equipment GenerateWeapon(int level, CharacterClass cls)
    {
        // At level 5 this is 12 plus 0 to 6, so attack is 12–18 and value is 200–290.
        int attack = 2 + level * 2 + Random.Next(level + 2);
        return Finish(new Equipment { Name = ByLevel(Weapons, level), Type = ObjType.Weapon, Attack = attack, Value = 20 + attack * 15,
            WeaponType = WeaponType.Blade }, level);
    }

    public static Equipment GenerateArmor(int level, CharacterClass cls)
    {
        int armor = 1 + level * 2 + Random.Next(level + 2);
        return Finish(new Equipment { Name = ByLevel(Armors, level), Type = ObjType.Body, Armor = armor, Value = 20 + armor * 15 }, level);
    }

    /// <summary>
    /// At level 8 a ring has Dexterity 3, Strength 1 and value 250.
    /// </summary>
    public static Equipment GenerateRing(int level)
        => Finish(new Equipment { Name = "Ring", Type = ObjType.Fingers, Dexterity = 1 + level / 4, Strength = level / 5, Value = 50 + level * 25 }, level);

    public static Equipment GenerateNecklace(int level)
        => Finish(new Equipment { Name = "Amulet", Type = ObjType.Neck, Wisdom = 1 + level / 4, HP = level * 2, Value = 50 + level * 25 }, level);

    /// <summary>
    /// Each of the four kinds comes up 1 time in 4.
    /// </summary>
    public static Equipment GenerateDungeonLoot(int level, CharacterClass cls) => Random.Next(4) switch
    {
        0 => GenerateWeapon(level, cls),
        1 => GenerateArmor(level, cls),
        2 => GenerateRing(level),
        _ => GenerateNecklace(level),
    };

    /// <summary>What an unidentified item looks like: only its kind.</summary>
    public static string GetUnidentifiedName(Item item) => UsurperRemake.Systems.Loc.Get("item.unidentified", item.Type.ToString().ToLowerInvariant());
}
