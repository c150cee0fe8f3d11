using UsurperRemake.Systems;
using UsurperRemake.Utils;

namespace UsurperRemake.Locations;

/// <summary>
/// Base class for all game locations/menus
/// </summary>
public abstract partial class BaseLocation
{
    /// <summary>
    /// Terminal/I/O for this location, set from the terminal passed to EnterLocation.
    /// </summary>
    protected TerminalEmulator gms;
    protected Character currentPlayer;  // Store passed-in player reference to avoid LocationManager reference issues
    /// <summary>Rows per page of PickFromList.</summary>
    private const int PickListPageSize = 10;
    // When a location needs to redraw on next pass (e.g. exited Modify Character)
    protected bool _skipNextRedraw;
    private bool _locationEntryDisplayed; // Track if we've displayed for current entry
    private const int MaxRowWidth = 79;       // shop box: ║ + " " + 75 + " " + ║; auction box subtracts one more
    private const int AuctionItemWidth = 22;  // the auction list's item column
    private const int AuctionSellerWidth = 13;
    /// <summary>
    /// Test seam: when set, locations that persist gear (the Armor/Weapon Shops, Armory)
    /// route the rack save through this instead of SaveSystem.SaveGameAsync. The test host
    /// sets it to a no-op for the whole run so test runs never write the real save
    /// directory. Production never sets it; the lambda's parameter is the caller's save key.
    /// </summary>
    internal static System.Func<string, System.Threading.Tasks.Task> GearSaveHookForTests;
    /// <summary>Server-filter wishlist floor: candidates at or above this are always "useful".</summary>
    private const int UsefulGearFloor = 1_000_000;
    /// <summary>
    /// Location → establishment-id map for the closed-by-decree guard. Only
    /// establishment types are listed: Castle/MainStreet/Dungeon are open to gladiators, Inn
    /// is fugitive safe-ground, Church/Temple have re-open providers the decree could
    /// overwrite, and Prison runs its own system.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<System.Type, string> EstablishmentTypeMap = new()
    {
        [typeof(WeaponShopLocation)] = "WeaponShop",
        [typeof(ArmorShopLocation)] = "ArmorShop",
        [typeof(MagicShopLocation)] = "MagicShop",
        [typeof(GemShopLocation)] = "GemShop",
        [typeof(ClothingShopLocation)] = "ClothingShop",
        [typeof(DrinksMenuLocation)] = "DrinksMenu",
        [typeof(CommunityBoardLocation)] = "CommunityBoard",
        [typeof(GraveyardLocation)] = "Graveyard",
        [typeof(HealerLocation)] = "Healer",
        [typeof(BankLocation)] = "Bank",
        [typeof(TeamCornerLocation)] = "TeamCorner",
        [typeof(VSErrandLocation)] = "VSErrand",
        [typeof(GregRoomLocation)] = "GregRoom",
    };

    /// <summary>Is the player connecting through the BBS
    /// door (as opposed to the standalone console app)? Used to gate door-only gestures
    /// like repaint triggers. Centralized here so the gates added across this file all
    /// read the same signal, matching the inline checks elsewhere in the class.</summary>
    protected static bool IsBBSSession => GameConfig.CompactMode ||
        UsurperRemake.BBS.DoorMode.IsInDoorMode ||
        UsurperRemake.Server.SessionContext.Current?.ConnectionType == "BBS";
    

    public GameLocation LocationId { get; protected set; }
    public string Name { get; protected set; } = "";
    public string Description { get; protected set; } = "";
    
    
    // Location-specific data
    public List<GameLocation> PossibleExits { get; protected set; } = new();
    public List<NPC> LocationNPCs { get; protected set; } = new();
    public List<string> LocationActions { get; protected set; } = new();
    public bool RefreshRequired { get; set; } = true;
    private DateTime _lastAmbientTime = DateTime.MinValue;
    private List<UsurperRemake.Systems.OnlinePlayerInfo> _coPresenceCache = new(); // ANSI cache
    private DateTime _coPresenceCacheTime = DateTime.MinValue;
    private int _ambientIndex = 0;

    public string ShortDescription { get; set; } = string.Empty;
    public string LocationDescription { get; set; } = string.Empty;
    public HashSet<CharacterClass> AllowedClasses { get; set; } = new();
    public int LevelRequirement { get; set; } = 1;
    protected List<(string, string)> LegacyMenuOptions { get; } = new();

    /// <summary>Invalidate shown-location state so a re-entry redraws the location
    /// art and menu. Used when a refresh would otherwise need to live-patch the
    /// visible screen — e.g. the repaint-trigger sequence cleared the screen out
    /// from under it, so the location that was on screen no longer is.</summary>
    protected void RequestRedisplay() => _locationEntryDisplayed = false;

    /// <summary>
    /// Pure others-in-room filter for the location box's co-presence line. Shared
    /// single source of truth with the VM board: same room, minus self, gated by
    /// RoomRegistry.ShowsCoPresence so baseless ("else") locations never advertise a pane/line
    /// their surface won't render. Location comparison is exact-match ordinal — the caller
    /// supplies the canonical name and every viewer slot's username is the same account.
    /// </summary>
    internal static System.Collections.Generic.List<UsurperRemake.Systems.OnlinePlayerInfo> CoPresenceOthers(
        System.Collections.Generic.IEnumerable<UsurperRemake.Systems.OnlinePlayerInfo> online,
        GameLocation locationId,
        string locationName,
        params string[] viewerKeys)
    {
        // Rooms outside the co-presence set return an empty list before the online list is read at
        // all.
        if (!UsurperRemake.Server.RoomRegistry.ShowsCoPresence(locationId))
            return new System.Collections.Generic.List<UsurperRemake.Systems.OnlinePlayerInfo>();
        // The location must match exactly, but usernames are excluded case-insensitively, and null
        // or empty viewer keys exclude no one.
        return online
            .Where(p => p.Location == locationName &&
                        !viewerKeys.Any(k => !string.IsNullOrEmpty(k) &&
                            string.Equals(p.Username, k, System.StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }
    
    /// <summary>
    /// Emit GMCP Char.Vitals for the connected session after a state change.
    /// </summary>
    private void EmitGmcpVitals(Character player) =>
        UsurperRemake.Server.GmcpBridge.EmitVitalsIfChanged(player);

    /// <summary>
    /// Emit GMCP Char.Status for the connected session.
    /// </summary>
    private void EmitGmcpStatus(Character player) =>
        UsurperRemake.Server.GmcpBridge.EmitStatusIfChanged(player);

    /// <summary>
    /// Greedy first-fit paging for shop/armory/clothing/armor-shop item lists.
    /// Each page starts at startsAt[k]; whole rows are packed against the line budget
    /// (when set) with the per-page row cap. A single row taller than the budget still
    /// gets a page of its own. Pagination counters at display sites derive from the
    /// same numbers (count/page = Count-1; non-summary pages show Starts[i+1]-Starts[i]
    /// rows; starts[^1] rows on the final page) so headers, prompts and rendering can't
    /// drift out of sync.
    /// </summary>
    internal static List<int> PageStarts(IReadOnlyList<int> rowLines, int perPage, int? lineBudget)
    {
        // Greedy first-fit: a row joins the current page while the page has fewer than perPage
        // rows and the row still fits the remaining line budget. For example, rowLines [2,3,2,4]
        // with perPage 3 and budget 5 gives starts [0,2,3]. Rows 0 and 1 use 5 lines, row 2 would
        // make 7, and row 3 would make 6 on the second page.
        var starts = new List<int>();
        int i = 0;
        while (i < rowLines.Count)
        {
            starts.Add(i);
            int used = 0, n = 0;
            // The i == starts[^1] test always admits a page's first row, even one taller than the
            // budget, so every pass advances i. The first row still counts against n, so perPage
            // must be at least 1 for that to hold.
            while (i < rowLines.Count && n < perPage && (i == starts[^1] ||
                                                         !lineBudget.HasValue ||
                                                         used + rowLines[i] <= lineBudget.Value))
            {
                used += rowLines[i];
                n++;
                i++;
            }
        }
        // With no rows at all the result is [0], one empty page, so callers always have a page
        // count of at least one.
        if (starts.Count == 0) starts.Add(0);
        return starts;
    }

    /// <summary>
    /// The shop row budget, computed at the point of display from what's already
    /// on screen — a BBS terminal's real height is only known once its size is detected,
    /// often after setup, so this can't be stored at setup time. Returns null outside a
    /// door session. The +4 tail is the prompt at the bottom; the result is at least 5
    /// so a very small terminal stays usable.
    /// </summary>
    internal static int? ShopLineBudget(TerminalEmulator term)
    {
        if (!IsBBSSession) return null;
        // For example, RowsSinceClear 6 gives 23 - 10 - 4 = 9 rows, while RowsSinceClear 12 gives
        // 3 and is raised to the floor of 5.
        int budget = 23 - (term.RowsSinceClear + 4) - 4;
        return Math.Max(5, budget);
    }

    /// <summary>
    /// The restricted class list of the item as short class labels, joined with "/".
    /// Empty when the item is unrestricted.
    /// </summary>
    internal static string ClassRestrictionTag(Equipment item)
    {
        if (item.ClassRestrictions == null || item.ClassRestrictions.Count == 0)
            return "";
        // Each class maps to a "class_short.<lowercased enum name>" string, so every restricted
        // class needs that string defined.
        return string.Join("/", item.ClassRestrictions.Select(c => UsurperRemake.Systems.Loc.Get("class_short." + c.ToString().ToLowerInvariant())));
    }

    /// <summary>Weapon-type display label ("1H Blade") for the pack/crumble listing.
    /// Unknown collapses to empty so the column stays aligned without re-padding.</summary>
    internal static string WeaponTypeLabel(WeaponType type)
    {
        return type == WeaponType.Unknown ? "" : UsurperRemake.Systems.Loc.Get("weapon_type." + type.ToString().ToLowerInvariant());
    }

    public BaseLocation(GameLocation locationId, string name, string description)
    {
        LocationId = locationId;
        Name = name;
        Description = description;
        // This runs in the base constructor, so overrides see derived field initializers but not
        // anything a derived constructor body assigns afterwards.
        SetupLocation();
    }
    
    /// <summary>
    /// Get current player - uses stored reference to avoid LocationManager coupling
    /// </summary>
    protected Character GetCurrentPlayer()
    {
        // Use locally stored player ref (set in EnterLocation) or fall back to GameEngine
        return currentPlayer ?? GameEngine.Instance.CurrentPlayer;
    }
    
    /// <summary>
    /// Get a display label for sexual orientation
    /// </summary>
    protected static string GetOrientationLabel(SexualOrientation orientation)
    {
        // Any orientation not listed here shows the straight label.
        return orientation switch
        {
            SexualOrientation.Straight => Loc.Get("base.orientation_straight"),
            SexualOrientation.Gay => Loc.Get("base.orientation_gay"),
            SexualOrientation.Bisexual => Loc.Get("base.orientation_bisexual"),
            SexualOrientation.Asexual => Loc.Get("base.orientation_asexual"),
            _ => Loc.Get("base.orientation_straight")
        };
    }

    /// <summary>
    /// Get user choice
    /// </summary>
    protected async Task<string> GetChoice()
    {
        // gms is only assigned in EnterLocation, so this must not be called before a location has
        // been entered.
        return await gms.GetInput(Loc.Get("ui.your_choice"));
    }
    
    /// <summary>
    /// Initialize location-specific features
    /// </summary>
    protected virtual void SetupLocation()
    {
        // Override in derived classes
    }
    
    /// <summary>
    /// Welcome message when entering location
    /// </summary>
    public virtual async Task EnterLocation(Character player, TerminalEmulator term)
    {
        // Store local references to avoid GameEngine.CurrentPlayer race condition
        // when multiplayer async operations interfere
        currentPlayer = player;
        // Both references are stored before anything else, because the decree, guard and encounter
        // helpers below read gms and currentPlayer rather than their parameters.
        gms = term;

        UsurperRemake.Systems.DebugLogger.Instance.LogInfo("LOCATION", $"Entered {Name} (ID: {LocationId})");

        // Ensure location ID is set when entering (critical for proper combat location tracking)
        player.Location = (int)LocationId;
        // Location fields and the visit record are updated before the immortal and decree checks,
        // so a refused entry still counts as having arrived here before the redirect.
        player.CurrentLocation = Name; // Also set name for save file

        // Moving anywhere ends safe-house resting.
        if (player.SafeHouseResting)
            player.SafeHouseResting = false;

        if (OnlineStateManager.IsActive)
        {
            OnlineStateManager.Instance.UpdateLocation(Name);
        }

        // Track location visit for statistics
        player.Statistics?.RecordLocationVisit(Name);
        
        // Trigger quest system location visit
        QuestSystem.OnLocationVisited(player, LocationId);

        // Sync local Character flags with NPC world state
        SyncPlayerWorldState(player);

        // Immortals are confined to the Pantheon.
        if (player.IsImmortal && LocationId != GameLocation.Pantheon)
        {
            gms.SetColor("bright_yellow");
            gms.WriteLine("");
            gms.WriteLine("  " + Loc.Get("base.immortal_locked"));
            gms.WriteLine("");
            await gms.PressAnyKey();
            // Throwing skips the rest of entry, including LocationLoop; the immortal check comes
            // before the decree check, so an immortal is sent to the Pantheon, not Main Street.
            throw new LocationExitException(GameLocation.Pantheon);
        }

        // King closed this establishment by decree — refuse entry so the
        // building goes visually dark.
        if (IsClosedByRoyalDecree())
        {
            var kingForDecree = CastleLocation.GetCurrentKing();
            gms.SetColor("red");
            gms.WriteLine("");
            gms.WriteLine("  " + Loc.Get("base.establishment_closed"));
            gms.SetColor("gray");
            if (kingForDecree != null)
                gms.WriteLine("  " + Loc.Get("base.establishment_closed_by", kingForDecree.GetTitle(), kingForDecree.Name));
            gms.WriteLine("");
            await gms.PressAnyKey();
            // Bounce back to Main Street as the safe fallback destination.
            throw new LocationExitException(GameLocation.MainStreet);
        }

        // Co-presence: who else is in this room? EnterLocation runs on every location
        // entry, so live room membership surfaces naturally as you move. Gated to the
        // co-presence set and to active sessions, since it reads the shared registry.
        if (UsurperRemake.Server.SessionContext.IsActive &&
            UsurperRemake.Server.RoomRegistry.Instance != null &&
            UsurperRemake.Server.RoomRegistry.ShowsCoPresence(LocationId))
        {
            // The session's own username is passed so the player is not listed among the others
            // here.
            var others = UsurperRemake.Server.RoomRegistry.Instance.GetPlayerNamesAt(LocationId, UsurperRemake.Server.SessionContext.Current?.Username);
            if (others.Count > 0)
            {
                term.SetColor("cyan");
                term.WriteLine("  " + Loc.Get("base.also_here") + ": " + string.Join(", ", others));
                term.SetColor("white");
            }
        }

        // Show NPCs targeting you at this location (from IntelligentNPCBehavior)
        WriteTargetingNPCNotifications(player, term);

        // Check achievements on location entry (catches exploration achievements)
        AchievementSystem.CheckAchievements(player);
        // Achievement notices, then queued news, then whispers: each of these may stop for a key
        // press, and they appear in this order before the menu.
        await AchievementSystem.ShowPendingNotifications(term, player);
        await ShowPendingGameNotifications(term);

        // Implicit reputation: friends whisper on arrival
        await CheckReputationWhispers(player, term);

        // Initialize NPCs if not done yet (fast check before async call)
        if (NPCSpawnSystem.Instance.ActiveNPCs.Count == 0)
        {
            // Initialization happens after the targeting and whisper notices above, so on an entry
            // that triggers it those notices find no NPCs.
            await NPCSpawnSystem.Instance.InitializeClassicNPCs();
        }
        
        // King system defense alerts
        await CheckGuardDefenseAlert();
        
        // IMPORTANT: Do NOT add WaitForKeyPress here - LocationLoop() will display
        // the menu options first, then wait for the user to press a key. This ensures
        // users see the menu options BEFORE being asked to take action.
        await LocationLoop();
    }
    
    /// <summary>
    /// Show pending news directly in-game.
    /// </summary>
    private async Task ShowPendingGameNotifications(TerminalEmulator term)
    {
        if (GameEngine.PendingNotifications.Count == 0)
            return;

        // The shared queue is drained into a local list first, so each message is shown once, at
        // whichever location entry comes first, and the queue is empty before anything is written.
        var pending = new List<string>();
        while (GameEngine.PendingNotifications.Count > 0)
            pending.Add(GameEngine.PendingNotifications.Dequeue());

        term.WriteLine("");
        WriteBoxHeader(Loc.Get("base.important_news"), "bright_yellow", 78);
        term.WriteLine("");
        foreach (var message in pending)
        {
            term.SetColor("white");
            term.WriteLine($"  {message}");
        }
        term.WriteLine("");
        await term.PressAnyKey();
    }
    
    /// <summary>
    /// Whether this location is an establishment the King can close by decree.
    /// </summary>
    private bool IsClosedByRoyalDecree()
    {
        // The lookup uses the exact runtime type, so a subclass of a listed location is not
        // treated as an establishment.
        if (!EstablishmentTypeMap.TryGetValue(GetType(), out var establishmentId))
            return false;
        var king = CastleLocation.GetCurrentKing();
        // With no king, no establishment can be closed.
        if (king == null)
            return false;
        // Only an explicit false entry closes the place; an establishment missing from the status
        // map counts as open.
        return king.EstablishmentStatus.TryGetValue(establishmentId, out var isOpen) && !isOpen;
    }

    /// <summary>
    /// Sync player's local Character flags with NPC.IsDead / NPC.IsActive.
    /// Covers the King flag and the CTurf flag.
    /// Called on every EnterLocation so no stale state survives between visits.
    /// </summary>
    private void SyncPlayerWorldState(Character player)
    {
        try
        {
            // Royal Crown: if the player holds King but has lost the throne, clear the flag
            if (player.King)
            {
                var currentKingCheck = CastleLocation.GetCurrentKing();
                // The crown is kept only while an active king matches the player by DisplayName or
                // Name2; an inactive king counts as lost.
                if (currentKingCheck == null || !currentKingCheck.IsActive ||
                    (currentKingCheck.Name != player.DisplayName && currentKingCheck.Name != player.Name2))
                {
                    player.King = false;
                    player.RoyalMercenaries?.Clear();
                    // Stats are recomputed after the flag and mercenaries change, so derived
                    // values come from the new state.
                    player.RecalculateStats();
                    string kingName = currentKingCheck?.Name;
                    var term = GameEngine.Instance?.Terminal;
                    if (term != null)
                    {
                        term.SetColor("bright_red");
                        term.WriteLine("");
                        if (!GameConfig.ScreenReaderMode) term.WriteLine("═══════════════════════════════════════════════════════════");
                        term.WriteLine("  " + Loc.Get("base.deposed"));
                        if (currentKingCheck != null && currentKingCheck.IsActive)
                            term.WriteLine("  " + Loc.Get("base.throne_belongs_to", kingName));
                        else
                            term.WriteLine("  " + Loc.Get("base.throne_vacant"));
                        if (!GameConfig.ScreenReaderMode) term.WriteLine("═══════════════════════════════════════════════════════════");
                        term.WriteLine("");
                        term.SetColor("white");
                    }
                }
            }

            // CTurf: update based on whether any team member is actually alive and holding their turf
            if (!string.IsNullOrEmpty(player.Team))
            {
                var activeNPCs = NPCSpawnSystem.Instance?.ActiveNPCs;
                // Only living NPC teammates that hold turf count, so a team whose holders are all
                // dead loses CTurf here.
                bool teamHoldsTurf = activeNPCs != null && activeNPCs.Any(
                    n => n.Team == player.Team && n.CTurf && n.IsAlive && !n.IsDead);
                // The flag is written only when it actually changes.
                if (player.CTurf != teamHoldsTurf)
                    player.CTurf = teamHoldsTurf;
            }
            else if (player.CTurf)
            {
                // Player has no team but still has CTurf set — clear it
                player.CTurf = false;
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and entry carries on with the flags as they were.
            UsurperRemake.Systems.DebugLogger.Instance.LogError("LOCATION", $"[SyncPlayerWorldState] World state sync failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Show a flavour line when one or more NPCs at this location are targeting the player
    /// (e.g. an NPC is in the middle of an ambush or challenge). Online mode only.
    /// </summary>
    private void WriteTargetingNPCNotifications(Character player, TerminalEmulator term)
    {
        try
        {
            // Outside online mode no targeting notices are shown.
            if (!UsurperRemake.BBS.DoorMode.IsOnlineMode) return;

            // Goal targets are matched against Name2 first, then Name1, then DisplayName; a player
            // with none of these gets no notices.
            var playerName = player?.Name2 ?? player?.Name1 ?? player?.DisplayName ?? "";
            if (string.IsNullOrWhiteSpace(playerName)) return;

            var npcsHere = NPCSpawnSystem.Instance?.ActiveNPCs?
                .Where(n => n != null && n.IsAlive && !n.IsDead && n.CurrentLocation == Name)
                .ToList();
            if (npcsHere == null || npcsHere.Count == 0) return;

            foreach (var npc in npcsHere)
            {
                var priorityGoal = npc.Brain?.Goals?.GetPriorityGoal();
                if (priorityGoal == null) continue;
                if (string.IsNullOrWhiteSpace(priorityGoal.TargetCharacter)) continue;
                // The match trims both names and ignores case, so stray spaces in a goal target
                // still match.
                if (!string.Equals(priorityGoal.TargetCharacter.Trim(), playerName.Trim(), StringComparison.OrdinalIgnoreCase))
                    continue;

                var npcName = npc.Name2 ?? npc.Name1 ?? npc.Name ?? Loc.Get("base.someone");

                // The goal type decides the tone of the line: hostile goals read hostile,
                // reconciling/protective social goals read friendly.
                string colorKey;
                string key;
                // Each NPC at this location whose priority goal targets the player writes one
                // line, so several hostile NPCs give several lines.
                switch (priorityGoal.Type)
                {
                    case GoalType.Combat:
                        colorKey = "red";
                        key = "base.target_npc_hostile";
                        break;
                    case GoalType.Social:
                        // Social goals read friendly only by a case-insensitive substring in the
                        // goal name; any other social goal reads watchful.
                        bool friendly = priorityGoal.Name.Contains("Reconcile", StringComparison.OrdinalIgnoreCase)
                            || priorityGoal.Name.Contains("Protect", StringComparison.OrdinalIgnoreCase)
                            || priorityGoal.Name.Contains("Friend", StringComparison.OrdinalIgnoreCase)
                            || priorityGoal.Name.Contains("Court", StringComparison.OrdinalIgnoreCase)
                            || priorityGoal.Name.Contains("Bond", StringComparison.OrdinalIgnoreCase);
                        colorKey = friendly ? "bright_cyan" : "yellow";
                        key = friendly ? "base.target_npc_friendly" : "base.target_npc_watchful";
                        break;
                    case GoalType.Personal:
                        colorKey = "gray";
                        key = "base.target_npc_guarded";
                        break;
                    default:
                        colorKey = "gray";
                        key = "base.target_npc_neutral";
                        break;
                }

                term.SetColor(colorKey);
                term.WriteLine("  " + Loc.Get(key, npcName));
                term.SetColor("white");
            }
        }
        catch (Exception ex)
        {
            // Errors in any NPC's goal data are logged, and the remaining NPCs are skipped for
            // this entry.
            UsurperRemake.Systems.DebugLogger.Instance.LogError("LOCATION", $"[WriteTargetingNPCNotifications] failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Implicit reputation: when NPCs who formed moderate impressions of the player
    /// reconvene at this location, surface their shared mood as a one-line whisper.
    /// Only fires when 2+ NPCs here have strong feelings — normal visits pass silently.
    /// </summary>
    private Task CheckReputationWhispers(Character player, TerminalEmulator term)
    {
        try
        {
            // Impressions and memories are keyed by Name2, falling back to DisplayName.
            string pName = player?.Name2 ?? player?.DisplayName ?? "";
            if (string.IsNullOrEmpty(pName)) return Task.CompletedTask;
            var npcsHere = NPCSpawnSystem.Instance.ActiveNPCs
                .Where(n => n.IsAlive && !n.IsDead && n.CurrentLocation == Name)
                .ToList();
            if (npcsHere.Count == 0) return Task.CompletedTask;

            // Gather moderate impressions from NPCs who saw the player do something notable
            int strongCount = 0;
            float totalSentiment = 0f;
            foreach (var npc in npcsHere)
            {
                float imp = npc.Brain?.Memory?.GetCharacterImpression(pName) ?? 0f;
                // Impressions within ±0.3 are ignored, whatever memories stand behind them.
                if (Math.Abs(imp) <= 0.3f) continue;
                var memories = npc.Brain?.Memory?.GetMemoriesAboutCharacter(pName);
                if (memories == null) continue;
                // An NPC counts only if it also holds a HeardGossip memory about the player.
                bool sawRelevant = memories.Any(mm => mm.Type == MemoryType.HeardGossip);
                if (sawRelevant)
                {
                    strongCount++;
                    totalSentiment += imp;
                }
            }

            // At least two qualifying NPCs are needed, so a single strong impression never
            // produces a whisper.
            if (strongCount < 2) return Task.CompletedTask;
            // For example, impressions of -0.5 and -0.4 average -0.45 and read uneasy, while +0.8
            // and -0.6 average 0.1 and read neutral.
            float avgSentiment = totalSentiment / strongCount;
            term.SetColor("gray");
            if (avgSentiment < -0.3f)
                term.WriteLine("  " + Loc.Get("base.whisper_uneasy"));
            else if (avgSentiment > 0.3f)
                term.WriteLine("  " + Loc.Get("base.whisper_approving"));
            else
                term.WriteLine("  " + Loc.Get("base.whisper_neutral"));
            term.SetColor("white");
        }
        catch (Exception ex)
        {
            UsurperRemake.Systems.DebugLogger.Instance.LogError("LOCATION", $"[CheckReputationWhispers] Reputation whisper failed: {ex.Message}");
        }

        // Everything here runs synchronously; the Task return only fits the awaited call in
        // EnterLocation.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Check for defense event from King system and alert current player if their guard is called away
    /// </summary>
    protected virtual async Task CheckGuardDefenseAlert()
    {
        try
        {
            var currentKing = CastleLocation.GetCurrentKing();
            if (currentKing == null || currentKing.ActiveDefenseEvent == null) return;
            // An event is raised only once per player; PlayerNotified is set before the prompt, so
            // leaving without answering does not bring it back.
            if (currentKing.ActiveDefenseEvent.PlayerNotified) return;

            // Check if player has a guard who would respond (we're debiting THEIR guard).
            var playerGuard = currentKing.Guards.FirstOrDefault(g =>
                g.Name.Equals(currentPlayer.DisplayName, StringComparison.OrdinalIgnoreCase)
                    || g.Name.Equals(currentPlayer.Name2, StringComparison.OrdinalIgnoreCase));

            // The guard is matched case-insensitively on DisplayName or Name2, mirroring how the
            // crown check identifies the player.
            if (playerGuard == null) return; // Player doesn't have a guard to respond

            // Mark so we don't keep prompting on subsequent location entries.
            currentKing.ActiveDefenseEvent.PlayerNotified = true;

            // Show notification
            gms.ClearScreen();
            gms.WriteLine("");
            WriteBoxHeader(Loc.Get("base.castle_under_attack"), "bright_red", 78);
            gms.WriteLine("");
            gms.SetColor("yellow");
            gms.WriteLine(Loc.Get("base.guard_messenger"));
            gms.WriteLine("");
            gms.SetColor("white");
            gms.WriteLine($"{currentKing.ActiveDefenseEvent.ChallengerName} ({Loc.Get("base.guard_level")} {currentKing.ActiveDefenseEvent.ChallengerLevel})");
            gms.WriteLine(Loc.Get("base.guard_challenging", currentKing.GetTitle(), currentKing.Name));
            gms.WriteLine("");
            gms.SetColor("cyan");
            gms.WriteLine(Loc.Get("base.guard_honor_bound"));
            gms.WriteLine(Loc.Get("base.guard_rush_question"));
            gms.WriteLine("");
            gms.SetColor("yellow");
            gms.Write(Loc.Get("base.guard_rush_prompt"));

            gms.SetColor("white");
            var response = await gms.AskYesNoAsync();

            if (response)
            {
                // Player chose to help - move to castle
                currentKing.ActiveDefenseEvent.PlayerResponded = true;
                gms.SetColor("bright_green");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("base.guard_rush_castle"));
                gms.WriteLine(Loc.Get("base.guard_loyalty_unquestioned"));
                await gms.PressAnyKey();

                // Redirect to castle
                if (LocationId != GameLocation.Castle)
                {
                    // When the player is already at the Castle, the alert just returns and entry
                    // continues normally.
                    throw new LocationExitException(GameLocation.Castle);
                }
            }
            else
            {
                // Player chose not to help - lower the guard's loyalty in the saved
                // court, dismissing the guard once loyalty falls to 20 or below.
                string guardName = playerGuard.Name;
                // Seeded from the in-memory guard, then overwritten with the saved court's value
                // when the callback finds the guard there.
                int loyaltyNow = playerGuard.Loyalty;
                bool stripped = false;
                var debited = await CastleLocation.CourtChangeAsync(court =>
                {
                    // Reset on every call of the callback, so the dismissal flag always reflects
                    // the call that ran last.
                    stripped = false;
                    var saveGuard = court.Guards.FirstOrDefault(g => g.Name == guardName);
                    // A guard missing from the saved court makes the callback return false, and
                    // nothing is changed.
                    if (saveGuard == null) return false;
                    // Each refusal costs 25 loyalty, with a floor of 0. For example, 50 becomes 25
                    // and the guard stays, while 40 becomes 15 and the guard is dismissed at 20 or
                    // below.
                    saveGuard.Loyalty = Math.Max(0, saveGuard.Loyalty - 25);
                    loyaltyNow = saveGuard.Loyalty;
                    if (saveGuard.Loyalty <= 20)
                    {
                        court.Guards.Remove(saveGuard);
                        stripped = true;
                    }
                    return true;
                });

                gms.SetColor("red");
                gms.WriteLine("");
                gms.WriteLine(Loc.Get("base.guard_turn_away"));
                gms.WriteLine(Loc.Get("base.guard_crown_remembers"));
                // The new loyalty figure is shown only when the court change reports success.
                if (debited)
                    gms.WriteLine(Loc.Get("base.guard_loyalty_dropped", loyaltyNow));

                if (stripped)
                {
                    gms.SetColor("bright_red");
                    gms.WriteLine("");
                    gms.WriteLine(Loc.Get("base.guard_stripped"));
                    NewsSystem.Instance?.Newsy(true, Loc.Get("base.news_guard_dismissed", guardName));
                }

                await gms.PressAnyKey();
            }
        }
        catch (LocationExitException)
        {
            // Rethrown so the Castle redirect reaches the caller; the general catch below would
            // otherwise swallow it.
            throw; // Let moving away from here propagate up — this hook must not gobble it
        }
        catch (Exception ex)
        {
            // Any other failure is logged and the player simply stays at this location.
            UsurperRemake.Systems.DebugLogger.Instance.LogError("LOCATION", $"[CheckGuardDefenseAlert] King system guard check failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Whether base class should handle status effects (poison, regen, disease) at this location
    /// Override in locations that handle their own status effect processing (e.g., DungeonLocation)
    /// to avoid double-processing.
    /// </summary>
    protected virtual bool SuppressBasePoisonTick => false;

    /// <summary>
    /// Whether encounter rolls run at this location.
    /// </summary>
    protected virtual bool ShouldCheckForEncounters()
    {
        // Safe locations — home, banks, churches, training dungeon, prison, master —
        // never run encounter rolls.
        return LocationId switch
        {
            GameLocation.Home => false,
            GameLocation.Bank => false,
            GameLocation.Church => false,
            GameLocation.Temple => false,
            GameLocation.Dungeons => false,
            GameLocation.Prison => false,
            GameLocation.Master => false,
            _ => true,
        };
    }

    /// <summary>
    /// Display a stranger encounter with instant scene - no page scrolling
    /// </summary>
    private async Task DisplayStrangerEncounter(UsurperRemake.Systems.StrangerEncounter encounter)
    {
        // Instant clear - no fade, no page scroll
        gms.ClearScreen();
        
        // Compact header
        WriteBoxHeader(Loc.Get("base.mysterious_encounter"), "dark_magenta", 78);
        gms.WriteLine("");
        
        // Disguise info
        gms.SetColor("white");
        // Both strings are looked up under a key built from the disguise's name, so every disguise
        // value needs .name and .desc entries.
        gms.WriteLine("  " + Loc.Get($"stranger.disguise.{encounter.Disguise}.name"));
        gms.SetColor("gray");
        gms.WriteLine("  " + Loc.Get($"stranger.disguise.{encounter.Disguise}.desc"));
        gms.WriteLine("");
        
        // Brief pause for dramatic effect
        await UsurperRemake.Pacing.Wait(1500);
        
        // Quick dialogue display
        var lines = encounter.Dialogue.Split('\n');
        foreach (var line in lines)
        {
            gms.SetColor("bright_magenta");
            gms.WriteLine("  " + line);
            await UsurperRemake.Pacing.Wait(800);
        }
        
        gms.WriteLine("");
        await UsurperRemake.Pacing.Wait(500);
        
        // Determine response
        StrangerResponseType responseType = StrangerResponseType.Silent;
        // An unmatched or empty answer leaves these defaults, so the encounter is still recorded
        // as Silent with no receptivity change.
        int receptivityChange = 0;
        
        // Check if encounter has scripted response options
        if (encounter.ResponseOptions != null && encounter.ResponseOptions.Count > 0)
        {
            // Use scripted response options
            gms.SetColor("cyan");
            gms.WriteLine(Loc.Get("base.how_respond"));
            gms.WriteLine("");

            foreach (var option in encounter.ResponseOptions)
            {
                // Only the scripted options have a screen-reader layout; the legacy options below
                // always use the bracketed form.
                if (IsScreenReader)
                {
                    WriteSRMenuOption(option.Key, option.Text, keyColor: "bright_yellow");
                }
                else
                {
                    gms.SetColor("white");
                    gms.Write("    [");
                    gms.SetColor("bright_yellow");
                    gms.Write(option.Key);
                    gms.SetColor("white");
                    gms.Write("] ");
                    gms.SetColor("white");
                    gms.WriteLine(option.Text);
                }
            }

            gms.WriteLine("");
            var choice = await gms.GetInput(Loc.Get("base.your_response"));

            // The answer is trimmed and compared case-insensitively; a null answer matches no
            // option.
            var selectedOption = encounter.ResponseOptions.FirstOrDefault(o =>
                o.Key.Equals(choice?.Trim(), StringComparison.OrdinalIgnoreCase));

            if (selectedOption != null)
            {
                responseType = selectedOption.ResponseType;
                receptivityChange = selectedOption.ReceptivityChange;

                gms.WriteLine("");
                foreach (var replyLine in selectedOption.StrangerReply)
                {
                    gms.SetColor("magenta");
                    gms.WriteLine("  " + replyLine);
                    await UsurperRemake.Pacing.Wait(800);
                }
                gms.WriteLine("");
            }
        }
        else
        {
            // Fall back to generic response options (legacy)
            var options = UsurperRemake.Systems.StrangerEncounterSystem.Instance.GetResponseOptions(encounter, currentPlayer);

            gms.SetColor("cyan");
            gms.WriteLine(Loc.Get("base.how_respond"));
            gms.WriteLine("");

            foreach (var (key, display, reply) in options)
            {
                gms.SetColor("white");
                gms.Write("    [");
                gms.SetColor("bright_yellow");
                gms.Write(key);
                gms.SetColor("white");
                gms.Write("] ");
                gms.SetColor("white");
                gms.WriteLine(display);
            }

            gms.WriteLine("");
            var choice = await gms.GetInput(Loc.Get("base.your_response"));

            // The legacy path compares the answer untrimmed, and no match yields the default
            // tuple, whose null reply prints nothing.
            var selectedOption = options.FirstOrDefault(o => o.Item1.Equals(choice, StringComparison.OrdinalIgnoreCase));
            if (selectedOption.Item3 != null)
            {
                gms.WriteLine("");
                gms.SetColor("magenta");
                gms.WriteLine("  " + selectedOption.Item3);
                gms.WriteLine("");
            }
        }
        
        // This is recorded on every path, including when no option was chosen.
        UsurperRemake.Systems.StrangerEncounterSystem.Instance.RecordEncounterWithResponse(encounter, responseType, receptivityChange);
        await gms.PressAnyKey();
    }
}
