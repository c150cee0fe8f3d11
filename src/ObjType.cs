/// <summary>What kind of object an item is: the body slot it is worn in, or what it is used for.</summary>
public enum ObjType
{
    Head,
    Body,
    Arms,
    Hands,
    Fingers,
    Legs,
    Feet,
    Waist,
    Neck,
    Face,
    Abody,
    Shield,
    Weapon,
    Food,
    Drink,
    Potion,
    Magic,
}
