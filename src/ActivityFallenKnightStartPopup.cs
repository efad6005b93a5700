/*
 * Confirms the start of a Fallen Knight attack at the difficulty passed in its Parameter. It sends
 * the uid and difficulty to "alliance:startKnightAttack". On success it posts a start chat message
 * stamped with server time, stores the returned knight data and closes. On failure the popup stays
 * open.
 */
using Purchase;
using System.Collections;
using UI;
using UnityEngine;

public class ActivityFallenKnightStartPopup : Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public int difficluty;
    }

    private int difficultyLevel = -1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The caller must pass a Parameter. Its difficulty is kept until OnHide resets it to -1.
        Parameter parameter = orgParam as Parameter;

        difficultyLevel = parameter.difficluty;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        difficultyLevel = -1;
    }

    public void StartFallenKnightActivity()
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("difficult", difficultyLevel);

        MessageHub.inst.GetPortByAction("alliance:startKnightAttack").SendRequest(postData, OnStartKnightAttackCallback, true);
    }
    private void OnStartKnightAttackCallback(bool ret, object data)
    {
        if (ret)
        {
            ChatMessageManager.SendKnightStart(NetServerTime.inst.ServerTimestamp);
            ActivityManager.Intance.UpdateKnightData(data);
            UIManager.inst.ClosePopup(ID);
        }
    }



    public void OnCloseButtonPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

}
