// Stand-in for the desktop client bridge, which this program does not contain.
// GameConfig.ElectronMode stays false; the calls do nothing.
namespace UsurperRemake.UI;

public static class ElectronBridge
{
    public sealed class MenuItemData
    {
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";
        public string Category { get; set; } = "";
        public string Icon { get; set; } = "";
    }

    public static void EmitLocation(string name, string description, string art) { }
    public static void EmitStats(params object[] stats) { }
    public static void EmitMenu(List<MenuItemData> items) { }
    public static void EmitNPCs(List<string> names) { }
    public static void Emit(string type, object payload) { }
    public static void EmitPressAnyKey() { }
}
