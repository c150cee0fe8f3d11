namespace UsurperRemake.Systems;

/// <summary>Long conversations with townspeople.</summary>
public class VisualNovelDialogueSystem
{
    public static VisualNovelDialogueSystem Instance { get; } = new();

    public Task StartConversation(Character player, NPC npc, TerminalEmulator terminal) => throw new NotImplementedException("Town life: NPCs, talk, encounters and the world ticking");
}
