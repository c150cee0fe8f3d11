namespace UsurperRemake.Systems;

/// <summary>
/// The stranger who follows the player through the story in many guises: chance meetings,
/// now and then, and story meetings queued when the player reaches them. How the player
/// answers moves the stranger's receptivity.
/// </summary>
public class StrangerEncounterSystem
{
    public static StrangerEncounterSystem Instance { get; set; } = new();

    /// <summary>Chance in percent of a chance meeting on arrival, at most once a day.</summary>
    public const int RandomEncounterChance = 4;

    public int EncountersHad { get; set; }
    public int Receptivity { get; set; }
    public int LastEncounterDay { get; set; }
    public string LastLocation { get; set; } = "";
    public HashSet<ScriptedEncounterType> CompletedScriptedEncounters { get; set; } = new();
    public List<ScriptedEncounterType> QueuedScriptedEncounters { get; set; } = new();
    public List<StrangerResponseType> Responses { get; set; } = new();

    internal static Random Random { get; set; } = new();

    public void OnPlayerAction(string location, Character player) => LastLocation = location;

    public void QueueScriptedEncounter(ScriptedEncounterType type)
    {
        if (!QueuedScriptedEncounters.Contains(type)) QueuedScriptedEncounters.Add(type);
    }

    /// <summary>The first story meeting waiting, taken off the queue; null when none waits.</summary>
    public StrangerEncounter? GetPendingScriptedEncounter(string location, Character player)
    {
        if (QueuedScriptedEncounters.Count == 0) return null;
        var type = QueuedScriptedEncounters[0];
        QueuedScriptedEncounters.RemoveAt(0);
        string key = $"stranger.scripted.{type.ToString().ToLowerInvariant()}";
        return new StrangerEncounter
        {
            Disguise = StrangerDisguise.TrueForm,
            Dialogue = Loc.Get(key),
            Scripted = type,
            ResponseOptions = new()
            {
                new("1", Loc.Get("stranger.answer_accept"), StrangerResponseType.Accepted, 10, new[] { Loc.Get(key + "_accepted") }),
                new("2", Loc.Get("stranger.answer_question"), StrangerResponseType.Engaged, 5, new[] { Loc.Get(key + "_engaged") }),
                new("3", Loc.Get("stranger.answer_dismiss"), StrangerResponseType.Dismissed, -5, new[] { Loc.Get(key + "_dismissed") }),
            },
        };
    }

    public bool ShouldTriggerRandomEncounter(string location, Character player)
        => LastEncounterDay != DailySystemManager.Instance.CurrentDay && Random.Next(100) < RandomEncounterChance;

    /// <summary>A chance meeting in a guise that suits the place.</summary>
    public StrangerEncounter? GetContextualEncounter(string location, Character player)
    {
        var disguise = location switch
        {
            nameof(GameLocation.TheInn) => StrangerDisguise.TavernPatron,
            nameof(GameLocation.Temple) => StrangerDisguise.TempleSupplicant,
            _ => Random.Next(2) == 0 ? StrangerDisguise.HoodedTraveler : StrangerDisguise.OldBeggar,
        };
        return new StrangerEncounter { Disguise = disguise, Dialogue = Loc.Get($"stranger.chance_{Math.Min(EncountersHad, 3)}") };
    }

    /// <summary>The plain answers to a chance meeting: (key, what the player says, the stranger's reply).</summary>
    public List<(string, string, string)> GetResponseOptions(StrangerEncounter encounter, Character player) => new()
    {
        ("1", Loc.Get("stranger.answer_listen"), Loc.Get("stranger.reply_listen")),
        ("2", Loc.Get("stranger.answer_ask"), Loc.Get("stranger.reply_ask")),
        ("3", Loc.Get("stranger.answer_leave"), Loc.Get("stranger.reply_leave")),
    };

    public void RecordEncounterWithResponse(StrangerEncounter encounter, StrangerResponseType response, int receptivityChange)
    {
        EncountersHad++;
        Receptivity += receptivityChange;
        Responses.Add(response);
        LastEncounterDay = DailySystemManager.Instance.CurrentDay;
        if (encounter.Scripted is { } scripted) CompletedScriptedEncounters.Add(scripted);
    }
}
