/*
 * Shows collected and uncollected amounts of food, wood, ore and silver side by side. Init reads
 * the two string dictionaries from the data. Each plain label gets the formatted collected amount,
 * and each label with the 1 suffix gets the uncollected amount with a leading plus. Any label
 * whose dictionary is null or lacks the key is blanked, so text from earlier data does not remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceWithUnCollectComponent : ComponentRenderBase
{
    public UILabel food;
    public UILabel wood;
    public UILabel ore;
    public UILabel silver;
    public UILabel food1;
    public UILabel wood1;
    public UILabel ore1;
    public UILabel silver1;

	public override void Init ()
	{
		base.Init ();

        ResourceWithUnCollectComponentData _data = data as ResourceWithUnCollectComponentData;

        // A null result means there is no data or the data is of another type; the whole component
        // is then hidden and no label is touched.
        if(_data == null)
        {
            gameObject.SetActive(false);
            return;
        }
        //collect
        Dictionary<string, string> collect = _data.collect;
        Dictionary<string, string> un_collect = _data.un_collect;
        if (collect != null && collect.ContainsKey("food"))
        {
            food.text = Utils.FormatThousands(collect["food"]);
        }
        else
        {
            food.text = string.Empty;
        }

        if (collect != null && collect.ContainsKey("wood"))
        {
            wood.text = Utils.FormatThousands(collect["wood"]);
        }
        else
        {
            wood.text = string.Empty;
        }

        if (collect != null && collect.ContainsKey("ore"))
        {
            ore.text = Utils.FormatThousands(collect["ore"]);
        }
        else
        {
            ore.text = string.Empty;
        }
        if (collect != null && collect.ContainsKey("silver"))
        {
            silver.text = Utils.FormatThousands(collect["silver"]);
        }
        else
        {
            silver.text = string.Empty;
        }

        //uncollect
        if (un_collect != null && un_collect.ContainsKey("food"))
        {
            // An uncollected food value of "1500" is shown as "+" followed by its
            // thousands-formatted text.
            food1.text = "+" + Utils.FormatThousands(un_collect["food"]);
        }
        else
        {
            food1.text = string.Empty;
        }

        if (un_collect != null && un_collect.ContainsKey("wood"))
        {
            wood1.text = "+" + Utils.FormatThousands(un_collect["wood"]);
        }
        else
        {
            wood1.text = string.Empty;
        }

        if (un_collect != null && un_collect.ContainsKey("ore"))
        {
            ore1.text = "+" + Utils.FormatThousands(un_collect["ore"]);
        }
        else
        {
            ore1.text = string.Empty;
        }
        if (un_collect != null && un_collect.ContainsKey("silver"))
        {
            silver1.text = "+" + Utils.FormatThousands(un_collect["silver"]);
        }
        else
        {
            silver1.text = string.Empty;
        }
	}
}

public class ResourceWithUnCollectComponentData : IComponentData
{
    /// <summary>
    /// Keys are the resource names "food", "wood", "ore" and "silver"; values are strings passed to
    /// Utils.FormatThousands.
    /// </summary>
    public Dictionary<string, string> collect;
    public Dictionary<string, string> un_collect;
}
