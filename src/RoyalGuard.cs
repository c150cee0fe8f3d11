/// <summary>A character serving in the King's guard, and how loyal it is (0-100).</summary>
public class RoyalGuard
{
    public string Name { get; set; } = "";
    public int Loyalty { get; set; } = 50;
}
