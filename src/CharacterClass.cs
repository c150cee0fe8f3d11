/// <summary>The classes a character can be.</summary>
public enum CharacterClass
{
    Warrior,
    Barbarian,
    Paladin,
    Ranger,
    Assassin,
    Magician,
    Sage,
    Cleric,
    Bard,
    Jester,
    Alchemist,
}
