// Stand-in for the phone's local notification service (the device plugin that hands a notification
// to the system to show at its time): it keeps the notifications scheduled and not cancelled; no
// notification is ever shown here.
using System.Collections.Generic;

public static class LocalNotification
{
    public sealed class Scheduled
    {
        public int Id;
        public long DelaySeconds;
        public string Message;
        public string Sound;
    }

    private static readonly List<Scheduled> s_Pending = new List<Scheduled>();

    /// <summary>The notifications waiting for their time, in the order they were scheduled.</summary>
    public static List<Scheduled> Pending
    {
        get { return new List<Scheduled>(s_Pending); }
    }

    /// <summary>Shows the message delaySeconds from now; one of the same id is replaced.</summary>
    public static void SendNotification(int id, long delaySeconds, string message, string sound)
    {
        CancelNotification(id);
        s_Pending.Add(new Scheduled { Id = id, DelaySeconds = delaySeconds, Message = message, Sound = sound });
    }

    public static void CancelNotification(int id)
    {
        s_Pending.RemoveAll(n => n.Id == id);
    }

    public static void CancelAllNotifications()
    {
        s_Pending.Clear();
    }
}
