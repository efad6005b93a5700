/*
 * Shows an alliance trade mail. OnShow deserializes the hashtable's "data" entry into ATData, and
 * Init fills the sender icon with coordinates, the mail body, and the reward list. AnalyzeRewards
 * treats the resource map in one of two ways, depending on the mail type. For system goods-trade
 * mails, each key is an item id. For other mails, a fixed food, wood, ore and silver set is shown.
 * The location handler jumps to the sender's k, x and y.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UI;

public class AllianceTradePopup : BaseReportPopup {
    //=========================================
    //contents
    public Icon ai;
    public UILabel content;
    public RewardItemComponent ric;

    public class ATData {
        public int k, x, y;
        public int portrait;
        public string icon;
        public int lord_title;
        public string name;
        /// <summary>
        /// For system goods-trade mails the keys are item ids as strings. For other mails the keys
        /// are resource names, and each value is an amount.
        /// </summary>
        public Dictionary<string, long> resource;
        //item name.int数量
    }

    public const string iconpath = "Texture/BuildingConstruction/";

    private ATData atd;

    private void Init() {
        // The coordinate text is built with a leading space, so x 10 and y 20 become " X:10 Y:20".
        string XY = " " + "X:" + atd.x.ToString() + " " + "Y:" + atd.y.ToString();
        ai.FeedData(new IconData(DB.UserData.GetPortraitIconPath(atd.portrait),
            atd.icon, atd.lord_title, atd.name, XY));
        content.text = param.mail.GetBodyString();
        AnalyzeRewards();
    }

    // 分析一下奖励
    private void AnalyzeRewards() {
        List<IconData> _list = new List<IconData>();
        if (atd.resource != null) {
            var sys = param.mail.type == MailType.MAIL_TYPE_SYSTEM_GOODS_TRAID;
            IconData _data = null;
            if (sys) {
                foreach (var a in atd.resource) {
                    var id = 0L;
                    // A key that fails to parse leaves id at 0. A key whose item is not found in
                    // DB_Items is skipped.
                    long.TryParse(a.Key, out id);
                    var c = a.Value;
                    var item = ConfigManager.inst.DB_Items.GetItem(id);
                    if (item != null) {
                        string _path = item.ImagePath;
                        string _name = item.LocName;
                        // In this path the amount is shown raw, with no short-thousands
                        // formatting.
                        _data = new IconData(_path, _name, "+" + c);
                        _list.Add(_data);
                    }
                    ;
                }
            }
            else {
                long count = 0;
                string _value = "0";
                // TryGetValue sets count to 0 for a missing key, so this path always adds exactly
                // four entries, with "+0" or its formatted form for absent resources.
                atd.resource.TryGetValue("food", out count);
                _value = Utils.FormatShortThousandsLong(count);
                _data = new IconData("Texture/BuildingConstruction/food_icon", I2.Loc.ScriptLocalization.Get("id_food", true),
                    "+" + _value);
                _list.Add(_data);

                atd.resource.TryGetValue("wood", out count);
                _value = Utils.FormatShortThousandsLong(count);
                _data = new IconData("Texture/BuildingConstruction/wood_icon", I2.Loc.ScriptLocalization.Get("id_wood", true),
                    "+" + _value);
                _list.Add(_data);

                atd.resource.TryGetValue("ore", out count);
                _value = Utils.FormatShortThousandsLong(count);
                _data = new IconData("Texture/BuildingConstruction/ore_icon", I2.Loc.ScriptLocalization.Get("id_ore", true),
                    "+" + _value);
                _list.Add(_data);

                atd.resource.TryGetValue("silver", out count);
                _value = Utils.FormatShortThousandsLong(count);
                _data = new IconData("Texture/BuildingConstruction/silver_icon", I2.Loc.ScriptLocalization.Get("id_silver", true),
                    "+" + _value);
                _list.Add(_data);
            }
        }
        IconListComponentData companyData = new IconListComponentData(_list);
        ric.FeedData(companyData);
    }

    public void OnLocationCliked() {
        GoToTargetPlace(atd.k, atd.x, atd.y);
    }

    //回调处理之类的
    public override void OnShow(UIControler.UIParameter orgParam = null) {
        base.OnShow(orgParam);
        string _json = Utils.Object2Json(param.hashtable["data"]);
        // Init reads atd, so deserialization has to come first.
        atd = JsonReader.Deserialize<ATData>(_json);
        Init();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null) {
        base.OnHide(orgParam);
    }
}
