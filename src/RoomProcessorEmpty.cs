/// <summary>
/// An empty room: nothing to do, the room's event is done at once.
/// </summary>
public class RoomProcessorEmpty : IRoomEventProcessor
{
    public bool IsSkipAble()
    {
        return true;
    }

    public void ProcessRoomEvent(Room room)
    {
        DragonKnightSystem.Instance.RoomManager.CurrentRoomEventCompelted();
    }
}
