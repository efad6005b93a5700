/*
 * Builds a scrollable summary of the combined effects of the equipment items and artifacts passed
 * in Parameter. OnOpen maps each inventory item to its main config entry, hides the three row
 * templates, then calls UpdateUI. UpdateUI appends four sections: summed item and artifact
 * benefits, summed gem benefits, set bonuses with each tier colored by whether enough pieces are
 * present, and the set enhancement tier. Every Insert method clones a template under the table and
 * raises _contentDirty. Update then repositions the table and resets the scroll view once per
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class EquipmentEffectPopup : Popup
{
    /// <summary>
    /// BagType selects which equipment config tables are read. The lists start empty, so a caller
    /// only adds what applies.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public BagType BagType;
        public List<DB.InventoryItemData> AllInventoryItemData = new List<DB.InventoryItemData>();
        public List<DB.ArtifactData> AllArtifactData = new List<DB.ArtifactData>();
    }

    [SerializeField] private Color _equipmentSuitNameColor;
    [SerializeField] private Color _equipmentSuitBenefitOnColor;
    [SerializeField] private Color _equipmentSuitBenefitOffColor;
    [SerializeField] private Color _equipmentBenefitColor;

    [SerializeField] private EquipmentEffectTitleItem _titleItemTemplate;
    [SerializeField] private EquipmentEffectTitleItem _subTitleItemTemplate;
    [SerializeField] private EquipmentEffectDetailItem _detailItemTemplate;
    [SerializeField] private UITable _contentContainer;
    [SerializeField] private UIScrollView _contentScrollView;
    [SerializeField] private GameObject _rootEmptyTag;

    /// <summary>
    /// Any number of inserts in one frame lead to a single reposition in Update, instead of one per
    /// row.
    /// </summary>
    private bool _contentDirty = false;
    private Parameter _parameter;

    /// <summary>
    /// Holds only the items whose main config was found; missing ones are logged and skipped. This
    /// list can therefore be shorter than AllInventoryItemData, and the set bonus count uses it.
    /// </summary>
    private List<ConfigEquipmentMainInfo> _allEquipment = new List<ConfigEquipmentMainInfo>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // OnOpen needs orgParam to be a Parameter, because _parameter is read just below with no
        // null check.
        _parameter = orgParam as Parameter;

        // Cleared so that opening the popup again does not count configs from a previous opening.
        _allEquipment.Clear();
        foreach (var e in _parameter.AllInventoryItemData)
        {
            var main = ConfigManager.inst.GetEquipmentMain(_parameter.BagType).GetData(e.internalId);
            if (main != null)
            {
                _allEquipment.Add(main);
            }
            else
            {
                D.error(string.Format("can not find equipment info : {0}", e.internalId));
            }
        }

        // The templates stay inactive, so only the activated clones show as rows.
        _titleItemTemplate.gameObject.SetActive(false);
        _subTitleItemTemplate.gameObject.SetActive(false);
        _detailItemTemplate.gameObject.SetActive(false);

        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    protected void UpdateUI()
    {
        // Only inventory items decide emptiness. With no items the empty tag shows and no section
        // is built, even if artifacts were passed.
        if (_parameter.AllInventoryItemData.Count <= 0)
        {
            _rootEmptyTag.SetActive(true);
            return;
        }
        _rootEmptyTag.SetActive(false);

        // Sections are appended in this order, so their rows are added to the table in this order
        // too.
        AppendEquipmentBenefit();
        AppendEquipmentGemBenefit();
        AppendEquipmentSuitBenefit();
        AppendEquipmentSuitEnhancement();
    }

    protected void AppendEquipmentBenefit()
    {
        // The heading is inserted before summing, so it appears even when no item or artifact
        // contributes a benefit.
        InsertTitle(I2.Loc.ScriptLocalization.Get("id_benefits"));
        // Keyed by property internal id, so items and artifacts with the same property merge into
        // one row. For example, two items giving 5 each and an artifact giving 3 produce a single
        // row with 13.
        Dictionary<long, float> EquipmentBenefits = new Dictionary<long, float>();

        foreach (var e in _parameter.AllInventoryItemData)
        {
            // Looked up by item id and current enhance level, so each item adds the values for its
            // own enhancement. An item with no matching entry adds nothing and logs nothing.
            var property = ConfigManager.inst.GetEquipmentProperty(_parameter.BagType).GetDataByEquipIDAndEnhanceLevel(e.internalId, e.enhanced);
            if (property != null)
            {
                var propertys = property.benefits.GetBenefitsPairs();
                foreach (var pair in propertys)
                {
                    if (!EquipmentBenefits.ContainsKey(pair.internalID))
                    {
                        EquipmentBenefits.Add(pair.internalID, 0.0f);
                    }
                    EquipmentBenefits[pair.internalID] += pair.value;
                }
            }
        }

        foreach (var e in _parameter.AllArtifactData)
        {
            ArtifactInfo artifact = ConfigManager.inst.DB_Artifact.Get(e.ArtifactId);
            if (artifact != null)
            {
                var propertys = artifact.benefits.GetBenefitsPairs();
                foreach (var pair in propertys)
                {
                    if (!EquipmentBenefits.ContainsKey(pair.internalID))
                    {
                        EquipmentBenefits.Add(pair.internalID, 0.0f);
                    }
                    EquipmentBenefits[pair.internalID] += pair.value;
                }
            }
            else
            {
                D.error(string.Format("can not find artifact data : {0}", e.ArtifactId));
            }
        }

        List<PropertyDefinition> infoList = new List<PropertyDefinition>();
        foreach (var pair in EquipmentBenefits)
        {
            var prop = ConfigManager.inst.DB_Properties[pair.Key];
            infoList.Add(prop);
        }

        // Rows are listed by ascending Priority, not by dictionary order.
        infoList.Sort((PropertyDefinition x, PropertyDefinition y) => { return x.Priority.CompareTo(y.Priority); });

        foreach (var info in infoList)
        {
            var v = EquipmentBenefits[info.InternalID];
            if (info != null)
            {
                InsertDetail(string.Format("{0} {1}", info.Name, info.ConvertToDisplayString(v, false, true)), _equipmentBenefitColor);
            }
        }
    }

    protected void AppendEquipmentGemBenefit()
    {
        // Gems in every item's sockets are summed per property id, like the benefits above. Gems
        // whose config is missing are skipped without logging.
        Dictionary<long, float> gemBenefits = new Dictionary<long, float>();

        foreach (var e in _parameter.AllInventoryItemData)
        {
            var gemDatas = e.inlaidGems.GetAllGemData();
            foreach (var gemData in gemDatas)
            {
                var gem = ConfigManager.inst.DB_EquipmentGem.GetData(gemData.ConfigId);
                if (gem != null)
                {
                    var propertys = gem.benefits.GetBenefitsPairs();
                    foreach (var pair in propertys)
                    {
                        if (!gemBenefits.ContainsKey(pair.internalID))
                        {
                            gemBenefits.Add(pair.internalID, 0.0f);
                        }
                        gemBenefits[pair.internalID] += pair.value;
                    }
                }
            }
        }

        // Unlike the benefits section, this whole section, heading included, is left out when no
        // gem contributes.
        if (gemBenefits.Count <= 0)
        {
            return;
        }

        InsertTitle(I2.Loc.ScriptLocalization.Get("forge_armory_gemstone_socket_subtitle"));

        List<PropertyDefinition> infoList = new List<PropertyDefinition>();
        foreach (var pair in gemBenefits)
        {
            var prop = ConfigManager.inst.DB_Properties[pair.Key];
            infoList.Add(prop);
        }

        infoList.Sort((PropertyDefinition x, PropertyDefinition y) => { return x.Priority.CompareTo(y.Priority); });

        foreach (var info in infoList)
        {
            var v = gemBenefits[info.InternalID];
            if (info != null)
            {
                InsertDetail(string.Format("{0} {1}", info.Name, info.ConvertToDisplayString(v, false, true)), _equipmentBenefitColor);
            }
        }
    }

    protected void AppendEquipmentSuitBenefit()
    {
        // Counts the items in each set group. A suitGroup of 0 is not counted, so such items are
        // treated as belonging to no set.
        Dictionary<long, int> equipmentSuitGroupDic = new Dictionary<long, int>();

        foreach (var item in _allEquipment)
        {
            if (item.suitGroup != 0)
            {
                if (!equipmentSuitGroupDic.ContainsKey(item.suitGroup))
                {
                    equipmentSuitGroupDic.Add(item.suitGroup, 0);
                }
                equipmentSuitGroupDic[item.suitGroup]++;
            }
        }

        // The heading is always shown. When no item belongs to a set, a grey subtitle explains
        // this instead of listing tiers.
        InsertTitle(I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_set_subtitle"));

        if (equipmentSuitGroupDic.Count <= 0)
        {
            InsertSubTitle(string.Format("[9B9B9B]{0}", I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_set_no_items_description")));
            return;
        }

        foreach (int suitGroupId in equipmentSuitGroupDic.Keys)
        {
            var suitGroup = ConfigManager.inst.DB_EquipmentSuitGroup.GetData(suitGroupId);
            if (suitGroup == null)
            {
                D.error(string.Format("cannot find equipment suit group info: {0}", suitGroupId));
                continue;
            }

            InsertSubTitle(suitGroup.LocalName);

            // Every tier of the group is listed, each benefit on its own row. A tier uses the on
            // color once the count reaches numberRequired. For example, 3 pieces light the 2 and 3
            // piece tiers, while a 4 piece tier stays in the off color.
            var equipmentSuitEffects = ConfigManager.inst.DB_EquipmentSuitMain.GetEquipmentSuitEffectMap(suitGroupId);
            if (equipmentSuitEffects != null)
            {
                int currentEquipmentCount = equipmentSuitGroupDic[suitGroupId];
                foreach (var equipmentSuitEffect in equipmentSuitEffects)
                {
                    var benefits = equipmentSuitEffect.benefits.GetBenefitsPairs();
                    foreach (var benefit in benefits)
                    {
                        // The placeholder "0" in the localized text receives the tier's piece
                        // count.
                        Dictionary<string, string> number = new Dictionary<string, string>()
                        {
                            {"0", equipmentSuitEffect.numberRequired.ToString()}
                        };

                        string required = I2.Loc.ScriptLocalization.GetWithPara("suit_num_pieces_benefit", number);
                        string name = benefit.propertyDefinition.Name;
                        string detail = string.Format("{0}: {1} {2}", required, name, benefit.propertyDefinition.ConvertToDisplayString(benefit.value, false, true));
                        InsertDetail(detail, currentEquipmentCount >= equipmentSuitEffect.numberRequired ? _equipmentSuitBenefitOnColor : _equipmentSuitBenefitOffColor);
                    }
                }
            }
        }
    }

    protected void AppendEquipmentSuitEnhancement()
    {
        // The resonance level is the lowest enhance level among the items, but only when at least
        // six items are passed; fewer forces level 0. For example, six items at levels 5, 7, 9, 5,
        // 6 and 8 give level 5.
        int leastEnhanceLevel = int.MaxValue;
        if (_parameter.AllInventoryItemData.Count < 6)
        {
            leastEnhanceLevel = 0;
        }
        else
        {
            foreach (var equipment in _parameter.AllInventoryItemData)
            {
                leastEnhanceLevel = Mathf.Min((int)equipment.enhanced, leastEnhanceLevel);
            }
        }

        InsertTitle(I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_subtitle"));
        // Both tiers come from the set enhance table for this bag type, keyed by that level.
        // Either may be null, and a null tier prints a dash.
        var current = ConfigManager.inst.DB_EquipmentSuitEnhance.GetLessEqual(leastEnhanceLevel, _parameter.BagType);
        var next = ConfigManager.inst.DB_EquipmentSuitEnhance.GetGreater(leastEnhanceLevel, _parameter.BagType);

        string currentDesc = string.Format("[FD8900]{0}:[-]", I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_current_level"));
        if (current == null)
        {
            currentDesc += "[9B9B9B]-[-]";
        }
        else
        {
            Dictionary<string, string> param = new Dictionary<string,string>()
            {
                {"0", current.enhanceLevelReq.ToString()}
            };
            string effectDesc = I2.Loc.ScriptLocalization.GetWithPara("forge_enhance_resonance_effect_description", param);
            // enhanceValue is a fraction shown as a percent, so 0.05 displays as +5. The bracketed
            // hex codes are label color tags, and each one is closed by [-].
            currentDesc += string.Format("[00ff00]{0} {1}+{2}%[-]", effectDesc, I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_benefit"), current.enhanceValue * 100);
        }
        InsertDetail(currentDesc, Color.white);

        string nextDesc = string.Format("[FD8900]{0}:[-]", I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_next_level"));
        if (next == null)
        {
            nextDesc += "-";
        }
        else
        {
            Dictionary<string, string> param = new Dictionary<string, string>()
            {
                {"0", next.enhanceLevelReq.ToString()}
            };
            string effectDesc = I2.Loc.ScriptLocalization.GetWithPara("forge_enhance_resonance_effect_description", param);
            // The next tier is greyed because it has not been reached yet.
            nextDesc += string.Format("[9B9B9B]{0} {1}+{2}%[-]",effectDesc, I2.Loc.ScriptLocalization.Get("forge_enhance_resonance_benefit"), next.enhanceValue * 100);
        }
        InsertDetail(nextDesc , Color.white);
    }

    /// <summary>
    /// Clones the title template under the table and resets its local position and scale, so the
    /// table alone places it. Placement is deferred to Update through the dirty flag.
    /// </summary>
    protected void InsertTitle(string name)
    {
        var titleGo = Instantiate(_titleItemTemplate.gameObject);
        titleGo.transform.SetParent(_contentContainer.transform);
        titleGo.transform.localPosition = Vector3.zero;
        titleGo.transform.localScale = Vector3.one;
        titleGo.SetActive(true);
        var effectTitle = titleGo.GetComponent<EquipmentEffectTitleItem>();
        effectTitle.SetData(name);
        _contentDirty = true;
    }

    /// <summary>
    /// Same steps as InsertTitle, using the subtitle template. It reuses EquipmentEffectTitleItem
    /// to set the text.
    /// </summary>
    protected void InsertSubTitle(string name)
    {
        var titleGo = Instantiate(_subTitleItemTemplate.gameObject);
        titleGo.transform.SetParent(_contentContainer.transform);
        titleGo.transform.localPosition = Vector3.zero;
        titleGo.transform.localScale = Vector3.one;
        titleGo.SetActive(true);
        var effectTitle = titleGo.GetComponent<EquipmentEffectTitleItem>();
        effectTitle.SetData(name);
        _contentDirty = true;
    }

    /// <summary>
    /// Same steps using the detail template. The color is applied to the whole label, while tags
    /// inside the text can still override parts of it.
    /// </summary>
    protected void InsertDetail(string benefitDetail, Color color)
    {
        var detailGo = Instantiate(_detailItemTemplate.gameObject);
        detailGo.transform.SetParent(_contentContainer.transform);
        detailGo.transform.localPosition = Vector3.zero;
        detailGo.transform.localScale = Vector3.one;
        detailGo.SetActive(true);
        var effectDetail = detailGo.GetComponent<EquipmentEffectDetailItem>();
        effectDetail.SetData(benefitDetail, color);
        _contentDirty = true;
    }

    /// <summary>
    /// Runs after the frame's inserts: it lays out all new rows together, then sets the scroll view
    /// back to its start so the new content is in view.
    /// </summary>
    protected void Update()
    {
        if (_contentDirty)
        {
            _contentDirty = false;
            _contentContainer.repositionNow = true;
            _contentContainer.Reposition();
            _contentScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Closes this popup through the UI manager, using its own ID.
    /// </summary>
    public void OnButtonCloseClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
