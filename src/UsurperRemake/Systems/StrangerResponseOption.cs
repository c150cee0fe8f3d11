namespace UsurperRemake.Systems;

/// <summary>One answer the player can give a stranger, and what it brings.</summary>
public sealed record StrangerResponseOption(string Key, string Text, StrangerResponseType ResponseType, int ReceptivityChange, string[] StrangerReply);
