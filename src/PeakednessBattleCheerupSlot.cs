/*
 * Shows one cheer-up slot, either as an empty placeholder that invites a pick or as a chosen
 * alliance with its kingdom, king, alliance details and cheer-up count, in a collapsed or expanded
 * layout. SetData stores the phase, type, index and alliance data, subscribes OnSecond to the
 * Oscillator's one-second tick and fills the fixed fields and the state text, while ClearData
 * drops that subscription again. Each tick asks PeakednessBattlePayload for a state hint whose
 * state code (0, 1 or 2) picks the info button's label, and OnInfoButtonClick asks again to open
 * the matching group result, live battle or battle result view. The replace, add and cheer-up
 * buttons first pass the payload's permission checks and then open the pick UI, a confirm popup or
 * a toast.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;


/// <summary>
/// 助威槽位显示
/// </summary>
public class PeakednessBattleCheerupSlot : MonoBehaviour
{
    #region setting
    [SerializeField] UILabel _labelIndex = null;
    [SerializeField] UILabel _labelEmptyIndex = null;
    [SerializeField] UITexture _textureKingdom = null;
    [SerializeField] UISprite _spriteKingdomFlag = null;
    [SerializeField] UILabel _labelKingdomNo = null;
    [SerializeField] UILabel _labelKingName = null;
    [SerializeField] UITexture _textureProps = null;
    [SerializeField] UILabel _labelPropsCount = null;
    [SerializeField] UILabel _labelState = null;
    [SerializeField] UILabel _labelButtonInfoState = null;
    [SerializeField] UILabel _labelCheerupButton = null;
    [SerializeField] UIButton _buttonInfo = null;
    [SerializeField] UILabel _labelReplace = null;
    [SerializeField] UILabel _labelAllianceName = null;
    [SerializeField] UILabel _labelAllianceLeaderName = null;
    [SerializeField] UILabel _labelAllianceLanguage = null;
    [SerializeField] UILabel _labelAllianceMemberCount = null;
    [SerializeField] UILabel _labelAlliancePower = null;
    [SerializeField] AllianceSymbol _allianceSymbol = null;
    [SerializeField] GameObject _rootClose = null;
    [SerializeField] GameObject _rootOpen = null;
    [SerializeField] GameObject _rootCommon = null;
    [SerializeField] GameObject _rootEmpty = null;
    [SerializeField] UILabel _emptyDes = null;

    #endregion

    #region data

    private PeakednessBattleGroupAllianceData _cheerupAllianceData = null;
    private int _index = 0;
    private int _type = 0;
    private string _curPhase = string.Empty;

    /// <summary>
    /// Toggled only by OnSlotArrowClick and not reset by SetData, so a reused slot keeps its last
    /// expanded or collapsed layout.
    /// </summary>
    private bool _expandFlag = false;

    /// <summary>
    /// Holds the state label's authored color so UpdateTextState can put it back when the payload
    /// returns no color code.
    /// </summary>
    private Color _stateOriginColor = Color.white;

    private string _viewGroupResult = string.Empty;
    private string _viewBattling = string.Empty;
    private string _viewBattleResult = string.Empty;

    /// <summary>
    /// Raised after the expand toggle so the owning list can lay its rows out again; it may be
    /// null, so it is checked before being invoked.
    /// </summary>
    public Action OnCheerupSlotUIUpdate;

    #endregion

    void Awake()
    {
        _stateOriginColor = _labelState.color;
    }

    public void SetData(string phase, int type, int index, PeakednessBattleGroupAllianceData cheerupAllianceData)
    {
        _cheerupAllianceData = cheerupAllianceData;
        _index = index;
        _curPhase = phase;
        _type = type;
        // The three button texts are looked up once per SetData so the per-second OnSecond ticks
        // reuse them.
        _viewGroupResult = Utils.XLAT("event_kingdom_quest_check_groups_button");
        _viewBattling = Utils.XLAT("event_kingdom_quest_watch_match_name");
        _viewBattleResult = Utils.XLAT("event_kingdom_conquest_check_result");

        // Removing before adding keeps OnSecond registered exactly once when SetData is called
        // again on the same slot.
        Oscillator.Instance.secondEvent -= OnSecond;
        Oscillator.Instance.secondEvent += OnSecond;

        UpdateUI();
        UpdateTextState();
    }

    public void ClearData()
    {
        Oscillator.Instance.secondEvent -= OnSecond;
    }

    void UpdateUI()
    {
        UpdateUIStatus();

        // The index is shown one-based on both the filled and empty layouts, so index 0 displays
        // "1".
        _labelEmptyIndex.text = _labelIndex.text = (_index + 1).ToString();
        if (_cheerupAllianceData != null)
        {
            BuilderFactory.Instance.HandyBuild(_textureKingdom, _cheerupAllianceData.WorldPortraitPath, null);
            _spriteKingdomFlag.spriteName = _cheerupAllianceData.WorldFlagName;
            _labelKingdomNo.text = string.Format("{0}#{1}", Utils.XLAT("id_kingdom"), _cheerupAllianceData.worldId);

            BuilderFactory.Instance.HandyBuild(_textureProps, PeakednessBattlePayload.Instance.CheerupShopCostItemImagePath, null);
            _labelPropsCount.text = Utils.FormatThousands(_cheerupAllianceData.cheerupCount.ToString());

            _labelAllianceName.text = string.Format("({0}){1}", _cheerupAllianceData.allianceTag, _cheerupAllianceData.allianceName);
            _labelAllianceLeaderName.text = _cheerupAllianceData.allianceLeaderName;
            _labelAllianceLanguage.text = _cheerupAllianceData.AllianceLanguage;
            _labelAllianceMemberCount.text = string.Format("{0}/{1}", _cheerupAllianceData.allianceMemberCount, _cheerupAllianceData.allianceTotalMemberCount);
            _labelAlliancePower.text = _cheerupAllianceData.alliancePower.ToString();

            _allianceSymbol.SetSymbols(_cheerupAllianceData.allianceSymbolCode);

            // With a null or empty kingName the label falls back to the localized "no king" text,
            // and the flag sprite under the label is hidden in the same case.
            _labelKingName.text = !string.IsNullOrEmpty(_cheerupAllianceData.kingName) ? _cheerupAllianceData.kingName
                                        : Utils.XLAT("event_kingdom_conquest_no_king_right_now");
            UISprite kingFlagSprite = _labelKingName.transform.GetComponentInChildren<UISprite>();
            if (kingFlagSprite != null)
            {
                NGUITools.SetActive(kingFlagSprite.gameObject, !string.IsNullOrEmpty(_cheerupAllianceData.kingName));
            }

            // Once the alliance has been cheered (count above 0) the button reads "support again"
            // and the replace link is hidden, so replacing is only offered while the count is 0 or
            // less.
            if (_cheerupAllianceData.cheerupCount > 0)
            {
                _labelCheerupButton.text = Utils.XLAT("event_kingdom_conquest_support_again_name");
            }
            else
            {
                _labelCheerupButton.text = Utils.XLAT("event_kingdom_conquest_support_name");
            }
            NGUITools.SetActive(_labelReplace.gameObject, _cheerupAllianceData.cheerupCount <= 0);
            _labelReplace.text = string.Format("[u]{0}[/u]", Utils.XLAT("id_uppercase_replace"));
        }

    }

    void OnSecond(int time)
    {
        UpdateTextState();
    }

    void UpdateTextState()
    {
        if (_cheerupAllianceData != null)
        {
            // These start at -1, -1 and empty and are filled by ref from the payload; a value
            // still at -1 means no state or no color was given.
            int state = -1;
            int textColor = -1;
            string phase = string.Empty;
            _labelState.text = PeakednessBattlePayload.Instance.GetActivityStateHintInCheerup(_type, _cheerupAllianceData, ref state, ref textColor, ref phase);

            // A color code of 0 wraps the text in red markup and any other value except -1 wraps
            // it in green; with -1 the label's own color is restored instead.
            if (textColor != -1)
            {
                _labelState.text = ColorConstant.FormatWithColor(_labelState.text, textColor == 0 ? ColorConstant.Red : ColorConstant.Green);
            }
            else
            {
                _labelState.color = _stateOriginColor;
            }

            // These three cases must stay in step with OnInfoButtonClick, which opens the view for
            // the same state code; any other code clears the link and disables the button.
            switch (state)
            {
                case 0:
                    _labelButtonInfoState.text = string.Format("[u]{0}[/u]", _viewGroupResult);
                    _buttonInfo.isEnabled = true;
                    break;

                case 1:
                    _labelButtonInfoState.text = string.Format("[u]{0}[/u]", _viewBattling);
                    _buttonInfo.isEnabled = true;
                    break;

                case 2:
                    _labelButtonInfoState.text = string.Format("[u]{0}[/u]", _viewBattleResult);
                    _buttonInfo.isEnabled = true;
                    break;

                default:
                    _labelButtonInfoState.text = string.Empty;
                    _buttonInfo.isEnabled = false;
                    break;
            }           
        }
        else
        {
            _labelState.text = string.Empty;
            _labelButtonInfoState.text = string.Empty;
        }
    }

    /// <summary>
    /// The empty root is shown only when there is no alliance data; otherwise the common root is
    /// shown with exactly one of the open or closed roots, chosen by _expandFlag.
    /// </summary>
    void UpdateUIStatus()
    {
        if (_cheerupAllianceData == null)
        {
            NGUITools.SetActive(_rootEmpty, true);
            NGUITools.SetActive(_rootClose, false);
            NGUITools.SetActive(_rootOpen, false);
            NGUITools.SetActive(_rootCommon, false);
            _emptyDes.text = Utils.XLAT("event_kingdom_conquest_support_choose_subtitle");
        }
        else
        {
            NGUITools.SetActive(_rootEmpty, false);
            NGUITools.SetActive(_rootClose, !_expandFlag);
            NGUITools.SetActive(_rootOpen, _expandFlag);
            NGUITools.SetActive(_rootCommon, true);
        }
    }

    #region notice

    void ViewGroupResult(string phase)
    {
        RoundType type = PeakednessBattlePayload.Instance.GetRoundTypeByPhase(phase);
        // The phase passed in comes from the payload at click time rather than from _curPhase.
        PeakednessBattlePayload.Instance.ShowGroupBattleResult(type, PeakednessBattleGroupResultDlg.GroupType.GROUP_RESULT, _cheerupAllianceData.currentGroup);
    }

    void ViewBattling(string phase)
    {
        RoundType type = PeakednessBattlePayload.Instance.GetRoundTypeByPhase(phase);
        PeakednessBattlePayload.Instance.ShowBattleSituation(type, _cheerupAllianceData);
    }

    void ViewBattleResult(string phase)
    {
        RoundType type = PeakednessBattlePayload.Instance.GetRoundTypeByPhase(phase);
        // When currentGroup is 0 or negative, the group id is looked up from the alliance data for
        // the given phase instead.
        PeakednessBattlePayload.Instance.ShowGroupBattleResult(type, PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT,
                                    _cheerupAllianceData.currentGroup > 0 ? _cheerupAllianceData.currentGroup : _cheerupAllianceData.GetGroupIdByPhase(phase));
    }

    #endregion

    #region event

    //分组结果
    public void OnInfoButtonClick()
    {
        // The state is asked for again at click time rather than taken from the last tick, so the
        // view that opens matches the current state; codes other than 0, 1 and 2 do nothing.
        if (_cheerupAllianceData != null)
        {
            int state = -1;
            int textColor = -1;
            string phase = string.Empty;
            PeakednessBattlePayload.Instance.GetActivityStateHintInCheerup(_type, _cheerupAllianceData, ref state, ref textColor, ref phase);

            switch (state)
            {
                case 0:
                    ViewGroupResult(phase);
                    break;

                case 1:
                    ViewBattling(phase);
                    break;

                case 2:
                    ViewBattleResult(phase);
                    break;
            }
        }
    }

    //打开关闭列表
    public void OnSlotArrowClick()
    {
        // Flipping the flag changes which root is active, so the owner is told to lay the list out
        // again.
        _expandFlag = !_expandFlag;

        UpdateUIStatus();
        if (OnCheerupSlotUIUpdate != null)
        {
            OnCheerupSlotUIUpdate();
        }
    }

    //替换盟邦
    public void OnReplaceButtonClick()
    {
		// Replacing opens the pick UI with this slot's index, while adding further down passes -1
		// instead.
		if (!PeakednessBattlePayload.Instance.IsCheerupPickAllowed(_type))
		{
			return;
		}
		PeakednessBattlePayload.Instance.ShowCheerupPickUI (
			PeakednessBattlePayload.Instance.GetRoundTypeByPhase (_curPhase), _index, _type);
    }

    //添加助威
    public void OnAddButtonClick()
    {
		if (!PeakednessBattlePayload.Instance.IsCheerupPickAllowed(_type))
		{
			return;
		}
		PeakednessBattlePayload.Instance.ShowCheerupPickUI(PeakednessBattlePayload.Instance.GetRoundTypeByPhase(_curPhase),
												-1, _type);
	}

    //助威
    public void OnCheerupButtonClick()
    {
        // If the alliance was already cheered, any positive item count opens the confirm popup.
        // Otherwise type 0 also needs at least GetCheerupLimitAmount(0) items; with a limit of 10
        // and 4 items it falls through to the final toast showing "10", and any other type with 0
        // items gets that toast showing "1".
        if (!PeakednessBattlePayload.Instance.IsCheerupAllowed(_type))
        {
            return;
        }

        long itemCount = PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount;

        RoundType type = PeakednessBattlePayload.Instance.GetRoundTypeByPhase(_curPhase);
        if (_cheerupAllianceData.cheerupCount > 0)
        {
            if (itemCount > 0)
            {
				// The popup receives this slot's type, index and alliance data so it can act on
				// the same slot.
				PeakednessBattleCheerupConfirmPopup.Parameter confirmParam = new PeakednessBattleCheerupConfirmPopup.Parameter();
				confirmParam.type = _type;
				confirmParam.index = _index;
				confirmParam.cheerupAllianceData = _cheerupAllianceData;

                UIManager.inst.OpenPopup("PeakednessBattle/PeakednessBattleCheerupConfirmPopup", confirmParam);
            }
            else
            {
                UIManager.inst.toast.Show(Utils.XLAT("id_uppercase_insufficient_items"));
            }
        }
        else if (itemCount > 0 && !(_type == 0 && itemCount < PeakednessBattlePayload.Instance.GetCheerupLimitAmount(0)))
        {
			PeakednessBattleCheerupConfirmPopup.Parameter confirmParam = new PeakednessBattleCheerupConfirmPopup.Parameter();
			confirmParam.type = _type;
			confirmParam.index = _index;
			confirmParam.cheerupAllianceData = _cheerupAllianceData;

            UIManager.inst.OpenPopup("PeakednessBattle/PeakednessBattleCheerupConfirmPopup", confirmParam);
        }
		else
		{
			// Placeholder "0" in the localized toast is the cost item's name and "1" is the
			// required amount.
			Dictionary<string, string> paraMap = new Dictionary<string, string>();
			paraMap.Add("0", PeakednessBattlePayload.Instance.CheerupShopCostItemName);
			paraMap.Add("1", (_type == 0 ? PeakednessBattlePayload.Instance.GetCheerupLimitAmount(0).ToString() : "1"));
			UIManager.inst.toast.Show(ScriptLocalization.GetWithPara("toast_level_low_no_support", paraMap, true));
		}
    }

    #endregion
}
