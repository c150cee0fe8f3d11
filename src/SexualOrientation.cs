/// <summary>
/// Four orientations a character can have, valued 0 to 3 in declared order.
/// </summary>
public enum SexualOrientation
{
    Straight,
    Gay,
    Bisexual,
    Asexual,
}
