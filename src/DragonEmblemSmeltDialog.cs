/*
 * Dialog for smelting emblems into emblem essence. The player's picks live in the manager's
 * SmelterItemDict (item ID to count), which OnOpen empties. Category buttons filter the picker
 * view, and each smelt-data change refreshes the smelter view, the total essence label and the
 * smelt button. The smelt button asks for confirmation, then sends all picks in one request; on
 * success it clears the picks and refreshes the views. Handlers are added in OnOpen and removed in
 * OnClose.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class DragonEmblemSmeltDialog : Dialog
{
  [SerializeField] private UILabel _labelValor;
  [SerializeField] private UILabel _labelSmelterValor;
  [SerializeField] private UIButton _buttonSmelter;
  [SerializeField] private UIScrollView _categoryScrollView;
  [SerializeField] private UITable _categoryTable;
  [SerializeField] private GameObject _categoryPrefab;
  [SerializeField] private DragonEmblemSmeltView _smelterView;
  [SerializeField] private DragonEmblemSmeltPickerView _smelterPickView;

  /// <summary>
  /// Category buttons keyed by position: -1 for the "all" button, then 0, 1, ... for the emblem
  /// types in config order.
  /// </summary>
  private Dictionary<int, Category> _categoryDict = new Dictionary<int, Category> ();
  private GameObjectPool _itemPool = new GameObjectPool ();
  /// <summary>
  /// Type ID currently shown by the picker; -1 means all types.
  /// </summary>
  private long _currentCategoryId = -1;

  public override void OnOpen (UIControler.UIParameter orgParam)
  {
    base.OnOpen (orgParam);

    // Picks left from an earlier opening are discarded before anything is drawn.
    DragonEmblemManager.Instance.SmelterItemDict.Clear ();
    UpdateCurrency ();
    UpdateSmelterCurrency ();
    UpdateCategory ();
    UpdateUI (-1);
    UpdateButtonStatus ();

    AddEventHandler ();
  }

  public override void OnClose (UIControler.UIParameter orgParam)
  {
    base.OnClose (orgParam);
    ClearCategory ();
    RemoveEventHandler ();
    _smelterView.Hide ();
    _smelterPickView.Hide ();
  }

  private void AddEventHandler ()
  {
    DragonEmblemManager.Instance.OnSmeltDataChanged += OnSmelterDataChanged;
    DB.DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
  }

  private void RemoveEventHandler ()
  {
    DragonEmblemManager.Instance.OnSmeltDataChanged -= OnSmelterDataChanged;
    DB.DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
  }

  private void OnSmelterDataChanged (DragonEmblemInfo smelterInfo)
  {
    _smelterView.Show ();
    UpdateSmelterCurrency ();
    UpdateButtonStatus ();
  }

  private void OnUserDataChanged (long userId)
  {
    if (userId == PlayerData.inst.uid)
    {
    }
  }

  private void UpdateButtonStatus ()
  {
    // Smelting is enabled only while at least one emblem is picked.
    _buttonSmelter.isEnabled = DragonEmblemManager.Instance.SmelterItemDict.Count > 0;
  }

  private void UpdateCurrency ()
  {
    _labelValor.text = Utils.FormatThousands (PlayerData.inst.userData.EmblemEssence.ToString ());
  }

  private void UpdateSmelterCurrency ()
  {
    _labelSmelterValor.text = "x" + Utils.FormatThousands (GetTotalSmelterCount ().ToString ());
  }

  /// <summary>
  /// Essence the picks would yield. For each picked item ID it adds the emblem's essenceContain
  /// times the picked count, e.g. 2 emblems of 50 and 3 of 20 give 160. Item IDs with no emblem
  /// entry add nothing.
  /// </summary>
  private long GetTotalSmelterCount ()
  {
    long count = 0;
    foreach (var item in DragonEmblemManager.Instance.SmelterItemDict)
    {
      DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID (item.Key);
      if (info != null)
      {
        count += info.essenceContain * item.Value;
      }
    }
    return count;
  }

  public void OnSmelterButtonClick ()
  {
    MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter ();
    param.title = I2.Loc.ScriptLocalization.Get ("dragon_emblem_crucible_log_title");
    param.content = I2.Loc.ScriptLocalization.Get ("dragon_emblem_crucible_choose_confirm_description");
    param.yes = I2.Loc.ScriptLocalization.Get ("id_uppercase_yes");
    param.no = I2.Loc.ScriptLocalization.Get ("id_uppercase_no");
    param.yesCallback = () =>
    {
      // The picks are copied into a Hashtable of item ID to count, which is sent as the request
      // arguments.
      Hashtable args = new Hashtable ();
      foreach (var item in DragonEmblemManager.Instance.SmelterItemDict)
      {
        args.Add (item.Key, item.Value);
      }

      // The total is taken before the request, because the success callback clears the picks it is
      // computed from.
      long totalSmelteValor = GetTotalSmelterCount ();
      DragonEmblemManager.Instance.RequestSmelt (PlayerData.inst.uid, args, () =>
      {
        // Unity's overloaded null check: if the dialog was destroyed before the reply arrived,
        // nothing is touched.
        if (this != null)
        {
          DragonEmblemManager.Instance.SmelterItemDict.Clear ();
          DragonEmblemManager.Instance.ShowCollectEffect ("Texture/ItemIcons/emblem_essence", totalSmelteValor);
          _smelterView.Show ();
          _smelterPickView.Show (_currentCategoryId);
          UpdateSmelterCurrency ();
          UpdateButtonStatus ();

          // The essence label is refreshed after 2.5 seconds, again only if the dialog still
          // exists.
          Utils.ExecuteInSecs (2.5f, () =>
          {
            if (this != null)
            {
              UpdateCurrency ();
            }
          });
        }
      });
    };
    param.noCallback = () =>
    {

    };
    param.style = MessageBoxWith2Buttons.Style.BlueRed;
    UIManager.inst.OpenPopup ("MessageBoxWith2Buttons", param);
  }

  private void UpdateUI (long categoryId)
  {
    _currentCategoryId = categoryId;
    _smelterPickView.Show (categoryId);
    _smelterView.Show ();
  }

  private void UpdateCategory ()
  {
    ClearCategory ();

    // 加载一个"全部"的分类
    Category all = GenerateCategory ();
    // The "all" button carries the string "all" as its ID, and OnCategoryClicked maps it back to
    // -1.
    all.SetData ("all", "item_uppercase_all_title", false);
    _categoryDict.Add (-1, all);

    List<long> emblemTypeList = ConfigManager.inst.DB_DragonEmblem.GetTypeList ();
    for (int i = 0; i < emblemTypeList.Count; i++)
    {
      long typeId = emblemTypeList [i];
      string name = DragonEmblemManager.Instance.GetTypeName (typeId);
      Category item = GenerateCategory ();
      // Type buttons carry the type ID itself, which OnCategoryClicked casts back to long.
      item.SetData (emblemTypeList [i], name, false);
      _categoryDict.Add (i, item);
    }

    RepositionCategory ();
  }

  private void ClearCategory ()
  {
    foreach (KeyValuePair<int, Category> item in _categoryDict)
    {
      item.Value.OnCategoryClicked -= OnCategoryClicked;
      GameObject go = item.Value.gameObject;
      go.SetActive (false);
      // Buttons are unsubscribed before they go back to the pool, so a reused button does not call
      // this dialog twice.
      _itemPool.Release (go);
    }
    _categoryDict.Clear ();
    _itemPool.Clear ();
  }

  private void RepositionCategory ()
  {
    _categoryTable.repositionNow = true;
    _categoryTable.Reposition ();
    _categoryScrollView.ResetPosition ();
  }

  private Category GenerateCategory ()
  {
    // The pool is given the prefab, with the table as parent, before each spawn.
    _itemPool.Initialize (_categoryPrefab, _categoryTable.gameObject);
    GameObject go = _itemPool.AddChild (_categoryTable.gameObject);
    go.SetActive (true);
    Category result = go.GetComponent<Category> ();

    result.OnCategoryClicked += OnCategoryClicked;
    return result;
  }

  private void OnCategoryClicked (object categoryId)
  {
    if (categoryId.ToString () == "all") {
      _currentCategoryId = -1;
    } else {
      _currentCategoryId = (long)categoryId;
    }
    UpdateUI (_currentCategoryId);
  }
}
