/*
 * Shows one talent skill in the kill stack for a set time. SetData fills the icon and name from
 * the talent table and re-lays the parent grid. Update counts the time up, and once lifeTime
 * passes it releases the icon, destroys the object, flags the grid to re-lay itself, and then
 * calls OnDestroy.
 */
using System;
using UnityEngine;

/// <summary>
/// One skill icon of a dragon knight battle's kill stack: shows the talent skill just used, stays a
/// moment, then removes itself and tells its owner.
/// </summary>
public class KillStackItem : MonoBehaviour
{
    public UITexture icon;
    public UILabel skillName;
    public float lifeTime = 2f;

    public Action OnDestroy;

    private float _elapsed;

    public void SetData(long talentSkillId)
    {
        // Resetting the timer restarts the full lifeTime when the item is reused for a new skill.
        _elapsed = 0f;
        DragonKnightTalentInfo info = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(talentSkillId);
        if (info == null)
            return;
        if (icon != null)
            BuilderFactory.Instance.HandyBuild(icon, info.imagePath, null, true, false);
        if (skillName != null)
            skillName.text = info.LocName;
        UIGrid grid = transform.parent != null ? transform.parent.GetComponent<UIGrid>() : null;
        if (grid != null)
            grid.Reposition();
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed < lifeTime)
            return;
        // The callback is taken and cleared before the teardown, so it is invoked at most once,
        // and it is invoked last.
        Action callback = OnDestroy;
        OnDestroy = null;
        if (icon != null)
            BuilderFactory.Instance.Release(icon);
        // The parent is kept before Destroy so that its grid can still be flagged to close the gap
        // this item leaves.
        Transform parent = transform.parent;
        Destroy(gameObject);
        if (parent != null)
        {
            UIGrid grid = parent.GetComponent<UIGrid>();
            if (grid != null)
                grid.repositionNow = true;
        }
        if (callback != null)
            callback();
    }
}
