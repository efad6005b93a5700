/*
 * A final confirmation popup for deconstructing a building. It shows the building's name, its
 * level against the maximum level, the time, an icon and the total power lost. OnShow passes the
 * parameter's building info, instant flag and callback into SetDetails. Yes hands the stored
 * instant flag back to the callback, plays a sound and closes. No and close only close.
 */
using System;
using UI;
using UnityEngine;

public class FinalDeconstructConfirmPopup : Popup {

    private const string BUILDING_PREFAB_PATH = "Prefab/UI/BuildingPrefab/";

    public UILabel mTitleLabel;
    public UILabel buildTitle;
    public UILabel mTimeValue;
    public UITexture mIcon;
    public UILabel mLevelValue;
    public UILabel mLosePowerMsg;

    //gem use
    public GameObject mDestructTimeLabel;
    public GameObject mDestructTimeValue;
    public GameObject mDestructTimeIcon;

    Action<bool> _onYesBtn;
    public UIButton yesBtn;
    public UIButton noBtn;
    public UIButton closeBtn;
    /// <summary>
    /// Instant flag saved by SetDetails and passed to the yes callback, so the caller knows which
    /// path was confirmed.
    /// </summary>
    bool inst = false;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        var param = orgParam as Parameter;
        base.OnShow(orgParam);

        SetDetails(param.pinfo, param.bInstant, param.instanceConfirm);
    }

    public void SetDetails(BuildingInfo info, bool bInstant, Action<bool> onYesBtn)
    {
        inst = bInstant;
        buildTitle.text = Utils.XLAT(info.Type + "_name");
        // Half the build time. Dividing by 2f keeps a fractional half, e.g. 5 seconds gives 2.5.
        mTimeValue.text = Utils.ConvertSecsToString(info.Build_Time / 2f);
        int maxLevel = ConfigManager.inst._DB_Building.GetMaxLevelByType(info.Type);
        mLevelValue.text = string.Format("LV. {0}[aaaaaa]/{1}", info.Building_Lvl, maxLevel);

        string power = Utils.XLAT("deconstruct_power_msg");
        power = power.Replace("{power}", GetLosePower(info).ToString());
        mLosePowerMsg.text = power;

        int iconLevel = CityManager.inst.GetIconLevelFromBuildingLevel(info.Building_Lvl);
        // The icon prefab path is built from the type, e.g. type "farm" gives
        // "Prefab/UI/BuildingPrefab/ui_farm_l1".
        string prefab = BUILDING_PREFAB_PATH + string.Format("ui_{0}{1}1", info.Type, "_l");
        GameObject uiObj = AssetManager.Instance.HandyLoad(prefab) as GameObject;
        if (uiObj != null)
        {
            // Earlier icon children are destroyed before the new prefab is added. The new sprite
            // is drawn one depth above the icon texture so it stays visible.
            for (int i = 0; i < mIcon.transform.childCount; ++i)
            {
                GameObject.Destroy(mIcon.transform.GetChild(i).gameObject);
            }
            GameObject go = NGUITools.AddChild(mIcon.gameObject, uiObj);
            go.GetComponent<UI2DSprite>().depth = mIcon.depth + 1;
        }

        // The time fields are hidden for an instant deconstruct.
        mDestructTimeIcon.SetActive(!bInstant);
        mDestructTimeValue.SetActive(!bInstant);
        mDestructTimeLabel.SetActive(!bInstant);
        _onYesBtn = onYesBtn;
        EventDelegate.Add(yesBtn.onClick, OnYesBtnPressed);
        EventDelegate.Add(noBtn.onClick, OnNoBtnPressed);
        EventDelegate.Add(closeBtn.onClick, OnNoBtnPressed);
    }

    /// <summary>
    /// Adds up Power for every level from 1 to the current level in the building table. For
    /// example, level 3 with powers 10, 20 and 30 gives 60. Level 0 or below gives 0.
    /// </summary>
    int GetLosePower(BuildingInfo info)
    {
        int start = info.Building_Lvl;
        int power = 0;
        for (int i = 1; i <= start; i++)
        {
            BuildingInfo buildInfo = ConfigManager.inst.DB_Building.GetData(info.Type, i);
            power += buildInfo.Power;
        }
        return power;
    }

    void OnNoBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    void OnYesBtnPressed()
    {
        // The callback is optional. The sound and the close happen either way.
        if (_onYesBtn != null)
        {
            _onYesBtn(inst);
        }
        AudioManager.Instance.PlaySound("sfx_rural_deconstruct", false);
        UIManager.inst.ClosePopup(ID);
    }

    public class Parameter : Popup.PopupParameter
    {
        public BuildingInfo pinfo;
        public bool bInstant;
        public Action<bool> instanceConfirm;
    }
}
