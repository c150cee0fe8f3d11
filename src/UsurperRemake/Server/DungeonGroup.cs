namespace UsurperRemake.Server
{
    /// <summary>
    /// Tracks a multiplayer dungeon party.
    /// Max 5 players per group.
    /// </summary>
    public class DungeonGroup
    {
        public string LeaderUsername { get; }
        public List<string> MemberUsernames { get; } = new();
        public bool IsInDungeon { get; set; }
        public int CurrentFloor { get; set; }

        public bool IsFull => MemberUsernames.Count >= 5;
        public bool IsLeader(string username) => LeaderUsername.Equals(username, StringComparison.OrdinalIgnoreCase);

        public DungeonGroup(string leaderUsername)
        {
            LeaderUsername = leaderUsername;
            // The leader takes one of the five places, so a new group holds four more players.
            MemberUsernames.Add(leaderUsername);
        }
    }

    /// <summary>
    /// Tracks a pending group invitation. Expires after 60 seconds.
    /// The answer is delivered through Response.
    /// </summary>
    public class GroupInvite
    {
        public PlayerSession? Inviter { get; init; }
        public TaskCompletionSource<bool> Response { get; } = new();
        public DateTime InvitedAt { get; } = DateTime.UtcNow;
        /// <summary>
        /// Expiry is computed on each read; an invite exactly 60 seconds old still counts as live.
        /// </summary>
        public bool IsExpired => (DateTime.UtcNow - InvitedAt).TotalSeconds > 60;
    }
}
