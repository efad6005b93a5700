/*
 * Lazily created singleton for anniversary entry data. It holds a token and an operation URL set
 * from outside, answers calendar queries from ActivityManager's calendar data, and sends a
 * schedule request that decodes the reply and then calls the caller back. GetDaySpan counts
 * calendar days, both ends included, between two server timestamps taken in UTC.
 */
using System;
using System.Collections;

public class AnniversaryEntrancePayload
{
	private static AnniversaryEntrancePayload instance;

	public static AnniversaryEntrancePayload Instance {
		get {
			if (instance == null) {
				instance = new AnniversaryEntrancePayload ();
			}
			return instance;
		}
	}

	/// <summary>
	/// Read by the upload web view to build its query string.
	/// </summary>
	public string AnniversaryToken { get; set; }

	/// <summary>
	/// When empty, the upload web view falls back to its own configured base URL.
	/// </summary>
	public string OperationURL { get; set; }

	public void Initialize()
	{
	}

	public void Dispose()
	{
	}

	public bool IsAnniversaryCalendarExisting()
	{
		return ActivityManager.Intance.calendarData.IsStart ();
	}

	public long CalendarRemainingTime
	{
		get {
			return ActivityManager.Intance.calendarData.RemainTime;
		}
	}

	/// <summary>
	/// The count includes both ends, so a calendar that starts and ends on the same day has length
	/// 1.
	/// </summary>
	public int CalendarLength
	{
		get{
			long start = ActivityManager.Intance.calendarData.StartTime;
			long end = ActivityManager.Intance.calendarData.EndTime;
			return GetDaySpan (start, end);
		}
	}

	/// <summary>
	/// Same month, 5th to 9th: 9 - 5 + 1 = 5. Jan 30 to Mar 2 in a non-leap year: 31 - 30 = 1 left
	/// in January, plus 28 for February, plus 2 in March, plus 1 for the start day, giving 32.
	/// </summary>
	public int GetDaySpan(long startTime, long endTime)
	{
		int checkHaveDaySpan = 0;		
		DateTime SrcStartTime= Utils.ServerTime2UTCDateTime (startTime);
		DateTime SrcEndTime =  Utils.ServerTime2UTCDateTime (endTime);
		
		int srcBeginTime_year = SrcStartTime.Year;
		int srcBeginTime_Mouth = SrcStartTime.Month;
		int srcBeginTime_day = SrcStartTime.Day;
		
		int endTime_year = SrcEndTime.Year;
		int endTime_Mouth = SrcEndTime.Month;
		int endTime_day = SrcEndTime.Day;
		
		if (srcBeginTime_year == endTime_year)
		{
			if (srcBeginTime_Mouth == endTime_Mouth)
			{
				checkHaveDaySpan = endTime_day  - srcBeginTime_day  + 1;
			}
			else
			{
				int srcFormBeginDaySpanDaysNum = DateTime.DaysInMonth(SrcStartTime.Year, srcBeginTime_Mouth);
				int diffMoth = endTime_Mouth - srcBeginTime_Mouth;
				int haveDays = 0;
				int srcBeginDaySpan = srcFormBeginDaySpanDaysNum - srcBeginTime_day ;
				int endDaySpan = endTime_day;
				int tempMoth = srcBeginTime_Mouth ;
				for (int i = 0; i < diffMoth - 1; i++)
				{
					tempMoth += 1;
					int tempMothSpanDays = DateTime.DaysInMonth(SrcStartTime.Year, tempMoth);
					haveDays += tempMothSpanDays;
				}
				checkHaveDaySpan = srcBeginDaySpan + haveDays + endDaySpan + 1;
			}
		}
		else
		{
			// Across a year boundary the whole-day difference is used directly, with 1 added to
			// include both ends.
			checkHaveDaySpan = (SrcEndTime.Date - SrcStartTime.Date).Days + 1;
		}
		return checkHaveDaySpan;
	}

	public bool HasEverOpenedAnniversaryOpenPopup()
	{
		bool hasBeenOpened = false;
		// Any positive recorded open time counts as opened.
		hasBeenOpened = ActivityManager.Intance.loc_secondAnniversaryOpenTime > 0;
		return hasBeenOpened;
	}

	private void Decode(object data)
	{
		if (data == null)
			return;
		
		Hashtable inData = data as Hashtable;
		if (inData.ContainsKey("anniversary") && inData["anniversary"] != null)
		{
		}
		if (inData.ContainsKey("destiny_seal") && inData["destiny_seal"] != null)
		{
		}
		if (inData.ContainsKey("ac") && inData["ac"] != null)
		{
		}
		if (inData.ContainsKey("kings_conflict") && inData["kings_conflict"] != null)
		{
		}
		if (inData.ContainsKey("op1") && inData["op1"] != null)
		{
		}
		if (inData.ContainsKey("op2") && inData["op2"] != null)
		{
		}
	}

	public void SendGetScheduleRequest(Action<bool, object> callback = null, bool blockScreen = true)
	{
		// The callback runs only when the request succeeds; on failure nothing is called.
		MessageHub.inst.GetPortByAction("anniversary2:getSchedule").SendLoader(null, delegate(bool ret, object data) 
		{
			if (ret)
			{
				this.Decode(data as Hashtable);
				if (callback != null)
					callback(ret, data);
			}
		}, blockScreen, false);
	}
}
