using System.Collections.Generic;

/// <summary>Gear a character owns and can wear, known by its id (Character.DynamicEquipment).</summary>
public class Equipment : Item
{
    public int Id { get; set; }
    /// <summary>The line of gear it belongs to, for names ("Ironwood"); empty when none.</summary>
    public string Family { get; set; } = "";
    public WeaponType WeaponType { get; set; }
    /// <summary>The classes that may wear it; empty for everyone.</summary>
    public List<CharacterClass> ClassRestrictions { get; set; } = new();
}
