namespace UsurperRemake.Systems;

/// <summary>
/// Using a plain room feature with its verb: mostly a small find scaled by the floor, sometimes
/// nothing, sometimes a small harm. Searching favours the wise and nimble, breaking the strong.
/// </summary>
public class FeatureInteractionSystem
{
    public static FeatureInteractionSystem Instance { get; } = new();

    internal Random Random { get; set; } = new();

    public async Task<FeatureOutcome> InteractWithFeature(RoomFeature feature, Character player, int floor, DungeonTheme theme, TerminalEmulator terminal, List<Character> party)
    {
        var outcome = new FeatureOutcome();
        var verb = feature.Interaction;
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get("feature.verb_" + verb.ToString().ToLowerInvariant(), feature.Name), "cyan");
        // The stat the verb calls on moves up to 20 in 100 from harm towards the better finds.
        long skill = verb switch
        {
            FeatureInteraction.Search => (player.Wisdom + player.Dexterity) / 2,
            FeatureInteraction.Break => player.Strength,
            _ => 0,
        };
        int roll = Random.Next(100) + (int)Math.Min(20, skill / 2);
        var (type, amount) = roll switch
        {
            < 15 when verb is FeatureInteraction.Use or FeatureInteraction.Take => (DiscEffectType.Status, 3),
            < 15 => (DiscEffectType.Damage, 8),
            < 40 => (DiscEffectType.Nothing, 0),
            < 70 when verb == FeatureInteraction.Use => (DiscEffectType.Heal, 25),
            < 70 => (DiscEffectType.Gold, 5 + Random.Next(11)),
            < 90 => (DiscEffectType.Xp, 4 + Random.Next(7)),
            _ => (DiscEffectType.Potion, 1),
        };
        DiscoverySystem.Instance.Apply(type, amount, StatKind.Strength, player, floor, terminal, outcome);
        // What is learned from reading is a piece of the old lore, and the party hears of it.
        if (type == DiscEffectType.Xp && verb == FeatureInteraction.Read) outcome.LoreDiscovered = true;
        await terminal.PressAnyKey();
        return outcome;
    }
}
