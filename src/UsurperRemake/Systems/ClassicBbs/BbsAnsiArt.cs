namespace UsurperRemake.Systems.ClassicBbs;

/// <summary>
/// Class sprites for portraits. The art is missing from this program: each sprite is a
/// blank placeholder (no rows).
/// </summary>
internal static class BbsAnsiArt
{
    internal static readonly string[] ClassWarriorSprite = Array.Empty<string>();
    internal static readonly string[] ClassBarbarianSprite = Array.Empty<string>();
    internal static readonly string[] ClassPaladinSprite = Array.Empty<string>();
    internal static readonly string[] ClassRangerSprite = Array.Empty<string>();
    internal static readonly string[] ClassAssassinSprite = Array.Empty<string>();
    internal static readonly string[] ClassMagicianSprite = Array.Empty<string>();
    internal static readonly string[] ClassSageSprite = Array.Empty<string>();
    internal static readonly string[] ClassClericSprite = Array.Empty<string>();
    internal static readonly string[] ClassBardSprite = Array.Empty<string>();
    internal static readonly string[] ClassJesterSprite = Array.Empty<string>();
}
