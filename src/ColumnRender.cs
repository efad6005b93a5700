/*
 * One day column in the calendar. SetDay records the month and day, writes the day number and
 * marks weekends red, and the overload also shows or hides a month marker. A linked
 * TodayColumnRender overlay is shown or hidden for the current day.
 */
using UnityEngine;

public class ColumnRender : MonoBehaviour
{
	public UILabel dayLabel;
    public UILabel monthSymbol;
	public TodayColumnRender todayColumn;

	bool isWeekend;

	int day;
	int month;

    string monthDes = string.Empty;

    public int Day {
		get {
			return day;
		}
	}

	public int Month {
		get {
			return month;
		}
	}


    public void SetDay(int month, int day, bool isWeekend)
	{
		this.day = day;
		this.month = month;

		this.isWeekend = isWeekend;

		dayLabel.text = day.ToString ();
		UpdateDayColor ();
	}


    public void SetDay(int month, int day, bool isWeekend, string monthDes)
    {
        SetDay(month, day, isWeekend);

        this.monthDes = monthDes;
        // An empty or null description hides the marker.
        if (!string.IsNullOrEmpty(monthDes))
            ShowMonthStart();
        else
            HideMonthStart();
    }

    void UpdateDayColor()
	{
		// Only weekends get a colour here; other days keep the label's current colour.
		if (isWeekend) {
			dayLabel.color = Color.red;
		}
	}

	public void ActivateToday()
	{
		todayColumn.SetDay (day);
		todayColumn.gameObject.SetActive (true);
	}

	public void DeactiveToday()
	{
		todayColumn.gameObject.SetActive (false);
	}

    private void ShowMonthStart()
    {
        monthSymbol.gameObject.SetActive(true);
        monthSymbol.text = monthDes;
    }

    private void HideMonthStart()
    {
        monthSymbol.gameObject.SetActive(false);
    }
}
