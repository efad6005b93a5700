using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Base of the mail and report popups: holds the opened mail (param.mail, maildata) and its
/// record (param.hashtable), shows the share icon for reports that may go to alliance chat, lists
/// the attachments as icons, and jumps to a map location named in the report.
/// </summary>
public class BaseReportPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        /// <summary>The mail's record, or the part of it the popup reads.</summary>
        public Hashtable hashtable;
        public AbstractMailEntry mail;
    }

    public UITexture headerTexture;
    public GameObject shareIcon;
    public UILabel title;
    /// <summary>Where the report took place (K/X/Y).</summary>
    public UILabel coordinate;
    /// <summary>Shows mailtime.</summary>
    public UILabel time;
    public UILabel mailcontent;
    /// <summary>The row holding the collect (or go-to) button.</summary>
    public GameObject btnCollectionBase;

    protected Parameter param;
    protected AbstractMailEntry maildata;

    /// <summary>Set by OnShareBtnClicked: whether the report may be shared now.</summary>
    protected bool canShare;

    /// <summary>The report's server time: the mail's, unless the popup sets another.</summary>
    protected long mailtime;

    /// <summary>Set by a report that lays out its own content in place of the usual sections.</summary>
    protected bool CustomStyle;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        TakeParameter(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        TakeParameter(orgParam);
        UpdateIconState();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        if (headerTexture != null)
            BuilderFactory.Instance.Release(headerTexture);
    }

    void TakeParameter(UIControler.UIParameter orgParam)
    {
        Parameter p = orgParam as Parameter;
        if (p == null)
            return;
        param = p;
        maildata = p.mail;
        if (param.hashtable == null && maildata != null)
            param.hashtable = maildata.data;
        if (maildata != null)
            mailtime = maildata.timeAsInt;
    }

    /// <summary>Shows the share icon for a report of the player's own that is shown in their mail (not one shared to them).</summary>
    protected virtual void UpdateIconState()
    {
        if (shareIcon != null)
            shareIcon.SetActive(maildata != null && !maildata.isShared && maildata.type != MailType.MAIL_TYPE_NORMAL);
    }

    /// <summary>Reports are shared to alliance chat: without an alliance there is no one to share with.</summary>
    public virtual void OnShareBtnClicked()
    {
        canShare = maildata != null && PlayerData.inst.allianceId > 0;
        if (!canShare)
            UIManager.inst.toast.Show(Utils.XLAT("toast_chat_share_no_alliance"));
    }

    /// <summary>The mail's attachments (items, resources, gold) as icons with their amounts.</summary>
    protected IconListComponentData AnalyzeCollectedRewards()
    {
        List<IconData> icons = new List<IconData>();
        Hashtable attachment = maildata != null && maildata.data != null ? maildata.data["attachment"] as Hashtable : null;
        if (attachment != null)
        {
            Hashtable items = attachment["item"] as Hashtable;
            if (items != null)
            {
                foreach (DictionaryEntry entry in items)
                {
                    long itemId;
                    long.TryParse(entry.Key.ToString(), out itemId);
                    ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
                    if (info == null)
                        continue;
                    IconData icon = new IconData(info.ImagePath, info.LocName, "x" + Utils.FormatThousands(entry.Value.ToString()));
                    icon.Data = itemId;
                    icons.Add(icon);
                }
            }
            Hashtable resources = attachment["resource"] as Hashtable;
            if (resources != null)
            {
                foreach (DictionaryEntry entry in resources)
                {
                    string name = entry.Key.ToString();
                    icons.Add(new IconData("Texture/BuildingConstruction/" + Utils.GetResoureSpriteName(name),
                        Utils.XLAT("id_" + name), "x" + Utils.FormatThousands(entry.Value.ToString())));
                }
            }
            if (attachment.ContainsKey("gold"))
            {
                icons.Add(new IconData("Texture/BuildingConstruction/" + Utils.GetResoureSpriteName("gold"),
                    Utils.XLAT("id_gold"), "x" + Utils.FormatThousands(Utils.TryParseLong(attachment, "gold").ToString())));
            }
        }
        return new IconListComponentData(icons);
    }

    /// <summary>Plays the collect animation of the mail's attached items.</summary>
    protected void CollectRewardsBase()
    {
        Hashtable attachment = maildata != null && maildata.data != null ? maildata.data["attachment"] as Hashtable : null;
        if (attachment == null)
            return;
        Hashtable items = attachment["item"] as Hashtable;
        if (items != null)
        {
            RewardsCollectionAnimator.Instance.Clear();
            foreach (DictionaryEntry entry in items)
            {
                long itemId;
                long.TryParse(entry.Key.ToString(), out itemId);
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
                if (info == null)
                    continue;
                ItemRewardInfo.Data itemReward = new ItemRewardInfo.Data();
                itemReward.icon = info.ImagePath;
                itemReward.count = (int)Utils.TryParseLong(items, entry.Key.ToString());
                RewardsCollectionAnimator.Instance.items.Add(itemReward);
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems(false);
    }

    /// <summary>Closes the mail screens and shows the location on the kingdom map.</summary>
    protected void GoToTargetPlace(long k, long x, long y)
    {
        UIManager.inst.CloseAllPopup();
        UIManager.inst.CloseDlg();
        LinkerHub.Instance.LHGotoTile(new LPTile { k = k, x = x, y = y });
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
