using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UI;
using UnityEngine;

/// <summary>
/// Shortfall popup before an action (build, train, research, heal, forge): it lists the resources
/// and items missing for it and the gold that buys them; buying hands that gold to the action.
/// </summary>
public class BuildingResPopUp : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        /// <summary>
        /// Missing items: item id (or key) and how many are missing.
        /// </summary>
        public Dictionary<string, long> lackItem;

        /// <summary>
        /// Missing resources: resource name and how much is missing.
        /// </summary>
        public Dictionary<string, long> lackRes;

        /// <summary>
        /// Everything the action takes.
        /// </summary>
        public Hashtable requireRes;

        /// <summary>
        /// Text of the action button.
        /// </summary>
        public string action;

        public string title;

        public string content;

        /// <summary>
        /// Gold that buys what is missing.
        /// </summary>
        public long gold;

        /// <summary>
        /// Runs the action with the gold paid for what is missing.
        /// </summary>
        public Action<long> buyResourCallBack;
    }

    public UILabel m_Title;
    public UILabel m_Content;
    public UILabel m_Lack;
    public UILabel m_Action;
    public UILabel m_Gold;
    public UIButton m_BuyButton;
    public UIButton m_CloseButton;

    private Parameter _param;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        if (m_BuyButton != null)
        {
            EventDelegate.Add(m_BuyButton.onClick, OnBuyPressed);
        }
        if (m_CloseButton != null)
        {
            EventDelegate.Add(m_CloseButton.onClick, OnClosePressed);
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
            _param = new Parameter();
        }
        SetText(m_Title, _param.title);
        SetText(m_Content, _param.content);
        SetText(m_Action, _param.action);
        SetText(m_Gold, Utils.FormatThousands(_param.gold.ToString()));
        SetText(m_Lack, LackText());
        if (m_Gold != null && PlayerData.inst.hostPlayer != null && PlayerData.inst.hostPlayer.Currency < _param.gold)
        {
            m_Gold.color = Color.red;
        }
    }

    /// <summary>
    /// One line per missing resource, then per missing item: its name and the missing amount.
    /// </summary>
    private string LackText()
    {
        StringBuilder text = new StringBuilder();
        if (_param.lackRes != null)
        {
            foreach (KeyValuePair<string, long> pair in _param.lackRes)
            {
                if (pair.Value <= 0)
                {
                    continue;
                }
                text.Append(Utils.XLAT("id_" + pair.Key)).Append(": ").Append(Utils.FormatThousands(pair.Value.ToString())).Append('\n');
            }
        }
        if (_param.lackItem != null)
        {
            foreach (KeyValuePair<string, long> pair in _param.lackItem)
            {
                if (pair.Value <= 0)
                {
                    continue;
                }
                text.Append(ItemName(pair.Key)).Append(": ").Append(pair.Value).Append('\n');
            }
        }
        return text.ToString().TrimEnd('\n');
    }

    private static string ItemName(string key)
    {
        long id;
        ItemStaticInfo info = null;
        if (long.TryParse(key, out id))
        {
            info = ConfigManager.inst.DB_Items.GetItem(id);
        }
        else
        {
            info = ConfigManager.inst.DB_Items.GetItem(key);
        }
        return info != null ? Utils.XLAT(info.Loc_Name_Id) : key;
    }

    private static void SetText(UILabel label, string text)
    {
        if (label != null)
        {
            label.text = text ?? string.Empty;
        }
    }

    /// <summary>
    /// Closes and runs the action with the gold of what is missing.
    /// </summary>
    public void OnBuyPressed()
    {
        Parameter param = _param;
        Close();
        if (param != null && param.buyResourCallBack != null)
        {
            param.buyResourCallBack(param.gold);
        }
    }

    public void OnClosePressed()
    {
        Close();
    }
}
