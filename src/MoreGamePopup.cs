/*
 * Fills a scrollable grid with one cloned item for each entry the more-games config returns, and
 * disposes those clones when the popup closes. OnOpen calls UpdateUI, which asks GetItem for each
 * clone. GetItem records every clone in _totals so that OnClose can dispose each one and empty the
 * list before the next open.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

/*
 * 添加更多游戏界面
*/
public class MoreGamePopup : Popup
{
    public UILabel title;

    public GameItemRenderer itemPrefab;

    public UIGrid grid;

    public UIScrollView scroollView;

    /// <summary>
    /// Every clone created since the last close. OnClose walks this list to dispose them.
    /// </summary>
    private List<GameItemRenderer> _totals = new List<GameItemRenderer>();

    #region Private Function

    public void OnCloseButtonClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
    }


    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        for (int i = 0; i < _totals.Count; i++)
        {
            _totals[i].Dispose();
        }

        _totals.Clear();
    }

    void UpdateUI()
    {
        List<GameStaticInfo> datas = ConfigManager.inst.DB_MoreGame.GetCurrentData();
        if (datas != null && datas.Count > 0)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                var item = GetItem();
                item.SetData(datas[i]);
            }
        }
        // This runs even when no data came back, so an empty grid is still laid out and the scroll
        // view goes back to its start.
        grid.repositionNow = true;
        grid.Reposition();
        scroollView.ResetPosition();
    }

    GameItemRenderer GetItem()
    {
        GameObject go = Utils.DuplicateGOB(itemPrefab.gameObject, grid.transform);
        go.SetActive(true);
        var comp = go.GetComponent<GameItemRenderer>();
        _totals.Add(comp);
        return comp;
    }

    #endregion
}
