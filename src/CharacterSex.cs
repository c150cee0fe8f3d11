/// <summary>
/// The two sexes a character can have: male and female.
/// </summary>
public enum CharacterSex
{
    Male,
    Female,
}
