using System.Collections.Generic;
using System.Threading.Tasks;
using UsurperRemake.Locations;
using UsurperRemake.Systems;

/// <summary>The running game: the terminal, the player being played, and the notices waiting for them.</summary>
public class GameEngine
{
    public static GameEngine Instance { get; } = new();

    /// <summary>News for the player, shown on the next location entry.</summary>
    public static Queue<string> PendingNotifications { get; } = new();

    public TerminalEmulator? Terminal { get; set; }
    public Player? CurrentPlayer { get; set; }

    /// <summary>The character has died for good; play ends.</summary>
    public bool IsPermadeath { get; set; }

    /// <summary>An ending started a New Game+ or an ascension; play leaves the dungeon for it.</summary>
    public bool PendingNewGamePlus { get; set; }
    public bool PendingImmortalAscension { get; set; }

    /// <summary>The dungeon party kept between visits: NPC ids and other players' save keys.</summary>
    public List<string> DungeonPartyNPCIds { get; private set; } = new();
    public List<string> DungeonPartyPlayerNames { get; private set; } = new();

    public void SetDungeonPartyNPCs(List<string> npcIds) => DungeonPartyNPCIds = npcIds;
    public void SetDungeonPartyPlayers(List<string> playerNames) => DungeonPartyPlayerNames = playerNames;

    /// <summary>The key a character's save, and its echoes in others' parties, are known by.</summary>
    public static string InheritanceKey(Character player) => SaveSystem.SaveKey(player).ToLowerInvariant();

    /// <summary>The game day this session is on.</summary>
    public int SessionCurrentDay => DailySystemManager.Instance.CurrentDay;

    public async Task SaveCurrentGame()
    {
        if (CurrentPlayer != null) await SaveSystem.Instance.SaveGame(CurrentPlayer);
    }

    /// <summary>Plays from the location the save holds (Main Street for a new character) until play ends.</summary>
    public async Task RunGameAsync(Player player, TerminalEmulator terminal)
    {
        CurrentPlayer = player;
        Terminal = terminal;
        IsPermadeath = false;
        PendingNewGamePlus = PendingImmortalAscension = false;
        // The settings kept with the character govern the whole game while it plays.
        GameConfig.ScreenReaderMode = player.ScreenReaderMode;
        GameConfig.CompactMode = player.CompactMode;
        GameConfig.DisableCharacterMonsterArt = player.DisableArt;
        GameConfig.ScaledPotionsEnabled = player.ScaledPotions;
        DifficultySystem.CurrentDifficulty = player.Difficulty;
        // Saved however play ends, the input running out included; a character dead for good leaves no save.
        try { await LocationManager.Instance.PlayAsync(player, terminal, (GameLocation)player.Location); }
        // Online an execution ends play by this exception; it ends as a death for good does offline.
        catch (Exception ex) when (ex.Message == "CHARACTER_EXECUTED") { }
        finally
        {
            if (IsPermadeath) await SaveSystem.Instance.Backend.DeleteGameData(SaveSystem.SaveKey(player));
            else await SaveCurrentGame();
        }
    }
}
