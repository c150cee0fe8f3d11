using System;
using System.Collections.Generic;
using UsurperRemake.Systems;

/// <summary>
/// A being in the world: the player, a townsperson, a companion or a teammate. Holds its
/// identity, stats, standing with the gods and the settings the player keeps with it.
/// Every property is public and settable so the whole character goes into a save as it is.
/// </summary>
public class Character
{
    // Identity
    public string Name1 { get; set; } = "";
    public string Name2 { get; set; } = "";
    /// <summary>The name shown in the world; the alias when one is set.</summary>
    public string DisplayName => string.IsNullOrEmpty(Name2) ? Name1 : Name2;
    public CharacterRace Race { get; set; }
    public CharacterClass Class { get; set; }
    public int Level { get; set; } = 1;
    public long Experience { get; set; }
    public long Gold { get; set; }

    // Current values
    public long HP { get; set; }
    public long MaxHP { get; set; }
    public long Mana { get; set; }
    public long MaxMana { get; set; }
    public long Strength { get; set; }
    public long Defence { get; set; }
    public long Dexterity { get; set; }
    public long Agility { get; set; }
    public long Constitution { get; set; }
    public long Intelligence { get; set; }
    public long Wisdom { get; set; }
    public long Charisma { get; set; }
    public long Stamina { get; set; }

    // Values before equipment and effects
    public long BaseMaxHP { get; set; }
    public long BaseMaxMana { get; set; }
    public long BaseStrength { get; set; }
    public long BaseDefence { get; set; }
    public long BaseDexterity { get; set; }
    public long BaseAgility { get; set; }
    public long BaseConstitution { get; set; }
    public long BaseIntelligence { get; set; }
    public long BaseWisdom { get; set; }
    public long BaseCharisma { get; set; }
    public long BaseStamina { get; set; }

    public bool IsAlive => HP > 0;

    /// <summary>Conditions in force, with the rounds or days each has left.</summary>
    public Dictionary<StatusEffect, int> ActiveStatuses { get; set; } = new();
    public bool HasStatus(StatusEffect effect) => ActiveStatuses.ContainsKey(effect);

    // Gods
    public string WorshippedGod { get; set; } = "";
    /// <summary>Favor earned with the worshipped god; lost when leaving it.</summary>
    public int GodFavor { get; set; }
    public int LastGodSwitchDay { get; set; } = -1;
    /// <summary>The god angered by this character's betrayal, and how hard it strikes (1-3).</summary>
    public string AngeredGodName { get; set; } = "";
    public int DivineWrathLevel { get; set; }
    /// <summary>The god the angered one was left for, once named.</summary>
    public string BetrayedForGodName { get; set; } = "";
    /// <summary>Disfavor points by god, for the week in GodStandingPenaltyWeek.</summary>
    public Dictionary<string, int>? GodStandingPenalties { get; set; }
    public int GodStandingPenaltyWeek { get; set; } = -1;
    /// <summary>The week the weekly god was last picked, and who it was.</summary>
    public int WeeklyGodWeek { get; set; } = -1;
    public string WeeklyGodName { get; set; } = "";

    // Settings kept with the character
    public bool ScreenReaderMode { get; set; }
    public bool WebMenuKeysNeedEnter { get; set; }

    /// <summary>Sets the current stats from the base values; HP and mana stay within their new maximums.</summary>
    public void RecalculateStats()
    {
        MaxHP = BaseMaxHP; MaxMana = BaseMaxMana;
        Strength = BaseStrength; Defence = BaseDefence; Dexterity = BaseDexterity; Agility = BaseAgility;
        Constitution = BaseConstitution; Intelligence = BaseIntelligence; Wisdom = BaseWisdom;
        Charisma = BaseCharisma; Stamina = BaseStamina;
        HP = Math.Min(HP, MaxHP);
        Mana = Math.Min(Mana, MaxMana);
    }

    /// <summary>
    /// A god left in anger: it becomes the angered god (a new one clears the old betrayal
    /// context) and its wrath is the worst earned so far.
    /// </summary>
    public void RecordDivineWrath(string angeredGod, string newGod, int wrathLevel)
    {
        if (!angeredGod.Equals(AngeredGodName, StringComparison.OrdinalIgnoreCase))
        {
            AngeredGodName = angeredGod;
            BetrayedForGodName = "";
            DivineWrathLevel = 0;
        }
        DivineWrathLevel = Math.Max(DivineWrathLevel, wrathLevel);
        DebugLogger.Instance.LogInfo("GODS", $"{DisplayName} angered {angeredGod} (wrath {DivineWrathLevel}) for '{newGod}'");
    }
}
