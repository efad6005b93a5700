/*
 * Popup shown when the lord reaches a level. OnShow reads the level's point data, fills the level,
 * power and talent labels and the six reward slots, then records and reports the level. The close
 * button starts the reward collection animation and then closes the popup. OnClose resumes the
 * tutorial paused in OnShow and can ask CitadelSystem to open the popup again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class LordLevelUp : Popup
{
    
    public class Parameter : Popup.PopupParameter
    {
        public int level;
    }


    [Serializable]
    protected class Panel
    {
        public UILabel level;
        public UILabel power;
        public UILabel talentpoint;
        public UITexture lordimage;
        public UITexture headerbg;
        public List<ItemRewardInfo> items = new List<ItemRewardInfo>(6);
    }

    public int curLevel = 0;
    [SerializeField]
    private Panel panel;

    public void OnCloseButtonClick()
    {
        // StartCoroutine runs PlayCloseAnimation up to its first yield before returning. The
        // rewards are therefore queued and collection started before the next line closes the
        // popup.
        StartCoroutine(PlayCloseAnimation());
        OnAnimationFinished();
    }

    private IEnumerator PlayCloseAnimation()
    {
        HeroPointData hpd = ConfigManager.inst.DB_Hero_Point.GetHeroPointData(curLevel.ToString());
        if (hpd != null)
        {
            RewardsCollectionAnimator.Instance.Clear();
            // Each reward key is converted to an item id, and only its count and image are passed
            // to the animator.
            foreach (KeyValuePair<string, int> pair in hpd.Rewards.rewards)
            {
                long itemid = 0;
                DB.DatabaseTools.UpdateData(pair.Key, ref itemid);
                int itemcount = pair.Value;
                ItemStaticInfo isi = ConfigManager.inst.DB_Items.GetItem(itemid);

                ItemRewardInfo.Data irid = new ItemRewardInfo.Data();
                irid.count = itemcount;
                irid.icon = isi.ImagePath;
                RewardsCollectionAnimator.Instance.items.Add(irid);
            }
            RewardsCollectionAnimator.Instance.CollectItems(false);
        }

        yield return null;
    }

    private void OnAnimationFinished()
    {       
        UIManager.inst.ClosePopup(ID,new Popup.PopupParameter());       
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        TutorialManager.Instance.Pause();
        AudioManager.Instance.PlaySound("sfx_ui_levelup",false);
        curLevel = (orgParam as Parameter).level;
        HeroPointData hpd = ConfigManager.inst.DB_Hero_Point.GetHeroPointData(curLevel.ToString());
        // With no data for the level, the labels and slots keep their previous content. The
        // tutorial stays paused until the popup closes.
        if (hpd == null)
            return;

        panel.level.text = string.Concat(I2.Loc.ScriptLocalization.Get("barracks_02_uppercase_level", true), " ", hpd.Level);
        panel.power.text = "+" + hpd.Power;
        panel.talentpoint.text = "+" + hpd.SkillPoints;
        BuilderFactory.Instance.HandyBuild(panel.lordimage, PlayerData.inst.userData.PortraitPath, null);
        BuilderFactory.Instance.HandyBuild(panel.headerbg, "Texture/lord_level_up_banner", null);

        if (hpd.Rewards.rewards.Count != 6)
        {
            Debug.LogWarning("wrong rewards count!!!");
        }
        // Each reward fills the next slot in enumeration order. panel.items must hold at least as
        // many slots as there are rewards, or indexing throws.
        int count = 0;
        foreach (var r in hpd.Rewards.rewards)
        {
            long itemid = 0;
            DB.DatabaseTools.UpdateData(r.Key, ref itemid);
            int itemcount = r.Value;
            ItemRewardInfo.Data irid = new ItemRewardInfo.Data();


            ItemStaticInfo isi = ConfigManager.inst.DB_Items.GetItem(itemid);
            irid.name = I2.Loc.ScriptLocalization.Get(isi.Loc_Name_Id, true);
            irid.icon = isi.ImagePath;
            irid.count = itemcount;
            irid.quality = isi.Quality;
            irid.itemId = isi.internalId;

            panel.items[count].SeedData(irid);
            count++;
        }

        // Stores the shown level as last_notify_level in local stats, stamped with server time in
        // milliseconds, then sends the same level to the server.
        Hashtable htable = new Hashtable();
        htable["uid"] = PlayerData.inst.uid;
        htable["value"] = curLevel;
        htable["name"] = "last_notify_level";
        DB.DBManager.inst.DB_Stats.Update(htable, (long)(NetServerTime.inst.UpdateTime * 1000));
        MessageHub.inst.GetPortByAction("Hero:notifyLastLevel").SendRequest(Utils.Hash("uid", PlayerData.inst.uid, "level", curLevel), null);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        BuilderFactory.Instance.Release(panel.lordimage);
        TutorialManager.Instance.Resume();
        // The close button passes a new non-null parameter, so closing that way calls
        // CitadelSystem to open the level-up popup again.
        if (null != orgParam)
        {
            CitadelSystem.inst.OpenLordLevelUpPopUp();
        }
    }
}
