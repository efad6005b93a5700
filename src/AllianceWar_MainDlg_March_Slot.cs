/*
 * Fills one alliance war row for a single march: the march owner's portrait, name and coordinates
 * on the left, the target's on the right, and a progress bar with remaining time while the march
 * is an expedition. Setup reads the march and both users from the local DB tables. It stores the
 * march id and both coordinates in data, which OnSecond and the two click handlers read back
 * later. OnSecond runs once from Setup and then every second through the Oscillator subscription
 * made in OnEnable. Reset binds the panel widgets and click triggers by child path, and every
 * other method expects those panel fields to be set.
 */
using System;
using DB;
using UnityEngine;

public class AllianceWar_MainDlg_March_Slot : AllianceWar_MainDlg_Slot
{
    [SerializeField]
    protected Panel panel;

    protected Data data = new Data();

    public override void Setup(long marchId)
    {
        DB.MarchData param = DBManager.inst.DB_March.Get(marchId);
        // An unknown march id leaves the row untouched, including any data.marchId kept from an
        // earlier Setup.
        if (param == null)
            return;

        data.marchId = marchId;

        SetLeftItems(param, DBManager.inst.DB_User.Get(param.ownerUid), param.ownerLocation);
        SetRightItems(param, DBManager.inst.DB_User.Get(param.targetUid), param.targetLocation);

        // Runs one tick right away so the timer and slider are filled before the first secondEvent
        // arrives.
        OnSecond(NetServerTime.inst.ServerTimestamp);

        // The flag is attached to each icon's parent transform, not to the icon itself.
        AllianceWarPayload.Instance.SetAcFlag(panel.leftIcon.transform.parent, param.IsAcMarch);
        AllianceWarPayload.Instance.SetAcFlag(panel.rightIcon.transform.parent, param.IsAcMarch);
    }

    protected virtual void SetLeftItems(DB.MarchData marchData, DB.UserData userData, Coordinate location)
    {
        // Without a user record the portrait and name keep whatever they showed before; only the
        // coordinates below are rewritten.
        if (userData != null)
        {
            CustomIconLoader.Instance.requestCustomIcon(
                panel.leftIcon, userData.PortraitIconPath, userData.Icon, false);
            LordTitlePayload.Instance.ApplyUserAvator(panel.leftIcon, userData.LordTitle, 27);
            DB.AllianceData allianceData = DBManager.inst.DB_Alliance.Get(userData.allianceId);
            if (allianceData != null)
            {
                // With an alliance the name gets its acronym in brackets, e.g. acronym ABC and
                // user Kay give "[ABC]Kay".
                panel.leftName.text = string.Format("[{0}]{1}", allianceData.allianceAcronym, userData.userName);
            }
            else
            {
                panel.leftName.text = userData.userName;
            }
        }

        panel.leftLocation.text = string.Format("X:{0}, Y:{1}", location.X, location.Y);
        // Kept so OnLeftLocationClick can jump to this tile, including its kingdom K.
        data.leftLocation = location;
    }

    /// <summary>
    /// Mirrors SetLeftItems for the target user and location, writing the right-hand widgets and
    /// data.rightLocation.
    /// </summary>
    protected virtual void SetRightItems(DB.MarchData marchData, DB.UserData userData, Coordinate location)
    {
        if (userData != null)
        {
            CustomIconLoader.Instance.requestCustomIcon(
                panel.rightIcon, userData.PortraitIconPath, userData.Icon, false);
            LordTitlePayload.Instance.ApplyUserAvator(panel.rightIcon, userData.LordTitle, 27);

            DB.AllianceData allianceData = DBManager.inst.DB_Alliance.Get(userData.allianceId);
            if (allianceData != null)
            {
                panel.rightName.text = string.Format("[{0}]{1}", allianceData.allianceAcronym, userData.userName);
            }
            else
            {
                panel.rightName.text = userData.userName;
            }
        }

        panel.rightLocation.text = string.Format("X:{0}, Y:{1}", location.X, location.Y);
        data.rightLocation = location;
    }

    [Serializable]
    protected class Panel
    {
        public UITexture leftIcon;
        public UILabel leftName;
        public UILabel leftLocation;
        public UITexture rightIcon;
        public UILabel rightName;
        public UILabel rightLocation;
        public UISlider marchProgress;
        public UILabel marchTime;
    }

    protected class Data
    {
        public long marchId;
        public Coordinate leftLocation;
        public Coordinate rightLocation;
    }

    /// <summary>
    /// Loads the tile prefab "Prefab/Tiles/" + type and clones it. The clone is named after type
    /// and parented under root at zero local position and unit scale. Returns null when the clone
    /// is null.
    /// </summary>
    protected GameObject RegenerateTargetGameObject(string type, Transform root)
    {
        GameObject targetGO = null;
        targetGO = Instantiate(AssetManager.Instance.HandyLoad("Prefab/Tiles/" + type, null)) as GameObject;
        if (targetGO != null)
        {
            targetGO.name = type;
            // GetComponentsInChildren without includeInactive returns the root and its active
            // descendants, so inactive children keep their old layer while the rest move to
            // SmallViewport.
            Transform[] transforms = targetGO.GetComponentsInChildren<UnityEngine.Transform>();
            for (int i = 0; transforms != null && i < transforms.Length; ++i)
                transforms[i].gameObject.layer = LayerMask.NameToLayer("SmallViewport");
            targetGO.transform.parent = root;
            targetGO.transform.localPosition = Vector3.zero;
            targetGO.transform.localScale = Vector3.one;
        }
        return targetGO;
    }

    public void OnSecond(int timeStamp)
    {
        // The local data shadows the field; this.data.marchId selects the march.
        DB.MarchData data = DBManager.inst.DB_March.Get(this.data.marchId);
        if (data != null && data.IsExpedition)
        {
            panel.marchProgress.gameObject.SetActive(true);
            panel.marchTime.text = string.Format("{0} {1}", Utils.XLAT("war_rally_marching"), Utils.FormatTime1(data.endTime - timeStamp));
            // Progress is the seconds elapsed since startTime scaled by oneOverTimeDuration: with
            // startTime 1000, timeStamp 1030 and a factor of 1/120 the slider reads 0.25, while
            // the label shows endTime - timeStamp formatted.
            panel.marchProgress.value = (timeStamp - data.startTime) * data.timeDuration.oneOverTimeDuration;
        }
        else
        {
            // A missing or non-expedition march hides the slider and asks the war manager to
            // reload its data, and this repeats on every tick while the condition holds.
            panel.marchProgress.gameObject.SetActive(false);
            PlayerData.inst.allianceWarManager.LoadDatas();
        }
    }

    public void OnLeftLocationClick()
    {
        DB.MarchData marchData = DBManager.inst.DB_March.Get(data.marchId);
        // Clicks are ignored once the march is no longer in the local table.
        if (marchData == null)
            return;

        LPTile tile = new LPTile();
        tile.k = data.leftLocation.K;
        tile.x = data.leftLocation.X;
        tile.y = data.leftLocation.Y;
        LinkerHub.Instance.LHGotoTile(tile);
    }

    public void OnRightLocationClick()
    {
        DB.MarchData marchData = DBManager.inst.DB_March.Get(data.marchId);
        if (marchData == null)
            return;

        LPTile tile = new LPTile();
        tile.k = data.rightLocation.K;
        tile.x = data.rightLocation.X;
        tile.y = data.rightLocation.Y;
        LinkerHub.Instance.LHGotoTile(tile);
    }

    /// <summary>
    /// Each enable adds one secondEvent handler and OnDisable removes it, so the two must stay
    /// paired.
    /// </summary>
    public void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public void OnDisable()
    {
        // The unsubscribe only happens while Oscillator.IsAvailable is true, so
        // Oscillator.Instance is not touched otherwise.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    /// <summary>
    /// Rebinds every panel widget by child path and clears both portrait textures; a missing child
    /// makes transform.Find return null and the following .gameObject throw.
    /// </summary>
    public void Reset()
    {
        GameObject go = transform.Find("LeftContainer/Portrait").gameObject;
        panel.leftIcon = go.GetComponent<UITexture>();
        panel.leftIcon.mainTexture = null;

        go = transform.Find("LeftContainer/Name").gameObject;
        panel.leftName = go.GetComponent<UILabel>();

        go = transform.Find("LeftContainer/LocationText").gameObject;
        panel.leftLocation = go.GetComponent<UILabel>();

        go = transform.Find("RightContainer/Portrait").gameObject;
        panel.rightIcon = go.GetComponent<UITexture>();
        panel.rightIcon.mainTexture = null;

        go = transform.Find("RightContainer/Name").gameObject;
        panel.rightName = go.GetComponent<UILabel>();

        go = transform.Find("RightContainer/LocationText").gameObject;
        panel.rightLocation = go.GetComponent<UILabel>();

        go = transform.Find("Background/MarchTimer").gameObject;
        panel.marchProgress = go.GetComponent<UISlider>();

        go = transform.Find("Background/MarchTimer/Exp").gameObject;
        panel.marchTime = go.GetComponent<UILabel>();

        go = transform.Find("LeftContainer").gameObject;
        UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
        // Clearing before adding keeps repeated Reset calls from stacking duplicate click
        // handlers.
        trigger.onClick.Clear();
        trigger.onClick.Add(new EventDelegate(OnLeftLocationClick));

        go = transform.Find("RightContainer").gameObject;
        trigger = go.GetComponent<UIEventTrigger>();
        trigger.onClick.Clear();
        trigger.onClick.Add(new EventDelegate(OnRightLocationClick));
    }
}
