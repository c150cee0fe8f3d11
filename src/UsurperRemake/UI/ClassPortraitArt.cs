/*
 * Holds two lookup tables that map ten character classes to portrait sprites, each sprite being a
 * string array taken from the statically imported BbsAnsiArt members.
 */
using UsurperRemake.Utils;
using static UsurperRemake.Systems.ClassicBbs.BbsAnsiArt;

namespace UsurperRemake.UI
{
    internal static partial class ClassPortraitArt
    {
        /// <summary>
        /// Keyed by class; indexing with a class that has no entry here throws
        /// KeyNotFoundException, so TryGetValue suits lookups that may miss.
        /// </summary>
        internal static readonly Dictionary<CharacterClass, string[]> Xterm256 = new()
        {
            [CharacterClass.Warrior] = ClassWarriorSprite,
            [CharacterClass.Barbarian] = ClassBarbarianSprite,
            [CharacterClass.Paladin] = ClassPaladinSprite,
            [CharacterClass.Ranger] = ClassRangerSprite,
            [CharacterClass.Assassin] = ClassAssassinSprite,
            [CharacterClass.Magician] = ClassMagicianSprite,
            [CharacterClass.Sage] = ClassSageSprite,
            [CharacterClass.Cleric] = ClassClericSprite,
            [CharacterClass.Bard] = ClassBardSprite,
            [CharacterClass.Jester] = ClassJesterSprite,
        };

        /// <summary>
        /// Binds the same ten keys to the very same array references as Xterm256, so either table
        /// yields identical sprite lines for a class, and a change to one array's elements shows
        /// through both.
        /// </summary>
        internal static readonly Dictionary<CharacterClass, string[]> Ansi16 = new()
        {
            [CharacterClass.Warrior] = ClassWarriorSprite,
            [CharacterClass.Barbarian] = ClassBarbarianSprite,
            [CharacterClass.Paladin] = ClassPaladinSprite,
            [CharacterClass.Ranger] = ClassRangerSprite,
            [CharacterClass.Assassin] = ClassAssassinSprite,
            [CharacterClass.Magician] = ClassMagicianSprite,
            [CharacterClass.Sage] = ClassSageSprite,
            [CharacterClass.Cleric] = ClassClericSprite,
            [CharacterClass.Bard] = ClassBardSprite,
            [CharacterClass.Jester] = ClassJesterSprite,
        };
    }
}
