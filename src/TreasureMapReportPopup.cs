/*
 * Shows a treasure map report. OnShow converts the mail hashtable to JSON and deserializes it into
 * TreasureReport, writes the coordinates into the mail body, and builds one item renderer for each
 * reward entry inside the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class TreasureMapReportPopup : BaseReportPopup
{
    public class Parameter : BaseReportPopup.Parameter
    {
        /// <summary>
        /// Switches the reward title between the generic rewards text and the treasure text.
        /// </summary>
        public bool isKingdomTask = false;
    }

    public UIGrid Grid;
    public GameObject ItemPrefab;
    public UILabel LabelRewardTitle;

    [System.Serializable]
    public class TreasureReportData
    {
        public int k;
        public int x;
        public int y;
        public Dictionary<string, string> rewards;
    }

    [System.Serializable]
    public class TreasureReport
    {
        public TreasureReportData data;
    }


    private TreasureReport _report;
    private List<TreasureItemRenderer> _items = new List<TreasureItemRenderer>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter data = orgParam as Parameter;
        LabelRewardTitle.text = Utils.XLAT(data.isKingdomTask ? "id_rewards" : "id_uppercase_treasure");

        // Turning the hashtable into JSON and reading it back maps it onto the typed report
        // classes; the mail body must contain a {0} slot, which receives text such as "X:120
        // Y:45".
        string msg = Utils.Object2Json(param.hashtable);
        _report = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<TreasureReport>(msg);

        if (mailcontent)
        {
            string coordinates = string.Format("X:{0} Y:{1}", _report.data.x, _report.data.y);
            mailcontent.text = string.Format(maildata.GetBodyString(), coordinates);
        }

        if (headerTexture)
        {
            BuilderFactory.Instance.Build(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, false, true, true, string.Empty);
        }

        UpdateItems();
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    void ClearItems()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            var it = _items[i];
            it.gameObject.SetActive(true);
            // Destroy only takes effect at the end of the frame, so each item is detached at once
            // to keep the Grid.Reposition in UpdateItems from still laying it out.
            it.transform.parent = null;

            GameObject.Destroy(it.gameObject);
        }
        _items.Clear();
    }

    void UpdateItems()
    {
        // Clearing first stops repeated shows from stacking duplicate items.
        ClearItems();

        foreach (var pair in _report.data.rewards)
        {
            var item = Utils.DuplicateGOB(ItemPrefab);
            item.SetActive(true);

            long itemId = 0;
            int val = 0;
            // Each reward key is parsed as a long item id and each value as an int amount, e.g.
            // "1001":"3" gives item 1001 with amount 3.
            DB.DatabaseTools.UpdateData(pair.Key, ref itemId);
            DB.DatabaseTools.UpdateData(pair.Value, ref val);

            var renderer = item.GetComponent<TreasureItemRenderer>();
            renderer.SetData(itemId, val);
            _items.Add(renderer);
        }
        Grid.Reposition();
    }
}
