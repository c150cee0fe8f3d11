namespace UsurperRemake.Systems;

/// <summary>
/// The townspeople: the classic NPCs of the town, each placed at a location, and the lookup
/// by name the Inn and the world use.
/// </summary>
public class NPCSpawnSystem
{
    public static NPCSpawnSystem Instance { get; } = new();

    public List<NPC> ActiveNPCs { get; set; } = new();

    // name, class, race, sex, level, location, archetype, chivalry, darkness
    private static readonly (string, CharacterClass, CharacterRace, CharacterSex, int, string, string, int, int)[] Classic =
    {
        ("Brom Ironhand", CharacterClass.Warrior, CharacterRace.Dwarf, CharacterSex.Male, 4, "The Inn", "brawler", 100, 50),
        ("Lisel Varn", CharacterClass.Bard, CharacterRace.HalfElf, CharacterSex.Female, 3, "The Inn", "minstrel", 200, 0),
        ("Old Tam", CharacterClass.Sage, CharacterRace.Human, CharacterSex.Male, 6, "The Inn", "storyteller", 150, 20),
        ("Kessa Duskwind", CharacterClass.Assassin, CharacterRace.Elf, CharacterSex.Female, 5, "The Inn", "cutpurse", 0, 600),
        ("Pip Tumblewick", CharacterClass.Jester, CharacterRace.Hobbit, CharacterSex.Male, 3, "The Inn", "trickster", 50, 100),
        ("Hobb Cartwright", CharacterClass.Warrior, CharacterRace.Human, CharacterSex.Male, 2, "Main Street", "merchant", 100, 0),
        ("Sister Maren", CharacterClass.Cleric, CharacterRace.Human, CharacterSex.Female, 7, "Main Street", "pilgrim", 800, 0),
        ("Ulric Stone", CharacterClass.Paladin, CharacterRace.Human, CharacterSex.Male, 9, "Main Street", "knight", 900, 0),
        ("Nella Fenwick", CharacterClass.Ranger, CharacterRace.Gnome, CharacterSex.Female, 4, "Main Street", "hunter", 150, 50),
        ("Grizzek", CharacterClass.Barbarian, CharacterRace.Orc, CharacterSex.Male, 8, "Main Street", "mercenary", 0, 400),
    };

    /// <summary>Creates the classic townspeople, once.</summary>
    public Task InitializeClassicNPCs()
    {
        if (ActiveNPCs.Count > 0) return Task.CompletedTask;
        foreach (var (name, cls, race, sex, level, location, archetype, chivalry, darkness) in Classic)
        {
            var npc = new NPC(name, "townsperson", cls, level)
            {
                Race = race, Sex = sex, CurrentLocation = location, Archetype = archetype,
                Chivalry = chivalry, Darkness = darkness, Gold = level * 40,
                BaseStrength = 6 + level * 3, BaseDefence = 4 + level * 2, BaseDexterity = 6 + level * 2,
                BaseAgility = 6 + level * 2, BaseConstitution = 6 + level * 2, BaseIntelligence = 6 + level,
                BaseWisdom = 6 + level, BaseCharisma = 8, BaseStamina = 8 + level, BaseMaxHP = 20 + level * 12,
            };
            if (cls is CharacterClass.Cleric or CharacterClass.Sage or CharacterClass.Bard or CharacterClass.Paladin)
                npc.BaseMaxMana = 10 + level * 5;
            npc.RecalculateStats();
            npc.HP = npc.MaxHP;
            npc.Mana = npc.MaxMana;
            ActiveNPCs.Add(npc);
        }
        // Two pairs of townspeople are already sweet on each other.
        foreach (var (a, b) in new[] { ("Brom Ironhand", "Kessa Duskwind"), ("Hobb Cartwright", "Nella Fenwick") })
            GetNPCByName(a)!.Relationships[b] = GetNPCByName(b)!.Relationships[a] = WorldSimulator.MarriageBond - 2;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The NPC with this name (any case), or null. With <paramref name="partial"/> a unique
    /// beginning or part of a name is enough.
    /// </summary>
    public NPC? GetNPCByName(string name, bool partial = false)
    {
        name = name.Trim();
        var exact = ActiveNPCs.FirstOrDefault(n => n.Name2.Equals(name, StringComparison.OrdinalIgnoreCase));
        if (exact != null || !partial || name.Length == 0) return exact;
        var matches = ActiveNPCs.Where(n => n.Name2.Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
        return matches.Count == 1 ? matches[0] : null;
    }
}
