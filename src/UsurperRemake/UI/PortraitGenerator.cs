namespace UsurperRemake.UI;

/// <summary>Portraits of NPCs. The art is missing: every portrait is a blank placeholder.</summary>
public static class PortraitGenerator
{
    public static string[] GeneratePortrait(NPC npc) => Array.Empty<string>();
}
