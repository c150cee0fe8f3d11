namespace UsurperRemake.Systems;

/// <summary>The opening of the story: the first arrival on Main Street.</summary>
public class OpeningSequenceSystem
{
    public static OpeningSequenceSystem Instance { get; } = new();

    /// <summary>Plays the opening once per character; true when it played.</summary>
    public async Task<bool> CheckOpeningSequenceTriggers(Character player, GameLocation location, TerminalEmulator terminal, bool encounterOccurred)
    {
        if (location != GameLocation.MainStreet || !player.HintsShown.Add("opening_sequence")) return false;
        terminal.ClearScreen();
        foreach (var line in Loc.Get("opening.text", player.DisplayName).Split('\n'))
        {
            terminal.WriteLine("  " + line, "white");
            await Pacing.Wait(800);
        }
        await terminal.PressAnyKey();
        return true;
    }
}
