/// <summary>One line of a history log (alliance magic war, anniversary challenges).</summary>
public interface IHistoryData
{
    string Content { get; }
    /// <summary>Whether the line is about the player's side (drawn on the friendly background).</summary>
    bool IsAlly { get; }
}
