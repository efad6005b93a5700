/*
 * Shows a countdown on a city touch-circle button. SeedData turns the given remaining time into an
 * end time on the server clock. Each Oscillator second recomputes the remainder from that end
 * time, redraws the label and turns it red below 600 seconds. The listener is added only for a
 * positive remainder and removed on destroy.
 */
using UnityEngine;

public class TimeRemainAttachment : CityTouchCircleBtnAttachment
{
    public class TRAData : CityTouchCircleBtnAttachment.AttachmentData
    {
        public long remainTime;
        public long endTime;
    }

    private long remainTime, endTime;
    public UILabel header;

    public override void SeedData(AttachmentData ad)
    {
        TRAData trad = ad as TRAData;

        if (trad != null)
        {
            header.text = Utils.FormatTime(trad.remainTime);
        }
        remainTime = trad.remainTime;
        endTime = NetServerTime.inst.ServerTimestamp + remainTime;


        if (remainTime > 0)
        {
            RefreshTime();
            AddEventHandler();
        }
    }

    void OnDestroy()
    {
        if (GameEngine.IsAvailable)
            RemoveEventHandler();
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSeconde;
    }

    void OnSeconde(int time)
    {
        remainTime = endTime - NetServerTime.inst.ServerTimestamp;
        if (remainTime < 600)
            header.color = Color.red;
        RefreshTime();
    }

    void RefreshTime()
    {
        header.text = Utils.FormatTime(remainTime);
    }

    void RemoveEventHandler()
    {
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSeconde;
        }
    }
}
