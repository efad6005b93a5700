/*
 * Draws one activity bar of the calendar. FeedData copies the position, width, period and colors
 * out of ActivityCalendarItemData, moves the movable part to posX, sizes the colored sprites and
 * the click collider to period columns, and fills the labels from the activity's UI data. The bar
 * subscribes to the Oscillator per-second event so its state label refreshes on each tick, and
 * Dispose removes that subscription. Clicks are passed on through ItemClickedEvent to whoever
 * subscribed.
 */
using UnityEngine;

public class ActivityCalendarItemData
{
    public ActivityBaseUIData activityUIData;
    public float posX;
    public float columnWidth;
    public bool showBg;
    public int period;
    public Color upperColor;
    public Color bottomColor;
    public string iconName;
}

public class ActivityCalendarItemRender : MonoBehaviour
{
    /// <summary>
    /// Localization key whose text is put in front of the activity's formatted open time.
    /// </summary>
    private const string TIME_SPAN = "event_start_time_name";
    public UITexture activityIcon;
    public UILabel activityName;
    public UILabel timeSpan;
    public UILabel stateDes;
    public UILabel detail;
    public UISprite upperSprite;
    public UISprite bottomSprite;
    public UISprite bgSprite;
    public GameObject moveableObj;
    public UIWidget clickTrigger;

    private Color colorUpper;
    private Color colorBottom;
    private float startXPos;
    private float columnWidth;
    private bool showBg;
    private int period;
    private ActivityBaseUIData activityUIData;

    /// <summary>
    /// The same object passed to FeedData, held by reference, so the dialog and the icon read the
    /// one instance.
    /// </summary>
    public ActivityCalendarItemData Data { get { return data; } }
    private ActivityCalendarItemData data;
    
    /// <summary>
    /// A null argument is ignored and the bar keeps its previous state.
    /// </summary>
    public void FeedData(ActivityCalendarItemData data)
    {
        if(data == null)
           return;
        this.data = data;
        this.startXPos = data.posX;
        this.columnWidth = data.columnWidth;
        this.activityUIData = data.activityUIData;
        this.showBg = data.showBg;
        this.colorUpper = data.upperColor;
        this.colorBottom = data.bottomColor;
        this.period = data.period;
        
        AddEventHandler();
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Only x changes; y and z keep the prefab's values.
        Vector3 actVec3 = new Vector3(startXPos, this.moveableObj.transform.localPosition.y
            , this.moveableObj.transform.localPosition.z);      
        this.moveableObj.transform.localPosition = actVec3;

        ShowBg(showBg);
        SetColor();
        ShowActivityDetails();
    }

    private void RefreshActivityState()
    {
        if (activityUIData != null)
        {
            this.stateDes.text = this.activityUIData.ActivityState;
        }
    }

    private void SetColor()
    {
        // The width is columnWidth times period, truncated to int: 100 * 3 gives 300, and a period
        // of 0 gives a zero-width bar.
        upperSprite.width = (int)(columnWidth * period);
        bottomSprite.width = (int)(columnWidth * period);

        upperSprite.color = colorUpper;
        bottomSprite.color = colorBottom;
        upperSprite.alpha = 0.6f;
        bottomSprite.alpha = 0.6f;
        // The click area matches the bar; the collider's center sits at half its width, so the
        // collider runs from the widget's local origin to its full width.
        clickTrigger.width = upperSprite.width;

        Vector3 size = new Vector3(clickTrigger.localSize.x, clickTrigger.localSize.y, 0); 
        Vector3 center = new Vector3(clickTrigger.localSize.x / 2, 0, 0);
        clickTrigger.GetComponent<BoxCollider>().size = size;
        clickTrigger.GetComponent<BoxCollider>().center = center;

        // Labels are widened to the bar width only when the bar is wider; narrower bars keep the
        // prefab's label widths.
        if (upperSprite.width > activityName.width)
        {
            AdjustTextLength();
        }
    }

    private void AdjustTextLength()
    {
        activityName.width = upperSprite.width;
        timeSpan.width = upperSprite.width;
        stateDes.width = upperSprite.width;
    }

    private void ShowBg(bool show)
    {
        // The stripe spans the whole calendar, CalendarLength columns; its width is set only when
        // it is shown.
        if(show)
            bgSprite.width = (int)(columnWidth * AnniversaryEntrancePayload.Instance.CalendarLength);
        bgSprite.gameObject.SetActive(show);
    }

    private void ShowActivityDetails()
    {
        if (activityUIData != null)
        {
            // Appends the open-main text in parentheses, wrapped in [u] and [/u] tags so the label
            // underlines it.
            this.activityName.text = activityUIData.ActivityName + string.Format(" ({0})", "[u]" + Utils.XLAT("event_activity_open_main") + "[/u]");
            this.timeSpan.text = Utils.XLAT(TIME_SPAN) + activityUIData.FormatOpenTimeDisplay();
            this.stateDes.text = activityUIData.ActivityState;
            this.detail.text = Utils.XLAT("id_details");
        }
    }

    /// <summary>
    /// Raised with this render as its argument.
    /// </summary>
    public event System.Action<ActivityCalendarItemRender> ItemClickedEvent;
    public void OnItemClicked()
    {
        if (null != ItemClickedEvent)
            ItemClickedEvent(this);
    }

    private void AddEventHandler()
    {
        // Removing before adding keeps a second FeedData call from subscribing Process twice.
        Oscillator.Instance.secondEvent -= Process;
        Oscillator.Instance.secondEvent += Process;
    }

    private void RemoveEventHandler()
    {
        // Unsubscribes only while the Oscillator reports itself available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    /// <summary>
    /// The time argument is ignored; each tick only refreshes the state label.
    /// </summary>
    private void Process(int time = 0)
    {
        RefreshActivityState();
    }

    public void Dispose()
    {
        RemoveEventHandler();
    }
}
