/*
 * Holds one rural block row: mapped columns give the required level, the food, wood, ore and
 * silver costs, and a raw building_slot string. The slots list starts empty with room for five.
 */
using System.Collections.Generic;
using UnityEngine;

public class RuralBlockInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "level")]
    public int reqLevel;

    [ConfigAttribute(Name = "food")]
    public long reqFood;

    [ConfigAttribute(Name = "wood")]
    public long reqWood;

    [ConfigAttribute(Name = "ore")]
    public long reqOre;

    [ConfigAttribute(Name = "silver")]
    public long reqSilver;

    [ConfigAttribute(Name = "building_slot")]
    public string bSlot;

    public List<int> slots = new List<int>(5);
}
