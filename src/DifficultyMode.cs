/// <summary>
/// Four difficulty levels, ordered Easy, Normal, Hard and Nightmare, valued 0 to 3.
/// </summary>
public enum DifficultyMode
{
    Easy,
    Normal,
    Hard,
    Nightmare,
}
