namespace UsurperRemake.Systems;

/// <summary>One line of town news and the day it happened.</summary>
public sealed record NewsItem(int Day, string Text);
