/*
 * Lists every parliament hero template in a grid, ordered by quality. OnShow loads the item
 * prefab, then sends "legend:getHeroList"; only when the request reports success does UpdateUI
 * rebuild the grid. Templates the player holds no legend card for are greyed, and clicking any
 * item opens HeroBookDetailPopup for that template.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroBookPopup : UI.Popup
{
    #region members

    [SerializeField] private UIGrid _GridContainer;
    [SerializeField] private UIScrollView _ScrollView;

    /// <summary>
    /// Set in OnShow before the request is sent, so it is loaded by the time the callback calls
    /// CreateHeroBookItem.
    /// </summary>
    private GameObject _HeroBookItemTemplate;
    List<ParliamentHeroItem> _AllParliamentHeroItem = new List<ParliamentHeroItem>();
    #endregion

    #region UI.Popup implementation
    public override void OnShow(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        _HeroBookItemTemplate = AssetManager.Instance.HandyLoad("Prefab/UI/Common/ParliamentHeroItem", null) as GameObject;
        // The grid is built only in the callback. When the request reports failure, nothing is
        // rebuilt.
        RequestManager.inst.SendRequest("legend:getHeroList", null, delegate (bool result, object data)
        {
            if (result == true)
            {
                UpdateUI();
            }
        });
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
    }
    #endregion

    #region interface methods

    public void OnButtonCloseClicked()
    {
        UI.UIManager.inst.ClosePopup(this.ID);
    }
    #endregion

    protected void UpdateUI()
    {
        // Old items are removed first, so a second successful response does not duplicate the
        // grid.
        DestroyAllHeroBookItem();
        List<ParliamentHeroInfo> allParliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.GetParliamentHeroInfoListOrderByQuality();
        foreach (ParliamentHeroInfo info in allParliamentHeroInfo)
        {
            // Copied into a local inside the loop, so each click delegate captures its own
            // template id.
            long tempHeroTemplateId = info.internalId;
            ParliamentHeroItem item = CreateHeroBookItem();
            item.SetData(info,true);
            var legenddata = DB.DBManager.inst.DB_LegendCard.Get(PlayerData.inst.uid, info.internalId);
            
            if (info != null)
            {
                // The item is greyed when DB_LegendCard has no entry for this player and template.
                item.SetGrey(info.quality, (legenddata == null));
            }
            
            item.OnClickdCallback += delegate () 
            {
                HeroBookDetailPopup.Parameter param = new HeroBookDetailPopup.Parameter();
                param.UserId = PlayerData.inst.uid;
                param.HeroTemplateId = tempHeroTemplateId;
                UI.UIManager.inst.OpenPopup("ParliamentHero/HeroBookDetailPopup", param);
            };
        }
        _GridContainer.Reposition();
        _ScrollView.ResetPosition();
    }

    protected ParliamentHeroItem CreateHeroBookItem()
    {
        // The clone is parented under the grid and given a zeroed local position and unit scale.
        // It is tracked in _AllParliamentHeroItem for DestroyAllHeroBookItem.
        GameObject go = UnityEngine.Object.Instantiate(_HeroBookItemTemplate);
        go.transform.SetParent(_GridContainer.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        ParliamentHeroItem uiHeroItem = go.GetComponent<ParliamentHeroItem>();
        uiHeroItem.SetDragScrollView(_ScrollView);
        _AllParliamentHeroItem.Add(uiHeroItem);
        return uiHeroItem;
    }

    protected void DestroyAllHeroBookItem()
    {
        foreach (var v in _AllParliamentHeroItem)
        {
            // The check on the item skips cards that were already destroyed together with a
            // parent.
            if (v)
            {
                // Detaching before the deferred Destroy removes the card from the grid at once, so
                // the Reposition in the same UpdateUI ignores it.
                v.gameObject.transform.SetParent(null);
                UnityEngine.Object.Destroy(v.gameObject);
            }
        }
        _AllParliamentHeroItem.Clear();
    }
}
