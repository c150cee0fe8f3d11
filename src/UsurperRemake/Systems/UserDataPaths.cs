namespace UsurperRemake.Systems;

/// <summary>
/// The per-user data folder: saves, logs and online login files. GAME_DATA_DIR points it
/// elsewhere (every test and scripted run uses a temporary folder).
/// </summary>
public static class UserDataPaths
{
    public const string EnvironmentVariable = "GAME_DATA_DIR";

    public static string Get()
    {
        string? dir = Environment.GetEnvironmentVariable(EnvironmentVariable);
        if (string.IsNullOrWhiteSpace(dir))
            dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "text-rpg");
        Directory.CreateDirectory(dir);
        return dir;
    }
}
