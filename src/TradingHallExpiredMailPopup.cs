/*
 * Fills a mail popup for a trading hall good that has expired. On each show, Init reads
 * exchange_id and quantity from the mail's data table and looks up the exchange config and item.
 * It then fills the name (with "+n" for enhanced goods), the quality colour, the count and the
 * icon. The stored enhancement level is passed to the item tips, and the skip button closes the
 * popup before opening the trading hall.
 */
using UnityEngine;
using UI;
using System.Collections;

public class TradingHallExpiredMailPopup : BaseReportPopup
{
    public ItemIconRenderer itemIconRender;
    public UIScrollView reportScrollView;

    public UILabel expiredItemName;
    public UILabel expiredItemCount;

    UIButton _btnSkip;

    int _enhanced = 0;

    void Init()
    {
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true);
        _btnSkip = btnCollectionBase.GetComponentInChildren<UIButton>();

        // The skip button is enabled only while the player's exchange switch is on.
        if (_btnSkip)
            _btnSkip.isEnabled = PlayerData.inst.ExchangeSwitch;

        // update icon, name, count.
        Hashtable mailData = param.mail.data["data"] as Hashtable;
        if (mailData != null)
        {
            if (mailData.ContainsKey("exchange_id") && mailData.ContainsKey("quantity"))
            {
                long exchangeId = 0;
                int quantity = 0;
                // A value that does not parse leaves 0, for which the config lookup decides the
                // result.
                long.TryParse(mailData["exchange_id"].ToString(), out exchangeId);
                int.TryParse(mailData["quantity"].ToString(), out quantity);

                ExchangeHallInfo info = ConfigManager.inst.DB_ExchangeHall.Get(exchangeId);
                if (info != null)
                {
                    ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(info.itemId);
                    if (itemInfo != null)
                    {
                        expiredItemName.text = itemInfo.LocName;
                        // For example, Enhanced 3 appends "+3" to the localized name.
                        if (info.Enhanced > 0)
                            expiredItemName.text += string.Format("+{0}", info.Enhanced);
                        expiredItemCount.text = "X" + quantity.ToString();
                        _enhanced = info.Enhanced;
                        EquipmentManager.Instance.ConfigQualityLabelWithColor(expiredItemName, itemInfo.Quality);
                    }

                    itemIconRender.SetData(info.itemId, string.Empty, false);
                    // The button row is shown only once a matching exchange config entry is found,
                    // even if the item lookup fails.
                    NGUITools.SetActive(btnCollectionBase, true);
                }
            }
        }

        reportScrollView.ResetPosition();
        reportScrollView.restrictWithinPanel = true;
        reportScrollView.InvalidateBounds();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Init();
    }

    /// <summary>
    /// Closes this popup first, then asks the payload to open the trading hall with argument 1.
    /// </summary>
    public void OnSkipBtnPressed()
    {
        OnCloseBtnPressed();
        TradingHallPayload.Instance.ShowFirstScene(1);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Press shows a delayed tip, release cancels it, and click shows it at once; each passes the
    /// enhancement stored by Init.
    /// </summary>
    public void OnItemPress()
    {
        if (itemIconRender == null)
        {
            return;
        }

        int _enhanced = this._enhanced;
        Utils.DelayShowTip(itemIconRender.ItemId, itemIconRender.transform, 0, 0, _enhanced);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClick()
    {
        if (itemIconRender == null)
        {
            return;
        }

        int _enhanced = this._enhanced;
        Utils.ShowItemTip(itemIconRender.ItemId, itemIconRender.transform, 0, 0, _enhanced);
    }
}
