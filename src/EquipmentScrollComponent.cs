/*
 * Shows one equipment scroll as a selectable tile. Init takes the scroll config and item info from
 * EquipmentScrollComponetData, loads the icon and the quality background, and dims the tile when
 * the bag holds none of the item. The Select setter reuses the data and widget list cached by
 * Init, so Init must run before Select is set. Selecting an owned scroll also clears the item's
 * new flag in the item database. Clicks go to OnSelectedHandler, press and release start and
 * cancel a delayed item tip, and Dispose releases the two textures that Init built.
 */
using UnityEngine;

public class EquipmentScrollComponent : ComponentRenderBase
{
    public System.Action<EquipmentScrollComponent> OnSelectedHandler;

    public UITexture icon;
    public UILabel amount;
    public UITexture background;
    public UILabel equipmentScrollName;
    public GameObject selected;
    public GameObject newFlag;
    public ConfigEquipmentScrollInfo scrollInfo;
    EquipmentScrollComponetData scrollComponentData;
    UIWidget[] widgets;

    public override void Init()
    {
        // data must be an EquipmentScrollComponetData, because every later step reads through this
        // field.
        this.scrollComponentData = this.data as EquipmentScrollComponetData;

	    this.scrollInfo = this.scrollComponentData.equipmentScrollInfo;

        BuilderFactory.Instance.Build(this.icon, this.scrollComponentData.equipmentScrollInfo.ImagePath(this.scrollComponentData.bagType));
        BuilderFactory.Instance.Build(this.background, this.scrollComponentData.equipmentScrollInfo.QualityImagePath);

        // Cached here so the Select setter can apply the same alpha rules again when the tile is
        // deselected.
        this.widgets = this.GetComponentsInChildren<UIWidget>();

        long itemCount = ItemBag.Instance.GetItemCount(this.scrollComponentData.ItemInfo.ID);
        if (this.amount != null)
        {
            this.amount.text = itemCount.ToString();
        }
	
		// An unowned tile dims every widget to 0.4 and hides the new flag. An owned tile takes its
		// new flag from the item's database record and uses full alpha, except widgets named "bg",
		// which stay at 0.8.
		if(itemCount == 0)
        {
			for(int i = 0; i < this.widgets.Length; i++)
			{				
				this.widgets[i].alpha = 0.4f;
			}
			
			if(this.newFlag != null)
				this.newFlag.SetActive(false);
		}
		else
		{
			if(this.newFlag != null)
			{
				var itemInfo = DB.DBManager.inst.DB_Item.Datas[this.scrollComponentData.ItemInfo.internalId];
				if (itemInfo != null)
					this.newFlag.SetActive(itemInfo.isNew);
			}
			
			for(int i = 0; i < this.widgets.Length; i++)
			{
				if(this.widgets[i].name != "bg")			
					this.widgets[i].alpha = 1f;				
				else
					this.widgets[i].alpha = 0.8f;
			}
		}
		

        if (this.equipmentScrollName != null)
        {
			this.equipmentScrollName.text = this.scrollComponentData.ItemInfo.LocName;
	        EquipmentManager.Instance.ConfigQualityLabelWithColor(
		        this.equipmentScrollName, this.scrollComponentData.equipmentScrollInfo.quality);
        }

        // Deselecting here hides the selection marker and applies the alphas chosen above once
        // more.
        this.Select = false;
    }

    public override void Dispose()
    {
        BuilderFactory.Instance.Release(this.icon);
        BuilderFactory.Instance.Release(this.background);
    }

    public bool Select
    {
        set
        {			 
            // The whole setter is skipped when no selection marker is assigned, including the
            // alpha restore.
            if (this.selected != null)
            {
                this.selected.SetActive(value);

				long itemCount = ItemBag.Instance.GetItemCount(this.scrollComponentData.ItemInfo.ID);
				
                if(value)
            	{
            		// Only an owned scroll uses up the new flag. Writing isNew on the shared
            		// record changes what the next Init shows.
            		if(itemCount > 0)
            		{
						var itemInfo = DB.DBManager.inst.DB_Item.Datas[this.scrollComponentData.ItemInfo.internalId];
						if (itemInfo != null) {		
	            			itemInfo.isNew = false;
							if(this.newFlag != null)
								this.newFlag.SetActive(itemInfo.isNew);
						}
            		}else
            		{
						if(this.newFlag != null)
							this.newFlag.SetActive(false);
            		}
            		
		
	                this.selected.GetComponent<UIWidget>().alpha = 1f;
	            }	            
	            else
	            {
					// Uses the same alpha rule as Init, recomputed from the current bag count
					// rather than the count seen in Init.
					if(itemCount == 0)
					{					
						for(int i = 0; i < this.widgets.Length; i++)
						{				
							this.widgets[i].alpha = 0.4f;						
						}
					}else
					{					
						for(int i = 0; i < this.widgets.Length; i++)
						{
							if(this.widgets[i].name != "bg")			
								this.widgets[i].alpha = 1f;				
							else
								this.widgets[i].alpha = 0.8f;
						}
					}
				}					           
            }

        }
    }

    public void OnClick()
    {
        Utils.StopShowItemTip();
        // The tip is stopped first, so a delayed tip started by OnPressItem does not appear after
        // the click.
        if (this.OnSelectedHandler != null)
        {
            this.OnSelectedHandler(this);
        }
    }

    public void OnPressItem()
    {
	    Utils.DelayShowTip(
		    this.scrollComponentData.ItemInfo.internalId,
		    this.transform, 0, 0);
    }

    public void OnReleaseItem()
    {
        Utils.StopShowItemTip();
    }
}


public class EquipmentScrollComponetData : IComponentData
{
    public ConfigEquipmentScrollInfo equipmentScrollInfo;
    public ItemStaticInfo ItemInfo;

    public BagType bagType;

    public EquipmentScrollComponetData(ConfigEquipmentScrollInfo equipmentScrollInfo, BagType bagType)
    {
        this.equipmentScrollInfo = equipmentScrollInfo;
        // ItemInfo is resolved once from the scroll's itemID. The component then uses its ID for
        // bag counts and its internalId for tips and the new flag.
        this.ItemInfo = ConfigManager.inst.DB_Items.GetItem(equipmentScrollInfo.itemID);
        this.bagType = bagType;
    }
}
