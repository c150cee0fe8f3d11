/*
 * Shows a title screen before the main menu and waits for one keypress. The terminal is passed as
 * dynamic, so every member call on it is resolved at runtime; only the TerminalEmulator-specific
 * checks for the prompt wording and for input draining use static type tests. Control runs in a
 * fixed order: clear the screen, print either a plain-text title or the stored ANSI art, print a
 * centered info line and a centered prompt, wait for a key, discard leftover input, then clear
 * again. The only state is the static readonly array of art rows, which is read and never changed.
 */
using Spectre.Console;
using UsurperRemake.Systems;

namespace UsurperRemake.UI;

/// <summary>
/// Title splash screen.
/// Block art rendered with ANSI color escape sequences.
/// Shown before the main menu, dismissed with any key.
/// </summary>
public static class SplashScreen
{
    // Pre-rendered ANSI block art (24 lines).
    // Each █ uses foreground color code from the palette.
    private static readonly string[] SplashArt = new[] {
        "\x1b[30m███████████████\x1b[1;31m▄▄\x1b[41m█▄\x1b[33m▄▄\x1b[31;43m▀\x1b[33m███\x1b[37m▀\x1b[33m█\x1b[37m▄\x1b[33;47m▀▀\x1b[37m███\x1b[33m▀\x1b[37;43m▄▄\x1b[33m█\x1b[31;47m▀▀\x1b[37m█\x1b[43m▌\x1b[33m███████\x1b[41m▀▀▀▀\x1b[31m▀\x1b[0;31;41m█\x1b[1;30;40m▌\x1b[0;30m█████\x1b[37m                    ",
        "\x1b[30m████████████\x1b[1m▄■\x1b[31m▐\x1b[41m█\x1b[33m▄▄\x1b[43m███\x1b[31m▄\x1b[37m▄▄\x1b[33;47m▀\x1b[37m██\x1b[43m▌\x1b[31;47m▄▄\x1b[37m███████\x1b[31m▄▄\x1b[37;41m▀\x1b[31;43m▄\x1b[33m████\x1b[31;47m▄\x1b[33;41m■\x1b[31m▄\x1b[0;31;41m█\x1b[1;30m▄\x1b[31;40m▀▀▀\x1b[0;30m███████\x1b[37m                    ",
        "\x1b[30m████████████\x1b[1m■█\x1b[33m▐\x1b[43m█\x1b[31;41m██\x1b[33m▀\x1b[31m█\x1b[47m▀\x1b[37m██▀\x1b[30m▄\x1b[37m███▄████████▌\x1b[31m▀\x1b[41m■███\x1b[43m▄\x1b[33m█\x1b[31m▐\x1b[41m▀\x1b[0;31;41m█\x1b[1;30m▐\x1b[40m▌\x1b[0;30m██████████\x1b[37m                    ",
        "\x1b[30m███\x1b[1;31m▐\x1b[0;30m███████\x1b[1m▄\x1b[31m▄\x1b[33;43m███\x1b[31m▐\x1b[41m██\x1b[0;47m██\x1b[1;31m■\x1b[0;47m█\x1b[1m▀██\x1b[40m▄\x1b[47m███▀█████▀\x1b[0;47m██\x1b[1;31;43m▀\x1b[41m▌\x1b[30m▄\x1b[0;31;41m█\x1b[1m▐█\x1b[43m▐\x1b[41m▄\x1b[30m▐▀\x1b[40m▌\x1b[0;30m██████████\x1b[37m                    ",
        "\x1b[30m████\x1b[1;31m▀\x1b[0;30m██████\x1b[1;33m▐\x1b[43m████\x1b[31m▐\x1b[41m█\x1b[47m▌\x1b[0;47m████████\x1b[1m▀\x1b[0;30;47m▀\x1b[1;37m██▀▀▀▀\x1b[0;47m███\x1b[1;30m▄\x1b[40m▀▐■█\x1b[31;41m▐█\x1b[33;43m█\x1b[31;41m██\x1b[30m▐\x1b[40m▀\x1b[0;31m▄\x1b[30m█████████\x1b[37m                    ",
        "\x1b[30m███████████\x1b[1m▄\x1b[33m▀\x1b[31;43m▄\x1b[33m██\x1b[31;41m██\x1b[47m▌\x1b[0;47m██████████████████\x1b[1;30m▐\x1b[40m█▄\x1b[0;30m█\x1b[1m█\x1b[31;41m▐▀▐\x1b[33;43m█\x1b[31;41m█▄\x1b[30m▀\x1b[31;40m▌\x1b[0;30m██\x1b[1;31m▄\x1b[0;30m███████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1;31m▄\x1b[0;30m█████\x1b[1;31m▄\x1b[41m█\x1b[33m▌▌\x1b[0;31m▀\x1b[1;47m▄\x1b[0;47m█████\x1b[1m▐█▄▄\x1b[0;47m█████\x1b[1m▄██▌\x1b[30m▄\x1b[40m██\x1b[0;30m█\x1b[31m▐▀\x1b[1;30m▀\x1b[31;41m█\x1b[43m▀\x1b[33;41m▀\x1b[31m▀\x1b[30m■▀\x1b[40m▌\x1b[0;30m█\x1b[1;31m▐▌\x1b[0;30m██████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1;31m▀\x1b[41m█\x1b[40m▌\x1b[30m▄▄█\x1b[0;31;41m█\x1b[1m█\x1b[33m▌\x1b[31m█\x1b[30;40m▄\x1b[31;41m█\x1b[37;47m▄▄\x1b[0;47m██\x1b[1;30m▄\x1b[0m▀▀\x1b[1;47m▀▀■\x1b[0;47m█\x1b[30m▌\x1b[1;37m▐■▀\x1b[0m▀\x1b[1;30m▀▀█\x1b[47m■\x1b[0;47m█\x1b[1m▄\x1b[0;47m█\x1b[1;31;40m▌\x1b[0;31m▐\x1b[1;41m█\x1b[33;43m█\x1b[41m▄\x1b[31m█\x1b[33m▄▄\x1b[40m▄■▀\x1b[0;30m███████\x1b[37m                    ",
        "\x1b[30m████████\x1b[1;33;41m▐\x1b[43m█\x1b[30;41m▀▀\x1b[0;31;41m███\x1b[1;33m▀\x1b[31m▌\x1b[0;30m██████████\x1b[1m▀▀\x1b[0m▄\x1b[1m▄\x1b[30m▐\x1b[0;30m████████████\x1b[1;31;41m█\x1b[33;43m████\x1b[41m▀\x1b[30;40m█▌\x1b[0;30m████████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1;31m▐\x1b[33;41m▐\x1b[43m██\x1b[41m▄▄\x1b[31m██\x1b[33m▄▄\x1b[31;40m▌\x1b[0m▌\x1b[30m████\x1b[1;31m■\x1b[0;30m███\x1b[37m▐\x1b[1;30;47m▌\x1b[37;40m▀▀\x1b[0m▐▌\x1b[1;30m▌\x1b[0;30m███\x1b[31m■\x1b[30m█████\x1b[1;31;41m█\x1b[33m▄\x1b[43m█\x1b[37m▌\x1b[33m██\x1b[0;31;41m█\x1b[1;30m▀\x1b[40m▌▄\x1b[0;30m███████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1m█\x1b[31m■\x1b[33;43m████\x1b[47m▄\x1b[37m█\x1b[33;41m▀\x1b[31m█\x1b[47m▀\x1b[37m▀\x1b[40m▄\x1b[0m▄▄\x1b[30m██\x1b[1;37m▄▄▄\x1b[0;47m█\x1b[30;40m████\x1b[1m▐\x1b[47m▌\x1b[0m▄\x1b[1m▄\x1b[0;30m███\x1b[1m▄▄\x1b[37m▄\x1b[47m■\x1b[30;40m▀\x1b[31;41m█\x1b[37m▀\x1b[43m▀\x1b[33m██\x1b[41m▌\x1b[30m▄\x1b[40m█▀\x1b[0;30m███\x1b[1m▄\x1b[0;30m███\x1b[37m                    ",
        "\x1b[30m████████\x1b[1m██\x1b[41m▐\x1b[31;40m▀\x1b[33;41m▀\x1b[43m█\x1b[37m▀\x1b[31m▀\x1b[41m█\x1b[47m▄\x1b[30;40m█\x1b[0m▀▀▀▀▀▀\x1b[1;30;47m▄\x1b[0;47m█\x1b[40m▌\x1b[30m█████\x1b[1m▀\x1b[0m▀▀▀\x1b[1;30m▀\x1b[0m▀▀▀\x1b[1;30m█▄\x1b[0;30m█\x1b[1;31;41m█\x1b[33;43m████\x1b[40m▌\x1b[30m█▄▄▄\x1b[0;30m██████\x1b[37m                    ",
        "\x1b[30m██████████\x1b[1m▄██\x1b[31;41m▀\x1b[33m▀\x1b[43m██\x1b[40m▄\x1b[30m■\x1b[31m▄\x1b[0;31m▄\x1b[30m████\x1b[1;31m▄\x1b[0;47m█\x1b[40m▄\x1b[30m██\x1b[1;37m▌\x1b[0m▄\x1b[30m█\x1b[1m███\x1b[0;30m█████\x1b[1;33m▄\x1b[30m▄\x1b[33m▄\x1b[43m███\x1b[41m▀\x1b[31;40m▀\x1b[30;41m▀\x1b[40m■▀▀\x1b[0;30m███████\x1b[37m                    ",
        "\x1b[30m█\x1b[1;37m▐▄▄\x1b[0;30m████\x1b[1;47m▀▀\x1b[40m███\x1b[37;41m▄▄\x1b[31m▄█\x1b[33m▀▀▀▌\x1b[31m▌\x1b[40m▐▀\x1b[37m▄\x1b[31;41m▌\x1b[37;47m██▄\x1b[0;47m█\x1b[40m▐■\x1b[1;30;47m▀\x1b[37m▄\x1b[40m▌\x1b[0m▐\x1b[1m▄■▄▄\x1b[31;41m▄\x1b[33m▀▀▀\x1b[37m▄\x1b[31m▀\x1b[37m▄▄\x1b[31;40m▀\x1b[0;30m█\x1b[1;37m▄▄▄▄▄▄▄\x1b[0;30m███\x1b[37m                    ",
        "\x1b[30m██\x1b[1;37;47m██\x1b[0;30m████\x1b[1;37;47m██\x1b[30;40m▀\x1b[37;47m█\x1b[40m▌\x1b[0;30m██\x1b[1;37m▀\x1b[30;41m▄\x1b[37;47m▐█\x1b[31;41m▀▀▀\x1b[0;31;41m█\x1b[1;37;47m██\x1b[0;31m▌\x1b[1;30;47m▌\x1b[37m██▀▀██\x1b[40m▄\x1b[0m■\x1b[1;30m▀\x1b[37;47m█\x1b[40m▌▀▀\x1b[47m██\x1b[31;40m▀\x1b[37;47m██\x1b[0;30m█\x1b[1;37m▀▀▀\x1b[0;30m█\x1b[1;37m▐\x1b[47m█\x1b[40m▌\x1b[0;30m█\x1b[1;37m▀\x1b[47m██\x1b[0;30m███\x1b[37m                    ",
        "\x1b[30m██\x1b[1;37;47m██\x1b[0;30m████\x1b[1;37;47m▀▀\x1b[0;30m█\x1b[1;37m▀\x1b[47m▀▀\x1b[0m▄\x1b[30m██\x1b[1;37m▐\x1b[47m█\x1b[0;30m█\x1b[31m▀▀\x1b[41m█\x1b[1;37;47m▐■\x1b[0;31;41m█\x1b[30m■\x1b[1;37;47m██\x1b[40m▄\x1b[47m▄██\x1b[40m▀\x1b[30m▌\x1b[0;31m▄\x1b[1;37;47m█▀\x1b[0;31m▄\x1b[41m█\x1b[1;37;47m▀█\x1b[0;30m█\x1b[1;37m▐\x1b[47m█\x1b[0m▄\x1b[1m▄▌\x1b[0;30m██\x1b[1;37m▐\x1b[47m█\x1b[40m▌\x1b[0;30m▄\x1b[37m▄\x1b[1;47m█\x1b[40m▀\x1b[0;30m███\x1b[37m                    ",
        "\x1b[30m██\x1b[1;47m▄▄\x1b[0;30m████\x1b[1;47m▄▄\x1b[0;30m████\x1b[37m▀\x1b[47m█\x1b[40m▌▐\x1b[47m█\x1b[40m▌\x1b[30m███\x1b[37;47m██\x1b[1;31;41m▄▌\x1b[0;31;47m▌\x1b[1;37m▀\x1b[0;30;41m■\x1b[37m▀\x1b[1;47m▀\x1b[0;31;47m▀\x1b[41m██\x1b[1m▄\x1b[0;47m██\x1b[31m▄▄\x1b[30;40m███\x1b[37m▐\x1b[47m█\x1b[30;40m█████\x1b[37m▐\x1b[47m█\x1b[40m▌▀\x1b[47m█\x1b[40m▄\x1b[30m████\x1b[37m                    ",
        "\x1b[30m███\x1b[1m▀▀▄■▀▀\x1b[0;30m██\x1b[1m▀▀▄■▀\x1b[0;30m███\x1b[37m▀\x1b[1;30m■▄\x1b[0m▀▀\x1b[30m█\x1b[1;31;41m■\x1b[0;30;41m▄\x1b[31;47m▌\x1b[1;30m▄\x1b[31;41m▄▄▄\x1b[0;41m▀\x1b[1;30m▄\x1b[0;31;41m█\x1b[1m▄\x1b[30;47m▄▄\x1b[0;31m▀\x1b[30m████\x1b[37m▀▀▀▀▀ \x1b[30m█\x1b[1m▐▀■\x1b[0;30m██\x1b[1m▀▀▄\x1b[0;30m██\x1b[37m                    ",
        "\x1b[30m██████\x1b[1;37m■▄▄▄▄▄▄\x1b[0;30m██\x1b[1;37m▄▄▄▄▄▄\x1b[0;30m█\x1b[1;37m▄▄▄▄▄▄\x1b[0;30m█\x1b[1;31;41m▀▌▄\x1b[37m▄▄\x1b[40m▄\x1b[41m▄\x1b[0;30m███\x1b[1;37m▄▄▄▄▄\x1b[0;30m██\x1b[1;37m■▄▄\x1b[0;30m████\x1b[1;37m▐▄■\x1b[0;30m████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1;37;47m█\x1b[40m▌\x1b[0;30m██\x1b[1;37m▐\x1b[47m█\x1b[40m▌\x1b[0;30m█\x1b[37m▐\x1b[47m█\x1b[30;40m█████\x1b[1;37m▐\x1b[47m▀\x1b[0m▌\x1b[30m█\x1b[37m▐\x1b[1;47m▀\x1b[0m▌\x1b[30m█\x1b[1;37;47m█\x1b[40m▀\x1b[0;30m███\x1b[1;37m▀\x1b[47m▀\x1b[0m▄\x1b[30m█\x1b[1;37;47m█\x1b[0m▌\x1b[30m██\x1b[1;37;47m█▀\x1b[0;30m██\x1b[1;37;47m███\x1b[40m▄\x1b[0;30m██\x1b[1;37m▐\x1b[47m█\x1b[0;30m█████\x1b[37m                    ",
        "\x1b[30m███████\x1b[37;47m██\x1b[40m▄▄▀▀\x1b[30m██\x1b[37m▐\x1b[47m█\x1b[40m▄▄▄\x1b[30m██\x1b[37m▐\x1b[47m█\x1b[40m▌■\x1b[47m██\x1b[40m▄▐\x1b[47m█\x1b[31;40m▄▄\x1b[30m████\x1b[37;47m█\x1b[30;40m█\x1b[37;47m██\x1b[40m▄▄▀▀\x1b[30m██\x1b[37;47m██\x1b[30m▄\x1b[37m██\x1b[30m▀▌\x1b[37m█\x1b[30;40m█████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1m█▌\x1b[0;30m█\x1b[37m▀\x1b[1;30m█▄\x1b[0;30m██\x1b[1m▐█\x1b[0;30m█████\x1b[1m▐█▌\x1b[0;30m██\x1b[1m▐█\x1b[0;30m█\x1b[1m██\x1b[37m▀\x1b[0;30m█\x1b[31m▐\x1b[1m▄\x1b[30m▐▀\x1b[0;30m█\x1b[1;47m▄\x1b[40m▌\x1b[0;30m█\x1b[37m▀\x1b[1;30m█\x1b[0;30m███\x1b[1;47m▄\x1b[40m█\x1b[0;30m██\x1b[37m▀\x1b[1;30;47m▄▄▄\x1b[0;30m█████\x1b[37m                    ",
        "\x1b[30m███████\x1b[1m▀▀\x1b[0;30m███\x1b[1m▀\x1b[0;30m██\x1b[1m▀▀▀▀▀▀\x1b[0;30m██\x1b[1m▀▀▀▀\x1b[0;31m▄\x1b[1m▄\x1b[0;30m███\x1b[31m▄\x1b[30m█\x1b[1m■▀\x1b[0;30m███\x1b[1m▀▀\x1b[0;30m███\x1b[1m▀■\x1b[0;30m█\x1b[1m▀▀\x1b[0;30m████\x1b[1m▀▀\x1b[0;30m█████\x1b[37m                    ",
        "\x1b[30m████████████████████████████\x1b[31m▐\x1b[1;41m▐\x1b[40m▄\x1b[41m█\x1b[0;31m▀\x1b[30m███████████████████████████\x1b[37m                    ",
    };

    /// <summary>
    /// Display the splash screen. Returns when the player presses a key.
    /// </summary>
    public static async Task Show(dynamic terminal)
    {
        // Clearing first puts the cursor at the top-left corner, so each art row and its ten-space
        // prefix start from column 0.
        terminal.ClearScreen();

        // Detect screen reader — if active, print plain-text title
        bool isAccessible = false;
        // Because terminal is dynamic, a terminal object without an IsPlainText member, or one
        // whose value can't convert to bool, throws at runtime; the empty catch turns that into
        // the default false, so the art branch is taken unless the config flag says otherwise.
        try { isAccessible = terminal.IsPlainText; } catch { }

        // Either the global config flag or the terminal's own report is enough to choose plain
        // text, and then no escape sequences or block glyphs are sent at all.
        if (GameConfig.ScreenReaderMode || isAccessible)
        {
            // Plain-text splash for screen readers and plain-text terminals
            terminal.WriteLine("");
            // Colors here are set by name through the terminal rather than by raw escape codes,
            // which keeps this branch free of ANSI text.
            terminal.SetColor("bright_white");
            terminal.WriteLine("  USURPER REBORN");
            terminal.SetColor("gray");
            // The tagline comes from the localization table by key, so its wording and length
            // depend on the active language.
            terminal.WriteLine(Loc.Get("splash.tagline"));
            // The empty WriteLine calls before and after frame the title with blank lines.
            terminal.WriteLine("");
        }
        else
        {
            // Render pre-made ANSI block art — centered
            foreach (string line in SplashArt)
            {
                // Each row gets a fixed ten-space left margin, and TrimEnd strips the trailing
                // spaces each stored row ends with, so the margin doesn't push a row past the
                // terminal width. The explicit carriage return and line feed end each row, since
                // WriteRawAnsi is given the text exactly as it is to be sent.
                terminal.WriteRawAnsi("          " + line.TrimEnd() + "\r\n");
            }
            // The art rows leave color attributes active at their end, so the SGR 0 reset clears
            // them before the SetColor calls that follow. Without it the info line could inherit
            // the last row's colors.
            terminal.WriteRawAnsi("\x1b[0m"); // Reset
        }

        // Game info lines — centered
        string info = "v1.3.13 \"Reckoning\"";
        // Centering assumes an 80-column screen and uses integer division, so an odd remainder
        // drops half a column: this info text is 19 characters, giving (80 - 19) / 2 = 30 spaces
        // of padding. The count is taken from string length, not from the displayed width of the
        // characters.
        int infoPad = (80 - info.Length) / 2;
        // The info line is printed in gray in both branches, after the art has been reset.
        terminal.SetColor("gray");
        // Write followed by an empty WriteLine prints the padded text and then ends the line, so
        // the prompt starts on the next row.
        terminal.Write(new string(' ', infoPad) + info);
        terminal.WriteLine("");

        // The prompt uses the same 80-column centering as the info line but in bright white.
        terminal.SetColor("bright_white");
        // The as cast yields null for any terminal that isn't a TerminalEmulator, and then the
        // null check makes the any-key wording the default.
        var te = terminal as TerminalEmulator;
        // When the emulator reports that pauses need Enter, the prompt text asks for Enter instead
        // of any key, so the wording matches how the following wait will be satisfied.
        string prompt = Loc.Get(te != null && te.PauseNeedsEnter ? "splash.press_enter" : "splash.press_any_key");
        // The prompt is localized, so its length, and with it the padding, varies by language; for
        // a 20-character prompt the padding is (80 - 20) / 2 = 30. A prompt longer than 80
        // characters would give a negative count, which the string constructor rejects with an
        // ArgumentOutOfRangeException.
        int promptPad = (80 - prompt.Length) / 2;
        // The prompt is written without a line break, so the cursor waits on the same row as the
        // text.
        terminal.Write(new string(' ', promptPad) + prompt);
        // The color is set to plain white before the wait, so any output that comes before the
        // final clear uses it.
        terminal.SetColor("white");

        // Wait for any key
        await terminal.WaitForKey("");

        // Drain any pending input left over after the keypress so that
        // following prompts don't consume it as a bogus keypress.
        if (terminal is TerminalEmulator emulator)
            emulator.FlushPendingInput(true);

        // The closing clear removes the art and prompt, so whatever the caller draws next starts
        // on an empty screen; this only runs after the wait and the input flush have finished.
        terminal.ClearScreen();
    }
}
