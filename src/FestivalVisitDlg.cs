/*
 * Dialog for a festival visit tile on the world map. On show it resolves the tile at the given
 * coordinate, reads its visit config and monster display config, and places a 3D monster model
 * inside the dialog. It fills the coordinates, the remaining count, five reward slots and the cost
 * of one item, enabling the visit button only when the player holds that item. Starting a visit
 * checks free march slots, sends the request, and closes the dialog without waiting for the reply.
 * On hide, the per-second handler is removed and the model, icon and reward slots are cleared.
 */
using UnityEngine;
using System.Collections;
using DB;
using I2.Loc;

public class FestivalVisitDlg : UI.Dialog
{
	public class Parameter : UI.Dialog.DialogParameter
	{
		public Coordinate coordinate;
	}

	public UILabel title;
	public UILabel desc;
	public UILabel labelX;
	public UILabel labelY;
	public UILabel leftCount;
	public UITexture monsterIcon;
	public RewardNormalItem[]   rewardItems;

    public UITexture itemIcon;
    public UILabel itemCost;
    public UIButton attackBt;
    public UILabel normalTip;

    public PVEMonsterPreview previewPrefab;

    private Coordinate _targetLocation ;
	private TileData _tileData;
	private FestivalVisitInfo visitInfo;
	private MonsterDisplayInfo monsterInfo;
	private GameObject monster;
    private PVEMonsterPreview preview;

    private bool _open = false;

    public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;

        if (orgParam != null)
		{
			_targetLocation = param.coordinate;
			// The tile's ResourceId selects the visit config, and the visit type then selects both
			// the display config and the prefab path.
			_tileData = PVPMapData.MapData.GetReferenceAt (_targetLocation);
			visitInfo = ConfigManager.inst.DB_FestivalVisit.GetData (_tileData.ResourceId);
			monsterInfo = ConfigManager.inst.DB_MonsterDisplay.GetDataByType (visitInfo.type);
            AudioManager.Instance.StopAndPlaySound("sfx_monster_click_event_white_knight");
            GameObject monsterRes = AssetManager.Instance.HandyLoad(ConfigWorldEncounter.GetMonsterPrefabPath(visitInfo.type), null) as GameObject;
			if (monsterRes != null)
			{
				monster = Instantiate (monsterRes);
				monster.transform.parent = gameObject.transform;
				// Moving the model to the UI3D layer lets it render with the dialog's 3D UI.
				NGUITools.SetLayer (monster, LayerMask.NameToLayer ("UI3D"));
				if (monsterInfo != null)
				{
					// The display config supplies the model's position, scale and rotation.
					// Without a config the model sits at the origin with unit scale and no
					// rotation.
					monster.transform.localPosition = monsterInfo.offsetValue;
					monster.transform.localScale = monsterInfo.scalingValue;
					monster.transform.localRotation = monsterInfo.rotationValue;
				}
				else
				{
					monster.transform.localPosition = Vector3.zero;
					monster.transform.localScale = Vector3.one;
					monster.transform.localRotation = Quaternion.identity;
				}
			}
            // A visit costs one item, so the button is enabled only when at least one is held.
            itemCost.text = "1";
            attackBt.isEnabled = DBManager.inst.DB_Item.GetQuantity(visitInfo.itemCostId) >= 1;
            ItemStaticInfo itemData = ConfigManager.inst.DB_Items.GetItem(visitInfo.itemCostId);
            if (itemData != null)
                BuilderFactory.Instance.Build(itemIcon, itemData.ImagePath, null, true, false, true);
        }
        UpdateUI();
	}
		
		
    private void AddEventHandler()
	{
        Oscillator.Instance.secondEvent += OnSecond;
    }

    private void OnSecond(int serverTime)
    {
        // Closes the dialog once the tile has an owner and its count has dropped to 0 or below.
        if (_tileData != null && _tileData.OwnerID > 0 && _tileData.Value <= 0)
        {
            OnCloseHandler();
        }
    }

	public void OnCloseHandler()
	{
		UI.UIManager.inst.CloseDlg ();
	}

	private void Clear()
	{
        for (int i = 0; i < rewardItems.Length; i++)
        {
            rewardItems[i].Clear();
        }
        BuilderFactory.Instance.Release(itemIcon);
        Destroy(monster);
        preview = null;
    }
		
	private void RemoveEventHandler() 
	{
        // Unsubscribes only while the oscillator reports that it is available, so
        // Oscillator.Instance is not touched during teardown.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
    }
		
	private void UpdateUI ()
	{
		// UpdateUI does nothing unless OnShow resolved a tile.
		if (_tileData == null)
			return;
		labelX.text = _targetLocation.X.ToString();
		labelY.text = _targetLocation.Y.ToString();

		if (visitInfo != null)
		{
			// The tile's Value is both the remaining count shown and the test for whether the tile
			// is still open.
			_open = _tileData.Value > 0;
			title.text = visitInfo.LOC_Name;
		    desc.text = visitInfo.LOC_Description;
			leftCount.text = _tileData.Value.ToString ();
			// Reward slots 0 to 4 are filled from the five numbered display fields, so rewardItems
			// needs at least five entries.
			rewardItems [0].SetData (RewardNormalItem.RewardType.item, ScriptLocalization.Get(visitInfo.reward_display_name_1, true), Utils.GetUITextPath () + visitInfo.reward_display_image_1);
			rewardItems [1].SetData (RewardNormalItem.RewardType.item, ScriptLocalization.Get(visitInfo.reward_display_name_2, true), Utils.GetUITextPath () + visitInfo.reward_display_image_2);
			rewardItems [2].SetData (RewardNormalItem.RewardType.item, ScriptLocalization.Get(visitInfo.reward_display_name_3, true), Utils.GetUITextPath () + visitInfo.reward_display_image_3);
			rewardItems [3].SetData (RewardNormalItem.RewardType.item, ScriptLocalization.Get(visitInfo.reward_display_name_4, true), Utils.GetUITextPath () + visitInfo.reward_display_image_4);
			rewardItems [4].SetData (RewardNormalItem.RewardType.item, ScriptLocalization.Get(visitInfo.reward_display_name_5, true), Utils.GetUITextPath () + visitInfo.reward_display_image_5);

			HeroData hero = DBManager.inst.DB_hero.Get (PlayerData.inst.cityId);
            // The cost turns red when the player holds none of the item and white otherwise,
            // matching the button state.
            if (DBManager.inst.DB_Item.GetQuantity(visitInfo.itemCostId) <= 0)
            {
                itemCost.color = Color.red;
            }
            else
            {
                itemCost.color = Color.white;
            }
        }
    }
		
	public void AttackHandler()
	{
		int index = DBManager.inst.DB_March.GetUsedMarchSlotCount();
		// If the used march slots already reach the city's slot count, the slot message is shown
		// and the dialog stays open.
		if (index >= PlayerData.inst.playerCityData.marchSlot)
		{
            GameEngine.Instance.marchSystem.ShowMaxMarchSlotMessage();
			return;
		}
        GameEngine.Instance.marchSystem.StartVisit(_targetLocation, (bool ret, object orgData) =>
            {
                if (!ret)
                {
                    Hashtable errdata = orgData as Hashtable;
                    if (errdata != null && errdata.ContainsKey("errno"))
                    {
                        int errCode = 0;
                        // A missing or non-numeric errno leaves errCode at 0, which matches no
                        // case.
                        int.TryParse(errdata["errno"].ToString(), out errCode);
                        switch (errCode)
                        {
                            case (int)NetServerErrorCode.world_encounter_already_moved:
                                {
                                    // If the encounter has already moved, only the map block at
                                    // the target is refreshed.
                                    Utils.RefreshBlock(_targetLocation);
                                }
                                break;
                        }
                    }
                }
            });

        // The dialog closes right after the request is sent; the callback runs afterwards.
        UI.UIManager.inst.CloseDlg();
	}

	public override void OnHide(UI.UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		RemoveEventHandler ();
		Clear ();
	}
}
