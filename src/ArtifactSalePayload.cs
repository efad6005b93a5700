/*
 * A lazily created singleton that wraps the artifact sale server calls and opens the artifact
 * popups and dialogs. Load and buy responses are decoded into one shared list of
 * ArtifactSpecialSaleData, and each successful decode replaces that list's contents. Equip,
 * unequip and replace only pass the server result to the caller. The Show methods for the sale
 * store and inventory first reload sale data, and open the UI only when that request succeeds.
 */
using DB;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class ArtifactSalePayload
{
    private static ArtifactSalePayload _instance;
    public static ArtifactSalePayload Instance 
    {
        get 
        {
            if (_instance == null)
                _instance = new ArtifactSalePayload();
            return _instance;
        }
    }

    private List<ArtifactSpecialSaleData> _artifactSpecialSaleDataList = new List<ArtifactSpecialSaleData>();

    /// <summary>
    /// Returns the live list, not a copy, so callers see it cleared and refilled by later decodes.
    /// </summary>
    public List<ArtifactSpecialSaleData> GetArtifactSpecialSaleDataList() { return _artifactSpecialSaleDataList; }

    #region public
    /// <summary>
    /// Request from server
    /// </summary>
    /// <param name="callback"></param>
    public void RequestServerData(System.Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("world_id", PlayerData.inst.userData.world_id);
        // The caller's callback runs after Decode, so it can read the refreshed list. On failure
        // the list is left as it was.
        RequestManager.inst.SendRequest("Artifact:loadArtifactSale", postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as Hashtable);
            }
            if (callback != null)
                callback(ret, data);
        }, true);
    }

    /// <summary>
    /// Buy limited artifact
    /// </summary>
    /// <param name="artifactShopId"></param>
    /// <param name="buyCount"></param>
    /// <param name="callback"></param>
    public void BuyLimitedArtifact(long artifactShopId, int buyCount, System.Action<bool, object> callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("world_id", PlayerData.inst.userData.world_id);
        postData.Add("config_id", artifactShopId);
        // ArtifactConfirmBuyPopup always passes 1 here.
        postData.Add("amount", buyCount);
        RequestManager.inst.SendRequest("Artifact:buyArtifact", postData, (ret, data) =>
        {
            if (ret)
            {
                // Buy responses are decoded like load responses. A successful response without
                // artifact_sale empties the list, because Decode clears it first.
                Decode(data as Hashtable);
            }
            if (callback != null)
                callback(ret, data);
        }, true);
    }

    /// <summary>
    /// equip an limited artifact
    /// </summary>
    /// <param name="purchasedIndex"></param>
    /// <param name="artifactId"></param>
    /// <param name="callback"></param>
    public void EquipLimitedArtifact(long purchasedIndex, long artifactId, System.Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("index", purchasedIndex);
        postData.Add("artifact_id", artifactId);
        // The result is not decoded here, so the sale list is unchanged by equip, unequip and
        // replace.
        RequestManager.inst.SendRequest("Artifact:equipLimit", postData, (ret, data) =>
        {
            if (callback != null)
                callback(ret, data);
        }, true);
    }

    /// <summary>
    /// remove the limited artifact
    /// </summary>
    /// <param name="purchasedIndex"></param>
    /// <param name="artifactId"></param>
    /// <param name="callback"></param>
    public void RemoveLimitedArtifact(long purchasedIndex, long artifactId, System.Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("index", purchasedIndex);
        postData.Add("artifact_id", artifactId);
        RequestManager.inst.SendRequest("Artifact:unequipLimit", postData, (ret, data) =>
        {
            if (callback != null)
                callback(ret, data);
        }, true);
    }

    /// <summary>
    /// replace the limited artifact
    /// </summary>
    /// <param name="oldPurchasedIndex"></param>
    /// <param name="oldArtifactId"></param>
    /// <param name="newPurchasedIndex"></param>
    /// <param name="newArtifactId"></param>
    /// <param name="callback"></param>
    public void ReplaceLimitedArtifact(long oldPurchasedIndex, long oldArtifactId, long newPurchasedIndex, long newArtifactId, System.Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("old_index", oldPurchasedIndex);
        postData.Add("old_artifact_id", oldArtifactId);
        postData.Add("new_index", newPurchasedIndex);
        postData.Add("new_artifact_id", newArtifactId);
        RequestManager.inst.SendRequest("Artifact:replaceLimit", postData, (ret, data) =>
        {
            if (callback != null)
                callback(ret, data);
        }, true);
    }

    /// <summary>
    /// Enter the **Details** dialog
    /// </summary>
    /// <param name="artifactId"></param>
    public void ShowArtifactDetail(long artifactId)
    {
        UIManager.inst.OpenPopup("Artifact/ArtifactDetailsPopup", new ArtifactDetailsPopup.Parameter() { artifactId = artifactId});
    }

    /// <summary>
    /// Enter the **Confirm Buy** dialog
    /// </summary>
    /// <param name="artifactShopId"></param>
    /// <param name="normalPrice"></param>
    /// <param name="specialPrice"></param>
    /// <param name="onBuyFinished"></param>
    public void ShowArtifactBuyConfirm(long artifactShopId, long normalPrice, long specialPrice = -1, System.Action onBuyFinished = null)
    {
        UIManager.inst.OpenPopup("Artifact/ArtifactConfirmBuyPopup", new ArtifactConfirmBuyPopup.Parameter() 
        { artifactShopId = artifactShopId, normalPrice = normalPrice, specialPrice = specialPrice, onBuyFinished = onBuyFinished });
    }

    /// <summary>
    /// Enter the **Sale** dialog
    /// </summary>
    public void ShowArtifactSaleStore()
    {
        // This overload has no callback, so a failed load opens nothing and reports nothing.
        RequestServerData((ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenDlg("Artifact/ArtifactSaleStoreDlg", null, true, true, true);
            }
        });
    }

    /// <summary>
    /// Enter the *Sale* dialog
    /// </summary>
    /// <param name="callback"></param>
    public void ShowArtifactSaleStore(System.Action<bool, object> callback)
    {
        RequestServerData((ret, data) =>
        {
            if (ret)
                UIManager.inst.OpenDlg("Artifact/ArtifactSaleStoreDlg", null, true, true, true);
            if (callback != null)
                callback(ret, data);
        });
    }

    /// <summary>
    /// Enter the *Inventory* dialog
    /// </summary>
    /// <param name="callback"></param>
    public void ShowArtifactBuyInventory(System.Action<bool, object> callback = null)
    {
        RequestServerData((ret, data) =>
        {
            if (ret)
                Utils.ShowArtifactBuyInventory();
            if (callback != null)
                callback(ret, data);
        });
    }

    #endregion

    #region private
    /// <summary>
    /// Decode data from server
    /// </summary>
    /// <param name="data"></param>
    private void Decode(Hashtable data)
    {
        // The list is cleared first, so null data or a missing or non-Hashtable artifact_sale
        // leaves it empty.
        _artifactSpecialSaleDataList.Clear();
        if (data != null)
        {
            if (data.ContainsKey("artifact_sale"))
            {
                Hashtable saleTable = data["artifact_sale"] as Hashtable;
                if (saleTable != null)
                {

                    foreach (object sale in saleTable.Values)
                    {
                        Hashtable saleData = sale as Hashtable;
                        // A value that is not a Hashtable still adds an undecoded
                        // ArtifactSpecialSaleData, so the list count equals the number of values.
                        // The order follows Hashtable enumeration, not server order.
                        ArtifactSpecialSaleData artifactSpecialData = new ArtifactSpecialSaleData();
                        if (saleData != null)
                            artifactSpecialData.Decode(saleData);
                        _artifactSpecialSaleDataList.Add(artifactSpecialData);
                    }
                }
            }
        }
    }
    #endregion
}
