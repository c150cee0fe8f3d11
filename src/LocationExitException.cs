/// <summary>Thrown to leave the current location for another; the location loop catches it and moves on.</summary>
public class LocationExitException : Exception
{
    public GameLocation Destination { get; }

    public LocationExitException(GameLocation destination) : base($"Leaving for {destination}")
        => Destination = destination;
}
