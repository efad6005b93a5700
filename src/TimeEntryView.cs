/// <summary>
/// Shows a supplied time string by setting its label's text.
/// </summary>
public class TimeEntryView : UnityEngine.MonoBehaviour
	{
		public UILabel timeLabel;

		public void UpdateUI(string time)
		{
			timeLabel.text = time;
		}
	}
