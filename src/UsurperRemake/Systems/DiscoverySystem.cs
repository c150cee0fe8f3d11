/*
 * Plays out one discovery from its definition. It prints the name and description, asks when the
 * kind calls for it, decides success, and then applies the success or failure effects in order.
 * Choices, skill tests and risks prompt first: declining a test or risk leaves with nothing, while
 * declining a choice counts as failure. Risks roll against Difficulty directly, skill tests and
 * traps roll against CheckChance, and every other kind succeeds. Each effect changes the player,
 * prints a line, and where relevant adds to the FeatureOutcome that is returned.
 */
using UsurperRemake.Items;
using UsurperRemake.Procedural;
using UsurperRemake.UI;

namespace UsurperRemake.Systems;

/// <summary>
/// Carries out a catalog discovery: tells it, asks where its kind asks, tests a stat or takes
/// the risk, and applies the effects of success or failure to the player.
/// </summary>
public class DiscoverySystem
{
    public static DiscoverySystem Instance { get; } = new();

    /// <summary>The story flags a Lore effect sets, by its amount; the story journal tells what each reveals.</summary>
    private static readonly string[] LoreFlags = { "knows_about_seals", "heard_whispers", "knows_prophecy", "knows_artifact_locations" };

    /// <summary>
    /// Settable within the assembly, so a seeded Random can make rolls repeatable.
    /// </summary>
    internal Random Random { get; set; } = new();

    public async Task<FeatureOutcome> RunDiscovery(DiscoveryDefinition def, Character player, int floor, TerminalEmulator terminal, List<Character> party)
    {
        var outcome = new FeatureOutcome();
        // All of the discovery's text comes from keys built on its Id: .name, .desc, .ask,
        // .outcome and .fail.
        string key = "discovery." + def.Id;
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get(key + ".name"), "bright_yellow");
        UIHelper.WriteWrapped(terminal, Loc.Get(key + ".desc"), "  ");
        bool success = true;
        // The or combines inside the pattern, so only these three kinds are asked. On a yes, the
        // else branches below decide success, and an accepted choice simply succeeds.
        if (def.Kind is DiscoveryKind.Choice or DiscoveryKind.SkillTest or DiscoveryKind.Risk
            && !await terminal.AskYesNoAsync("  " + Loc.Get(key + ".ask")))
        {
            // Saying no to a choice is a choice too; a test or a risk declined just ends here.
            if (def.Kind != DiscoveryKind.Choice)
            {
                terminal.WriteLine("  " + Loc.Get("discovery.leave"), "gray");
                await terminal.PressAnyKey();
                return outcome;
            }
            // A declined choice still plays its .fail text and its Failure effects.
            success = false;
        }
        else if (def.Kind == DiscoveryKind.Risk) success = Random.Next(100) < def.Difficulty;
        else if (def.Kind is DiscoveryKind.SkillTest or DiscoveryKind.Trap) success = Random.Next(100) < CheckChance(player, floor, def);

        UIHelper.WriteWrapped(terminal, Loc.Get(key + (success ? ".outcome" : ".fail")), "  ");
        // A null effect list applies nothing.
        foreach (var (type, amount) in (success ? def.Effects : def.Failure) ?? Array.Empty<(DiscEffectType, int)>())
            Apply(type, amount, def.Stat, player, floor, terminal, outcome);
        await terminal.PressAnyKey();
        return outcome;
    }

    /// <summary>The chance in 100 of passing a stat test: the stat against the depth, never below 10 or above 95.</summary>
    private static int CheckChance(Character player, int floor, DiscoveryDefinition def)
    {
        long stat = def.Stat switch
        {
            StatKind.Strength => player.Strength,
            StatKind.Dexterity => player.Dexterity,
            StatKind.Agility => player.Agility,
            StatKind.Intelligence => player.Intelligence,
            StatKind.Wisdom => player.Wisdom,
            _ => player.Constitution,
        };
        // Stat 30 on floor 20 with Difficulty 10 gives 40 + 20 - 10 = 50. A weak stat deep down
        // still keeps 10, and a very strong one stops at 95.
        return (int)Math.Clamp(40 + (stat - floor) * 2 - def.Difficulty, 10, 95);
    }

    /// <summary>
    /// One effect on the player, told in a line and noted in the outcome. Gold and experience are
    /// the amount per floor; heal, mana and damage a percent of the maximum (harm never kills);
    /// a poison lasts the amount in turns plus one for every five floors; Lore's amount picks the
    /// story flag.
    /// </summary>
    internal void Apply(DiscEffectType type, int amount, StatKind stat, Character player, int floor, TerminalEmulator terminal, FeatureOutcome outcome)
    {
        switch (type)
        {
            case DiscEffectType.Gold:
                // Amount 10 on floor 7 gives 70 gold; RecordGoldChange receives the new total, not
                // the gain.
                long gold = (long)amount * floor;
                player.Gold += gold;
                player.Statistics.RecordGoldChange(player.Gold);
                outcome.GoldGained += gold;
                Say(terminal, "bright_yellow", "feature.reward_gold_plus", gold);
                break;
            case DiscEffectType.Xp:
                long xp = (long)amount * floor;
                player.Experience += xp;
                outcome.ExperienceGained += xp;
                Say(terminal, "bright_green", "feature.plus_xp", xp);
                break;
            case DiscEffectType.Heal:
                // Capped at the missing HP: with max 200, HP 150 and amount 50, the heal is
                // min(50, 100) = 50.
                long healed = Math.Min(player.MaxHP - player.HP, player.MaxHP * amount / 100);
                player.HP += healed;
                Say(terminal, "bright_green", "discovery.effect_heal", healed);
                break;
            case DiscEffectType.Damage:
                // Deals at least 1 damage, and HP never drops below 1. DamageTaken records the
                // full amount even when less HP was actually lost.
                long damage = Math.Max(1, player.MaxHP * amount / 100);
                player.HP = Math.Max(1, player.HP - damage);
                outcome.DamageTaken += damage;
                Say(terminal, "red", "discovery.effect_damage", damage);
                break;
            case DiscEffectType.Mana:
                long mana = Math.Min(player.MaxMana - player.Mana, player.MaxMana * amount / 100);
                player.Mana += mana;
                // With mana already full the gain is 0 and nothing is printed.
                if (mana > 0) Say(terminal, "bright_blue", "discovery.effect_mana", mana);
                break;
            case DiscEffectType.TempAtk:
                // The bonus grows by one for every five floors: amount 3 on floor 12 gives 3 + 2 =
                // 5.
                player.AddBuff("discovery", StatKind.Strength, amount + floor / 5, 50);
                Say(terminal, "bright_cyan", "discovery.effect_temp_atk", amount + floor / 5);
                break;
            case DiscEffectType.TempDef:
                player.AddBuff("discovery", StatKind.Defence, amount + floor / 5, 50);
                Say(terminal, "bright_cyan", "discovery.effect_temp_def", amount + floor / 5);
                break;
            case DiscEffectType.Potion:
                // Capped at MaxPotions minus the potions already held; with no room left, a
                // no-room line is printed and nothing is added.
                int potions = Math.Min(amount, player.MaxPotions - player.Healing);
                if (potions <= 0)
                {
                    Say(terminal, "gray", "discovery.effect_no_room");
                    break;
                }
                player.Healing += potions;
                Say(terminal, "bright_green", "discovery.effect_potion", potions);
                break;
            case DiscEffectType.ManaPotion:
                int manaPotions = Math.Min(amount, player.MaxManaPotions - player.ManaPotions);
                if (manaPotions <= 0)
                {
                    Say(terminal, "gray", "discovery.effect_no_room");
                    break;
                }
                player.ManaPotions += manaPotions;
                Say(terminal, "bright_blue", "discovery.effect_mana_potion", manaPotions);
                break;
            case DiscEffectType.PermStat:
                // The stat raised is the definition's Stat, not one carried by the effect.
                player.GrantPermanentStat(stat, amount, "discovery", true);
                Say(terminal, "bright_magenta", "discovery.effect_perm_stat", amount, Loc.Get("discovery.stat_" + stat.ToString().ToLowerInvariant()));
                break;
            case DiscEffectType.Alignment:
                // The sign picks the side: +20 adds 20 chivalry and -20 adds 20 darkness; 0 goes
                // to darkness and adds nothing.
                AlignmentSystem.Instance.ChangeAlignment(player, Math.Abs(amount), amount > 0, "discovery");
                Say(terminal, amount > 0 ? "bright_white" : "darkgray", amount > 0 ? "discovery.effect_chivalry" : "discovery.effect_darkness", Math.Abs(amount));
                break;
            case DiscEffectType.Status:
                // A resisted poison leaves Poison and PoisonTurns unchanged.
                if (player.TryResistPoison())
                {
                    Say(terminal, "bright_green", "dungeon.toad_resist_poison");
                    break;
                }
                // Max keeps any stronger or longer poison already running; amount 4 on floor 10
                // sets at least 6 turns.
                player.Poison = Math.Max(player.Poison, 1);
                player.PoisonTurns = Math.Max(player.PoisonTurns, amount + floor / 5);
                Say(terminal, "green", "discovery.effect_poison");
                break;
            case DiscEffectType.Lore:
                // The amount indexes LoreFlags, so it must be 0 to 3.
                StoryProgressionSystem.Instance.SetStoryFlag(LoreFlags[amount], true);
                outcome.LoreDiscovered = true;
                Say(terminal, "bright_magenta", "discovery.effect_lore");
                break;
            case DiscEffectType.Ocean:
                var ocean = OceanPhilosophySystem.Instance;
                // Takes the first uncollected fragment in enum order; the nullable cast lets
                // FirstOrDefault report that none are left, and then the effect prints nothing.
                var fragment = Enum.GetValues<WaveFragment>().Where(f => !ocean.CollectedFragments.Contains(f)).Cast<WaveFragment?>().FirstOrDefault();
                if (fragment == null) break;
                ocean.CollectFragment(fragment.Value);
                outcome.OceanInsightGained = true;
                Say(terminal, "bright_cyan", "discovery.effect_ocean", OceanPhilosophySystem.FragmentData[fragment.Value].Title);
                break;
            case DiscEffectType.Memory:
                var amnesia = AmnesiaSystem.Instance;
                var memory = Enum.GetValues<MemoryFragment>().Where(m => !amnesia.RecoveredMemories.Contains(m)).Cast<MemoryFragment?>().FirstOrDefault();
                if (memory == null) break;
                amnesia.RecoverMemory(memory.Value);
                // Prints how many memories are recovered out of the total.
                Say(terminal, "bright_cyan", "discovery.effect_memory", amnesia.RecoveredMemories.Count, Enum.GetValues<MemoryFragment>().Length);
                break;
            case DiscEffectType.Loot:
                // A full inventory gets a message and no item.
                if (player.IsInventoryFull)
                {
                    Say(terminal, "gray", "discovery.effect_loot_full");
                    break;
                }
                // The item's level is the floor number.
                var item = LootGenerator.GenerateDungeonLoot(floor, player.Class);
                player.Inventory.Add(item);
                Say(terminal, "bright_yellow", "discovery.effect_loot", ItemNames.Display(item));
                break;
            default:
                // Any other effect type only prints that nothing happened.
                Say(terminal, "gray", "discovery.effect_nothing");
                break;
        }
    }

    /// <summary>
    /// Indents every effect line by two spaces and fills the text with the given arguments.
    /// </summary>
    private static void Say(TerminalEmulator terminal, string color, string key, params object[] args)
        => terminal.WriteLine("  " + Loc.Get(key, args), color);
}
