namespace UsurperRemake.Server;

/// <summary>The footer hint under the web client's menu panel.</summary>
public sealed class WebMenuHint
{
    public string Text { get; set; } = "";
    public string Label { get; set; } = "";
}
