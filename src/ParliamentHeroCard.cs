/*
 * Renders a hero card with name, quality colour, portrait, level, an optional fragment count and a
 * row of star sprites. Each public setter first calls Reset, which clears the labels and destroys
 * the previous stars, and then fills the card from the given record. Stars are copied from a
 * hidden template. Their number comes from the quality's maxStar, and the quality's initialStar or
 * the card's Star count decides how many are highlighted. A null argument logs an error and leaves
 * the card blank.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParliamentHeroCard : MonoBehaviour
{
    private const string StarSpriteHighlight = "icon_mail_star_01";
    private const string StarSpriteGrey = "hero_card_star";

    [SerializeField] private UISprite _StarTemplate;
    [SerializeField] private UITable _StarContainer;
    [SerializeField] private GameObject _RootFragmentInfo;
    [SerializeField] private UILabel _LabelFragmentCount;
    [SerializeField] private UILabel _LabelLevel;
    [SerializeField] private UILabel _LabelName;
    [SerializeField] private UISprite _SpriteQuality;
    [SerializeField] private UITexture _TextureHero;
    [SerializeField] private GameObject _RootStar;
    [SerializeField] private GameObject _RootLevel;

    private readonly List<UISprite> _AllStar = new List<UISprite>();

    protected UISprite CreateStar()
    {
        // The copy is activated even though Reset hides the template. It is tracked in _AllStar so
        // that DestroyAllStar can remove it.
        var starGameObject = GameObject.Instantiate(_StarTemplate.gameObject);
        starGameObject.transform.SetParent(_StarContainer.transform);
        starGameObject.transform.localScale = Vector3.one;
        starGameObject.transform.localPosition = Vector3.zero;
        starGameObject.SetActive(true);
        var spriteStar = starGameObject.GetComponent<UISprite>();
        spriteStar.color = Color.white;
        _AllStar.Add(spriteStar);
        return spriteStar;
    }

    protected void DestroyAllStar()
    {
        foreach (var starSprite in _AllStar)
        {
            if (!starSprite) continue;
            // Destroy is deferred to the end of the frame, so unparenting first takes the star out
            // of _StarContainer at once.
            starSprite.transform.parent = null;
            GameObject.Destroy(starSprite.gameObject);
        }
        _AllStar.Clear();
    }

    protected void Reset()
    {
        _StarTemplate.gameObject.SetActive(false);
        _RootFragmentInfo.SetActive(false);

        _LabelLevel.text = "1";
        _LabelName.text = string.Empty;

        DestroyAllStar();
    }

    protected void FillData(DB.LegendCardData legendCardData)
    {
        // Runs after Reset, so stars exist only if the hero info below is found.
        _LabelLevel.text = legendCardData.Level.ToString();

        var parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendCardData.LegendId);
        if (parliamentHeroInfo != null)
        {
            FillData(parliamentHeroInfo);
        }

        // Runs after the inner FillData has created the stars. With maxStar 5, initialStar 1 and
        // Star 3, stars 0 to 2 end highlighted and 3 and 4 stay grey. The bound on _AllStar.Count
        // ignores a Star value above maxStar.
        for (var i = 0; i < legendCardData.Star && i < _AllStar.Count; ++i)
        {
            _AllStar[i].spriteName = StarSpriteHighlight;
        }
    }

    protected void FillData(ParliamentHeroInfo parliamentHeroInfo)
    {
        _LabelName.text = parliamentHeroInfo.Name;
        _LabelName.color = parliamentHeroInfo.QualityColor;

        BuilderFactory.Instance.HandyBuild(_TextureHero, parliamentHeroInfo.BigIcon, null);

        _SpriteQuality.color = parliamentHeroInfo.QualityColor;

        var parliamentHeroQualityInfo = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
        if (parliamentHeroQualityInfo != null)
        {
            // For example, maxStar 5 and initialStar 2 give two highlighted and three grey stars.
            // If no quality info is found, no stars are made.
            for (var i = 0; i < parliamentHeroQualityInfo.maxStar; ++i)
            {
                var starSprite = this.CreateStar();
                starSprite.spriteName = i < parliamentHeroQualityInfo.initialStar ?
                    StarSpriteHighlight :
                    StarSpriteGrey;
            }
            _StarContainer.Reposition();
        }
    }

    protected void FillFragmentData(ParliamentHeroInfo parliamentHeroInfo, long count)
    {
        _RootFragmentInfo.SetActive(true);
        // A count of 7 shows "X7".
        _LabelFragmentCount.text = string.Format("X{0}", count);

        FillData(parliamentHeroInfo);
    }

    public void SetData(DB.LegendCardData legendCardData)
    {
        Reset();

        if (legendCardData == null)
        {
            D.error("ParliamentHeroCard::SetData(LegendCardData:null)");
            return;
        }

        FillData(legendCardData);
    }

    public void SetData(ParliamentHeroInfo parliamentHeroInfo)
    {
        Reset();

        if (parliamentHeroInfo == null)
        {
            D.error("ParliamentHeroCard::SetData(ParliamentHeroInfo:null)");
            return;
        }
        FillData(parliamentHeroInfo);
    }

    public void SetFragmentData(ParliamentHeroInfo parliamentHeroInfo, long fragmentCount)
    {
        Reset();

        if (parliamentHeroInfo == null)
        {
            D.error("ParliamentHeroCard::SetFragmentData(ParliamentHeroInfo:null)");
            return;
        }
        FillFragmentData(parliamentHeroInfo, fragmentCount);

    }

    /// <summary>
    /// Neither toggle is touched by Reset, so visibility persists across SetData calls.
    /// </summary>
    public void SetStarVisible(bool visible)
    {
        _RootStar.SetActive(visible);
    }

    public void SetLevelVisible(bool visible)
    {
        _RootLevel.SetActive(visible);
    }
}
