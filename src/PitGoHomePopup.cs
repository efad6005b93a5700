using UI;
using UnityEngine;

/// <summary>
/// Leaving the abyss (pit exploration) for the home kingdom: free returns left, else the gold it
/// costs. Confirming sends Abyss:leave; the game then restarts to load the home kingdom, as
/// entering does.
/// </summary>
public class PitGoHomePopup : Popup
{
    public UILabel freeCountLabel;
    public UILabel costLabel;
    public GameObject costRoot;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        PitExplorePayload pit = PitExplorePayload.Instance;
        freeCountLabel.text = string.Format("{0}/{1}", pit.FreeBackCount, pit.MaxFreeBackCount);
        int cost = pit.GetLeavePitCost();
        costRoot.SetActive(cost > 0);
        costLabel.text = Utils.FormatThousands(cost.ToString());
        costLabel.color = PlayerData.inst.hostPlayer.Currency < cost ? Color.red : Color.white;
    }

    public void OnConfirmBtnClicked()
    {
        if (PlayerData.inst.hostPlayer.Currency < PitExplorePayload.Instance.GetLeavePitCost())
        {
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        UIManager.inst.ClosePopup(ID);
        MessageHub.inst.GetPortByAction("Abyss:leave").SendRequest(null, (bool ret, object data) =>
        {
            if (ret)
            {
                GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
            }
        }, true);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
