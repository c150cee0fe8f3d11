using UsurperRemake.Systems;

namespace UsurperRemake.Data;

/// <summary>The animals that can follow a character: what each does, and how a fighting one joins a fight.</summary>
public static class BeastData
{
    public enum BeastRole { Combat, Scout, Support }

    /// <summary>A kind of animal; its name is under beast.{Species}.</summary>
    public sealed record BeastDefinition(string Species, BeastRole Role, int Strength, int Defence, int HP)
    {
        public string LocSpecies() => Loc.Get($"beast.{Species}");
    }

    private static readonly BeastDefinition[] Beasts =
    {
        new("war_hound", BeastRole.Combat, 4, 2, 12), new("dire_wolf", BeastRole.Combat, 5, 2, 14),
        new("forest_hawk", BeastRole.Scout, 2, 1, 6), new("marsh_toad", BeastRole.Support, 1, 2, 8),
    };

    public static BeastDefinition Get(string species) => Beasts.FirstOrDefault(b => b.Species == species) ?? Beasts[0];

    /// <summary>A fighting animal as a character for the party, its stats grown with its level.</summary>
    public static Character BuildCombatWrapper(BeastDefinition def, int level, string name)
    {
        var beast = new Character
        {
            Name1 = name, Name2 = name, Level = level, IsPet = true, AI = CharacterAI.Computer,
            BaseStrength = 4 + def.Strength * level, BaseDefence = 2 + def.Defence * level, BaseAgility = 5 + level * 2,
            BaseDexterity = 5 + level, BaseMaxHP = 10 + def.HP * level,
        };
        beast.RecalculateStats();
        beast.HP = beast.MaxHP;
        return beast;
    }
}
