/*
 * Shows the jackpot result popup, choosing one of three layouts from the win type. X1 and X5 wins
 * show an extra item with a count, the jackpot win shows the reward frame alone, and any other
 * value shows the no-reward frame with the okay button. OnShow copies the parameter fields and
 * then builds the view. The description is filled only when JackpotPayload has a base reward with
 * a positive count. Closing runs the stored callback after the popup is closed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UI;
using UnityEngine;

public class JackpotRewardPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public Action onPopupClosed;
        public long extraItemId;
        public long winType;
    }

    [SerializeField] private ItemIconRenderer _itemIconExtra;
    [SerializeField] private UILabel _itemNameExtra;
    [SerializeField] private UILabel _itemCountExtra;
    [SerializeField] private UILabel _labelTitle;
    [SerializeField] private UILabel _labelNoWinTitle;
    [SerializeField] private UILabel _labelDescription;
    [SerializeField] private UILabel _labelNoWinDescription;
    [SerializeField] private GameObject _objWinRewardFrame;
    [SerializeField] private GameObject _objNoRewardFrame;
    [SerializeField] private UIButton _buttonCollect;
    [SerializeField] private UIButton _buttonOkay;
    [SerializeField] private GameObject _root;

    private Action _onPopupClosed;
    /// <summary>
    /// 额外奖励（回城卷轴之类的）
    /// </summary>
    private long _extraItemId = 0;
    /// <summary>
    /// 奖励类型 1基础大奖 2暴击大奖 3突破大奖 0没有奖励
    /// </summary>
    private long _winType = 0;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // A parameter of another type leaves the earlier fields in place, so the view is built
        // from the last values stored.
        var param = orgParam as Parameter;

        if (param != null)
        {
            _onPopupClosed = param.onPopupClosed;

            _extraItemId = param.extraItemId;
            _winType = param.winType;
        }
        UpdateUI();
    }

    void UpdateUI()
    {
        // Everything optional is hidden first, so each branch only turns on what it needs and
        // nothing from an earlier show stays visible.
        NGUITools.SetActive(_itemIconExtra.transform.parent.gameObject, false);
        NGUITools.SetActive(_objWinRewardFrame, false);
        NGUITools.SetActive(_objNoRewardFrame, false);
        NGUITools.SetActive(_buttonCollect.gameObject, false);
        NGUITools.SetActive(_buttonOkay.gameObject, false);
        string descriptionKeyName = string.Empty;
        // Only the no-reward branch moves the root, setting its y to -150; the other branches
        // write the position back as it was read.
        var tempPos = _root.transform.localPosition;
        if (_winType == CasinoFunHelper.WinType.X1_WIN || _winType == CasinoFunHelper.WinType.X5_WIN)
        {
            NGUITools.SetActive(_itemIconExtra.transform.parent.gameObject, true);
            NGUITools.SetActive(_buttonCollect.gameObject, true);
            NGUITools.SetActive(_objWinRewardFrame, true);
            descriptionKeyName = "event_jackpot_with_reward";
            

            _itemIconExtra.SetData(_extraItemId, string.Empty, true);

            var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(_extraItemId);

            if (itemStaticInfo != null)
                _itemNameExtra.text = itemStaticInfo.LocName;
            int count = 0;
            // Example: X1_WIN shows x1 and X5_WIN shows x5. The outer condition admits only these
            // two types, so the default of 0 is not shown.
            switch (_winType)
            {
                case CasinoFunHelper.WinType.X1_WIN:
                    // 基础大奖
                    count = 1;
                    break;
                case CasinoFunHelper.WinType.X5_WIN:
                    // 暴击大奖
                    count = 5;
                    break;
            }
            _itemCountExtra.text = string.Format("x{0}", count);
            
        }
        else if (_winType == CasinoFunHelper.WinType.JACKPOT_WIN)
        {
            NGUITools.SetActive(_buttonCollect.gameObject, true);
            NGUITools.SetActive(_objWinRewardFrame, true);
            descriptionKeyName = "Jackpot win blablabla";
            
        }
        else
        {
            NGUITools.SetActive(_buttonOkay.gameObject, true);
            NGUITools.SetActive(_objNoRewardFrame, true);
            descriptionKeyName = "event_jackpot_with_no_reward";
            tempPos.y = -150f;
        }
        _root.transform.localPosition = tempPos;
        var dic = new Dictionary<string, string>();
        var rewardInfo = JackpotPayload.Instance.BaseRewardInfo;
        // Example: a base reward with count 3 fills {0} with its localized name and {1} with "3".
        // Both labels get the same text, so whichever frame is active shows it.
        if (rewardInfo != null && JackpotPayload.Instance.BaseRewardCount > 0)
        {
            dic.Add("0", rewardInfo.LocName);
            dic.Add("1", JackpotPayload.Instance.BaseRewardCount.ToString());
            _labelNoWinDescription.text = _labelDescription.text = ScriptLocalization.GetWithPara(descriptionKeyName, dic, true);
        }
        else
        {
            _labelNoWinDescription.text = _labelDescription.text = string.Empty;
        }
        _labelNoWinTitle.text=_labelTitle.text = Utils.XLAT("event_jackpot_title");
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    /// <summary>
    /// Closes the popup by its ID first, then invokes the callback, which is skipped when none was
    /// supplied.
    /// </summary>
    public void OnCloseClicked()
    {
        UIManager.inst.ClosePopup(ID);
        if (_onPopupClosed != null)
            _onPopupClosed();
    }
}
