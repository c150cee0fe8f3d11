namespace UsurperRemake.Systems;

/// <summary>Deeds the gods take note of.</summary>
public static class GodDeedSystem
{
    public static void Record(Character c, GodAct act, TerminalEmulator terminal) => throw new NotImplementedException("Combat: fights, defeat and the Temple, Seth Able, attacking NPCs and prison");
}
