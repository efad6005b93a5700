/// <summary>
/// Handles one kind of dungeon room event (a chest, a buff, an empty room): it shows the event for
/// the room and tells the room manager when it is done.
/// </summary>
public interface IRoomEventProcessor
{
    bool IsSkipAble();
    void ProcessRoomEvent(Room room);
}
