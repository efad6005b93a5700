/*
 * Shows a tip with a skill group's icon, name and description. Show restarts a timer that hides
 * the tip after _showTime seconds.
 */
using System.Collections;
using UnityEngine;

using Database;

public class DragonSkillTipItem : MonoBehaviour
{
    [SerializeField] UITexture _icon;
    [SerializeField] UILabel _name;
    [SerializeField] UILabel _desc;
    [SerializeField] float _showTime = 4.0f; 

    public void SetSkillId(long skillId)
    {
        // The group is looked up directly by skill id. A missing group logs an error and leaves
        // earlier content.
        ConfigDragonSkillGroupInfo groupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupBySkillId(skillId);
        if (groupInfo == null)
        {
            D.error("can not find skill group info for skill id: " + skillId);
            return;
        }

        BuilderFactory.Instance.HandyBuild(_icon, groupInfo.IconPath);

        _name.text = Utils.XLAT(groupInfo.localization_name);
        _desc.text = Utils.XLAT(groupInfo.localization_description);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Stops any earlier timer, so showing the tip again restarts the full delay instead of
        // hiding it early.
        StopAllCoroutines();
        StartCoroutine(AutoDisableCoroutine(_showTime));
    }

    public void Hide()
    {
        // Deactivating the object also stops its running coroutines in Unity.
        gameObject.SetActive(false);
    }

    IEnumerator AutoDisableCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        Hide();
    }
}
