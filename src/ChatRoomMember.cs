/// <summary>A player's membership of a chat room (ChatRoomData.members).</summary>
public class ChatRoomMember
{
    public enum Status
    {
        normal = 0,
        /// <summary>Silenced by the room's owner: may read but not write.</summary>
        silence = 1,
    }

    public Status status;
}
