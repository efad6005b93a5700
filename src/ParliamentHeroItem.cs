/*
 * Hero card cell showing an icon, quality colour, star row, level, new and assigned markers, and a
 * fragment count. Each public SetData variant and SetFragmentData starts with Reset, which hides
 * the optional parts and destroys previous stars. It then fills the cell from either an owned
 * LegendCardData or a ParliamentHeroInfo template. Stars are cloned from a hidden template into
 * _StarContainer, one per the quality's maxStar, and highlighted up to initialStar or the card's
 * Star count. Overloads with extra flags call a simpler overload first and then strip the stars or
 * adjust the new and assigned markers.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;

public class ParliamentHeroItem : MonoBehaviour
{
    private const string StarSpriteHighlight = "icon_mail_star_01";
    private const string StarSpriteGrey = "hero_card_star";

    #region serialized property & class members

    [SerializeField] private UISprite _StarTemplate;
    [SerializeField] private UITable _StarContainer;
    [SerializeField] private GameObject _RootFragmentInfo;
    [SerializeField] private UILabel _LabelFragmentCount;
    [SerializeField] private UILabel _LabelLevel;
    [SerializeField] private UISprite _SpriteQuality;
    [SerializeField] private UITexture _TextureHero;
    [SerializeField] private GameObject _RootNew;
    [SerializeField] private GameObject _RootAssigned;
    [SerializeField] private UIDragScrollView _DragScrollView;

    [SerializeField] private GameObject[] _AllQualityGreyTag;
    #endregion

    #region private & protected methods

    /// <summary>
    /// Star clones currently in the row, in creation order. Index i is the i-th star that FillData
    /// highlights.
    /// </summary>
    List<UISprite> _AllStar = new List<UISprite>();
    protected UISprite CreateStar()
    {
        GameObject go = UnityEngine.Object.Instantiate<GameObject>(_StarTemplate.gameObject);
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
                // Detaching before the deferred Destroy keeps a same-frame Reposition from
                // counting the old stars.
                sprite.transform.parent = null;
                UnityEngine.Object.Destroy(sprite.gameObject);
            }
        }
        _AllStar.Clear();
    }

    /// <summary>
    /// Returns the cell to a blank state before each fill: grey tags, star template, fragment info
    /// and assigned marker hidden, level text cleared and star clones destroyed.
    /// </summary>
    protected void Reset()
    {
        if (_AllQualityGreyTag != null)
        {
            foreach (var grey in _AllQualityGreyTag)
            {
                grey.SetActive(false);
            }
        }


        _StarTemplate.gameObject.SetActive(false);
        _RootFragmentInfo.SetActive(false);
        _RootAssigned.SetActive(false);
        _LabelLevel.text = string.Empty;

        DestroyAllStar();
    }
	
	protected void SetStarFrameStatus(bool show)
	{
		// The star frame is found by child path. If that child does not exist, the call does
		// nothing.
		Transform t = this.transform.Find("Star/StarBase");
		if(t)
		{
			NGUITools.SetActive(t.gameObject, show);
		}
	}


    /// <summary>
    /// Sets the level label, then fills from the hero template (which creates the stars), then
    /// highlights the first Star stars, capped at the number created. For example, maxStar 5,
    /// initialStar 1 and Star 3 leave stars 0 to 2 highlighted and 3 to 4 grey.
    /// </summary>
    protected void FillData(LegendCardData legendCardData)
    {
        if (legendCardData == null)
        {
            D.error("LegendCardData legendCardData is null");
            return;
        }
        _LabelLevel.text = I2.Loc.ScriptLocalization.Get("id_lv") + legendCardData.Level.ToString();
        ParliamentHeroInfo parlimentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendCardData.LegendId);
        if (parlimentHeroInfo == null)
        {
            D.error("cant get ParliamentHeroInfo, legendId={0}", legendCardData.LegendId);
            return;
        }
        FillData(parlimentHeroInfo);

        for (int i = 0; i < legendCardData.Star && i < _AllStar.Count; i++)
        {
            _AllStar[i].spriteName = StarSpriteHighlight;
        }
    }

    /// <summary>
    /// Creates maxStar stars for the hero's quality. Star i is highlighted when i is below
    /// initialStar, or for every star when showFullStar is true. If the quality entry is missing,
    /// no stars are made.
    /// </summary>
    protected void FillData(ParliamentHeroInfo parliamentHeroInfo, bool showFullStar = false)
    {
        BuilderFactory.Instance.HandyBuild(_TextureHero, parliamentHeroInfo.SmallIcon, null);

        _SpriteQuality.color = parliamentHeroInfo.QualityColor;

        ParliamentHeroQualityInfo entry = ConfigManager.inst.DB_ParliamentHeroQuality.Get(parliamentHeroInfo.quality.ToString());
        if (entry != null)
        {
            for (int i = 0; i < entry.maxStar; i++)
            {
                UISprite uiSprite = CreateStar();
                uiSprite.spriteName = (i < entry.initialStar || showFullStar) ? StarSpriteHighlight : StarSpriteGrey;
            }
            _StarContainer.Reposition();
        }
		
        _RootNew.SetActive(parliamentHeroInfo.IsNew);
    }

    /// <summary>
    /// Fragment view: the star frame is hidden, the assigned marker is off, and the count label
    /// shows ChipCount.
    /// </summary>
    protected void FillFragmentData(ParliamentHeroInfo parliamentHeroInfo)
    {
        BuilderFactory.Instance.HandyBuild(_TextureHero, parliamentHeroInfo.SmallIcon, null);
		
		SetStarFrameStatus(false);

        _SpriteQuality.color = parliamentHeroInfo.QualityColor;
        _RootAssigned.SetActive(false);
        _RootNew.SetActive(parliamentHeroInfo.IsNew);
        _RootFragmentInfo.SetActive(true);
        _LabelFragmentCount.text = parliamentHeroInfo.ChipCount.ToString();
    }

	
    #endregion

    #region interface methods

    /// <summary>
    /// Invoked by OnClicked when at least one handler is attached. HeroBookPopup adds its handler
    /// with +=.
    /// </summary>
    public System.Action OnClickdCallback;
    public void OnClicked()
    {
        if (OnClickdCallback != null)
        {
            OnClickdCallback();
        }
    }

    public void SetData(LegendCardData legendCardData)
    {
        Reset();

        if (legendCardData == null)
        {
            D.error("ParliamentHeroCard::SetData(LegendCardData:null)");
            return;
        }

        FillData(legendCardData);
    }
	
    /// <summary>
    /// Stars created by the fill are destroyed again when showHeroStar is false. The new marker
    /// then needs both IsNew and showHotNew, which overrides the value FillData set.
    /// </summary>
    public void SetData(LegendCardData legendCardData, bool showHeroStar, bool showHotNew)
    {
        SetData(legendCardData);
		
		if(!showHeroStar)
		{
			DestroyAllStar();
		}
		SetStarFrameStatus(showHeroStar);
		
		if(legendCardData != null)
		{
			ParliamentHeroInfo parliamentHeroInfo = ConfigManager.inst.DB_ParliamentHero.Get(legendCardData.LegendId);
			if (parliamentHeroInfo != null)
	        {
	            _RootNew.SetActive(parliamentHeroInfo.IsNew && showHotNew);
	        }
		}
    }
	
    /// <summary>
    /// Shows neither stars nor the new marker. The assigned marker is shown only for a non-null
    /// card that is PositionAssigned when showAssignedStatus is true.
    /// </summary>
    public void SetData(LegendCardData legendCardData, bool showAssignedStatus)
    {
        SetData(legendCardData, false, false);
        _RootAssigned.SetActive(legendCardData != null && legendCardData.PositionAssigned && showAssignedStatus);
    }

    public void SetData(ParliamentHeroInfo parliamentHeroInfo, bool showFullStar = false)
    {
        Reset();

        if (parliamentHeroInfo == null)
        {
            D.error("ParliamentHeroCard::SetData(ParliamentHeroInfo:null)");
            return;
        }

        FillData(parliamentHeroInfo, showFullStar);
    }

    public void SetData(ParliamentHeroInfo parliamentHeroInfo, bool showHeroStar, bool showHotNew)
    {
		// Fills with showFullStar left false, so only initialStar stars are highlighted before any
		// star stripping.
		SetData(parliamentHeroInfo);
		
		if(!showHeroStar)
		{
			DestroyAllStar();
		}
		SetStarFrameStatus(showHeroStar);
		
		if (parliamentHeroInfo != null)
        {
            _RootNew.SetActive(parliamentHeroInfo.IsNew && showHotNew);
        }
    }
    /// <summary>
    /// Only the first grey tag is used. It is tinted with the quality colour at alpha 0.66666666
    /// (two thirds) and shown when grey is true. With no tags, the call has no effect.
    /// </summary>
    public void SetGrey(int quality,bool grey)
    {
        if (_AllQualityGreyTag != null && _AllQualityGreyTag.Length > 0)
        {
            Color _greyColor = EquipmentManager.Instance.GetColorWithQuality(quality);
            _greyColor = new Color(_greyColor.r, _greyColor.g, _greyColor.b, 0.66666666f);
            _AllQualityGreyTag[0].SetActive(grey);
            UISprite _colorSprite = _AllQualityGreyTag[0].GetComponent<UISprite>();
            if (_colorSprite != null)
                _colorSprite.color = _greyColor;            
        }
    }


    /// <summary>
    /// A null template leaves the cell in its Reset state without logging.
    /// </summary>
    public void SetFragmentData(ParliamentHeroInfo parliamentHeroInfo, bool showHotNew = true)
    {
        Reset();

        if (parliamentHeroInfo == null)
        {
            return;
        }
        FillFragmentData(parliamentHeroInfo);
        _RootNew.SetActive(parliamentHeroInfo.IsNew && showHotNew);
    }

    public void SetDragScrollView(UIScrollView scrollView)
    {
        if (_DragScrollView)
        {
            _DragScrollView.scrollView = scrollView;
        }
    }
    public void ShowlabelLevel(bool need = false)
    {
        // The parameter defaults to false, so a call with no argument hides the level root.
        _Lv.SetActive(need);
    }
    [SerializeField]
    private GameObject _Lv;
    #endregion
}
