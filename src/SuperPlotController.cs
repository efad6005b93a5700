/*
 * Manages one lockable city plot whose slot number comes from its GameObject name. Init hides the
 * plot and shows the lock sign while the city's plotsInfo does not mark the slot with "1", and
 * listens for city data changes. When a change unlocks the slot, the sign's colliders are turned
 * off and an effect and fall animation play. The sprites then fade from 1 to 0 through iTween, and
 * after waittime the plot is shown and the sign hidden. Clicking the lock opens an item-use popup
 * for the next unlock step, and Dispose restores the locked look.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class SuperPlotController : MonoBehaviour
{
    const float playtime=1f;

    const string unlockeffectpath = "Prefab/VFX/fx_jianzhu_yan_gaoji";

    private int SlotId;
    private bool locked;
    public CityPlotController cpc;
    public GameObject locksign;//not include box collider
    public GameObject canunlockeffect;
    public float waittime = 0.5f;


    /// <summary>
    /// Read fresh from the city data on each access. A missing table, a missing key or any value
    /// other than "1" counts as locked.
    /// </summary>
    public bool Locked
    {
        get
        {
            var cd = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
            if (cd.plotsInfo != null && cd.plotsInfo.ContainsKey(SlotId.ToString()) && "1" == cd.plotsInfo[SlotId.ToString()].ToString())
            {
                locked = false;
            }
            else
            {
                locked = true;
            }
            return locked;
        }
    }

    private void Awake()
    {
        //set slotid by name
        string name = this.name.Replace("SuperPlot", string.Empty);
        // A name such as SuperPlot3 gives SlotId 3; a leftover that is not a number makes
        // Convert.ToInt32 throw.
        SlotId = System.Convert.ToInt32(name);
    }

    public void OnLockClicked()
    {
        // Clicking does nothing while the IAP store is disabled.
        if (!Utils.IsIAPStoreEnabled)
        {
            return;
        }

        int unlocked = 1;
        var cd = DBManager.inst.DB_City.Get(PlayerData.inst.cityId);
        if (cd.plotsInfo != null)
        {
            // The unlock step is one more than the number of plotsInfo entries: two entries give
            // step 3, and no table gives step 1.
            unlocked = cd.plotsInfo.Count + 1;
        }

        RuralPlotsUnlockInfo rpui = ConfigManager.inst.DB_RuralPlotsUnlock.GetData(unlocked.ToString());

        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(rpui.req_item);
        long count = ItemBag.Instance.GetItemCount(info.internalId);
        string btntxt = I2.Loc.ScriptLocalization.Get("rural_area_adv_unlock_button");
        // The button offers to get more items when fewer are held than the step requires.
        if (count < rpui.req_value)
        {
             btntxt = I2.Loc.ScriptLocalization.Get("rural_area_adv_get_more_button");
        }
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", rpui.req_value.ToString());
        string description = I2.Loc.ScriptLocalization.GetWithPara("rural_area_adv_description", para);
        string name = I2.Loc.ScriptLocalization.Get("rural_area_adv_name");
        Hashtable ht = new Hashtable();
        ht.Add("plot_id", this.SlotId);

        UseItemCannotGoldPopup.Parameter puppara = new UseItemCannotGoldPopup.Parameter();
        puppara.itemStaticInfo = info;
        puppara.btnText = btntxt;
        puppara.needvalue = rpui.req_value;
        puppara.contentText = description;
        puppara.titleText = name;
        puppara.param = ht;
        puppara.callback = (ret, obj) =>
        {
            if (ret)
            {
                AudioManager.Instance.PlaySound("sfx_rural_unlock_rural_area", false);
            }
        };
        UIManager.inst.OpenPopup("UseItemCannotGoldPopup", puppara);
    }

    public void Init()
    {
        // Only a locked plot listens for city updates; an unlocked one is shown unless a building
        // already occupies the slot.
        if (Locked)
        {
            //invisible
            CityPlotController.SetVisible(this.SlotId, false);
            //sign
            locksign.SetActive(true);
            //inf event
            DB.DBManager.inst.DB_City.onDataUpdate += this.OnPlotsInfoDataChange;
        }
        else
        {
            if (!CitadelSystem.inst.CheckSlotHasBuilding(this.SlotId))
            {
                CityPlotController.SetVisible(this.SlotId, true);
            }

            locksign.SetActive(false);
        }


    }

    /// <summary>
    /// Returns the plot to its locked look, with full alpha on every sprite, inactive ones
    /// included, and lock colliders enabled again.
    /// </summary>
    public void Dispose()
    {
        //event
        DB.DBManager.inst.DB_City.onDataUpdate -= this.OnPlotsInfoDataChange;

        //alpha 
        SpriteRenderer[] children = base.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer item in children)
        {
            Color c = item.color;
            c.a = 1;
            item.color = c;
        }
        //lock
        locksign.SetActive(true);
        //effect
        canunlockeffect.SetActive(true);
        //event
        BoxCollider[] co = locksign.GetComponentsInChildren<BoxCollider>(true);
        if (co != null)
        {
            foreach (var c in co)
            {
                c.enabled = true;
            }
        }

    }

    private void OnPlotsInfoDataChange(long cityid)
    {
        // Acts only for the player's own city once the slot is unlocked. The handler is removed
        // first so the unlock sequence runs once.
        if (cityid == PlayerData.inst.cityId && !Locked)
        {
            //remove event
            DB.DBManager.inst.DB_City.onDataUpdate -= this.OnPlotsInfoDataChange;

            //remove box collider for fade
            BoxCollider[] cos = locksign.GetComponentsInChildren<BoxCollider>();
            if (cos != null)
            {
                foreach (var co in cos)
                {
                    co.enabled = false;
                }
            }

            //effect
            StartCoroutine(AfterUnlock());
        }
    }

    IEnumerator AfterUnlock()
    {
        // Waits focusBuildingTime before the effects start.
        yield return new WaitForSeconds(CitadelSystem.inst.CMP.focusBuildingTime);
        canunlockeffect.SetActive(false);

        //vfx
        VfxManager.Instance.CreateAndPlay(unlockeffectpath, transform.FindChild("unlockroot"));
        Animator anim = locksign.GetComponent<Animator>();
        if (null != anim)
        {
            anim.Play("tree_falldown");
        }


        // fade
        Hashtable param = iTween.Hash("from", 1, "to", 0, "time", playtime, "easetype", "Linear", "onupdatetarget", gameObject, "onupdate", "Fade", "oncompletetarget", gameObject, "oncomplete", "OnFadeComplete");
        iTween.ValueTo(gameObject, param);

    }

    void Fade(float value)
    {
        // Only active sprites are faded, since inactive children are not included here.
        SpriteRenderer[] children = base.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer item in children)
        {
            Color c = item.color;
            c.a = value;
            item.color = c;
        }
    }

    void OnFadeComplete()
    {
        StartCoroutine(ShowPlots());
    }

    IEnumerator ShowPlots()
    {

        yield return new WaitForSeconds(waittime);
        //plot
        CityPlotController.SetVisible(this.SlotId, true);

        //lock
        locksign.SetActive(false);
    }


}
