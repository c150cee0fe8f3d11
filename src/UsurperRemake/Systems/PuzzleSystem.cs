namespace UsurperRemake.Systems;

/// <summary>
/// Makes the room puzzles of the dungeon: each one is built so that a player who reads its
/// description and hints can work out the answer the room checks.
/// </summary>
public class PuzzleSystem
{
    public static PuzzleSystem Instance { get; } = new();

    /// <summary>The dice of the puzzles; a test may load them.</summary>
    internal Random Random { get; set; } = new();

    /// <summary>The symbols of dials and memory walls; names under puzzle.symbol.*, clues under puzzle.clue.*.</summary>
    private static readonly string[] Symbols = { "sun", "moon", "star", "eye", "skull", "serpent", "crown", "flame" };

    /// <summary>The puzzles the room works through step by step; the others, tests of wit, wait below floor 10.</summary>
    private static readonly PuzzleType[] ShallowTypes =
        { PuzzleType.LeverSequence, PuzzleType.PressurePlates, PuzzleType.SymbolAlignment, PuzzleType.NumberGrid, PuzzleType.MemoryMatch };

    private readonly HashSet<(int Floor, string Title)> solved = new();

    public PuzzleType GetRandomPuzzleType(int floor)
    {
        var types = floor < 10 ? ShallowTypes : Enum.GetValues<PuzzleType>();
        return types[Random.Next(types.Length)];
    }

    /// <summary>
    /// A puzzle of the type at difficulty 1-5: harder ones have more parts, fewer tries and hurt
    /// more on failure.
    /// </summary>
    public PuzzleInstance GeneratePuzzle(PuzzleType type, int difficulty, DungeonTheme theme)
    {
        difficulty = Math.Clamp(difficulty, 1, 5);
        int count = 2 + difficulty;
        string name = type.ToString().ToLowerInvariant();
        var puzzle = new PuzzleInstance
        {
            Type = type,
            Title = Loc.Get($"puzzle.{name}.title"),
            Description = Loc.Get($"puzzle.theme.{theme.ToString().ToLowerInvariant()}") + " " + Loc.Get($"puzzle.{name}.desc", count),
            AttemptsRemaining = Math.Max(2, 5 - difficulty),
            FailureDamagePercent = 5 + difficulty * 3,
        };
        switch (type)
        {
            case PuzzleType.LeverSequence:
                // Each clue links two levers in a row, so the clues together give the whole order;
                // easy rooms also name the first lever.
                var levers = Shuffled(Enumerable.Range(1, count));
                puzzle.Solution = levers.Select(n => n.ToString()).ToList();
                if (difficulty < 3) puzzle.Hints.Add(Loc.Get("puzzle.hint_lever_first", levers[0]));
                puzzle.Hints.AddRange(Shuffled(Enumerable.Range(1, count - 1).Select(i => Loc.Get("puzzle.hint_lever_after", levers[i], levers[i - 1]))));
                break;
            case PuzzleType.PressurePlates:
                // Every plate bears a different weight; the rule says which end to start from.
                var weights = Shuffled(Enumerable.Range(1, 9)).Take(count).ToList();
                bool heaviestFirst = Random.Next(2) == 0;
                var plates = Enumerable.Range(1, count).OrderBy(p => heaviestFirst ? -weights[p - 1] : weights[p - 1]);
                puzzle.Solution = plates.Select(p => p.ToString()).ToList();
                puzzle.Hints.AddRange(Enumerable.Range(1, count).Select(p => Loc.Get("puzzle.hint_plate", p, weights[p - 1])));
                puzzle.Hints.Add(Loc.Get(heaviestFirst ? "puzzle.hint_plates_heaviest" : "puzzle.hint_plates_lightest"));
                break;
            case PuzzleType.SymbolAlignment:
                // Each dial has a clue that names one symbol.
                var dials = Shuffled(Symbols).Take(count).ToList();
                puzzle.Solution = dials.Select(s => Loc.Get($"puzzle.symbol.{s}")).ToList();
                puzzle.AvailableChoices = Symbols.Select(s => Loc.Get($"puzzle.symbol.{s}")).ToList();
                puzzle.Hints.AddRange(dials.Select((s, i) => Loc.Get("puzzle.hint_dial", i + 1, Loc.Get($"puzzle.clue.{s}"))));
                break;
            case PuzzleType.NumberGrid:
                // The target is the sum of some of the stones, so it can always be reached.
                puzzle.AvailableNumbers = Enumerable.Range(0, count + 1).Select(_ => Random.Next(1, 10 * difficulty)).ToList();
                int stones = 2 + difficulty / 2;
                puzzle.TargetNumber = Shuffled(puzzle.AvailableNumbers).Take(stones).Sum();
                puzzle.Hints.Add(Loc.Get("puzzle.hint_stones", stones));
                break;
            case PuzzleType.MemoryMatch:
                puzzle.Solution = Enumerable.Range(0, count).Select(_ => Loc.Get($"puzzle.symbol.{Symbols[Random.Next(Symbols.Length)]}")).ToList();
                puzzle.Hints.Add(Loc.Get("puzzle.hint_memory"));
                break;
            default:
                // The room settles these by the player's wits and luck; there is nothing to enter.
                puzzle.Hints.Add(Loc.Get("puzzle.hint_wits"));
                break;
        }
        return puzzle;
    }

    /// <summary>Records a solved puzzle by floor and title, for this run of the game.</summary>
    public void MarkPuzzleSolved(int floor, string title) => solved.Add((floor, title));

    private List<T> Shuffled<T>(IEnumerable<T> items)
    {
        var list = items.ToList();
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        return list;
    }
}
