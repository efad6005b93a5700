/*
 * Builds a horizontal day-by-day calendar dialog of event bars. On open it collects the non-empty
 * activities from four sources into a list sorted by priority, records today's server date, and
 * fills the color and month-label tables. It then builds the UI in a fixed order: one column per
 * calendar day, the highlight on today's column, one bar per activity placed over the column of
 * its start day, and one icon per bar. Columns come before bars because bar placement searches
 * columnList, and icons come after bars because they read each bar's data. On close every spawned
 * object is detached and destroyed, so the next open starts from empty lists.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

/// <summary>
/// Two colors given as hex values plus a background sprite name; SetActivities picks one entry per
/// activity bar in rotation.
/// </summary>
public class ColorData
{
    public uint upperColorHex;
    public uint bottomColorHex;
    public string iconName;
}

/// <summary>
/// Maps a month and day to a localized month label; GetMonthStartDes uses it to label the column
/// for the first day of each month.
/// </summary>
public class DateLink
{
    public int month;
    public int day;
    public string locMonth;
}

public class ActivityCalendarDlg : Dialog
{
    /// <summary>
    /// Width in columns of the window kept on screen when the calendar is scrolled to its end.
    /// </summary>
    private const int COLUMN_COUNT = 14;    
    public UILabel title;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject activityTemplate;
    public TodayColumnRender todayColumn;
    public UIGrid columnGrid;
    public UITable iconTalbe;
    public GameObject columnTemplate;
    public GameObject iconTemplate;
    public UILabel tip;

    /// <summary>
    /// One ColumnRender per calendar day, in date order from the calendar start, so index j is the
    /// start day plus j days; SetActivities turns that index into a bar's X position.
    /// </summary>
    private List<ColumnRender> columnList = new List<ColumnRender>();
    /// <summary>
    /// Bars in creation order; CreateActivityIcons walks this list, so icon order matches bar
    /// order.
    /// </summary>
    private List<ActivityCalendarItemRender> activityRenderList = new List<ActivityCalendarItemRender>();
    private List<CalendarActivityIconRender> iconRenderList = new List<CalendarActivityIconRender>();
    private List<ActivityBaseUIData> activityDataList = new List<ActivityBaseUIData>();
    private List<ColorData> colorList = new List<ColorData>();
    private List<DateLink> dateLinks = new List<DateLink>();  

    /// <summary>
    /// Today's UTC day and month from server time, set in InitializeData; the year is not kept, so
    /// columns are matched by month and day only.
    /// </summary>
    private int currentDay;
    private int currentMonth;
    /// <summary>
    /// Copied from columnGrid.cellWidth; every scroll offset, bar position and bar width is a
    /// multiple of it.
    /// </summary>
    private float perColumnWidth;
    /// <summary>
    /// Set to the calendar start in SetDayColumns; used as the clipped start date for an activity
    /// that began before the calendar.
    /// </summary>
    private long initDisplayTime;

    /// <summary>
    /// Order matters: InitializeData sets perColumnWidth and activityDataList, InitColors and
    /// InitDateLink fill the tables that SetActivities and SetDayColumns index, and only then does
    /// UpdateUI build anything.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        InitializeData();
        InitColors();        
        InitDateLink();            
        UpdateUI();            
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        // ClearDatas empties columnList and activityRenderList; SetDayColumns and
        // CreateActivityItem only append, so without it a reopened dialog would hold both the old
        // and the new objects.
        base.OnClose(orgParam);
        ClearDatas();
    }

    private void PushOpenCalendarBI()
    {
        BIStep step = new BIStep();
        step.value = NetServerTime.inst.ServerTimestamp.ToString();
        step.key = "open_ann_2_calendar";

        BIDataFormat format = new BIDataFormat();
        format.d_c1 = step;

        string JsonStr = Utils.Object2Json(format);
        NetWorkDetector.Instance.PushBI("anniversary_2_calendar", JsonStr);
    }

    #region Data && UI Formation
    /// <summary>
    /// Rebuilds activityDataList from scratch: each source is wrapped in its own UI data type and
    /// added only when it is not empty, then the list is sorted and today's date is recorded.
    /// </summary>
    private void InitializeData()
    {
        perColumnWidth = columnGrid.cellWidth;

        activityDataList.Clear();

        //Peakedness Battle
        ActivityBaseUIData peakednessUIData = null;
        if (!ActivityManager.Intance.PeakednessBattle.IsEmpty())
        {
            peakednessUIData = new PeakednessBattleUIData();
            peakednessUIData.Data = ActivityManager.Intance.PeakednessBattle;
            activityDataList.Add(peakednessUIData);
        }

        //Destiny Seal        
        ActivityBaseUIData destinySealUIData = null;
        if (!ActivityManager.Intance.DestinySealData.IsEmpty())
        {
            destinySealUIData = new DestinySealActivityUIData();
            destinySealUIData.Data = ActivityManager.Intance.DestinySealData;
            activityDataList.Add(destinySealUIData);
        }

        //Kings' Battle
        ActivityBaseUIData kingsBattleData = null;
        // This source can be null, so null is checked before IsEmpty; the other three sources are
        // called directly.
        if (Anniversary2YearKingsPayload.Instance.CurrentActivity != null
            && !Anniversary2YearKingsPayload.Instance.CurrentActivity.IsEmpty())
        {
            kingsBattleData = new KingsBattleUIData();
            kingsBattleData.Data = Anniversary2YearKingsPayload.Instance.CurrentActivity;
            activityDataList.Add(kingsBattleData);
        }

        //Operation Event
        ActivityBaseUIData operationActivityUIData = null;
        if (!ActivityManager.Intance.operationData1.IsEmpty())
        {
            operationActivityUIData = new OperationActivityUIData();
            operationActivityUIData.Data = ActivityManager.Intance.operationData1;
            activityDataList.Add(operationActivityUIData);
        }

        // Ascending by Priority, so lower numbers come first and get the first color sets;
        // List.Sort is not stable, so equal priorities may come in either order.
        activityDataList.Sort(Compare);

        currentDay = GetDay(NetServerTime.inst.ServerTimestamp);
        currentMonth = GetMonth(NetServerTime.inst.ServerTimestamp);
    }
        
    /// <summary>
    /// Five color sets; SetActivities indexes them with colorIndex % 5, so the sixth bar reuses the
    /// first set, and this list must keep at least five entries.
    /// </summary>
    private void InitColors()
    {
        colorList.Clear();
        colorList.Add(new ColorData() { upperColorHex = 0xac330f, bottomColorHex = 0xd06933, iconName = "icon_bg_orange"});
        colorList.Add(new ColorData() { upperColorHex = 0x9c1d3d, bottomColorHex = 0xb04d5b, iconName = "icon_bg_purplered"});
        colorList.Add(new ColorData() { upperColorHex = 0x9b6f1a, bottomColorHex = 0xce9b2e, iconName = "icon_bg_yellow"});
        colorList.Add(new ColorData() { upperColorHex = 0x6b6c16, bottomColorHex = 0x9a9326, iconName = "icon_bg_green"});
        colorList.Add(new ColorData() { upperColorHex = 0x365347, bottomColorHex = 0x687462, iconName = "icon_bg_blue"});
    }

    /// <summary>
    /// Every link uses day 1, so exactly one column per month gets a month label.
    /// </summary>
    private void InitDateLink()
    {            
        dateLinks.Clear();
        dateLinks.Add(new DateLink() { month = 1, day = 1, locMonth = Utils.XLAT("id_January") });
        dateLinks.Add(new DateLink() { month = 2, day = 1, locMonth = Utils.XLAT("id_February") });
        dateLinks.Add(new DateLink() { month = 3, day = 1, locMonth = Utils.XLAT("id_March") });
        dateLinks.Add(new DateLink() { month = 4, day = 1, locMonth = Utils.XLAT("id_April") });
        dateLinks.Add(new DateLink() { month = 5, day = 1, locMonth = Utils.XLAT("id_May") });
        dateLinks.Add(new DateLink() { month = 6, day = 1, locMonth = Utils.XLAT("id_June") });
        dateLinks.Add(new DateLink() { month = 7, day = 1, locMonth = Utils.XLAT("id_July") });
        dateLinks.Add(new DateLink() { month = 8, day = 1, locMonth = Utils.XLAT("id_August") });
        dateLinks.Add(new DateLink() { month = 9, day = 1, locMonth = Utils.XLAT("id_September") });
        dateLinks.Add(new DateLink() { month = 10, day = 1, locMonth = Utils.XLAT("id_October") });
        dateLinks.Add(new DateLink() { month = 11, day = 1, locMonth = Utils.XLAT("id_November") });
        dateLinks.Add(new DateLink() { month = 12, day = 1, locMonth = Utils.XLAT("id_December") });
    }

    private int GetDay(long time)
    {
        return Utils.ServerTime2UTCDateTime(time).Day;
    }

    private int GetMonth(long time)
    {
        return Utils.ServerTime2UTCDateTime(time).Month;
    }

    /// <summary>
    /// Uses the day of week of the UTC date, matching how GetDay and GetMonth read the same
    /// timestamp.
    /// </summary>
    private bool IsWeekend(long time)
    {
        bool isWeekend = false;
        System.DateTime date = Utils.ServerTime2UTCDateTime(time);
        if (date.DayOfWeek == System.DayOfWeek.Saturday
            || date.DayOfWeek == System.DayOfWeek.Sunday)
            isWeekend = true;
        return isWeekend;
    }

    /// <summary>
    /// Returns -1, 0 or 1 from the priority difference; for priorities 3 and 6 it returns -1, so
    /// the priority-3 activity sorts first.
    /// </summary>
    private int Compare(ActivityBaseUIData a, ActivityBaseUIData b)
    {
        return System.Math.Sign(a.Priority - b.Priority);
    }

    /// <summary>
    /// SetTodayColumn and SetActivities search columnList, and CreateActivityIcons reads
    /// activityRenderList, so the columns must be built first and the bars before the icons.
    /// </summary>
    private void UpdateUI()
    {
        title.text = Utils.XLAT("event_celebration_calendar_title");
        tip.text = Utils.XLAT("event_2_year_celebration_clander_description");
        SetDayColumns();
        SetTodayColumn(currentMonth, currentDay);
        SetActivities();
        CreateActivityIcons();
    }

    /// <summary>
    /// Highlights every column whose month and day match and clears the rest; if today is outside
    /// the calendar, no column is highlighted.
    /// </summary>
    private void SetTodayColumn(int month, int day)
    {
        for (int i = 0; i < columnList.Count; i++)
        {
            if (columnList[i].Month == month
               && columnList[i].Day == day)
            {
                columnList[i].ActivateToday();
            }
            else
            {
                columnList[i].DeactiveToday();
            }
        }
    }

    /// <summary>
    /// Returns the localized month name for a first-of-month date, else an empty string: (3, 1)
    /// gives the March label, (3, 2) gives empty.
    /// </summary>
    private string GetMonthStartDes(int month, int day)
    {
        string des = string.Empty;

        for (int i = 0; i < dateLinks.Count; i++)
        {
            if (dateLinks[i].month == month
                && dateLinks[i].day == day)
            {
                des = dateLinks[i].locMonth;
                break;
            }
        }

        return des;
    }

    /// <summary>
    /// Creates one column per day from the calendar start, then scrolls so that at most seven past
    /// days stay to the left of today. With elapsedDays 10 and comingDays 20, three columns are
    /// scrolled off; with elapsedDays 7 or less nothing is scrolled.
    /// </summary>
    private void SetDayColumns()
    {
        // One day in seconds; column times step by this from the calendar start.
        long oneDay = 24 * 60 * 60;
        long calendarStart = ActivityManager.Intance.calendarData.StartTime;
        long calendarEnd = ActivityManager.Intance.calendarData.EndTime;
        float totalOffset = 0;
        long columnTime = calendarStart;

        int elapsedDays = AnniversaryEntrancePayload.Instance.GetDaySpan(calendarStart, NetServerTime.inst.ServerTimestamp);

        if (elapsedDays > 7)
        {
            int comingDays = AnniversaryEntrancePayload.Instance.GetDaySpan(NetServerTime.inst.ServerTimestamp, calendarEnd);
            // Near the end of the calendar the view is pinned to the last COLUMN_COUNT columns
            // instead of following today; with CalendarLength 30 and width 100 the offset is (30 -
            // 14) * 100 = 1600.
            if (comingDays <= 7)
            {
                totalOffset += (AnniversaryEntrancePayload.Instance.CalendarLength - COLUMN_COUNT) * perColumnWidth;
            }
            else 
            {
                // With elapsedDays 10, 10 - 7 = 3 columns are scrolled off, leaving seven past
                // days visible.
                int reduceColumns = elapsedDays - 7; 
                totalOffset += reduceColumns * perColumnWidth;
            }
        }

        // The column count comes from CalendarLength, not from calendarEnd; calendarEnd is used
        // here only to choose the scroll offset.
        for (int i = 0, max = AnniversaryEntrancePayload.Instance.CalendarLength; i < max; i++)
        {
            GameObject objColumn = GameObject.Instantiate(columnTemplate);
            // The position and scale are reset after parenting so the grid's Reposition alone
            // decides where the column sits.
            objColumn.transform.parent = columnGrid.transform;
            objColumn.transform.localPosition = Vector3.zero;
            objColumn.transform.localScale = Vector3.one;
            objColumn.gameObject.SetActive(true);
            ColumnRender render = objColumn.GetComponent<ColumnRender>();
            int day = GetDay(columnTime);
            int month = GetMonth(columnTime);
            bool isWeekend = IsWeekend(columnTime);
            string startMonth = GetMonthStartDes(month, day);

            render.SetDay(month, day, isWeekend, startMonth);
            columnList.Add(render);
            columnTime = columnTime + oneDay;
        }

        // The grid lays out the columns and the scroll view goes back to its start before the
        // offset is applied, so the offset is measured from the first column.
        columnGrid.Reposition();
        scrollView.ResetPosition();

        initDisplayTime = calendarStart;

        DragScrollViewHorizontally(totalOffset);
    }

    /// <summary>
    /// Moves the scroll view's transform left by totalOffset and moves the panel's clip offset the
    /// other way by the same amount, so the content appears scrolled while the clipped area stays
    /// fixed on screen. With an offset of 300, the x position drops by 300 and clipOffset.x rises
    /// by 300; InvalidateBounds makes the scroll view recompute its content bounds.
    /// </summary>
    private void DragScrollViewHorizontally(float totalOffset)
    {
        Vector3 localPosition = scrollView.transform.localPosition;
        Vector3 newLocalPosition = new Vector3(localPosition.x - totalOffset,
            localPosition.y, localPosition.z);
        scrollView.transform.localPosition = newLocalPosition;

        Vector3 dragAmount = newLocalPosition - localPosition;
        var clipOffset = scrollView.GetComponent<UIPanel>().clipOffset;
        clipOffset.x -= dragAmount.x;
        clipOffset.y -= dragAmount.y;
        scrollView.GetComponent<UIPanel>().clipOffset = clipOffset;
        scrollView.InvalidateBounds();
    }

    /// <summary>
    /// For each activity in priority order, searches the columns for the one on its start day and
    /// creates at most one bar there. An activity that started before the calendar can instead
    /// match any column in its start month and is drawn from the first column. If neither case
    /// matches, no bar is made and colorIndex does not advance, so colors stay consecutive among
    /// the drawn bars.
    /// </summary>
    private void SetActivities()
    {
        long calendarStart = ActivityManager.Intance.calendarData.StartTime;
        long calendarEnd = ActivityManager.Intance.calendarData.EndTime;
        int colorIndex = 0;
        for (int i = 0; i < activityDataList.Count; i++)
        {               
            int startDay = GetDay(activityDataList[i].StartTime);
            int startMonth = GetMonth(activityDataList[i].StartTime);

            for (int j = 0; j < columnList.Count; j++)
            {
                if (columnList[j].Month == startMonth
                    && columnList[j].Day == startDay)
                {
                    ActivityCalendarItemData data = new ActivityCalendarItemData();
                    data.activityUIData = activityDataList[i];
                    // The bar starts at column j, so a start on the calendar's third day gives
                    // posX = 2 * perColumnWidth.
                    data.posX = j * perColumnWidth;
                    data.columnWidth = perColumnWidth;
                    // The bar length in days is clipped to the calendar: an activity fully inside
                    // spans start to end, one running past the end spans start to calendarEnd, and
                    // one that began earlier spans initDisplayTime to its end. If none of these
                    // holds, period stays 0 and the bar gets zero width.
                    if (activityDataList[i].StartTime >= calendarStart
                        && activityDataList[i].EndTime <= calendarEnd)
                    {
                        data.period = AnniversaryEntrancePayload.Instance.GetDaySpan(activityDataList[i].StartTime, activityDataList[i].EndTime);
                    }
                    else if (activityDataList[i].StartTime >= calendarStart
                        && activityDataList[i].StartTime <= calendarEnd
                        && activityDataList[i].EndTime > calendarEnd)
                    {
                        data.period = AnniversaryEntrancePayload.Instance.GetDaySpan(activityDataList[i].StartTime, calendarEnd);
                    }
                    else if (activityDataList[i].StartTime < calendarStart
                        && activityDataList[i].EndTime >= calendarStart
                        && activityDataList[i].EndTime <= calendarEnd)
                    {
                        data.period = AnniversaryEntrancePayload.Instance.GetDaySpan(initDisplayTime, activityDataList[i].EndTime);
                    }

                    data.upperColor = Utils.GetColorFromHex(colorList[colorIndex % 5].upperColorHex);
                    data.bottomColor = Utils.GetColorFromHex(colorList[colorIndex % 5].bottomColorHex);
                    data.iconName = colorList[colorIndex % 5].iconName;
                    // Background stripes alternate, so bars 0, 2 and 4 show one and bars 1 and 3
                    // do not.
                    data.showBg = colorIndex % 2 == 0 ? true : false;

                    CreateActivityItem(data);

                    colorIndex++;
                    // Stops the column search so each activity gets at most one bar.
                    break;
                }
                else if (columnList[j].Month == startMonth
                    && activityDataList[i].StartTime < calendarStart
                    && activityDataList[i].EndTime >= calendarStart
                    && activityDataList[i].EndTime <= calendarEnd)
                {
                    ActivityCalendarItemData data = new ActivityCalendarItemData();
                    data.activityUIData = activityDataList[i];
                    // Zero puts the bar at the first column, since its real start lies left of the
                    // calendar.
                    data.posX = 0;
                    data.columnWidth = perColumnWidth;
                    data.period = AnniversaryEntrancePayload.Instance.GetDaySpan(initDisplayTime, activityDataList[i].EndTime);                   
                    data.upperColor = Utils.GetColorFromHex(colorList[colorIndex % 5].upperColorHex);
                    data.bottomColor = Utils.GetColorFromHex(colorList[colorIndex % 5].bottomColorHex);
                    data.iconName = colorList[colorIndex % 5].iconName;
                    data.showBg = colorIndex % 2 == 0 ? true : false;

                    CreateActivityItem(data);

                    colorIndex++;
                    break;
                }
            }
        }

        grid.Reposition();
    }

    /// <summary>
    /// Spawns one bar under the grid, subscribes the click handler (unsubscribed again in
    /// ClearDatas), then feeds the data, which positions, sizes and colors the bar.
    /// </summary>
    private void CreateActivityItem(ActivityCalendarItemData data)
    {
        GameObject objItem = GameObject.Instantiate(activityTemplate);
        objItem.transform.parent = grid.transform;
        objItem.transform.localPosition = Vector3.zero;
        objItem.transform.localScale = Vector3.one;
        objItem.gameObject.SetActive(true);
        ActivityCalendarItemRender render = objItem.GetComponent<ActivityCalendarItemRender>();
        render.ItemClickedEvent += OnAcitivityItemClickedHandler;
        render.FeedData(data);
        
        activityRenderList.Add(render);
    }

    /// <summary>
    /// Creates one icon per bar, in bar order, under the icon table; each icon is fed the same
    /// ActivityCalendarItemData object as its bar.
    /// </summary>
    private void CreateActivityIcons()
    {
        iconRenderList.Clear();            
        for (int i = 0; i < activityRenderList.Count; i++)
        {
            GameObject objIcon= GameObject.Instantiate(iconTemplate);
            objIcon.transform.parent = iconTalbe.transform;
            objIcon.transform.localScale = Vector3.one;
            objIcon.transform.localPosition = Vector3.zero;
            objIcon.gameObject.SetActive(true);
            CalendarActivityIconRender render = objIcon.GetComponent<CalendarActivityIconRender>();
            render.FeedData(activityRenderList[i].Data);
            iconRenderList.Add(render);
        }

        iconTalbe.Reposition();
    }

    private void UpdatePostion()
    {
        for (int i = 0; i < columnList.Count; i++)
        {
            for (int j = 0; j < activityRenderList.Count; j++)
            {
                int startDay = GetDay(activityRenderList[j].Data.activityUIData.StartTime);
                int startMonth = GetMonth(activityRenderList[j].Data.activityUIData.StartTime);

                if (columnList[i].Month == startMonth
                    && columnList[i].Day == startDay)
                {
                    activityRenderList[j].Data.posX = columnList[i].transform.localPosition.x;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Clicks on a PeakednessBattle bar open its calendar-specific detail view; every other
    /// activity opens its normal detail. A null render or a bar without activity data does nothing.
    /// </summary>
    private void OnAcitivityItemClickedHandler(ActivityCalendarItemRender render)
    {
        if (null != render
            && render.Data.activityUIData != null)
        {
            if(render.Data.activityUIData is PeakednessBattleUIData)
            {
                   var peakednessBattle = render.Data.activityUIData as PeakednessBattleUIData;
                   peakednessBattle.DisplayCalendarAcitivityDetail();
            }
            else
                   render.Data.activityUIData.DisplayActivityDetail();
        }
    }

    /// <summary>
    /// Each spawned object is detached from its parent and deactivated before Destroy, which Unity
    /// completes only at the end of the frame, so it disappears from the grid at once. Bars are
    /// also unsubscribed and disposed first, so they stop receiving the per-second update.
    /// </summary>
    private void ClearDatas()
    {
        for (int i = 0; i < columnList.Count; i++)
        {
            columnList[i].transform.parent = null;
            columnList[i].gameObject.SetActive(false);
            Destroy(columnList[i].gameObject);
        }
        columnList.Clear();

        for (int i = 0; i < activityRenderList.Count; i++)
        {
            activityRenderList[i].transform.parent = null;
            activityRenderList[i].gameObject.SetActive(false);
            activityRenderList[i].ItemClickedEvent -= OnAcitivityItemClickedHandler;
            activityRenderList[i].Dispose();
            Destroy(activityRenderList[i].gameObject);
        }
        activityRenderList.Clear();

        for (int i = 0; i < iconRenderList.Count; i++)
        {
            iconRenderList[i].transform.parent = null;
            iconRenderList[i].gameObject.SetActive(false);
            Destroy(iconRenderList[i].gameObject);
        }
        iconRenderList.Clear();
    }

    #region BI
    public class Parameter : Dialog.DialogParameter
    {
        public List<ActivityBaseData> activityDatas;
    }

    /// <summary>
    /// A key and value pair serialized through Utils.Object2Json; PushOpenCalendarBI stores the
    /// current server timestamp as the value.
    /// </summary>
    public class BIStep
    {
        public string value;
        public string key = string.Empty;
    }

    /// <summary>
    /// Holds up to three steps; PushOpenCalendarBI fills only d_c1.
    /// </summary>
    public class BIDataFormat
    {
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }
    #endregion
}
