/// <summary>Where a character or master stands between good and evil.</summary>
public enum PlayerAlignment
{
    Good,
    Neutral,
    Evil,
}
