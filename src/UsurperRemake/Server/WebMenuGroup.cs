namespace UsurperRemake.Server;

/// <summary>One group of quick-action buttons in the web client's menu panel.</summary>
public sealed class WebMenuGroup
{
    public string Label { get; set; } = "";
    public List<(string Key, string Label, bool Enabled)> Items { get; set; } = new();
}
