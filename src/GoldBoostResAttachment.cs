using UnityEngine;

/// <summary>
/// Gold label on a circle button: the given text (a boost's price), or the gold that finishes a
/// timer now, counted down with the timer.
/// </summary>
public class GoldBoostResAttachment : CityTouchCircleBtnAttachment
{
    public class GBRAData : CityTouchCircleBtnAttachment.AttachmentData
    {
        /// <summary>
        /// Seconds left on the timer whose finishing the gold pays for.
        /// </summary>
        public long remainTime;

        /// <summary>
        /// Text shown instead of a price worked out from remainTime.
        /// </summary>
        public string content;
    }

    public UILabel content;
    public UISprite goldIcon;

    private long _endTime;
    private bool _counting;

    public override void SeedData(AttachmentData ad)
    {
        GBRAData data = ad as GBRAData;
        if (data == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(data.content))
        {
            StopCounting();
            SetText(data.content);
            return;
        }
        _endTime = NetServerTime.inst.ServerTimestamp + data.remainTime;
        Refresh();
        if (data.remainTime > 0 && !_counting)
        {
            _counting = true;
            Oscillator.Instance.secondEvent += OnSecond;
        }
    }

    private void OnSecond(int timestamp)
    {
        Refresh();
    }

    private void Refresh()
    {
        long left = _endTime - NetServerTime.inst.ServerTimestamp;
        if (left < 0)
        {
            left = 0;
            StopCounting();
        }
        long gold = ItemBag.CalculateCost(left, 0);
        bool affordable = PlayerData.inst.hostPlayer == null || PlayerData.inst.hostPlayer.Currency >= gold;
        SetText((affordable ? "[fdf691]" : "[ff0000]") + gold + "[-]");
    }

    private void SetText(string text)
    {
        if (content != null)
        {
            content.text = text;
        }
    }

    private void StopCounting()
    {
        if (_counting)
        {
            _counting = false;
            if (Oscillator.IsAvailable)
            {
                Oscillator.Instance.secondEvent -= OnSecond;
            }
        }
    }

    private void OnDestroy()
    {
        StopCounting();
    }
}
