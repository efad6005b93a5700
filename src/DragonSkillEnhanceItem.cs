/*
 * Displays one skill group row in the enhancement list. SetSkillId reads config and the player's
 * dragon data to fill the icon, the artifact extra level, the lit stars, the reset button and the
 * lock text. Clicks are forwarded to the owner through three Action fields. The reset button opens
 * a use-or-buy popup, and its callback refreshes the row and raises OnSkillReseted.
 * PlayEnhancedEffect spawns a temporary effect at the highest lit star.
 */
using Database;
using DB;
using System;
using System.Collections;
using UnityEngine;
using UI;

public class DragonSkillEnhanceItem : MonoBehaviour
{
    [SerializeField] GameObject[] _rootStars;
    [SerializeField] DragonSkillIcon _skillIcon;
    [SerializeField] UIButton _buttonReset;
    [SerializeField] GameObject _rootUnlocked;
    [SerializeField] UILabel _rootLocked;
    [SerializeField] GameObject _rootSelectTag;
    [SerializeField] GameObject _enhanceEffectTemplate;
    [SerializeField] UILabel _labelExternalLevel;

    /// <summary>
    /// Cached by SetSkillId. PlayEnhancedEffect reads it to choose which star the effect appears
    /// on.
    /// </summary>
    protected long _skillId;
    protected int _starLevel;

    /// <summary>
    /// Assigned by the owning dialog and invoked only when non-null.
    /// </summary>
    public Action<DragonSkillEnhanceItem> OnClicked;
    public Action<DragonSkillEnhanceItem> OnSkillIconClicked;
    public Action<DragonSkillEnhanceItem> OnSkillReseted;

    void OnEnable()
    {
        // Keeps the effect template hidden whenever the row is enabled. Clones are activated
        // explicitly.
        _enhanceEffectTemplate.SetActive(false);
    }

    public int StarLevel
    {
        get
        {
            return _starLevel;
        }
    }

    public long SkillId
    {
        get
        {
            return _skillId;
        }
    }

    public void SetSkillId(long skillId)
    {
        // Stored before the config lookup, so SkillId returns the id even when no config entry is
        // found.
        _skillId = skillId;
        ConfigDragonSkillMainInfo skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillId);
        if (skillMainInfo == null)
        {
            return;
        }

        int artifactExtraLevel = DBManager.inst.DB_Artifact.GetExtarLevel(PlayerData.inst.uid, skillMainInfo.group_id);
        // Example: an extra level of 2 shows "+2". Zero or less shows nothing.
        _labelExternalLevel.text = artifactExtraLevel > 0 ? "+"+artifactExtraLevel : string.Empty;

        var dragonData = PlayerData.inst.dragonData;
        if (dragonData == null)
        {
            D.error("no dragon data");
            return;
        }

        _skillIcon.SetSkillId(skillId);

        _starLevel = dragonData.GetSkillGroupStarLevel(skillMainInfo.group_id);
        for (int i = 0; i < _rootStars.Length; i++)
        {
            // Lights the first _starLevel star objects. For example, star level 2 with five stars
            // lights indexes 0 and 1.
            _rootStars[i].SetActive( i < _starLevel);
        }

        // Resetting is offered only for a group that has stars.
        _buttonReset.isEnabled = _starLevel > 0;
        bool isUnLock = ConfigManager.inst.DB_ConfigDragonSkillGroup.CheckDragonSkillGroupIsUnLock(skillMainInfo.group_id);
        _rootUnlocked.SetActive(isUnLock);
        _rootLocked.gameObject.SetActive(!isUnLock);

        ConfigDragonSkillGroupInfo groupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(skillMainInfo.group_id);
        // A learn_method above zero shows the scroll-required tip. Otherwise the general unlock
        // description is shown.
        if(groupInfo!=null && groupInfo.learn_method>0)
        {
            _rootLocked.text = Utils.XLAT("dragon_skill_scroll_required_tip");
        }
        else{
            _rootLocked.text = Utils.XLAT("dragon_skill_enhance_unlock_description");
        }
    }

    public void SetSelected(bool selected)
    {
        _rootSelectTag.SetActive(selected);
    }

    /// <summary>
    /// An icon tap shows the tip and also selects the row, in that order.
    /// </summary>
    public void OnItemIconClicked()
    {
        if(OnSkillIconClicked!=null)
        {
            OnSkillIconClicked(this);
        }
        if(OnClicked != null)
        {
            OnClicked(this);
        }
    }

    public void OnItemClicked()
    {
        if(OnClicked != null)
        {
            OnClicked(this);
        }
    }

    public void OnResetButtonClicked()
    {
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shopitem_dragon_skill_enhance_reset_single");
        if(info!=null){
            ConfigDragonSkillMainInfo skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(_skillId);
            if(skillMainInfo == null)
            {
                return;
            }

            // The popup receives the group id as its request parameter, so the reset applies to
            // the whole group.
            Hashtable param = new Hashtable(){
                {"group_id", skillMainInfo.group_id},
            };

            UseOrBuyAndUseItemPopup.Parameter data = new UseOrBuyAndUseItemPopup.Parameter();
            data.param = param;
            data.itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);
            data.callback = OnResetCallback;
            data.titleText = Utils.XLAT("dragon_skill_enhance_reset_title");
            data.btnText = Utils.XLAT("id_uppercase_confirm");

            UIManager.inst.OpenPopup("UseOrBuyAndUseItemPopup", data);
        }
        else
        {
            D.error("can not find shop item: shopitem_dragon_skill_enhance_reset_single");
        }
    }

    public void PlayEnhancedEffect()
    {
        // The check keeps the index _starLevel - 1 inside _rootStars. At star 0 there is no
        // effect.
        if(_starLevel > 0 && _starLevel <= _rootStars.Length)
        {
            //播放星级提升特效
            GameObject starEffect = GameObject.Instantiate(_enhanceEffectTemplate);
            starEffect.transform.SetParent(_enhanceEffectTemplate.transform.parent);
            starEffect.transform.position = _rootStars[_starLevel - 1].transform.position;
            starEffect.SetActive(true);
            // Each effect clone is destroyed after three seconds.
            Destroy(starEffect, 3.0f);
        }
    }

    protected void OnResetCallback(bool result, object data)
    {
        // Rereads the row whatever the popup result is, then tells the owner so it can refresh its
        // panels.
        SetSkillId(_skillId);
        if(OnSkillReseted!=null)
        {
            OnSkillReseted(this);
        }
    }
}
