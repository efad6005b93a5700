/*
 * Tower settings popup with leave and reset actions. On show, it registers for the reset response
 * and picks which reset button to display. A successful reset response only sets a flag, which
 * Update consumes on a later frame to request exit. Reset asks for confirmation first, and only
 * the confirm callback sends the request.
 */
using UI;
using I2.Loc;
using System;

public class MerlinTowerSettingPopup : Popup 
{
    [UnityEngine.SerializeField] private UIButton _buttonReset;
    [UnityEngine.SerializeField] private UIButton _buttonResetDiabled;

    /// <summary>
    /// Set by the response observer and cleared by Update, so each successful response leads to one
    /// exit request, made from Update rather than inside the observer.
    /// </summary>
    protected bool _resetResponse;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _resetResponse = false;

        // OnHide removes the same observer, so each show holds one registration.
        RequestManager.inst.AddObserver("magicTower:reset", OnResetResponse);

        var userData = MerlinTowerPayload.Instance.UserData;

        // Without user data, neither button's active state is changed, so the buttons keep their
        // previous state.
        if (userData == null)
            return;
            
        // Reset is blocked only when a mine job exists (mineJobId non-zero) and novice protection
        // is used up (0 or less); while protection remains, reset is allowed even with a mine job.
        var isDisable = userData.mineJobId != 0 && userData.CurrentTowerMainInfo.NoviceProtection <= 0; //新手保护时，可以重置爬塔
        _buttonResetDiabled.gameObject.SetActive(isDisable);
        _buttonReset.gameObject.SetActive(!isDisable);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RequestManager.inst.RemoveObserver("magicTower:reset", OnResetResponse);
    }

    protected void OnResetResponse(string portType, bool result)
    {
        if (result)
            _resetResponse = true;
    }

    public void Update()
    {
        if (_resetResponse)
        {
            _resetResponse = false;
            MerlinTowerFacade.RequestExit();
        }
    }

    public void OnButtonLeaveClicked()
    {
        Logger.Log("OnButtonCloseClicked");
        // Requests the exit first, then closes this popup.
        MerlinTowerFacade.RequestExit();
        UIManager.inst.ClosePopup(ID);
    }

    static Action ctn;
    static Action cto;

    public void OnButtonResetClicked()
    {
        Logger.Log("OnButtonCloseClicked");

        var userData = MerlinTowerPayload.Instance.UserData;
        if (userData == null)
            return;

        //存在矿点任务，不能重置
        if (userData.mineJobId != 0 &&  userData.CurrentTowerMainInfo.NoviceProtection <= 0) //新手保护时，可以重置爬塔
        {
            // This is the same condition OnShow uses; here the player is told why through a toast
            // instead of seeing the confirmation.
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_tower_mine_cannot_reset", true));
            return;
        }

        // 弹出二次确认的弹窗
        MessageBoxWith2Buttons.Parameter messageParam = new MessageBoxWith2Buttons.Parameter();
        messageParam.title = ScriptLocalization.Get("tower_reset_confirm_title", true);
        messageParam.content = ScriptLocalization.Get("tower_reset_description", true);
        messageParam.yes = ScriptLocalization.Get("id_uppercase_confirm", true);
        messageParam.no = ScriptLocalization.Get("id_uppercase_cancel", true);
        // The response to this request arrives at OnResetResponse, which triggers the exit.
        messageParam.yesCallback = () =>
        {
            MerlinTowerPayload.Instance.SendResetRequest();
        };

        // Cancel only dismisses the message box.
        messageParam.noCallback = () =>
        {
        };

        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", messageParam);
    }

    public void OnButtonCloseClicked()
    {
        Logger.Log("OnButtonCloseClicked");
        UIManager.inst.ClosePopup(ID);
    }
}
