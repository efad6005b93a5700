/*
 * One row in the tower war log's revenge list. SetData chooses between two modes: a positive
 * endTime shows the mine image and a strike-back button, and otherwise the row shows the coin
 * reward with its count and a revenge button. The row reports its toggle state to its owner
 * through OnItemSelected, and after either action it asks the owner to close the log popup. Clear
 * detaches the per-second handler and the callbacks and releases the texture and icon before the
 * row is reused.
 */
using UnityEngine;
using System;
using Elements;
using UI;

public class MerlinTowerWarRevengeItem : MonoBehaviour
{
    public UILabel playerName;
    public Icon rewardIcon;
    public UITexture texture;
    public UILabel postion;
    public GameObject background;

    public UILabel remainTimeValue;
    private long endTime;

    /// <summary>
    /// Invoked once RefreshTime finds no time left.
    /// </summary>
    public Action OnRevengeDisappear;
    public Action<long, bool> OnItemSelected;

    private MerlinTowerWarLogRevengeData _revengeData;

    public Action OnCloseLogPopup;

    private bool _selected;

    public GameObject selectedGo;
    public UIButton revegenBt;
    public UIButton strikeBackbt;

    public void SetData(MerlinTowerWarLogRevengeData revengeData)
    {
        _revengeData = revengeData;
       
        postion.text = _revengeData.Location;

        remainTimeValue.text = string.Empty;

        // Selection is reset on every SetData because the list reuses rows for other entries.
        Selected = false;
        if (_revengeData.endTime > 0)
        {
            // Texture
            if (texture)
            {
                texture.gameObject.SetActive(true);
                ConfigManager.inst.DB_MagicTowerMain.GetData(_revengeData.mineId);
                MagicTowerMainInfo info = ConfigManager.inst.DB_MagicTowerMain.GetData(_revengeData.mineId);
                if (info == null)
                {
                    // When the mine id has no config, the player's current tower level supplies
                    // the image.
                    info = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;

                }
                if (info != null)
                {
                    BuilderFactory.Instance.HandyBuild(texture, info.MineImagePath, null, true, false);
                }
            }
            rewardIcon.gameObject.SetActive(false);
            revegenBt.gameObject.SetActive(false);
            strikeBackbt.gameObject.SetActive(true);
        }
        else
        {
            strikeBackbt.gameObject.SetActive(false);
            rewardIcon.gameObject.SetActive(true);
            texture.gameObject.SetActive(false);
            revegenBt.gameObject.SetActive(true);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem("item_magic_tower_coin_1");
            ItemStaticInfo info = itemInfo;
            if (info != null)
            {
                IconData iconData = new IconData();
                iconData.image = info.ImagePath;
                // The single content string carries the reward count shown on the icon.
                iconData.contents = new string[] { string.Empty };
                iconData.contents[0] = _revengeData.count.ToString();
                iconData.Data = info.internalId;
                rewardIcon.StopAutoFillName();
                rewardIcon.StartAutoTip();
                rewardIcon.FeedData(iconData);
            }
        }
        playerName.text = _revengeData.name;
    }

    public void SetBackageGround(bool visable)
    {
        background.SetActive(visable);
    }

    public bool Selected
    {
        get
        {
            return _selected;
        }

        set
        {
            _selected = value;
            if (selectedGo)
            {
                selectedGo.SetActive(_selected);
            }

        }
    }

    public void OnToggleClick()
    {
        Selected = !Selected;
        if (_revengeData != null && OnItemSelected != null)
        {
            // The owner receives the entry id and the new state. The Selected setter alone never
            // calls this, so the list's SelectedAll sends no notification.
            OnItemSelected(_revengeData.id, _selected);
        }
    }

    void RefreshTime()
    {
        // Remaining time is measured against server time. At zero or below, the row stops
        // listening to the second ticks and reports that the revenge has expired.
        long time = endTime - NetServerTime.inst.ServerTimestamp;
        if (time > 0L)
        {
            remainTimeValue.text =Utils.FormatTime(time,false,false,true);
        }
        else
        {
            remainTimeValue.text = string.Empty;
            Oscillator.Instance.secondEvent -= OnProcess;
            if (OnRevengeDisappear != null)
            {
                OnRevengeDisappear.Invoke();
            }
        }
    }

    public void OnStrikeBackBtPress()
    {
        if (_revengeData != null)
        {
            // A negative pageIndex leads to the unoccupied toast instead of a strike-back.
            if (_revengeData.pageIndex > -1)
            {
                // Strike-back is allowed only when the target's mine level equals the player's
                // current tower mine level; otherwise a toast names the target.
                if (_revengeData.mineLevel != MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo.MineLevel)
                {
                    string message =  Utils.XLAT("toast_cannot_revenge_different_level", new string[] { "0", _revengeData.FullName });
                    UIManager.inst.toast.Show(message);
                    return;
                }
                MerlinTowerPayload.Instance.StrikeBack(_revengeData.pageIndex ,_revengeData.index);
                if (OnCloseLogPopup != null)
                {
                    OnCloseLogPopup();
                }
            }
            else
            {
                string message = Utils.XLAT("toast_tower_unoccupied_cannot_revenge", new string[] { "0", _revengeData.FullName });
                UIManager.inst.toast.Show(message);
            }
        }
    }

    public void OnRevengeBtPress()
    {
        MerlinTowerPayload.Instance.Revenge(_revengeData.uid);

        if (OnCloseLogPopup != null)
        {
            OnCloseLogPopup();
        }
    }

    public void Clear()
    {
        Oscillator.Instance.secondEvent -= OnProcess;
        // The callbacks are dropped so a hidden, reused row does not call into its previous owner;
        // the list assigns them again on each SetData.
        OnRevengeDisappear = null;
        OnItemSelected = null;
        if(texture != null)
        {
            BuilderFactory.Instance.Release(texture);
        }
        if(rewardIcon != null)
        {
            rewardIcon.Dispose();
        }
    }

    void OnProcess(int time)
    {
        RefreshTime();
    }
}
