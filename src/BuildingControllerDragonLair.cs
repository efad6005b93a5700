/*
 * Shows either a dragon egg or the dragon on the lair building, and switches from one to the
 * other. InitBuilding subscribes to city map changes, then either loads the egg prefab
 * asynchronously or builds the dragon motion root at once, depending on whether PlayerData has
 * dragon data. While the building reports it is in building, CollectionDragon shows a collect
 * button. Pressing it asks the dragon controller to collect, and the callback plays the hatch
 * sequence, replaces the egg with the dragon and opens the naming popup. Dispose closes the
 * button, unsubscribes and destroys whichever of the egg and the dragon exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class BuildingControllerDragonLair : BuildingControllerNew
{
    public const string dragoneggpath = "Prefab/City/dragonegg";
    public const string dragonmotionpath = "Prefab/City/CityDragonMotionPath";
    /// <summary>
    /// Scene anchors for the egg, the dragon and the collect button, in that order.
    /// </summary>
    public GameObject eggroot;
    public GameObject dragonroot;
    public GameObject collectionroot;
    /// <summary>
    /// Egg instance; null after hatching, or when dragon data already existed at init.
    /// </summary>
    GameObject dragonegg;
    /// <summary>
    /// The open collect button, or null when none is shown; CollectionDragon uses this to avoid
    /// opening a second one.
    /// </summary>
    CollectionUI collectionUI;
    DragonCityAnimationController dragonmotionroot;
    DragonView _dragonView;


    public override void AddActionButton(ref List<CityCircleBtnPara> ftl)
    {
        base.AddActionButton(ref ftl);
        // All three buttons are always added; the two skill buttons are enabled only when dragon
        // data exists, and the phantom button follows DragonPhantomUtils.CheckPhantomAvailable.
        ftl.Add(CCBPair["dragonPhantom"]);
        ftl.Add(CCBPair["dragonSkillEnhance"]);
        ftl.Add(CCBPair["dragonSkill"]);
        if(PlayerData.inst.dragonData == null)
        {
            CCBPair["dragonSkillEnhance"].isActive = false;
            CCBPair["dragonSkill"].isActive = false;
        }
        else
        {
            CCBPair["dragonSkillEnhance"].isActive = true;
            CCBPair["dragonSkill"].isActive = true;
        }

        CCBPair["dragonPhantom"].isActive = DragonPhantomUtils.CheckPhantomAvailable();
    }

    void OnEnable()
    {
        // On re-enable, a dragon that is already built is refreshed and triggered into its
        // "EnterCity" state; before InitDragon has run, this does nothing.
        if(null != dragonmotionroot)
        {
            dragonmotionroot.Refresh();
            dragonmotionroot.DragonView.SetAnimationStateTrigger("EnterCity");
        }
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
        DBManager.inst.DB_CityMap.onDataChanged += OnCityDataChange;
        if (PlayerData.inst.dragonData == null)
        {
            AssetManager.Instance.LoadAsync(dragoneggpath, InitDragonEgg);
        }
        else
        {
            InitDragon();
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        if(null != collectionUI)
        {
            collectionUI.Close();
            collectionUI = null;
        }
        DBManager.inst.DB_CityMap.onDataChanged -= OnCityDataChange;
        if (null != dragonmotionroot)
        {
            dragonmotionroot.Dispose();
            dragonmotionroot.transform.parent = null;
            UnityEngine.Object.Destroy(dragonmotionroot.gameObject);
            dragonmotionroot = null;
        }
        if (null != dragonegg)
        {
            UnityEngine.Object.Destroy(dragonegg);
            dragonegg = null;
        }
    }

    private void OnCityDataChange(CityMapData data)
    {
        // Only changes to this building's own map record re-evaluate the collect button.
        if (data.buildingId == mBuildingItem.mID)
        {
            CollectionDragon();
        }
    }

    public void CollectionDragon()
    {
        // Opens the button when the building is in building and none is open, and closes it when
        // the building is not in building and one is open; the other two combinations change
        // nothing.
        if (mBuildingItem.mInBuilding && null == collectionUI)
        {
            CityCircleBtnPara ccbp = new CityCircleBtnPara(AtlasType.Gui_2, "btn_finish_dragon", "id_train"
                , new EventDelegate(() => { PlayerData.inst.dragonController.CollectDragon(mBuildingID, OnCollectDragon); }));
            collectionUI = CollectionUIManager.Instance.OpenCollectionUI(collectionroot.transform, ccbp, CollectionUI.CollectionType.TrainSoldier);
        }
        else if(!mBuildingItem.mInBuilding && null != collectionUI)
        {
            collectionUI.Close();
            collectionUI = null;
        }
    }

    void OnCollectDragon(object para)
    {
        StartCoroutine(PlayCollectionEffect());
    }

    IEnumerator PlayCollectionEffect()
    {
        AudioManager.Instance.PlaySound("sfx_harvest_dragon_egg", false);
        // With no egg instance, the dragon is built directly and the name popup opened, skipping
        // the hatch effect.
        if (null == dragonegg)
        {
            InitDragon();
            UIManager.inst.OpenPopup("Dragon/DragonNamePopup", null);
            yield break;
        }
        DragonEgg de = dragonegg.GetComponent<DragonEgg>();
        // Plays egg states 0 to 4 on the egg's own coroutine; after one second the effect is
        // removed and the egg destroyed, and only then is the dragon built.
        de.StartCoroutine(de.PlayState(0, 4));
        yield return new WaitForSeconds(1);
        de.DisposeEffect();
        // Detaching first takes the egg out of eggroot at once, since Destroy only takes effect at
        // the end of the frame.
        dragonegg.transform.parent = null;
        GameObject.Destroy(dragonegg);
        dragonegg = null;
        InitDragon();
        UIManager.inst.OpenPopup("Dragon/DragonNamePopup", null);
    }

    void NiceToMeetYou(Transform motionroot)
    {
        motionroot.GetComponent<Animator>().Play("Welcome");
        // Plays "Welcome" on the motion root and opens the naming popup two seconds later.
        Utils.ExecuteInSecs(2, ShowGetDragonUI);
    }

    void ShowGetDragonUI()
    {
        UIManager.inst.OpenPopup("Dragon/DragonNamePopup", null);
    }

    public void InitDragonEgg(UnityEngine.Object egg, bool ret)
    {
        dragonegg = UnityEngine.Object.Instantiate(egg) as GameObject;
        AssetManager.Instance.UnLoadAsset(dragoneggpath);
        dragonegg.transform.parent = eggroot.transform;
        dragonegg.transform.localScale = Vector3.one;

        DragonEgg de = dragonegg.GetComponent<DragonEgg>();

        // With an unfinished training job, the egg shows progress from the remaining and total
        // time, each cast to int (for example 300 of 1200); otherwise it plays all its states from
        // 0 to stepnum.
        JobHandle handle = JobManager.Instance.GetJob(mBuildingItem.mTrainingJobID);
        if (null != handle && !handle.IsFinished())
        {
            long lefttime = handle.LeftTime();
            long totaltime = handle.Duration();
            de.UpdateStates((int)lefttime, (int)totaltime);
        }
        else
        {
            de.StartCoroutine(de.PlayState(0, de.stepnum));
        }

        // Runs after the egg exists, so a finished training job shows the collect button right
        // away.
        CollectionDragon();
    }

    public void InitDragon()
    {
        GameObject motionroot = AssetManager.Instance.HandyLoad(dragonmotionpath) as GameObject;
        // The motion path prefab is instantiated, and its DragonCityAnimationController becomes
        // the dragon root, placed at the local origin with unit scale under dragonroot before
        // Init.
        dragonmotionroot = GameObject.Instantiate<GameObject>(motionroot).GetComponent<DragonCityAnimationController>();
        dragonmotionroot.transform.parent = dragonroot.transform;

        dragonmotionroot.transform.localPosition = Vector3.zero;
        dragonmotionroot.transform.localScale = Vector3.one;
        dragonmotionroot.transform.localRotation = Quaternion.Euler(Vector3.one);
        dragonmotionroot.Init(dragonmotionroot.transform);
    }
}
