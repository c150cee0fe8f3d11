using UsurperRemake.Systems;

namespace UsurperRemake.Data;

/// <summary>
/// A riddle and how hard it is (1-5). Its text is under riddle.{Id}.text and the answers it
/// accepts under riddle.{Id}.answers, split by '|', the first being the one told on failure.
/// </summary>
public sealed record Riddle(string Id, int Difficulty)
{
    public string Text => Loc.Get($"riddle.{Id}.text");
    public string[] Answers => Loc.Get($"riddle.{Id}.answers").Split('|');
}
