/*
 * Fills a trading-hall mail popup from the mail's data hashtable and, for gold rewards, keeps a
 * collect countdown running. OnShow calls Init, which first turns on the collect button,
 * receive-time label and reward widgets. Init then takes one of three paths. An "attachment" table
 * is turned into RewardData, and when it holds only gold the gold item is shown and a per-second
 * countdown starts. With no attachment but with "exchange_id" and "count" under "data", the
 * exchanged item is shown and the collect controls are hidden. Otherwise the reward widgets are
 * hidden. The countdown hangs on Oscillator's secondEvent, which OnHide removes, and
 * UpdateReceiveTime sets the label and button state from the mail's attachment status and
 * remaining time.
 */
using UnityEngine;
using System.Collections;
using DB;
using UI;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// 交易所的Mail显示，包括竞拍失败，竞拍成功的领取奖励界面
/// </summary>
public class TradingHallMailPopup : BaseReportPopup
{
    public RewardItemComponent ric;
    public ItemIconRenderer itemIconRender;
    public UIScrollView reportScrollView;
    public UILabel receiveTimeLabel;
    public UILabel receiveItemName;
    public UILabel receiveItemCount;

    /// <summary>
    /// Found in Init; UpdateReceiveTime looks it up again if it is still null.
    /// </summary>
    UIButton _btnCollect = null;

    private void Init()
    {
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false,
            string.Empty);
        NGUITools.SetActive(btnCollectionBase, true);
        NGUITools.SetActive(receiveTimeLabel.gameObject, true);
        NGUITools.SetActive(ric.gameObject, true);
        NGUITools.SetActive(itemIconRender.gameObject, true);
        _btnCollect = btnCollectionBase.GetComponentInChildren<UIButton>();

        // A missing key or a value that is not a Hashtable gives null here, which sends control
        // into the exchange-id path.
        Hashtable attachment = param.mail.data["attachment"] as Hashtable;
        if (null == attachment)
        {
            //attachment为空，判断是否还有Exchange Id
            Hashtable detailData = param.mail.data["data"] as Hashtable;
            if (null != detailData && detailData.ContainsKey("exchange_id") && detailData.ContainsKey("count"))
            {
                long exchangeId = 0;
                int amount = 0;
                // A failed parse leaves the value at 0. For example, a count that is not a number
                // is shown as "X0" once the exchange entry is found.
                long.TryParse(detailData["exchange_id"].ToString(), out exchangeId);                
                int.TryParse(detailData["count"].ToString(), out amount);

                var exchangeData = ConfigManager.inst.DB_ExchangeHall.Get(exchangeId);
                if(exchangeData != null)
                {
                    var detailItem = ConfigManager.inst.DB_Items.GetItem(exchangeData.itemId);
                    if (detailItem != null)
                    {
                        receiveItemName.text = detailItem.LocName;
                        // The enhancement level is appended to the name, e.g. Enhanced 3 turns the
                        // name "Sword" into "Sword+3".
                        if (exchangeData.Enhanced > 0)
                            receiveItemName.text += string.Format("+{0}", exchangeData.Enhanced);

                        receiveItemCount.text = "X"+ amount.ToString();
                        EquipmentManager.Instance.ConfigQualityLabelWithColor(receiveItemName, detailItem.Quality);
                    }

                    // The icon needs only the id, so it is set even when the item record lookup
                    // returned null.
                    itemIconRender.SetData(exchangeData.itemId, string.Empty, false);
                    //由于无法领取，将领取按键/领取时间隐藏
                    NGUITools.SetActive(btnCollectionBase, false);
                    NGUITools.SetActive(receiveTimeLabel.gameObject, false);
                }
            }
            else
            {
                //没有attachment 也没有exchange data，则将Reward hide
                NGUITools.SetActive(ric.gameObject, false);
                NGUITools.SetActive(itemIconRender.gameObject, false);
            }
        }
        else
        {
            var jsonData = Utils.Object2Json(attachment);
            var detailAttachment = JsonReader.Deserialize<RewardData>(jsonData);
            // Only a gold-only reward is drawn here. An attachment that has an item, or has no
            // gold, keeps the widgets as Init turned them on and starts no countdown.
            if (detailAttachment.item == null && detailAttachment.gold > 0)
            {
                var detailItem = ConfigManager.inst.DB_Items.GetItem("item_gold_1");
                if (detailItem != null)
                {
                    itemIconRender.SetData(detailItem.internalId, string.Empty, false);
                    receiveItemName.text = Utils.XLAT("id_gold");
                    receiveItemCount.text = detailAttachment.gold.ToString();
                    EquipmentManager.Instance.ConfigQualityLabelWithColor(receiveItemName, detailItem.Quality);
                }
                // Each show that reaches this branch adds one handler, and OnHide removes one, so
                // shows and hides have to stay paired.
                Oscillator.Instance.secondEvent += OnSecondEvent;
                // Called once right away so the label is correct before the first tick arrives.
                UpdateReceiveTime();
            }
        }

        // The content has just changed, so the scroll view is reset and its bounds recomputed for
        // the new layout.
        reportScrollView.ResetPosition();
        reportScrollView.restrictWithinPanel = true;
        reportScrollView.InvalidateBounds();
    }

    private void UpdateReceiveTime()
    {
        // This can run before Init has cached the button. Without a button the method returns and
        // leaves the label unchanged.
        if(_btnCollect == null)
        {
            _btnCollect = btnCollectionBase.GetComponentInChildren<UIButton>();
        }
        if (_btnCollect == null)
            return;
        // Received is checked before the timer, so a collected reward never shows a countdown. A
        // positive remaining time keeps collect enabled, and zero or less counts as expired.
        if (param.mail.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
        {
            receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
            _btnCollect.isEnabled = false;
            CancelInvoke();
        }
        else if (param.mail.AttachmentExpirationLeftTime > 0)
        {
            receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(param.mail.AttachmentExpirationLeftTime);
            _btnCollect.isEnabled = true;
        }
        else
        {
            receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
            _btnCollect.isEnabled = false;
            CancelInvoke();
        }
    }

    void OnSecondEvent(int time)
    {
        UpdateReceiveTime();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Init runs on every show and first shows all widgets, then this mail's branch hides
        // the ones it does not need.
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }
}
