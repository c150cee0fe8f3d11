using UsurperRemake.Systems;
using UsurperRemake.UI;

namespace UsurperRemake.Data;

/// <summary>The riddles the dungeon's gates ask, and the asking.</summary>
public class RiddleDatabase
{
    public static RiddleDatabase Instance { get; } = new();

    /// <summary>The dice that pick a riddle; a test may load them.</summary>
    internal Random Random { get; set; } = new();

    private const int MaxTries = 3;

    private static readonly Riddle[] Riddles =
    {
        new("echo", 1), new("shadow", 1), new("footsteps", 1), new("candle", 1),
        new("darkness", 2), new("hole", 2), new("breath", 2), new("secret", 2),
        new("river", 3), new("fire", 3), new("towel", 3), new("promise", 3),
        new("silence", 4), new("tomorrow", 4), new("name", 4), new("coffin", 4),
        new("man", 5), new("time", 5), new("nothing", 5),
    };

    /// <summary>A riddle of the given difficulty (held to 1-5); every theme draws on the same riddles.</summary>
    public Riddle GetRandomRiddle(int difficulty, DungeonTheme? theme)
    {
        var pool = Riddles.Where(r => r.Difficulty == Math.Clamp(difficulty, 1, 5)).ToArray();
        return pool[Random.Next(pool.Length)];
    }

    /// <summary>
    /// Asks the riddle, up to three tries. Each wrong answer strikes for a share of MaxHP that
    /// grows with the difficulty, passed through adjustDamage; it never kills.
    /// </summary>
    public async Task<RiddleResult> PresentRiddle(Riddle riddle, Character player, TerminalEmulator terminal, Func<int, int> adjustDamage)
    {
        terminal.SetColor("white");
        UIHelper.WriteWrapped(terminal, riddle.Text, "  ");
        terminal.WriteLine("");
        for (int attempt = 1; attempt <= MaxTries; attempt++)
        {
            terminal.WriteLine(Loc.Get("riddle.tries_left", MaxTries - attempt + 1), "yellow");
            string answer = (await terminal.GetInput(Loc.Get("riddle.prompt"))).Trim();
            if (riddle.Answers.Any(a => a.Equals(answer, StringComparison.OrdinalIgnoreCase)))
            {
                terminal.WriteLine(Loc.Get("riddle.correct"), "bright_green");
                return new RiddleResult(true, attempt);
            }
            int damage = adjustDamage((int)(player.MaxHP * riddle.Difficulty * 2 / 100));
            if (damage > 0)
            {
                player.HP = Math.Max(1, player.HP - damage);
                terminal.WriteLine(Loc.Get("riddle.wrong_hurts", damage), "red");
            }
            else terminal.WriteLine(Loc.Get("riddle.wrong"), "red");
        }
        terminal.WriteLine(Loc.Get("riddle.answer_was", riddle.Answers[0]), "gray");
        return new RiddleResult(false, MaxTries);
    }
}
