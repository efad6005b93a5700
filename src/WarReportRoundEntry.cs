/*
 * Builds the casualty rows for one battle round. SetData clears old rows, then clones the label
 * template once per troop inside each attacker block of the round hashtable. It then requests a
 * table reposition and waits for it. OnReposition unhooks itself, zeroes the table offset, refits
 * the envelope, sets positioned and raises OnPosition.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using I2.Loc;

public class WarReportRoundEntry : MonoBehaviour
{
    public UITable casualtyTable;	// table containing the actual casualty list
    public UILabel roundTitle;		// Title displaying "ROUND #"

    public TroopCasualtyLabel casualtyTemplate;
    public EnvelopContent envelopContentContainer;

    public Action<WarReportRoundEntry> OnPosition;

    public bool positioned { get; private set; }

    /// <summary>
    /// Names each new row. Clear resets it to 'a' and each row moves it one character on, so rows
    /// are named 'a', 'b', 'c' in creation order.
    /// </summary>
    private char _currentChar;
    List<TroopCasualtyLabel> _casualtyList = new List<TroopCasualtyLabel>();

    public void Start()
    {
    }

    public void SetData(Hashtable data, long playerUid, int round)
    {
        Clear();

        roundTitle.text = ScriptLocalization.Get("Round") + " " + round.ToString();

        // The data block is keyed by war unitId.  In each block we have a list of troops with thier
        // kills and who they killed.

        bool isPlayerAttacking;

        foreach (var attackerKey in data.Keys)
        {
            long uid = 0;
            // An attacker key that is not a number, or that holds another uid, marks every row
            // from this block as not the player's attack.
            isPlayerAttacking = long.TryParse(attackerKey.ToString(), out uid) && uid == playerUid;

            Hashtable attackBlock = data[attackerKey] as Hashtable;
            if (attackBlock == null)
                continue;

            foreach (var troopKey in attackBlock.Keys)
            {
                TroopInfo attackerInfo = TroopInfoManager.Instance.GetTroopInfo(troopKey.ToString());

                Hashtable warData = attackBlock[troopKey] as Hashtable;
                if (warData == null)
                    continue;

                GameObject g = NGUITools.AddChild(casualtyTable.gameObject, casualtyTemplate.gameObject);
                TroopCasualtyLabel label = g.GetComponent<TroopCasualtyLabel>();

                // A troop entry without a "kill" key is shown with 0 kills.
                long kills = warData.ContainsKey("kill") ? Utils.TryParseLong(warData, "kill") : 0;
                TroopInfo defenderInfo = TroopInfoManager.Instance.GetTroopInfo(warData["attackee"].ToString());

                label.name = this._currentChar.ToString();
                this._currentChar += (char)1;
                label.gameObject.SetActive(true);

                label.SetData(0, attackerInfo, 0, defenderInfo, kills, isPlayerAttacking);

                _casualtyList.Add(label);
            }
        }

        // The handler is added before repositionNow is set so the coming layout pass reaches
        // OnReposition, which removes it again; each SetData therefore gets one callback.
        casualtyTable.onReposition += OnReposition;
        casualtyTable.repositionNow = true;
    }

    private void Clear()
    {
        this._currentChar = 'a';
        this.positioned = false;

        foreach (var c in this._casualtyList)
            GameObject.Destroy(c.gameObject);

        this._casualtyList.Clear();
    }

    private void OnReposition()
    {
        casualtyTable.onReposition -= OnReposition;
        casualtyTable.transform.localPosition = new Vector3(0, 0, 0);
        envelopContentContainer.Execute();
        positioned = true;

        if (OnPosition != null)
            OnPosition(this);
    }
}
