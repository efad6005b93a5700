/*
 * One composition recipe: the result item's id and amount, plus ComposeItems, a map from material
 * internal id to count that ConfigItemCompose.ParseDict builds through its ParseFuncKey.
 */
using System.Collections.Generic;

public class ItemComposeInfo {

    public long internalId;

    [Config(Name = "id")]
    public string id;

    /// <summary>
    /// 合成道具的ID
    /// </summary>
    [Config(Name = "compose_result_item_id")]
    public long compose_result_item_id;

     [Config(Name = "compose_result_item_value")]
    public int compose_result_item_value;

    /// <summary>
    /// 材料 数量
    /// </summary>
    [Config(Name = "ComposeItems",CustomParse=true,ParseFuncKey="ParseComposeItems")]
    public Dictionary<long, int> ComposeItems;
    
}
