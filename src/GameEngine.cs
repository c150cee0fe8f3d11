/// <summary>The running game: the terminal and the player being played.</summary>
public class GameEngine
{
    public static GameEngine Instance { get; } = new();

    public TerminalEmulator? Terminal { get; set; }
    public Player? CurrentPlayer { get; set; }
}
