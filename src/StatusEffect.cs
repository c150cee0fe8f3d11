/// <summary>Lasting conditions on a character.</summary>
public enum StatusEffect
{
    Poisoned,
}
