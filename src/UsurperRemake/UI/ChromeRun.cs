namespace UsurperRemake.UI;

/// <summary>A run of text in one colour, for the status line and help rows.</summary>
public sealed record ChromeRun(string Color, string Text);
