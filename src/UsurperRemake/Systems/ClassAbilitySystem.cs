/*
 * Holds a fixed table of two abilities per class and filters it by class and by the character's
 * level.
 */
namespace UsurperRemake.Systems;

/// <summary>The abilities and spells each class learns as it rises in level.</summary>
public static class ClassAbilitySystem
{
    public static readonly ClassAbility[] All =
    {
        new("power_strike", CharacterClass.Warrior, 3, 10, false), new("shield_wall", CharacterClass.Warrior, 8, 15, false),
        new("rage", CharacterClass.Barbarian, 3, 10, false), new("cleave", CharacterClass.Barbarian, 8, 15, false),
        new("smite", CharacterClass.Paladin, 3, 8, true), new("lay_on_hands", CharacterClass.Paladin, 8, 15, true),
        new("aimed_shot", CharacterClass.Ranger, 3, 10, false), new("volley", CharacterClass.Ranger, 8, 15, false),
        new("backstab", CharacterClass.Assassin, 3, 10, false), new("poison_blade", CharacterClass.Assassin, 8, 15, false),
        new("fireball", CharacterClass.Magician, 3, 10, true), new("lightning", CharacterClass.Magician, 8, 18, true),
        new("insight", CharacterClass.Sage, 3, 8, true), new("mind_blast", CharacterClass.Sage, 8, 16, true),
        new("heal", CharacterClass.Cleric, 3, 8, true), new("holy_light", CharacterClass.Cleric, 8, 16, true),
        new("inspire", CharacterClass.Bard, 3, 8, true), new("lullaby", CharacterClass.Bard, 8, 14, true),
        new("taunt", CharacterClass.Jester, 3, 8, false), new("pratfall", CharacterClass.Jester, 8, 12, false),
        new("acid_flask", CharacterClass.Alchemist, 3, 8, true), new("elixir", CharacterClass.Alchemist, 8, 14, true),
    };

    /// <summary>
    /// Entries are ordered by Level. GetAvailableAbilities keeps that order, drops entries above
    /// the character's level, and returns an empty list when none qualify.
    /// </summary>
    public static List<ClassAbility> ForClass(CharacterClass cls) => All.Where(a => a.Class == cls).OrderBy(a => a.Level).ToList();

    /// <summary>The abilities the character's class has learned by its level.</summary>
    public static List<ClassAbility> GetAvailableAbilities(Character c) => ForClass(c.Class).Where(a => a.Level <= c.Level).ToList();
}
