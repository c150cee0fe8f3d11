/// <summary>Who decides a character's actions.</summary>
public enum CharacterAI
{
    Human,
    Computer,
}
