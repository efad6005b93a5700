/*
 * Shows the cheer-up dialog with two tabs: index 0 shows the primary view and index 1 the final
 * view, each a PeakednessBattleCheerupView. OnOpen preselects tab 1 when the activity is in any
 * semifinal or final state. OnShow applies the selected tab and subscribes to the tab bar, a
 * per-second tick, item data changes and successful cheer-ups. OnHide removes the same handlers
 * and hides both views. Every refresh path ends in UpdateUI, which redraws the round name, item
 * count and image and the per-second texts.
 */
using DB;
using UI;
using UnityEngine;

public class PeakednessBattleCheerupDlg : UI.Dialog
{
    [SerializeField]
    private UILabel _labelPropCount;
    [SerializeField]
    private UITexture _textureProp;
    [SerializeField]
    private UILabel _labelTimeHint;
    [SerializeField]
    private UILabel _labelRoundName;
    [SerializeField]
    private UILabel _labelSubDescription;
    [SerializeField]
    private UIButtonBar _buttonBar;
    [SerializeField]
    private PeakednessBattleCheerupView _primaryBattleCheerupView;
    [SerializeField]
    private PeakednessBattleCheerupView _finalBattleCheerupView;

    private GameObject _timeHintRoot;

    /// <summary>
    /// Selected tab. The dialog passes it to the payload to choose round-specific texts, and it
    /// keeps its value between opens unless OnOpen or a tab click sets it again.
    /// </summary>
    private int _pickedIndex;

    private void Start()
    {
        // Points the child viewport at the 2D UI camera so its contents render through it.
        UIViewport uIViewport = base.GetComponentInChildren<UIViewport>();
        if (null != uIViewport)
        {
            uIViewport.sourceCamera = UIManager.inst.ui2DCamera;
        }
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Any semifinal or final stage opens on the second tab. Other states leave _pickedIndex as
        // it was.
        if(ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsMatch
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsPrepare
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsBattle
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.SemiFinalsReward
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsMatch
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsPrepare
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsBattle
            || ActivityManager.Intance.PeakednessBattle.CurrentState == PeakednessBattleActivityData.State.FinalsReward)
        {
            _pickedIndex = 1;
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _buttonBar.SelectedIndex = _pickedIndex;
        _buttonBar.OnSelectedHandler += this.OnTabButtonClick;
        Oscillator.Instance.secondEvent += this.OnSecond;
        DBManager.inst.DB_Item.onDataChanged += this.OnItemDataChanged;
        PeakednessBattlePayload.Instance.OnCheerupSupportSuccess += this.OnCheerupSupportSuccess;
        // Cached before UpdateUI runs, because UpdateUI calls OnSecond, which toggles this object.
        _timeHintRoot = _labelTimeHint.transform.parent.gameObject;
        UpdateUI();
        // Shows the view for the chosen tab. This also calls UpdateUI a second time.
        OnTabButtonClick(_pickedIndex);
        CheckGroupStageFinished();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        _buttonBar.OnSelectedHandler -= this.OnTabButtonClick;
        Oscillator.Instance.secondEvent -= this.OnSecond;
        DBManager.inst.DB_Item.onDataChanged -= this.OnItemDataChanged;
        PeakednessBattlePayload.Instance.OnCheerupSupportSuccess -= this.OnCheerupSupportSuccess;

        // Both views are hidden on close, so neither stays active behind the hidden dialog.
        _primaryBattleCheerupView.Hide();
        _finalBattleCheerupView.Hide();
    }

    public void OnGroupAllianceClick()
    {
        RoundType roundType = RoundType.None;
        // The payload decides whether the selected tab has a group result and fills roundType; the
        // result dialog opens only when it does.
        if(PeakednessBattlePayload.Instance.IsCheerupGroupResultAvailable(_pickedIndex, ref roundType))
        {
            PeakednessBattlePayload.Instance.ShowGroupBattleResult(roundType, PeakednessBattleGroupResultDlg.GroupType.GROUP_RESULT, 1L);
        }
    }

    private void CheckGroupStageFinished()
    {
        
    }

    private void OnCheerupSupportSuccess(int type)
    {
        // Re-selecting the current tab reloads its view after a successful cheer-up from the
        // confirm popup.
        OnTabButtonClick(_pickedIndex);
    }

    private void UpdateUI()
    {
        _labelRoundName.text = PeakednessBattlePayload.Instance.GetRoundParentName(_pickedIndex);
        _labelPropCount.text = Utils.FormatThousands(PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount.ToString());
        BuilderFactory.Instance.HandyBuild(_textureProp, PeakednessBattlePayload.Instance.CheerupShopCostItemImagePath, null, true, true, string.Empty);
        // Runs the per-second update once, so the texts are current without waiting for the next
        // tick.
        OnSecond(0);
    }

    /// <summary>
    /// Any item change redraws the dialog, so the held-count label follows purchases and spending.
    /// </summary>
    private void OnItemDataChanged(long itemId)
    {
        UpdateUI();
    }

    private void OnTabButtonClick(int index)
    {
        _pickedIndex = index;
        // Tab 0 shows the primary view with 0. Any other index shows the final view with 1.
        if(index == 0)
        {
            _primaryBattleCheerupView.Show(0);
            _finalBattleCheerupView.Hide();
        }
        else
        {
            _primaryBattleCheerupView.Hide();
            _finalBattleCheerupView.Show(1);
        }

        UpdateUI();
    }

    public void OnCheerupShopClick()
    {
        PeakednessBattlePayload.Instance.ShowCheerupShop();
    }

    private void OnSecond(int time)
    {
        _labelSubDescription.text = PeakednessBattlePayload.Instance.GetCheerupSubDescription(_pickedIndex);
        _labelTimeHint.text = ActivityManager.Intance.PeakednessBattle.StatusDescription;
        // The time hint's parent is hidden when the activity's status text is null or empty.
        NGUITools.SetActive(_timeHintRoot, !string.IsNullOrEmpty(ActivityManager.Intance.PeakednessBattle.StatusDescription));
    }
}
