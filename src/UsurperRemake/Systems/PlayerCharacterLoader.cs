namespace UsurperRemake.Systems;

/// <summary>Characters made from other players' saves.</summary>
public static class PlayerCharacterLoader
{
    /// <summary>
    /// A fighting copy of another player's saved character, played by the computer: name, class,
    /// level, stats, the gear worn and the health it was saved with (an echo in a party comes at
    /// full health). Changing the copy leaves the save alone. The story's state takes no part in a fight.
    /// </summary>
    public static Character CreateFromSaveData(Player saved, string username, bool isTeammate, StorySystemsData? storySystems = null)
    {
        var copy = new Character
        {
            Name1 = username, Name2 = string.IsNullOrEmpty(saved.Name2) ? username : saved.Name2, AI = CharacterAI.Computer,
            Race = saved.Race, Class = saved.Class, Sex = saved.Sex, Level = saved.Level, Experience = saved.Experience,
            Gold = saved.Gold, Team = saved.Team, Healing = saved.Healing, IsEcho = isTeammate,
            BaseMaxHP = saved.BaseMaxHP, BaseMaxMana = saved.BaseMaxMana, BaseStrength = saved.BaseStrength,
            BaseDefence = saved.BaseDefence, BaseDexterity = saved.BaseDexterity, BaseAgility = saved.BaseAgility,
            BaseConstitution = saved.BaseConstitution, BaseIntelligence = saved.BaseIntelligence, BaseWisdom = saved.BaseWisdom,
            BaseCharisma = saved.BaseCharisma, BaseStamina = saved.BaseStamina,
            DynamicEquipment = saved.DynamicEquipment.ToList(), EquippedItems = new(saved.EquippedItems),
        };
        copy.RecalculateStats();
        copy.HP = isTeammate ? copy.MaxHP : Math.Max(1, Math.Min(saved.HP, copy.MaxHP));
        copy.Mana = isTeammate ? copy.MaxMana : Math.Min(saved.Mana, copy.MaxMana);
        copy.CurrentCombatStamina = copy.MaxCombatStamina;
        return copy;
    }
}
