/// <summary>The places a character can be. NoWhere ends play and returns to the main menu.</summary>
public enum GameLocation
{
    NoWhere,
    MainStreet,
    TheInn,
    Master,
    Dungeons,
    Temple,
    Prison,
    PrisonWalk,
    Castle,
    Home,
    Bank,
    Church,
    Pantheon,
}
