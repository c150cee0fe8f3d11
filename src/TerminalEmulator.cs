using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UsurperRemake.BBS;

/// <summary>
/// The game's terminal: writes ANSI colour to a TextWriter and reads from a TextReader.
/// The console by default; tests and piped runs hand in their own pair. When input is
/// redirected a key read takes a whole line, so a script answers each prompt with one line.
/// </summary>
public class TerminalEmulator
{
    private readonly TextReader input;
    private readonly TextWriter output;
    private readonly bool console;

    /// <summary>Rows written since the last ClearScreen, for pagers.</summary>
    public int RowsSinceClear { get; private set; }

    /// <summary>True when a pause needs Enter rather than any key (input is not a live console).</summary>
    public bool PauseNeedsEnter => !console || Console.IsInputRedirected;

    /// <summary>True when colour codes are left out (screen-reader mode).</summary>
    public bool IsPlainText => UsurperRemake.Systems.GameConfig.ScreenReaderMode;

    /// <summary>A terminal on the process console.</summary>
    public TerminalEmulator() : this(Console.In, Console.Out, true)
    {
        Console.OutputEncoding = Encoding.UTF8;
    }

    /// <summary>A terminal over any reader and writer (tests, piped runs).</summary>
    public TerminalEmulator(TextReader input, TextWriter output) : this(input, output, false)
    {
        UsurperRemake.Pacing.Skip = true;
    }

    private TerminalEmulator(TextReader input, TextWriter output, bool console)
    {
        this.input = input;
        this.output = output;
        this.console = console;
    }

    public void SetColor(string color)
    {
        if (!IsPlainText) output.Write(AnsiFor(color));
    }

    public void Write(string text, string? color = null)
    {
        if (color != null) SetColor(color);
        output.Write(text);
        output.Flush();
    }

    public void WriteLine(string text = "", string? color = null)
    {
        if (color != null) SetColor(color);
        output.Write(text + "\r\n");
        output.Flush();
        RowsSinceClear++;
    }

    /// <summary>Writes escape sequences as they are (art, resets).</summary>
    public void WriteRawAnsi(string ansi)
    {
        output.Write(ansi);
        output.Flush();
    }

    public void ClearScreen()
    {
        if (!IsPlainText) output.Write("\x1b[2J\x1b[H");
        output.Flush();
        RowsSinceClear = 0;
    }

    /// <summary>Prompts and reads one line.</summary>
    public async Task<string> GetInput(string prompt = "")
    {
        Write(prompt);
        return await ReadLineAsync();
    }

    /// <summary>Prompts and reads one line without echoing it on a live console.</summary>
    public async Task<string> GetMaskedInput(string prompt = "")
    {
        Write(prompt);
        if (PauseNeedsEnter) return await ReadLineAsync();
        var sb = new StringBuilder();
        while (true)
        {
            var key = Console.ReadKey(true);
            if (key.Key == ConsoleKey.Enter) break;
            if (key.Key == ConsoleKey.Backspace) { if (sb.Length > 0) { sb.Length--; output.Write("\b \b"); } continue; }
            sb.Append(key.KeyChar);
            output.Write('*');
        }
        WriteLine();
        return sb.ToString();
    }

    /// <summary>
    /// Reads one line. At the end of input the first read answers blank and marks the session
    /// disconnected; a read after that ends play with EndOfStreamException.
    /// </summary>
    public Task<string> ReadLineAsync()
    {
        var line = input.ReadLine();
        if (line == null)
        {
            if (DoorMode.IsDisconnected) throw new EndOfStreamException("input closed");
            DoorMode.IsDisconnected = true;
            return Task.FromResult("");
        }
        if (!console || Console.IsInputRedirected) output.Write("\r\n");
        return Task.FromResult(line);
    }

    /// <summary>Reads one key (a whole line when input is not a live console).</summary>
    public async Task<string> GetKeyInput()
    {
        if (PauseNeedsEnter) return await ReadLineAsync();
        var key = Console.ReadKey(true);
        return key.Key == ConsoleKey.Enter ? "" : key.KeyChar.ToString();
    }

    public async Task WaitForKey(string prompt = "")
    {
        Write(prompt);
        await GetKeyInput();
    }

    public Task WaitForKeyPress() => PressAnyKey();

    public async Task PressAnyKey(string? prompt = null)
    {
        WriteLine();
        Write(prompt ?? UsurperRemake.Systems.Loc.Get(PauseNeedsEnter ? "ui.press_enter" : "ui.press_any_key"), "gray");
        await GetKeyInput();
        // The key is not echoed, so what follows starts a line of its own.
        WriteLine();
    }

    /// <summary>Drops keys typed ahead on a live console.</summary>
    public void FlushPendingInput(bool all = true)
    {
        if (PauseNeedsEnter) return;
        while (Console.KeyAvailable) Console.ReadKey(true);
    }

    public async Task<bool> AskYesNoAsync(string prompt = "", bool defaultYes = false)
    {
        var answer = (await GetInput(prompt + " (Y/N) ")).Trim();
        if (answer.Length == 0) return defaultYes;
        return UsurperRemake.Systems.GameConfig.IsAffirmative(answer);
    }

    /// <summary>Asks until a number from 0 to max is given; 0 or blank answers 0.</summary>
    public async Task<int> GetValidNumber(string prompt, int max)
    {
        while (true)
        {
            var text = (await GetInput(prompt.TrimEnd() + " ")).Trim();
            if (text.Length == 0 || DoorMode.IsDisconnected) return 0;
            if (int.TryParse(text, out int n) && n >= 0 && n <= max) return n;
        }
    }

    /// <summary>Asks until one of the choices is given; blank answers the default.</summary>
    public async Task<string> GetValidChoice(string prompt, string[] choices, string defaultChoice = "")
    {
        while (true)
        {
            var text = (await GetInput(prompt + " ")).Trim().ToUpperInvariant();
            if (text.Length == 0 || DoorMode.IsDisconnected) return defaultChoice;
            if (Array.Exists(choices, c => c.Equals(text, StringComparison.OrdinalIgnoreCase))) return text;
        }
    }

    /// <summary>ANSI code for a colour name as the code passes them ("bright_red", "darkgray", ...).</summary>
    internal static string AnsiFor(string color)
    {
        string name = (color ?? "").ToLowerInvariant();
        bool bright = name.StartsWith("bright_");
        if (bright) name = name[7..];
        if (name is "darkgray" or "dark_gray" or "darkgrey") return "\x1b[90m";
        if (name.StartsWith("dark_")) name = name[5..];
        else if (name.StartsWith("dark")) name = name[4..];
        int code = name switch
        {
            "black" => 30, "red" => 31, "green" => 32, "yellow" or "brown" or "orange" or "gold" => 33,
            "blue" => 34, "magenta" or "purple" => 35, "cyan" => 36, "white" => 97, _ => 37,
        };
        if (bright && code < 90) code += 60;
        return $"\x1b[{code}m";
    }
}
