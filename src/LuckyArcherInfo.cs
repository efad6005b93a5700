/*
 * Adds a start time and coin id to the LuckyArcherInfo config record.
 */
using UnityEngine;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public partial class LuckyArcherInfo
{
    [ConfigAttribute(Name = "start_time")]
    public string startTime;
    [ConfigAttribute(Name = "coin_id")]
    public int propsId;
}
