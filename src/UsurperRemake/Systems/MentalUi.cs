namespace UsurperRemake.Systems;

/// <summary>How changes of peace of mind are told to the player.</summary>
public static class MentalUi
{
    public static void ReportGain(TerminalEmulator terminal, Character c, int before, int after)
    {
        if (after > before) terminal.WriteLine(Loc.Get("mental.gain", after - before, after), "cyan");
    }
}
