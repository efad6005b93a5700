/*
 * Shows the player's dragon for a march in one of four looks: no dragon, in city, marching, or a
 * phantom while the real dragon marches. It turns on one container and hides the rest, and reports
 * the checkbox state through onDragonSelectedChanged. Refresh picks the look from PlayerData and
 * stores the info type for later refreshes. While a phantom is active it subscribes OnSecond to
 * the Oscillator's per-second event to count down, and OnSecond calls Refresh again once the time
 * runs out. JustShow is a lighter variant that only tells no dragon from in city.
 */
using UnityEngine;
using I2.Loc;
using DB;

public class DragonSlider : MonoBehaviour
{
    public enum DragonState
    {
        notBirth,
        inCity,
        marching
    }

    /// <summary>
    /// Set by JustShow and Refresh; JustShow never sets marching.
    /// </summary>
    public DragonState state { get; private set; }

    [System.Serializable]
    public class Panel
    {
        public Transform noDragonContainer;
        public Transform inCityContainer;
        public Transform marchingContainer;
        public Transform phantomContainer;
        public DragonUIInfo dragonInfo;
        public DragonUIInfo marchingDragonInfo;
        public DragonUIInfo phantomDragonInfo;
        public UILabel dragonPower;
        public UILabel dragonPhantomPower;
        public Transform dragonChecker;
        public UIButton BT_Checker;
        public UIButton buttonSummon;
        public UILabel labelPhantomLeftTime;
    }

    [SerializeField]
    private Panel panel;

    /// <summary>
    /// Info type from the last Refresh, reused when OnSecond or OnDragonPhantomExpire refresh
    /// again.
    /// </summary>
    private string dragonInfoType = null;

    private bool _isSelected;
    /// <summary>
    /// Setting this also shows or hides the check mark, so the visual follows the flag. It does not
    /// raise onDragonSelectedChanged; only OnDragonSelectedClick does.
    /// </summary>
    public bool isSelected { 
        get{
			return _isSelected;
		} 
        set{
            _isSelected = value;
            panel.dragonChecker.gameObject.SetActive(value);

        }
    }

    /// <summary>
    /// Once LockSelected sets this, clicks no longer toggle the selection, and nothing here clears
    /// it.
    /// </summary>
    private bool _lock;

    public System.Action<bool> onDragonSelectedChanged;

    /// <summary>
    /// Uses its parameter, not the stored field, and leaves the field unchanged. The checker button
    /// stays visible in both outcomes, and the phantom container is not touched.
    /// </summary>
    public void JustShow(string dragonInfoType = null)
    {
        DragonData dragonData = PlayerData.inst.dragonData;        

        panel.noDragonContainer.gameObject.SetActive(false);
        panel.inCityContainer.gameObject.SetActive(false);
        panel.marchingContainer.gameObject.SetActive(false);
        panel.BT_Checker.gameObject.SetActive(true);

        if (null == dragonData)
        {
            state = DragonState.notBirth;
            panel.noDragonContainer.gameObject.SetActive(true);
        }
        else
        {                   
            state = DragonState.inCity;
            panel.inCityContainer.gameObject.SetActive(true);
            panel.dragonPower.text = string.Format("{0} : {1}", ScriptLocalization.Get("march_dragon_power_name", true), Utils.FormatThousands(PlayerData.inst.userData.dragon_power.ToString()));
            panel.BT_Checker.isEnabled = true;
            // With an info type the dragon is drawn through SetDragon with a zero end time;
            // without one, it is drawn by uid alone.
            if (!string.IsNullOrEmpty(dragonInfoType))
            {
                panel.dragonInfo.SetDragon(dragonData.Uid, dragonInfoType, (int)dragonData.tendency, dragonData.Level, 0);
            }
            else
            {
                panel.dragonInfo.JustShow(dragonData.Uid);
            }                
        }
    }

    /// <summary>
    /// forcedSelected makes a marching dragon appear as if in city, so it can still be shown as
    /// selectable.
    /// </summary>
    public void Refresh(string dragonInfoType, bool forcedSelected = false)
    {
        this.dragonInfoType = dragonInfoType;
        DragonData dragonData = PlayerData.inst.dragonData;

        panel.noDragonContainer.gameObject.SetActive(false);
        panel.inCityContainer.gameObject.SetActive(false);
        panel.marchingContainer.gameObject.SetActive(false);
        // The phantom container may be unassigned, so it is null-checked; the summon button below
        // is handled the same way.
        if (panel.phantomContainer != null) {
            panel.phantomContainer.gameObject.SetActive(false);
        }

        if (null == dragonData)
        {
            state = DragonState.notBirth;
            panel.noDragonContainer.gameObject.SetActive(true);
            panel.BT_Checker.gameObject.SetActive(false);
        }else if(dragonData.MarchId != 0 && !forcedSelected )
		{
            state = DragonState.marching;
            // A phantom with time left replaces the marching view and keeps the checker visible.
            // Otherwise the marching dragon is shown and the checker is hidden.
            if (DragonPhantomUtils.GetPhantomLeftTime() > 0)
            {
                panel.dragonPhantomPower.text = string.Format("{0} : {1}", ScriptLocalization.Get("dragon_shadow_power_subtitle", true), Utils.FormatThousands(PlayerData.inst.userData.dragon_power.ToString()));

                if (panel.phantomContainer != null)
                {
                    panel.phantomContainer.gameObject.SetActive(true);
                }
                panel.phantomDragonInfo.SetDragon(dragonData.Uid, dragonInfoType, (int)dragonData.tendency, dragonData.Level, DragonPhantomUtils.GetPhantomEndTime());
                // Removing before adding keeps a single subscription even when Refresh runs again
                // while the phantom is active.
                Oscillator.Instance.secondEvent -= OnSecond;
                Oscillator.Instance.secondEvent += OnSecond;
                panel.BT_Checker.gameObject.SetActive(true);
            }
            else
            {
                panel.marchingContainer.gameObject.SetActive(true);
                panel.marchingDragonInfo.SetDragon(dragonData.Uid, dragonInfoType, (int)dragonData.tendency, dragonData.Level, 0);
                panel.BT_Checker.gameObject.SetActive(false);
            }
        }
        else
        {            
            state = DragonState.inCity;
            panel.inCityContainer.gameObject.SetActive(true);
            panel.dragonPower.text = string.Format("{0} : {1}", ScriptLocalization.Get("march_dragon_power_name", true), Utils.FormatThousands(PlayerData.inst.userData.dragon_power.ToString()));
            panel.dragonInfo.SetDragon(dragonData.Uid, dragonInfoType, (int)dragonData.tendency, dragonData.Level, 0);
            panel.BT_Checker.gameObject.SetActive(true);
            // In the DragonKnight game mode the checker stays visible but disabled.
            if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.DragonKnight) {
                panel.BT_Checker.isEnabled = true;
            } else {
                panel.BT_Checker.isEnabled = false;
            }
        }

        // The summon button appears only when a phantom can be summoned and none is active right
        // now.
        bool showPhantom = DragonPhantomUtils.CheckPhantomAvailable() && DragonPhantomUtils.GetPhantomLeftTime() <= 0;
        if (panel.buttonSummon != null) panel.buttonSummon.gameObject.SetActive(showPhantom);

        if (showPhantom && panel.buttonSummon != null)
        {
            // Assigning onClick replaces any earlier handler, so repeated refreshes do not stack
            // click handlers.
            UIEventListener.Get(panel.buttonSummon.gameObject).onClick = (GameObject go) =>
            {
                OperationTrace.TraceClick(ClickArea.SummonDragonPhantom_March);
                UI.UIManager.inst.OpenDlg("Dragon/DragonPhantomListDlg", new UI.Dialog.DialogParameter(), true, true, true);
            };
        }

    }

	void OnDestroy()
	{
        // Drops the per-second subscription so the ticker no longer calls into a destroyed
        // component.
        Oscillator.Instance.secondEvent -= OnSecond;
	}

    /// <summary>
    /// Runs every second while subscribed and updates the countdown label. At zero it unsubscribes
    /// and refreshes, which shows the plain marching view if the dragon still has a march id.
    /// </summary>
    void OnSecond(int second)
    {
        long leftTime = DragonPhantomUtils.GetPhantomLeftTime();
        if (leftTime > 0)
        {
            panel.labelPhantomLeftTime.text = Utils.FormatTime1(leftTime);
        }
        else
        {
            Oscillator.Instance.secondEvent -= OnSecond;
            Refresh(dragonInfoType);
        }
    }

	public void LockSelected()
	{
		_lock = true;
	}

    /// <summary>
    /// Toggles the selection and passes the new value to the listener, if one is set.
    /// </summary>
    public void OnDragonSelectedClick()
    {
        if (_lock)
        {
            return;
        }

        isSelected = !isSelected;

        if (null != onDragonSelectedChanged)
        {
            onDragonSelectedChanged(isSelected);
        }
    }

    private void OnDragonPhantomExpire()
    {
        Refresh(dragonInfoType);
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset. It rebinds panel
    /// fields by fixed child paths, so renaming those children breaks it: Find returns null and
    /// reading gameObject from it throws. The checkbox click is cleared and rewired to
    /// OnDragonSelectedClick, and the check mark starts hidden.
    /// </summary>
    public void Reset()
    {
        GameObject panelTansform;

        panelTansform = base.transform.Find("NoDragonContainer").gameObject;
        panel.noDragonContainer = panelTansform.transform;
        panelTansform = base.transform.Find("InCtiyDragonContainer").gameObject;
        panel.inCityContainer = panelTansform.transform;
        panelTansform = base.transform.Find("MarchingDragonContainer").gameObject;
        panel.marchingContainer = panelTansform.transform;
        panelTansform = base.transform.Find("InCtiyDragonContainer/Dragon").gameObject;
        panel.dragonInfo = panelTansform.GetComponent<DragonUIInfo>();
		panelTansform = base.transform.Find("MarchingDragonContainer/Dragon").gameObject;
		panel.marchingDragonInfo = panelTansform.GetComponent<DragonUIInfo>();
		panelTansform = base.transform.Find("InCtiyDragonContainer/DragonPower").gameObject;
        panel.dragonPower = panelTansform.GetComponent<UILabel>();
        panelTansform = base.transform.Find("InCtiyDragonContainer/DragonCheckBox").gameObject;
        panel.BT_Checker = panelTansform.GetComponent<UIButton>();
        panel.BT_Checker.onClick.Clear();
        panel.BT_Checker.onClick.Add(new EventDelegate(this.OnDragonSelectedClick));
        panelTansform = base.transform.Find("InCtiyDragonContainer/DragonCheckBox/DragonChecker").gameObject;
        panel.dragonChecker = panelTansform.transform;
        
        panel.dragonChecker.gameObject.SetActive(false);
    }
}
