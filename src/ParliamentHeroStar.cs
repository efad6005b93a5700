/*
 * Star row for a hero. It rebuilds maxStar star sprites from the hero's quality config and
 * highlights initialStar of them. It then raises the highlight to the owned card's Star count, or
 * to all stars when no card is given and the flag asks for it. Stars are clones of a hidden
 * template tracked in _AllStar and destroyed at the start of each SetData.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public class ParliamentHeroStar : MonoBehaviour
{
    private const string StarSpriteHighlight = "icon_mail_star_01";
    private const string StarSpriteGrey = "hero_card_star";

    [SerializeField] private UISprite _StarTemplate;
    [SerializeField] private UITable _StarContainer;

    List<UISprite> _AllStar = new List<UISprite>();

    protected UISprite CreateStar()
    {
        GameObject go = UnityEngine.Object.Instantiate(_StarTemplate.gameObject);
        go.transform.SetParent(_StarContainer.transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.SetActive(true);

        UISprite uiSprite = go.GetComponent<UISprite>();
        uiSprite.color = Color.white;
        _AllStar.Add(uiSprite);

        return uiSprite;
    }

    protected void DestroyAllStar()
    {
        foreach (UISprite sprite in _AllStar)
        {
            if (sprite)
            {
                // Detaching before the deferred Destroy keeps the following Reposition from
                // counting the old stars.
                sprite.transform.parent = null;
                UnityEngine.Object.Destroy(sprite.gameObject);
            }
        }
        _AllStar.Clear();
    }

    public void SetData(
        ParliamentHeroInfo parliamentHeroInfo,
        LegendCardData legendCardData,
        bool fullStarIfNoLegendCardData=false)
    {
        _StarTemplate.gameObject.SetActive(false);
        DestroyAllStar();

        // Without a quality entry no stars are created, and the highlight loops below then have
        // nothing to change.
        ParliamentHeroQualityInfo entry = ConfigManager.inst.DB_ParliamentHeroQuality.Get((parliamentHeroInfo.quality).ToString());
        if (entry != null)
        {
            for (int i = 0; i < entry.maxStar; i++)
            {
                UISprite uiSprite = CreateStar();
                uiSprite.spriteName = (i < entry.initialStar) ? StarSpriteHighlight : StarSpriteGrey;
            }
            _StarContainer.Reposition();
        }

        if (legendCardData != null)
        {
            // The highlight count is capped by the stars created. With maxStar 5 and initialStar
            // 2, Star 4 highlights four stars and Star 7 highlights all five.
            for (int i = 0; i < legendCardData.Star && i < _AllStar.Count; i++)
            {
                _AllStar[i].spriteName = StarSpriteHighlight;
            }
        }
        else if (fullStarIfNoLegendCardData)
        {
            // Reached only with no card data and the flag set, as in HeroBookDetailPopup.UpdateUI.
            foreach (var sprite in _AllStar)
            {
                sprite.spriteName = StarSpriteHighlight;
            }
        }
    }
}
