/*
 * Builds one collapsible round section of a battle report. SeedData clones the template label once
 * per content line and stacks the clones downward; only round 0 starts expanded. Reset destroys
 * the clones and re-enables the template so the same object can be seeded again. Reset must run
 * before a second SeedData call, or the old lines remain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using I2.Loc;


public class RoundInfo : MonoBehaviour
{
    public class Data
    {
        public List<string> content;
    }

    private int id;
    public GameObject roundHeader;
    public GameObject roundContent;
    public UILabel roundLbl;
    public UISprite togglemark;

    private List<GameObject> pool = new List<GameObject>();

    public event Action toggleRound;

    public void SeedData(int roundid, Data d)
    {
        id = roundid;
        // Lines are spaced 1.3 label heights apart. A height of 20 gives a step of 26, so lines
        // sit at y, y-26, y-52 and so on.
        var bound = roundLbl.height * 1.3f;
        var upper = roundLbl.transform.localPosition.y;
        roundHeader.GetComponentInChildren<UILabel>().text = ScriptLocalization.Get("battle_report_damagedetails_uppercase_round", true) + " " + (roundid + 1);

        foreach (var c in d.content)
        {
            var go = PrefabManagerEx.Instance.Spawn(roundLbl.gameObject, roundLbl.transform.parent);
            pool.Add(go);
            var v3 = roundLbl.transform.localPosition;
            v3.y = upper;
            go.transform.localPosition = v3;
            upper -= bound;

            go.SetActive(true);

            var l = go.GetComponent<UILabel>();
            l.text = c;
        }

        // The template is hidden only after all clones are spawned, so only the clones show.
        roundLbl.gameObject.SetActive(false);

        ToggleRoundInfo(roundid == 0);
    }

    public void ToggleRoundInfo(bool show)
    {
        roundContent.SetActive(show);
        // The marker is rotated 180 degrees while the content is open and returns to zero when it
        // is closed.
        togglemark.transform.localEulerAngles = roundContent.activeSelf == false ? Vector3.zero : new Vector3(0f, 0f, 180f);
    }

    public void OnTogglePressed()
    {
        ToggleRoundInfo(!roundContent.activeSelf);
        if(toggleRound != null)
        {
            toggleRound();
        }
    }

    public void Reset()
    {
        foreach (var go in pool)
        {
            go.transform.parent = null;
            PrefabManagerEx.Instance.Destroy(go);
        }

        pool.Clear();

        roundContent.SetActive(true);
        roundLbl.gameObject.SetActive(true);

        togglemark.transform.localEulerAngles = Vector3.zero;
    }
}
