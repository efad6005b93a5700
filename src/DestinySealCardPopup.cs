/*
 * Shows the card images given in its parameter as clones of a template texture laid out in a grid.
 * OnShow builds up to MaxNum clones, and OnHide releases their textures and destroys them. Because
 * of this each showing starts from an empty grid.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Shows the cards the destiny seal machine can turn up at the current step (the first MaxNum card
/// images).
/// </summary>
public class DestinySealCardPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public string[] ImageList;
        public int MaxNum;
    }

    public UILabel title;
    public UIGrid grid;
    public UITexture cardTemplate;

    /// <summary>
    /// Holds the clones made by OnShow; OnHide empties it.
    /// </summary>
    private List<UITexture> _cards = new List<UITexture>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // The title is set even when the parameter is unusable and no cards are built.
        if (title != null)
            title.text = Utils.XLAT("tavern_destiny_card_pool_title");
        if (param == null || param.ImageList == null || cardTemplate == null || grid == null)
            return;
        // Capped by both values; for example MaxNum 5 with 8 images builds 5 cards. A MaxNum of 0
        // or less builds none.
        int count = Mathf.Min(param.MaxNum, param.ImageList.Length);
        for (int i = 0; i < count; i++)
        {
            // Each card is a copy of the template parented to the grid and made active, since the
            // template itself is hidden.
            GameObject go = NGUITools.AddChild(grid.gameObject, cardTemplate.gameObject);
            go.SetActive(true);
            UITexture texture = go.GetComponent<UITexture>();
            BuilderFactory.Instance.HandyBuild(texture, param.ImageList[i], null, true, false);
            _cards.Add(texture);
        }
        // Runs only after cloning, so the clones start active while the template stays out of
        // sight.
        cardTemplate.gameObject.SetActive(false);
        grid.Reposition();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Releases each built texture before destroying its clone. Without this, cards would pile
        // up on the next OnShow.
        for (int i = 0; i < _cards.Count; i++)
        {
            BuilderFactory.Instance.Release(_cards[i]);
            Destroy(_cards[i].gameObject);
        }
        _cards.Clear();
    }

    public void OnCloseButtonPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
