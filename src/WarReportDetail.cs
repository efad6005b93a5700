/*
 * A popup that lists attacker and defender troop cards for a war report. OnShow copies the
 * dictionaries from its Parameter into fields and calls Init. Init clones the troopDetailItem
 * template once per owner, stacks the clones downward by their measured heights, and records each
 * clone in pool. OnHide calls Reset, which returns every clone to PrefabManagerEx and makes the
 * template visible again, so each show starts from a fresh list. The troop, dragon and legend maps
 * share owner-name keys, and a card gets a dragon or legends only when its key is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class WarReportDetail : UI.Popup
{
    /// <summary>
    /// Arguments for OnShow; any dictionary or mail left null keeps the popup's current value
    /// instead of replacing it.
    /// </summary>
    public class Parameter : PopupParameter
    {
        public Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> pattackertroopdetail = null;
        public Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> pdefendertroopdetail = null;
        public Dictionary<string, Hashtable> pdefenderdragon = null;
        public Dictionary<string, Hashtable> pattackerdragon = null;
        public Dictionary<string, List<Hashtable>> pdefenderlegend = null;
        public Dictionary<string, List<Hashtable>> pattackerlegend = null;
        public bool needDragon = true;
        public AbstractMailEntry mail = null;
        public bool showLegend = true;
    }

    AbstractMailEntry mail = null;
    public TroopDetailItem troopDetailItem = null;
    public GameObject range = null;
    public GameObject attackerheader = null;
    public GameObject defenderheader = null;
    public UILabel notroop = null;
    bool needdragon = true;
    bool showLegend = true;
    /// <summary>
    /// Every clone spawned by Init; Reset destroys each one and empties this list.
    /// </summary>
    List<GameObject> pool = new List<GameObject>();
    /// <summary>
    /// Maps an owner name to a map of unit type to soldier rows, the shape that
    /// SummarizeTroopDetail fills.
    /// </summary>
    Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> attackertroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
    Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>> defendertroopdetail = new Dictionary<string, Dictionary<string, List<SoldierInfo.Data>>>();
    Dictionary<string, Hashtable> attackerdragon = new Dictionary<string, Hashtable>();
    Dictionary<string, Hashtable> defenderdragon = new Dictionary<string, Hashtable>();
    Dictionary<string, List<Hashtable>> attackerlegend = new Dictionary<string, List<Hashtable>>();
    Dictionary<string, List<Hashtable>> defenderlegend = new Dictionary<string, List<Hashtable>>();
    void Init()
    {
        //成员队伍
        float posY = troopDetailItem.transform.localPosition.y;
        // posY starts at the template's own y, so the first card sits where the template is. Each
        // later card goes its measured height plus 10 units lower.
        foreach (var troop in attackertroopdetail)
        {
            GameObject go = PrefabManagerEx.Instance.Spawn(troopDetailItem.gameObject, troopDetailItem.transform.parent);
            pool.Add(go);
            Vector3 pos = troopDetailItem.transform.localPosition;
            pos.y = posY;
            go.transform.localPosition = pos;
            TroopDetailItem.Data data = new TroopDetailItem.Data();
            // Attacker owner names are shown as given, while defender names below go through
            // Utils.XLAT.
            data.ownername = troop.Key;
            data.soldiers = troop.Value;
            if (attackerdragon.ContainsKey(troop.Key))
            {
                data.dragondata = attackerdragon[troop.Key];
            }
            if (attackerlegend.ContainsKey(troop.Key))
            {
                data.legends = attackerlegend[troop.Key];
            }
            data.needdragon = needdragon;
            data.showLegend = showLegend;

            TroopDetailItem item = go.GetComponent<TroopDetailItem>();
            item.SeedData(data);
            // The height is measured after SeedData, so it reflects the filled card.
            float itemHeight = NGUIMath.CalculateRelativeWidgetBounds(go.transform).size.y;
            posY = posY - itemHeight - 10.0f;
        }
        // The attacker header is shown only when there is at least one attacker.
        if (attackertroopdetail.Count == 0)
        {
            attackerheader.SetActive(false);
        }
        else
        {
            attackerheader.SetActive(true);
        }
        //防御队伍
        posY = posY - 20.0f;
        // The defender header goes 20 units below the last attacker card, and defender cards start
        // just below its measured height.
        Vector3 vPos = defenderheader.transform.localPosition;
        vPos.y = posY;
        defenderheader.transform.localPosition = vPos;
        posY = posY - NGUIMath.CalculateRelativeWidgetBounds(defenderheader.transform).size.y;
        float posY2 = posY;
        // True means the defender cards are drawn. The only case that shows the
        // "no troop" label is a single defender whose soldier list is empty.
        bool drawDefenders = true;
        // With no defenders at all, drawDefenders stays true, the loop draws nothing and the label
        // stays hidden.
        if (defendertroopdetail.Count == 1)
        {
            foreach (var troop in defendertroopdetail)
            {
                if (troop.Value.Count == 0)
                {
                    drawDefenders = false;
                }
            }
        }
        if (drawDefenders)
        {
            foreach (var troop in defendertroopdetail)
            {
                GameObject go = PrefabManagerEx.Instance.Spawn(troopDetailItem.gameObject, troopDetailItem.transform.parent);
                pool.Add(go);
                Vector3 pos = troopDetailItem.transform.localPosition;
                pos.y = posY2;
                go.transform.localPosition = pos;


                TroopDetailItem.Data data = new TroopDetailItem.Data();
                data.ownername = Utils.XLAT(troop.Key);
                data.soldiers = troop.Value;
                if (defenderdragon.ContainsKey(troop.Key))
                {
                    data.dragondata = defenderdragon[troop.Key];
                }
                if (defenderlegend.ContainsKey(troop.Key))
                {
                    data.legends = defenderlegend[troop.Key];
                }
                data.needdragon = needdragon;
                data.showLegend = showLegend;
                // Only defender cards receive the mail entry.
                data.mail = mail;
                TroopDetailItem item = go.GetComponent<TroopDetailItem>();
                item.SeedData(data);
                float itemHeight = NGUIMath.CalculateRelativeWidgetBounds(go.transform).size.y;
                posY2 = posY2 - itemHeight - 10.0f;
            }
            notroop.gameObject.SetActive(false);
        }
        else
        {
            notroop.gameObject.SetActive(true);
            Vector3 notroopPos = notroop.transform.localPosition;
            // posY2 is still the spot just below the defender header, so the label sits 50 units
            // under it.
            notroopPos.y = posY2 - 50.0f;
            notroop.transform.localPosition = notroopPos;
        }

        // Sets the collider's height and center to the measured bounds of range, which now include
        // the new cards; its width is kept.
        BoxCollider collider = range.GetComponent<BoxCollider>();
        Bounds panelbounds = NGUIMath.CalculateRelativeWidgetBounds(range.transform);
        Vector3 newBCSize = collider.size;
        newBCSize.y = panelbounds.size.y;
        collider.size = newBCSize;
        collider.center = panelbounds.center;

        // The template is hidden only after every clone has been spawned from it, and Reset shows
        // it again.
        HideTemplate(true);
    }

    public void OnBackBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
    void Reset()
    {
        // Each clone is detached and its item reset before it is handed back to PrefabManagerEx.
        foreach (GameObject go in pool)
        {
            go.transform.parent = null;
            TroopDetailItem ti = go.GetComponent<TroopDetailItem>();
            ti.Reset();
            PrefabManagerEx.Instance.Destroy(go);
        }
        pool.Clear();

        HideTemplate(false);
    }

    private void HideTemplate(bool hide)
    {
        troopDetailItem.gameObject.SetActive(!hide);
    }

    /// <summary>
    /// onShow.
    /// </summary>
    /// <param name="orgParam">Org parameter.</param>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Callers must pass a WarReportDetail.Parameter, since the lines below read its fields
        // directly.
        Parameter data = orgParam as Parameter;
        if (data.pattackertroopdetail != null)
        {
            attackertroopdetail = data.pattackertroopdetail;
        }
        if (data.pdefendertroopdetail != null)
        {
            defendertroopdetail = data.pdefendertroopdetail;
        }
        if(data.pattackerdragon != null)
        {
            attackerdragon = data.pattackerdragon;
        }
        if (data.pdefenderdragon != null)
        {
            defenderdragon = data.pdefenderdragon;
        }
        if (data.pattackerlegend != null)
        {
            attackerlegend = data.pattackerlegend;
        }
        if (data.pdefenderlegend != null)
        {
            defenderlegend = data.pdefenderlegend;
        }
        if (data.mail != null)
        {
            mail = data.mail;
        }
        // needDragon and showLegend are always taken from the parameter, where both default to
        // true.
        needdragon = data.needDragon;
        showLegend = data.showLegend;
        // Init runs last because it reads every field set above.
        Init();
    }

    /// <summary>
    /// onHide.
    /// </summary>
    /// <param name="orgParam">Org parameter.</param>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Reset();
    }
}
