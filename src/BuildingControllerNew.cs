/*
 * Base for the city building controllers. SetLevel rebuilds the level marker, the level-specific
 * building model and an asynchronously loaded animation overlay. InitBuilding and Dispose are
 * empty virtual hooks that subclasses override, calling base, to add and remove their event
 * handlers. IsIdleState gives the default idle test that subclasses can narrow. Each animation
 * load is stamped with animloadid, so only the newest request attaches its result.
 */
using UnityEngine;
using DB;
using System;

public class BuildingControllerNew : BuildingController
{
    /// <summary>
    /// Reset to false just before the check in SetLevel, so that check always passes.
    /// </summary>
    private bool hasloadanim = false;
    private GameObject oldlevelbuild;
    private GameObject oldlevelbuildanim;
    /// <summary>
    /// Incremented on every animation load; a callback attaches only if its stamp still matches.
    /// </summary>
    private int animloadid = 0;
    private GameObject oldlevelflag = null;

    private Unit_StatisticsInfo unit;
    private long unitCount;

    public override void SetLevel(long value, bool loadanim = true)
    {
        string postfix = string.Empty;
        // Level 0 is shown as level 1 with "temp" appended to the model name, and _level is stored
        // as 1.
        if (value == 0)
        {
            postfix = "temp";
            value = 1;
        }

        _level = value;

        if (null != oldlevelflag)
        {
            oldlevelflag.transform.parent = null;
            UnityEngine.Object.Destroy(oldlevelflag);
        }
        // The marker prefab path is built from the padded level value.
        string fullpath = "Prefab/City/level_" + Utils.ZeroPad(value, 3);
        GameObject levelobj = UnityEngine.Object.Instantiate(AssetManager.Instance.HandyLoad(fullpath, null)) as GameObject;
        // Without mLevelNr, a warning is logged and the marker is still created and positioned,
        // but is not parented under mLevelNr.
        if (null == mLevelNr)
        {
            UnityEngine.Debug.LogWarning("null mLevelNr ~~~~~~" + gameObject.name);
        }
        else
        {
            levelobj.transform.parent = mLevelNr.transform;
        }
        // 设置 Level 位置，防止 Level 看起来比较乱
        levelobj.transform.localPosition = Vector3.zero;
        levelobj.transform.localScale = Vector3.one;
        oldlevelflag = levelobj;

        if (null != oldlevelbuild)
        {
            oldlevelbuild.transform.parent = null;
            UnityEngine.Object.Destroy(oldlevelbuild);
            oldlevelbuild = null;
        }

        // The model variant follows the icon level mapped from the building level; when there is
        // no building item, the type is passed as null.
        int iconLevel = CityManager.inst.GetIconLevelFromBuildingLevel(_level, mBuildingItem == null ? null : mBuildingItem.mType);
        // Strips "(Clone)" so an instantiated controller maps to its prefab name:
        // "hospital(Clone)" at icon level 3 loads "Prefab/City/hospital_l3".
        string oldname = gameObject.name.Replace("(Clone)", string.Empty);
        string fullbuildpath = "Prefab/City/" + oldname + "_l" + iconLevel;
        GameObject tmpbuild = UnityEngine.Object.Instantiate(AssetManager.Instance.HandyLoad(fullbuildpath, null)) as GameObject;
        tmpbuild.name += postfix;
        tmpbuild.transform.parent = transform;//fixed:上面用destroy不会马上断绑定，导致新出图的时候先挂在旧的上面造成拉伸变形
        tmpbuild.transform.localPosition = Vector3.zero;
        tmpbuild.transform.localScale = Vector3.one;
        oldlevelbuild = tmpbuild;

        // With loadanim false, the model is swapped but the existing animation overlay stays.
        if (!loadanim) { return; }

        if (null != oldlevelbuildanim)
        {
            oldlevelbuildanim.transform.parent = null;
            UnityEngine.Object.Destroy(oldlevelbuildanim);
            oldlevelbuildanim = null;
        }
        hasloadanim = false;

        string fullanimpath = fullbuildpath + "_anim";
        if (!hasloadanim)
        {
            int loadid = ++animloadid;
            AssetManager.Instance.LoadAsync(fullanimpath, (animobj, ret) =>
            {
                // The null check on this covers a controller destroyed while the load was
                // pending; the id check drops a load replaced by a later SetLevel.
                if (null != animobj && this != null && loadid == animloadid)
                {
                    GameObject tmpanim = (UnityEngine.Object.Instantiate(animobj)) as GameObject;
                    tmpanim.transform.parent = transform;
                    tmpanim.transform.localPosition = Vector3.zero;
                    tmpanim.transform.localScale = Vector3.one;
                    oldlevelbuildanim = tmpanim;

                    // The animation asset is unloaded only after a successful instantiation.
                    AssetManager.Instance.UnLoadAsset(fullanimpath, null);
                }
            }, null);
            hasloadanim = true;
        }
    }

    public virtual void InitBuilding()
    {

    }

    public virtual void Dispose()
    {

    }

    //建筑是否空闲
    public virtual bool IsIdleState()
    {
        // Idle is false with no building item, for a watchtower, and while BarracksManager reports
        // an upgrade, training or waiting collection for this building.
        if (mBuildingItem == null)
        {
            return false;
        }

        if ("watchtower" == mBuildingItem.mType)
        {
            return false;
        }

        bool is_building = BarracksManager.Instance.IsBuildingUpgrading(mBuildingID);
        bool is_training = BarracksManager.Instance.IsUnitTraining(mBuildingID);
        bool has_wait_train = BarracksManager.Instance.IsWaitingCollection(mBuildingID);

        return (is_building == false
            && is_training == false
            && has_wait_train == false);
    }

    public class BIClick
    {
        public string key = "tutorial_step";
        public string value;
    }

    public class BIFormat
    {
        public BIClick d_c1 = new BIClick();
    }
}
