/// <summary>The kind of weapon, for listings; Unknown for anything that is not a weapon.</summary>
public enum WeaponType
{
    Unknown,
    Blade,
    Blunt,
    Axe,
    Polearm,
    Bow,
    Staff,
    Dagger,
}
