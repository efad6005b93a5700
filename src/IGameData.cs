/// <summary>
/// A row of static game data, known by its numeric internal id and its text id.
/// </summary>
public interface IGameData
{
    long InternalID { get; }

    string ID { get; }

    string Name { get; }
}
