/// <summary>A character statistic that effects and rewards can raise.</summary>
public enum StatKind
{
    Strength,
    Defence,
    Dexterity,
    Agility,
    Constitution,
    Intelligence,
    Wisdom,
    Charisma,
    Stamina,
    MaxHP,
    MaxMana,
}
