/*
 * Creates dungeon monsters from a table of kinds, each opening from a given level, with stats that
 * grow with level and are multiplied by a scale. A group draws from the newest kinds open at its
 * level and may turn some members elite. A single monster draws from every open kind and is scaled
 * up when it is a boss or mini-boss. OldGodApproachScale gives a multiplier a caller can pass as a
 * group's scale.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;

namespace UsurperRemake.Procedural;

/// <summary>The creatures of the dungeon, by depth: groups to fight and bosses.</summary>
public static class MonsterGenerator
{
    // name, undead, colour, from level
    private static readonly (string Name, bool Undead, string Color, int FromLevel)[] Kinds =
    {
        ("Giant Rat", false, "yellow", 1), ("Goblin", false, "green", 1), ("Kobold", false, "yellow", 1),
        ("Skeleton", true, "white", 3), ("Orc", false, "green", 5), ("Giant Spider", false, "magenta", 6),
        ("Zombie", true, "gray", 8), ("Troll", false, "green", 12), ("Wraith", true, "cyan", 18),
        ("Ogre", false, "yellow", 22), ("Wyvern", false, "red", 30), ("Lich", true, "bright_magenta", 40),
        ("Demon", false, "bright_red", 50), ("Abyssal Horror", false, "bright_red", 70),
    };

    private static readonly string[] Affixes = { EliteAffixes.Frenzied, EliteAffixes.Venomous, EliteAffixes.Commanding, EliteAffixes.Mending, EliteAffixes.Swift };

    /// <summary>Monsters grow fiercer on the floors leading to an old god's prison: up to +50% within five floors.</summary>
    public static double OldGodApproachScale(int floor)
    {
        // Finds the distance to the nearest old god floor at this floor or deeper; with none
        // ahead, the default 99 gives no boost. Floor 23 with a god floor at 25 has distance 2, so
        // the scale is 1.3.
        int distance = DungeonLocation.OldGodFloors.Where(g => g >= floor).Select(g => g - floor).DefaultIfEmpty(99).Min();
        return distance <= 5 ? 1.0 + (5 - distance) * 0.1 : 1.0;
    }

    /// <summary>One to four monsters of one kind for the level; below the first floor none is an elite.</summary>
    public static List<Monster> GenerateMonsterGroup(int level, Random random, double scale = 1.0, EncounterRules? rules = null)
    {
        // A level below 1 counts as 1, so the first three kinds are always open and the array is
        // never empty.
        var kinds = Kinds.Where(k => k.FromLevel <= Math.Max(1, level)).ToArray();
        // Picks among the last four open kinds. At level 6, six kinds are open, so indices 2–5
        // give Kobold, Skeleton, Orc or Giant Spider.
        var kind = kinds[random.Next(Math.Max(0, kinds.Length - 4), kinds.Length)];
        // Levels 0–4 give 1–2 monsters, levels 5–9 give 1–3, and level 10 or more gives 1–4.
        int count = 1 + random.Next(Math.Min(4, 1 + level / 5 + 1));
        var group = new List<Monster>();
        for (int i = 0; i < count; i++)
        {
            var m = Make(kind, level, scale);
            // RealFloor from the rules wins over level when it is given. Floor 1 never gets
            // elites, and on deeper floors each monster has a 10 in 100 chance.
            if ((rules?.RealFloor ?? level) > 1 && random.Next(100) < 10) MakeElite(m, random);
            group.Add(m);
        }
        return group;
    }

    /// <summary>A single monster; a boss is far tougher and richer.</summary>
    public static Monster GenerateMonster(int level, bool isBoss, bool isMiniBoss, Random random)
    {
        var kinds = Kinds.Where(k => k.FromLevel <= Math.Max(1, level)).ToArray();
        // Bosses use scale 3, mini-bosses 1.8; isBoss wins when both flags are set.
        var m = Make(kinds[random.Next(kinds.Length)], level, isBoss ? 3.0 : isMiniBoss ? 1.8 : 1.0);
        m.IsBoss = isBoss;
        m.IsMiniBoss = isMiniBoss;
        // Scale touches only HP, strength and defence, so the larger boss rewards come from this
        // line alone.
        if (isBoss || isMiniBoss) { m.Gold *= 5; m.Experience *= 4; }
        return m;
    }

    private static Monster Make((string Name, bool Undead, string Color, int FromLevel) kind, int level, double scale)
    {
        // A level below 1 is raised to 1 before any stat is worked out.
        level = Math.Max(1, level);
        // At level 10 and scale 1: HP 102, strength 35, defence 22, gold 43 and experience 130.
        long hp = (long)((12 + level * 9) * scale);
        return new Monster
        {
            Name = kind.Name, FamilyName = kind.Name, Level = level, IsUndead = kind.Undead, MonsterColor = kind.Color,
            HP = hp, MaxHP = hp, Strength = (long)((5 + level * 3) * scale), Defence = (long)((2 + level * 2) * scale),
            WeapPow = level * 2, ArmPow = level, Gold = 3 + level * 4, Experience = 10 + level * 12,
        };
    }

    private static void MakeElite(Monster m, Random random)
    {
        m.IsElite = true;
        m.EliteAffixes.Add(Affixes[random.Next(Affixes.Length)]);
        // An elite's HP is half again its maximum and starts full: 102 becomes 153, and strength
        // 35 becomes 43.
        m.MaxHP = m.HP = m.MaxHP * 3 / 2;
        m.Strength = m.Strength * 5 / 4;
        m.Experience *= 2;
        m.Gold *= 2;
    }
}
