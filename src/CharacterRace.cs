/// <summary>The races a character can be.</summary>
public enum CharacterRace
{
    Human,
    Elf,
    HalfElf,
    Dwarf,
    Hobbit,
    Gnome,
    Orc,
    Troll,
}
