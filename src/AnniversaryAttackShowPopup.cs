/*
 * Hosts an attack demonstration. Opening the popup starts AttackShowManager with the passed
 * parameters and keeps the texture hidden until the manager raises onAttackShowBegin. Closing
 * unsubscribes that handler and terminates the manager.
 */
using UI;
using UnityEngine;


//战斗演示
public class AnniversaryAttackShowPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public AttackShowPara para = null;
    }

    public UITexture tex;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // orgParam must be a Parameter; otherwise the cast yields null and reading para on the
        // next lines throws.
        Parameter tmpParam = orgParam as Parameter;

        tex.gameObject.SetActive(false);

        AttackShowManager.Instance.Startup(tmpParam.para);
        AttackShowManager.Instance.onAttackShowBegin += ShowRenderTexture;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        AttackShowManager.Instance.onAttackShowBegin -= ShowRenderTexture;
        AttackShowManager.Instance.Terminate();
    }

    public void OnCloseButtonClicked()
    {
        UIManager.inst.CloseTopPopup(null);

        // The close button closes the top popup first, which runs OnClose, and then stops the
        // demonstration coroutine.
        AttackShowManager.Instance.StopAttackShowCoroutine();
    }

    void ShowRenderTexture()
    {
        tex.gameObject.SetActive(true);
    }
}
