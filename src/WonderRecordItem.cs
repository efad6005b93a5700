/*
 * Shows one log row: the entry's time in mail format and the text its data builds with GetContent.
 */
using UnityEngine;
using I2.Loc;

public class WonderRecordItem : MonoBehaviour
{
    public UILabel time;
    public UILabel content;
    public void SetData(RecodeUIData data)
    {
        time.text = Utils.FormatTimeForMail(data.Time);
        content.text = data.GetContent();
    }
}
