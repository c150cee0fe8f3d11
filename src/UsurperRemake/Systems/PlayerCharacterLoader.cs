namespace UsurperRemake.Systems;

/// <summary>Characters made from other players' saves.</summary>
public static class PlayerCharacterLoader
{
    public static Character CreateFromSaveData(Player saved, string username, bool isTeammate, object? storySystems = null)
        => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
