/*
 * A reward pool entry widget that shows either a blank placeholder or an item's localized name,
 * icon, count and quality-coloured frame. FeedData records the fields and always redraws through
 * UpdateUI. Taps go to a single callback through OnIteClicked, and Select only toggles the
 * selected marker.
 */
using UnityEngine;
using System;
using DB;
using I2.Loc;
using Table;
using UI;

public class RewardPoolItemRender : MonoBehaviour
{
    /// <summary>
    /// The prefix of the frame sprite name, with the color value appended; for example, color 2
    /// gives "tuintableframe2".
    /// </summary>
    private const string quality_fre = "tuintableframe";
    public UILabel itemCount;
    public UILabel itemName;
    public UITexture itemImage;
    public UISprite defaultImage;
    public UISprite colorImage;
    public GameObject selected;
    public GameObject newLabel;
    public Action<RewardPoolItemRender> OnItemClickedHandler;

    public bool Select
    {
        set { NGUITools.SetActive(selected, value); }
    }

    RewardPoolItemData data;
    public RewardPoolItemData Data
    {
        get
        {
            return data;
        }
    }

    long itemId;
    int count;
    int color;
    int grade;
    bool noData = false;
    /// <summary>
    /// Null marks the entry blank but keeps the last data and fields, so Data may still return the
    /// previous entry.
    /// </summary>
    public void FeedData(RewardPoolItemData data)
    {
        if (data == null)
        {
            noData = true;
        }
        else
        {
            noData = false;
            this.data = data;
            itemId = data.itemId;
            count = data.itemCount;
            color = data.color;
            grade = data.grade;
        }
        UpdateUI();
    }

    void UpdateUI()
    {
        if (noData)
        {
            // The blank state sets only the count, the name and the placeholder; itemImage,
            // colorImage and newLabel keep their previous state.
            itemCount.text = "X0";
            itemName.text = Utils.XLAT("BLANK");
            defaultImage.gameObject.SetActive(true);
        }
        else
        {
            defaultImage.gameObject.SetActive(false);

            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            // Without a config entry, the name, image and frame colour are not updated, but the
            // count and the rare label still are.
            if (itemInfo != null)
            {
                itemName.text = itemInfo.LocName;
                BuilderFactory.Instance.HandyBuild(itemImage, itemInfo.ImagePath, null);
                colorImage.spriteName = quality_fre + color;
            }
            itemCount.text = "X" + count.ToString();

            // Only grade 3 shows the label, filled with the uppercase rare text; any other grade
            // hides it.
            if (grade == 3)
            {
                newLabel.gameObject.SetActive(true);
                newLabel.GetComponentInChildren<UILabel>().text = ScriptLocalization.Get("id_uppercase_rare", true);
            }
            else
            {
                newLabel.gameObject.SetActive(false);
            }
        }
    }

    public void OnIteClicked()
    {
        if (OnItemClickedHandler != null)
        {
            OnItemClickedHandler(this);
        }
    }
}
