namespace UsurperRemake.Systems;

/// <summary>An online player as others see them: account, where they are, and their character's name.</summary>
public sealed record OnlinePlayerInfo(string Username, string Location, string DisplayName);
