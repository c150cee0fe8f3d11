using System.Collections.Generic;

/// <summary>The character a person plays.</summary>
public class Player : Character
{
    public bool IsMurderConvict { get; set; }
    public int PrisonEscapes { get; set; }
    public bool CellDoorOpen { get; set; }
    /// <summary>Woke from a night's sleep; the morning screen is still to be shown.</summary>
    public bool PendingAwakening { get; set; }

    /// <summary>Death for good: the character's story ends and its save goes with it.</summary>
    public void Die()
    {
        HP = 0;
        GameEngine.Instance.IsPermadeath = true;
    }

    // Starting values by class: strength, defence, dexterity, agility, constitution,
    // intelligence, wisdom, charisma, stamina, hit points, mana.
    private static readonly Dictionary<CharacterClass, int[]> ClassStart = new()
    {
        [CharacterClass.Warrior] = new[] { 14, 10, 9, 8, 12, 5, 5, 6, 12, 30, 0 },
        [CharacterClass.Barbarian] = new[] { 16, 8, 8, 9, 14, 4, 4, 5, 13, 34, 0 },
        [CharacterClass.Paladin] = new[] { 12, 11, 7, 7, 11, 7, 10, 9, 10, 28, 10 },
        [CharacterClass.Ranger] = new[] { 11, 8, 13, 12, 10, 7, 8, 6, 11, 26, 0 },
        [CharacterClass.Assassin] = new[] { 11, 6, 14, 14, 9, 8, 5, 5, 10, 24, 0 },
        [CharacterClass.Magician] = new[] { 6, 5, 9, 9, 7, 15, 11, 7, 7, 18, 30 },
        [CharacterClass.Sage] = new[] { 6, 6, 8, 8, 8, 13, 15, 8, 7, 18, 28 },
        [CharacterClass.Cleric] = new[] { 9, 9, 7, 7, 10, 9, 14, 9, 9, 24, 24 },
        [CharacterClass.Bard] = new[] { 9, 7, 11, 11, 9, 9, 8, 14, 9, 22, 12 },
        [CharacterClass.Jester] = new[] { 8, 7, 13, 13, 9, 9, 7, 12, 9, 22, 6 },
        [CharacterClass.Alchemist] = new[] { 7, 7, 10, 9, 9, 13, 11, 7, 8, 20, 20 },
    };

    // Racial adjustment to strength, dexterity, constitution, intelligence, wisdom, charisma, hit points.
    private static readonly Dictionary<CharacterRace, int[]> RaceAdjust = new()
    {
        [CharacterRace.Human] = new[] { 0, 0, 0, 0, 0, 1, 0 },
        [CharacterRace.Elf] = new[] { -1, 2, -1, 2, 1, 1, -3 },
        [CharacterRace.HalfElf] = new[] { 0, 1, 0, 1, 0, 1, -1 },
        [CharacterRace.Dwarf] = new[] { 2, -1, 3, 0, 1, -2, 4 },
        [CharacterRace.Hobbit] = new[] { -2, 3, 0, 0, 1, 1, -4 },
        [CharacterRace.Gnome] = new[] { -1, 1, 0, 3, 1, 0, -3 },
        [CharacterRace.Orc] = new[] { 3, 0, 2, -2, -1, -3, 4 },
        [CharacterRace.Troll] = new[] { 4, -2, 3, -3, -2, -4, 8 },
    };

    /// <summary>A new level-1 character with the starting stats of its class and race.</summary>
    public static Player CreateNew(string name, CharacterRace race, CharacterClass cls)
    {
        int[] c = ClassStart[cls], r = RaceAdjust[race];
        var p = new Player
        {
            Name1 = name, Name2 = name, Race = race, Class = cls, Level = 1, Gold = 100,
            BaseStrength = c[0] + r[0], BaseDefence = c[1], BaseDexterity = c[2] + r[1], BaseAgility = c[3],
            BaseConstitution = c[4] + r[2], BaseIntelligence = c[5] + r[3], BaseWisdom = c[6] + r[4],
            BaseCharisma = c[7] + r[5], BaseStamina = c[8], BaseMaxHP = c[9] + r[6], BaseMaxMana = c[10],
        };
        p.RecalculateStats();
        p.HP = p.MaxHP;
        p.Mana = p.MaxMana;
        p.CurrentCombatStamina = p.MaxCombatStamina;
        p.Location = (int)GameLocation.MainStreet;
        return p;
    }
}
