/*
 * Lord title tab. It shows the title's icon and benefit list from config, plus a claim button
 * whose state follows the user data. Show hides the label template, subscribes to payload changes
 * and builds the UI. Data changes and a finished claim set _dirty, so Update rebuilds once on the
 * next frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class PrestigeReturnView : MonoBehaviour, IContentView
{
    [SerializeField]
    protected UIButton _buttonClaimGrey;
    [SerializeField]
    protected UIButton _buttonClaim;
    [SerializeField]
    protected UILabel _labelClaimCaption;

    [SerializeField]
    protected UITexture _textureTitle;
    [SerializeField]
    protected UIGrid _gridContainer;
    [SerializeField]
    protected UILabel _labelBenefitItem;

    protected GameObjectPool _benefitItemPool;

    protected bool _dirty;

    /// <summary>
    /// Benefit labels currently spawned; they are released to the pool before each rebuild.
    /// </summary>
    protected List<UILabel> _allBenefitItem = new List<UILabel>();

    public void Show()
    {
        _labelBenefitItem.gameObject.SetActive(false);
        GloryCallbackActivityPayload.Instance.OnActivityDataChanged += OnActivityDataChanged;

        UpdateUI();
    }

    public void Hide()
    {
        GloryCallbackActivityPayload.Instance.OnActivityDataChanged -= OnActivityDataChanged;
    }

    public void Clear()
    {
    }

    public void Dispose()
    {
    }
    protected void OnActivityDataChanged()
    {
        _dirty = true;
    }
    protected void Update()
    {
        if(_dirty)
        {
            _dirty = false;
            UpdateUI();
        }
    }

    protected void UpdateUI()
    {
        UpdateTitleInformation();
        GloryCallbackActivityPayload.GloryCallbackUserData user = GloryCallbackActivityPayload.Instance.CallbackUser;
        if(user == null)
        {
            Logger.Error("call back user data should not be null.");
            return;
        }

        // An already claimed title disables the live button and switches the caption to collected;
        // whether that button is visible is decided separately by CanClaimLordTitle.
        bool havedClaimed = user.HaveClaimedLordTitle();
        _buttonClaim.isEnabled = !havedClaimed;

        bool canClaim = user.CanClaimLordTitle();
        _buttonClaim.gameObject.SetActive(canClaim);
        // Exactly one of the two buttons shows: the live one when claiming is allowed, the grey
        // one otherwise.
        _buttonClaimGrey.gameObject.SetActive(!canClaim);

        _labelClaimCaption.text = havedClaimed ? I2.Loc.ScriptLocalization.Get("id_uppercase_collected") : I2.Loc.ScriptLocalization.Get("id_uppercase_claim");
    }

    protected void UpdateTitleInformation()
    {
        if(_benefitItemPool == null)
        {
            _benefitItemPool = new GameObjectPool();
            _benefitItemPool.Initialize(_labelBenefitItem.gameObject, _gridContainer.gameObject);
        }

        foreach(var item in _allBenefitItem)
        {
            // Skips labels whose object was destroyed, which Unity's overloaded bool test reports
            // as false.
            if(item)
            {
                _benefitItemPool.Release(item.gameObject);
            }
        }
        _allBenefitItem.Clear();

        // The title shown is fixed to this config id; with no matching entry the benefit list
        // stays empty.
        string id = "lord_title_returning_king";
        LordTitleMainInfo titleInfo = ConfigManager.inst.DB_LordTitleMain.Get(id);
        if(titleInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(_textureTitle, titleInfo.AvatorIconPath);

            foreach(var pair in titleInfo.benefits.GetBenefitsPairs())
            {
                GameObject go = _benefitItemPool.AddChild(_gridContainer.gameObject);
                go.SetActive(true);
                UILabel label = go.GetComponent<UILabel>();
                // The property name and its display value are joined with no separator.
                label.text = string.Format("{0}{1}", pair.propertyDefinition.Name, pair.propertyDefinition.ConvertToDisplayString(pair.value));
                _allBenefitItem.Add(label);
            }
        }
        _gridContainer.Reposition();
    }

    public void OnButtonClaimClicked()
    {
        Logger.Log("OnButtonClaimClicked");
        // Checks the payload's flag before sending, and shows an error toast instead when claiming
        // is not allowed.
        if(!GloryCallbackActivityPayload.Instance.CanClaimReturnRewards)
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("exception_4200030"));
            return;
        }

        GloryCallbackActivityPayload.Instance.ClaimCallballUserLordTitle(() => 
        {
            _dirty = true;
        });
    }
}
