/*
 * Lists every wonder package as a gift item for one receiver. OnShow stores the receiver id, hides
 * the template and requests how many of each gift were already sent in this world. The callback
 * stores that Hashtable and rebuilds the list, passing each item its sent count and the shared
 * multiplier. The gift log button opens the history popup.
 */
using UnityEngine;
using System.Collections;
using UI;
using System.Collections.Generic;

public class WonderGiftDlg : Dialog {

    public class Parameter : Dialog.DialogParameter
    {
        public long receiverId;
    }

    [SerializeField] protected WonderGiftItem m_template;
    [SerializeField] protected UIGrid m_container;
    [SerializeField] protected UIScrollView m_scrollView;

    /// <summary>
    /// Reply of the sent-amount request; it is null until the reply arrives, or when the reply is
    /// not a Hashtable.
    /// </summary>
    protected Hashtable m_sendCounter;
    protected long m_receiverId;
    protected List<WonderGiftItem> m_allWonderGiftItem = new List<WonderGiftItem>();


    protected long getSendGiftCount(long giftInternalId)
    {
        // Without counters, every gift counts as 0 sent.
        if (null == m_sendCounter)
            return 0;

        long giftInID = 0;
        giftInID = giftInternalId;

        long result = 0;
        // Counts are keyed by the gift's internal id written as a decimal string, so id 12 reads
        // the key 12.
        DB.DatabaseTools.UpdateData(m_sendCounter, giftInID.ToString(), ref result);
        return result;
    }

    protected long GetPackageMultiFactor()
    {
        // Without counters, the multiplier is 1.
        if (null == m_sendCounter)
            return 1;

        long result = 1;
        DB.DatabaseTools.UpdateData(m_sendCounter, "multiplier", ref result);
        return result;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter tmpOrgParam = orgParam as Parameter;
        // A missing parameter, or one of another type, gives receiver 0.
        m_receiverId = null == tmpOrgParam ? 0 : tmpOrgParam.receiverId;

        // The template only serves as the clone source for AddGiftItem and stays hidden.
        m_template.gameObject.SetActive(false);

		RequestManager.inst.SendRequest("wonder:getKingGiftSentAmount", new Hashtable() {
            { "world_id", PlayerData.inst.userData.world_id } }, onRequestCallBack);
    }

    protected void onRequestCallBack(bool result, object data)
    {
        // Stored even when result is false. A non-Hashtable reply makes m_sendCounter null, so
        // counts fall back to 0 and the multiplier to 1.
        m_sendCounter = data as Hashtable;

        UpdateUI ();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

    }

    protected void UpdateUI()
    {
        UpdateGiftItemList();
    }

    protected void UpdateGiftItemList()
    {
        DestroyAllHistoryItem();
        List<WonderPackageInfo> allPackageInfo = ConfigManager.inst.DB_WonderPackage.GetAllWonderPackageInfo();
        foreach (var info in allPackageInfo)
		{
			WonderGiftItem item = AddGiftItem();
			item.setData(info, getSendGiftCount(info.internalId), m_receiverId, GetPackageMultiFactor());
		}

        m_container.repositionNow = true;
        m_container.Reposition();
        // Movement is unrestricted during the reset and momentum is cleared; horizontal scrolling
        // is restored afterwards.
        m_scrollView.movement = UIScrollView.Movement.Unrestricted;
        m_scrollView.ResetPosition();
        m_scrollView.currentMomentum = Vector3.zero;
        m_scrollView.movement = UIScrollView.Movement.Horizontal;
    }

    protected void DestroyAllHistoryItem()
    {
        foreach (var item in m_allWonderGiftItem)
        {
            // Unity's bool check skips items that were already destroyed elsewhere.
            if (item)
            {
               GameObject.Destroy(item.gameObject);
            }
        }
        m_allWonderGiftItem.Clear();
    }

    protected WonderGiftItem AddGiftItem()
    {
        GameObject oItemObj = GameObject.Instantiate(m_template.gameObject);
        oItemObj.transform.SetParent(m_container.transform);
        oItemObj.transform.localScale = Vector3.one;
        // Clones carry the template's inactive state, so each one is activated after parenting.
        oItemObj.SetActive(true);
        

        WonderGiftItem itemComp = oItemObj.GetComponent<WonderGiftItem>();
        m_allWonderGiftItem.Add(itemComp);
        return itemComp;
    }
    
    public void OnButtonGiftLogClicked()
    {
        UIManager.inst.OpenPopup("Wonder/WonderGiftHistoryPopup", null);
    }
}
