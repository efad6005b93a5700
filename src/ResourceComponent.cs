/*
 * Shows a row of resource amounts, one child object per resource, each visible only when its
 * string in ResourceComponentData is non-empty. Amounts use full thousands formatting, or the
 * short form when shortFormat is set. The dragon fossil entry is optional and always uses the full
 * form, and the grid, if present, is laid out again after entries are shown or hidden.
 */
using UnityEngine;

public class ResourceComponent : ComponentRenderBase
{
	public GameObject food;
	public GameObject wood;
	public GameObject ore;
	public GameObject silver;
    public GameObject dragonFossil;
    public UIGrid grid;

	public override void Init ()
	{
		base.Init ();

		ResourceComponentData _data = data as ResourceComponentData;

		if (!string.IsNullOrEmpty(_data.food))
		{
			food.SetActive(true);
            // With shortFormat set, each non-empty amount must parse as a long, or long.Parse
            // throws.
            food.GetComponentInChildren<UILabel>().text = _data.shortFormat ? Utils.FormatShortThousands(long.Parse(_data.food)) : Utils.FormatThousands(_data.food);
		}
		else
		{
			food.SetActive(false);
		}

		if (!string.IsNullOrEmpty(_data.wood))
		{
			wood.SetActive(true);
            wood.GetComponentInChildren<UILabel>().text = _data.shortFormat ? Utils.FormatShortThousands(long.Parse(_data.wood)) : Utils.FormatThousands(_data.wood);
        }
		else
		{
			wood.SetActive(false);
		}

		if (!string.IsNullOrEmpty(_data.ore))
		{
			ore.SetActive(true);
            ore.GetComponentInChildren<UILabel>().text = _data.shortFormat ? Utils.FormatShortThousands(long.Parse(_data.ore)) : Utils.FormatThousands(_data.ore);
		} 
		else
		{
			ore.SetActive(false);
		}

		if (!string.IsNullOrEmpty(_data.silver))
		{
			silver.SetActive(true);
            silver.GetComponentInChildren<UILabel>().text = _data.shortFormat ? Utils.FormatShortThousands(long.Parse(_data.silver)) : Utils.FormatThousands(_data.silver);
		}
		else
		{
			silver.SetActive(false);
		}

        // Unity's object test skips this entry when no dragonFossil object is assigned on the
        // prefab.
        if(dragonFossil)
        {
            if (!string.IsNullOrEmpty(_data.abyss))
            {
                dragonFossil.SetActive(true);
                dragonFossil.GetComponentInChildren<UILabel>().text = Utils.FormatThousands(_data.abyss);
            }
            else
            {
                dragonFossil.SetActive(false);
            }
        }

        // Repositioning closes the gaps left by hidden entries.
        if(grid != null)
        {
            grid.Reposition();
        }
	}
}

public class ResourceComponentData : IComponentData
{
	public string food;
	public string wood;
	public string ore;
	public string silver;
    public string abyss;
    /// <summary>
    /// Affects only food, wood, ore and silver; abyss is always formatted in full.
    /// </summary>
    public bool shortFormat = false;
}
