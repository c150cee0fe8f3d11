/*
 * Runs a looping talk menu between the player and one townsperson until the player enters anything
 * but a listed key. Each round reads the current bond from RelationshipSystem, lets Respond pick
 * the reply and its bond change (proposing can marry the pair and asking for work can add a
 * quest), prints the reply, and applies the change back through RelationshipSystem. The next round
 * reads the bond again, so earlier answers decide what later ones can unlock. Dice rolls come from
 * the shared static Random.
 */
namespace UsurperRemake.Systems;

/// <summary>
/// A long conversation with a townsperson: small talk, personal questions, compliments,
/// flirting, a proposal of marriage, asking for work, or picking a quarrel. Each answer
/// moves how the townsperson feels about the player.
/// </summary>
public class VisualNovelDialogueSystem
{
    public static VisualNovelDialogueSystem Instance { get; } = new();

    /// <summary>How fond a townsperson must be to take a flirt well, and to accept a proposal.</summary>
    public const int FlirtBond = 20;
    public const int ProposalBond = 80;

    /// <summary>
    /// Settable from inside the assembly, so the charm roll can be driven by a fixed sequence
    /// instead of true chance.
    /// </summary>
    internal static Random Random { get; set; } = new();

    /// <summary>
    /// The menu keys and the conversation each one starts. "0" is not listed, so it ends the talk
    /// the same way any unknown input does.
    /// </summary>
    private static readonly (string Key, ConversationType Type)[] Choices =
    {
        ("1", ConversationType.Chat), ("2", ConversationType.Personal), ("3", ConversationType.Compliment), ("4", ConversationType.Flirt),
        ("5", ConversationType.Propose), ("6", ConversationType.AcceptQuest), ("7", ConversationType.Provoke),
    };

    public async Task StartConversation(Character player, NPC npc, TerminalEmulator terminal)
    {
        while (true)
        {
            // The bond is read fresh on every round so that changes from the previous answer apply
            // at once.
            int bond = RelationshipSystem.GetRelationshipStatus(npc, player);
            terminal.WriteLine("");
            terminal.WriteLine(Loc.Get("conversation.header", npc.Name2, bond), "bright_magenta");
            foreach (var (key, type) in Choices)
                terminal.WriteLine($"  [{key}] {Loc.Get($"conversation.{type.ToString().ToLowerInvariant()}")}", "white");
            terminal.WriteLine($"  [0] {Loc.Get("conversation.leave")}", "white");
            var choice = (await terminal.GetInput(Loc.Get("ui.your_choice"))).Trim();
            var picked = Choices.FirstOrDefault(c => c.Key == choice);
            // FirstOrDefault on an array of value tuples returns a tuple whose Key is null when
            // nothing matches. That is how "0", an empty line or any other input ends the
            // conversation.
            if (picked.Key == null)
            {
                terminal.WriteLine(Loc.Get("conversation.goodbye", npc.Name2), "gray");
                return;
            }
            var (line, change) = await Respond(player, npc, picked.Type, bond, terminal);
            terminal.WriteLine($"  {npc.Name2}: \"{line}\"", change >= 0 ? "cyan" : "red");
            // The update takes a direction and a size separately. For example, a flirt that gives
            // -5 becomes direction -1 and amount 5. A zero change is skipped, so declined or empty
            // replies leave the relationship untouched.
            if (change != 0) RelationshipSystem.UpdateRelationship(npc, player, Math.Sign(change), Math.Abs(change));
        }
    }

    /// <summary>What the townsperson answers, and how much warmer (or colder) it leaves them.</summary>
    private async Task<(string Line, int Change)> Respond(Character player, NPC npc, ConversationType type, int bond, TerminalEmulator terminal)
    {
        // Rolled once per answer, even for choices that ignore it. Next(20) gives 0 to 19, so a
        // Charisma of 10 succeeds on 10 of 20 rolls, 20 or more always succeeds, and 0 never does.
        bool charming = Random.Next(20) < player.Charisma;
        switch (type)
        {
            case ConversationType.Chat:
                return (npc.GetSmallTalk(player as Player), 2);
            case ConversationType.Personal:
                return bond >= 10 ? (Loc.Get("conversation.personal_open", npc.Archetype, npc.ClassName), 3) : (Loc.Get("conversation.personal_closed"), 0);
            case ConversationType.Compliment:
                return charming ? (Loc.Get("conversation.compliment_liked"), 5) : (Loc.Get("conversation.compliment_flat"), 1);
            case ConversationType.Flirt:
                // All three conditions must hold. Flirting with a married townsperson always costs
                // 5, even at a high bond with a good roll.
                return bond >= FlirtBond && charming && !npc.IsMarried ? (Loc.Get("conversation.flirt_returned"), 5) : (Loc.Get("conversation.flirt_rebuffed"), -5);
            case ConversationType.Propose:
                // A refused proposal costs 10. On acceptance, both spouse names are set before the
                // news and the deed are recorded.
                if (bond < ProposalBond || npc.IsMarried || player.IsMarried) return (Loc.Get("conversation.propose_refused"), -10);
                player.SpouseName = npc.Name2;
                npc.SpouseName = player.Name2;
                NewsSystem.Instance.Newsy(Loc.Get("world.married", player.DisplayName, npc.Name2));
                GodDeedSystem.Record(player, GodAct.Marriage, terminal);
                return (Loc.Get("conversation.propose_accepted"), 10);
            case ConversationType.AcceptQuest:
                var quest = QuestSystem.OfferErrand(player, npc);
                // With no errand on offer, or when the player declines it, the bond is left as it
                // was. Only an accepted errand is added to the player's quests and earns 3.
                if (quest == null) return (Loc.Get("conversation.no_work"), 0);
                terminal.WriteLine("  " + Loc.Get("conversation.work_offer", quest.Title, quest.RewardGold), "yellow");
                if (!await terminal.AskYesNoAsync("  " + Loc.Get("conversation.work_accept"))) return (Loc.Get("conversation.work_declined"), 0);
                player.Quests.Add(quest);
                return (Loc.Get("conversation.work_accepted"), 3);
            // Only Provoke reaches this branch, since every other listed type has its own case.
            default:
                return (Loc.Get("conversation.provoked"), -10);
        }
    }
}
