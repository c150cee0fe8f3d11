/// <summary>A character the game plays: townspeople, the bartender's regulars, rivals.</summary>
public class NPC : Character
{
}
