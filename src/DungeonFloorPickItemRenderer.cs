/*
 * Row for choosing one dungeon floor. A toggle swaps between two label and frame styles, and a
 * line tells whether the floor can be plundered. SetData and UpdateFloorPickStatus set the floor
 * or the toggle and then redraw. A toggle change redraws first and then reports the floor and its
 * checked state through onDungeonFloorPicked.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class DungeonFloorPickItemRenderer : MonoBehaviour
{
    public UILabel[] dungeonFloorDescs;
    public UISprite[] dungeonFloorFrames;
    public UIToggle dungeonFloorPickToggle;
    public UILabel canPlunder;
    public UILabel cannotPlunder;

    public Action<int, bool> onDungeonFloorPicked;

    private int _dungeonFloor = 0;

    public void SetData(int dungeonFloor)
    {
        _dungeonFloor = dungeonFloor;
        UpdateUI();
    }

    public void UpdateFloorPickStatus(bool floorChecked)
    {
        dungeonFloorPickToggle.value = floorChecked;
        UpdateUI();
    }

    public void OnFloorPickToggleChanged()
    {
        UpdateUI();

        if (onDungeonFloorPicked != null)
        {
            onDungeonFloorPicked.Invoke(_dungeonFloor, dungeonFloorPickToggle.value);
        }
    }

    private void UpdateUI()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("0", _dungeonFloor.ToString());
        string str = ScriptLocalization.GetWithPara("dragon_knight_dungeon_floor_num", param, true);

        // Every label gets the same text and starts hidden; the two arrays are read in step, so
        // dungeonFloorFrames needs at least as many entries as dungeonFloorDescs.
        for (int i = 0; i < dungeonFloorDescs.Length; i++)
        {
            dungeonFloorDescs[i].text = str;
            NGUITools.SetActive(dungeonFloorDescs[i].gameObject, false);
            NGUITools.SetActive(dungeonFloorFrames[i].gameObject, false);
        }

        // Style 1 is the checked look and style 0 the unchecked look, so both arrays need at least
        // two entries.
        int index = dungeonFloorPickToggle.value ? 1 : 0;
        NGUITools.SetActive(dungeonFloorDescs[index].gameObject, true);
        NGUITools.SetActive(dungeonFloorFrames[index].gameObject, true);

        long maxEnterDungeonLevel = DragonKnightUtils.MaxRaidLevel;
        // A floor up to MaxRaidLevel can be plundered: with a maximum of 12, floor 12 shows
        // canPlunder and floor 13 shows cannotPlunder.
        bool diggable = (_dungeonFloor <= maxEnterDungeonLevel);
        canPlunder.gameObject.SetActive(diggable);
        cannotPlunder.gameObject.SetActive(!diggable);
    }
}
