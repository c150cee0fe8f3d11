using UsurperRemake.Data;

/// <summary>An animal that follows the character: its kind (BeastData), name and level.</summary>
public class Pet
{
    public string Species { get; set; } = "";
    public string Name { get; set; } = "";
    public int Level { get; set; } = 1;

    public BeastData.BeastDefinition GetDefinition() => BeastData.Get(Species);
}
