/*
 * Shows one bag item as a selectable slot. SetData looks the item up and draws its icon, quality
 * frame and bag count. A click opens the use popup, whose callback stores the chosen count,
 * toggles the selection marker and passes the choice on through OnItemSelected. Refresh and Clear
 * later redraw the count from the bag.
 */
using UnityEngine;
using UI;

public class FurnaceItem : MonoBehaviour {
    public UITexture background;
    public UITexture icon;
    public UILabel count;
    private long _itemId;
    public GameObject selectedGo;
    public int containIndex = -1; 
    private long _useCount;
    public System.Action<long, long> OnItemSelected; 

    /// <summary>
    /// Dispose releases the two textures built here.
    /// </summary>
    void SetUI(string iconPath, long itemCount,int quality = 0) {
        BuilderFactory.Instance.Build(icon, iconPath, null, true, false, true);
        BuilderFactory.Instance.Build(background, Utils.GetQualityImagePath(quality), null, true, false, true);
        count.text = itemCount.ToString();
    }

    public void Dispose() {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }

    public void SetData(long itemId) {
        _itemId = itemId;
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
        // An unknown id leaves the slot's visuals unchanged, but _itemId is still stored for later
        // refreshes.
        if (item != null) {
            long itemCount = ItemBag.Instance.GetItemCount(_itemId);
            SetUI(item.ImagePath, itemCount,item.Quality);
        }
    }

    public void Refresh() {
        long itemCount = ItemBag.Instance.GetItemCount(_itemId);
        // A chosen count caps the shown count: with bag 10 and chosen 3 it shows 3, with bag 2 it
        // shows 2, and with nothing chosen (0) it shows the full bag count.
        if (_useCount > 0 && itemCount > 0) {
            itemCount = System.Math.Min(itemCount, _useCount);
        }
        count.text = itemCount.ToString();
    }
    /// <summary>
    /// Clear
    /// </summary>
    /// <returns>True: Has item in this bag,False:No items</returns>
    public bool Clear() {
        long itemCount = ItemBag.Instance.GetItemCount(_itemId);
        // An emptied bag hides the whole slot, and the false result tells the caller that the grid
        // needs repositioning.
        if (itemCount <= 0) {
            NGUITools.SetActive(gameObject, false);
            return false;
        }
        count.text = itemCount.ToString();
        NGUITools.SetActive(selectedGo, false);
        return true;
    }

    public void OnClickHandler() {
        ItemUseOrBuyPopup.Parameter data = new ItemUseOrBuyPopup.Parameter();
        data.item_id = _itemId;
        data.type = ItemUseOrBuyPopup.Parameter.Type.UseItem;
        data.canZero = true;
        data.onSelectItemsCallBack = OnSelectedItem;
        UIManager.inst.OpenPopup("ItemUseOrBuyPopup", data);
    }

    void OnSelectedItem(long itemId, long count) {
        NGUITools.SetActive(selectedGo, count > 0);
        _useCount = count;
        if (OnItemSelected != null) {
            OnItemSelected(itemId, count);
        }
        // Choosing zero clears the selection and the label falls back to the bag count; for
        // example, bag 10 with 0 chosen shows 10.
        if (count == 0) {
            count = ItemBag.Instance.GetItemCount(itemId);
        }
        this.count.text = count.ToString();
    }

    public void OnItemPress() {
        Utils.DelayShowTip(_itemId, transform);
    }

    public void OnItemRelease() {
        Utils.StopShowItemTip();
    }
}
