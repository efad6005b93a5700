/*
 * Builds the emblem handbook. A content view places every emblem with a handbook ID under the sort
 * groups configured for the dragon emblem slot, with one group renderer per group holding
 * clickable emblem icons. A click goes from an icon's OnSelectedHandler to its group, which
 * highlights the icon, shows it in the shared detail panel and raises OnItemSelected. The content
 * view then clears the highlight in every other group. The content rebuilds everything on Show and
 * destroys it on Hide.
 */
using System.Collections.Generic;
using UnityEngine;

public class DragonEmblemCategoryGroupRenderer : MonoBehaviour
{
  public UILabel groupName;
  public UIGrid grid;
  public GameObject iconTemplete;
  public DragonEmblemHandbookDetailInfo detailedInfoRender;

  private List<DragonEmblemInfo> dataList;
  /// <summary>
  /// The selected icon of this group, or null until a click or SetFirstAsDefault.
  /// </summary>
  private DragonEmblemHandbookComponent current;

  private List<DragonEmblemHandbookComponent> componentList = new List<DragonEmblemHandbookComponent>();

  /// <summary>
  /// Raised after every selection, including a click on the icon that is already selected.
  /// </summary>
  public event System.Action<DragonEmblemHandbookComponent> OnItemSelected;

  #region Public

  public void FeedData(Parameter param) 
  {
    if(null != param)
    {
      // Old icons are destroyed and the grid cleaned before the new list is rendered, so FeedData
      // can be called repeatedly.
      ClearData();
      ClearGrid();
      dataList = param.dataList;
      groupName.text = param.groupName;
      UpdateUI();
     
    }
    else
    {
      D.error("Parameter can not be null !");
    }
  }

  private void UpdateUI()
  {
    for (int i = 0; i < dataList.Count; i++)
    {
      GameObject go = NGUITools.AddChild (grid.gameObject, iconTemplete.gameObject);
      DragonEmblemHandbookComponent component = go.GetComponent<DragonEmblemHandbookComponent> ();
      // Each icon reports clicks back to this renderer. ClearData unsubscribes it before
      // destroying it.
      component.OnSelectedHandler += OnSelectedHandler;
      componentList.Add (component);
      NGUITools.SetActive (go, true);
      component.FeedData (dataList [i]);
     
    }

    grid.repositionNow = true;

    if (null == current)
    {
      detailedInfoRender.gameObject.SetActive (false);
    }
  }

  /// <summary>
  /// Selects the first icon as if it were clicked, which also fills the detail panel and notifies
  /// listeners. An empty group does nothing.
  /// </summary>
  public void SetFirstAsDefault()
  {
    if(componentList.Count>0)
    {
      current = componentList[0];
      OnSelectedHandler(current);
    }
  }

  public List<DragonEmblemHandbookComponent> GetCompnents()
  {
    List<DragonEmblemHandbookComponent> list = new List<DragonEmblemHandbookComponent> ();
    for (int i = 0; i < componentList.Count; i++) 
    {
      list.Add (componentList [i]);
    }

    return list;
  }

  #endregion

  /// <summary>
  /// Selection is compared by emblem ID, not by component. Clicking a different emblem clears the
  /// old highlight; clicking the same one only highlights it again.
  /// </summary>
  private void OnSelectedHandler(DragonEmblemHandbookComponent selected)
  {
    if (null == current) 
    {
      current = selected;
      current.Select = true;
    } 
    else if (current.emblemInfo.ID != selected.emblemInfo.ID) 
    {
      current.Select = false;
      current = selected;
      current.Select = true;
    } 
    else
    {
      current.Select = true;
    }

    detailedInfoRender.gameObject.SetActive (true);
    detailedInfoRender.Show (current);

    if (null != OnItemSelected) 
    {
      OnItemSelected (current);
    }
  }

  public void ClearData()
  {
    if(null != dataList)
    {
      dataList.Clear ();
      dataList = null;
    }


    // Each icon is hidden, detached from the grid and unsubscribed before Destroy. Destroy only
    // takes effect at the end of the frame, and detaching keeps the icon out of the grid until
    // then.
    for(int i=0,count = componentList.Count;i<count;i++)
    {
      componentList [i].gameObject.SetActive (false);
      componentList [i].gameObject.transform.parent = null;
      componentList [i].OnSelectedHandler -= OnSelectedHandler;
      Object.Destroy (componentList [i].gameObject);
    }

    componentList.Clear ();
  }

  private void ClearGrid()
  {
    UIUtils.CleanGrid (grid);
  }

  public class Parameter
  {
    public string groupName;

    public List<DragonEmblemInfo> dataList = null;
  }

}


/// <summary>
/// Render a component for a dragon emblem item in the content
/// </summary>
public class DragonEmblemHandbookComponent : MonoBehaviour
{
  /// <summary>
  /// Set by the group renderer; OnClick passes this component to it.
  /// </summary>
  public System.Action<DragonEmblemHandbookComponent> OnSelectedHandler;
  public UITexture icon;
  public UITexture background;
  public GameObject selected;
  public DragonEmblemInfo emblemInfo;

  private long _itemId = 0;

  public void FeedData(DragonEmblemInfo info)
  {
    emblemInfo = info;
    UpdateUI ();
  }

  public void UpdateUI()
  {
    // The highlight is cleared on every refresh. If the item is missing from the item table, the
    // icon and background are left unchanged.
    Select = false;
    long emblemId = emblemInfo.itemID;
    _itemId = emblemId;
    ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem (emblemId);
    if(null == staticInfo)
    {
      return;
    }
    Utils.SetItemBackground (background, emblemId);
    BuilderFactory.Instance.HandyBuild (icon, staticInfo.ImagePath, null, false, true);
  }

  public void OnPressItem()
  {
    Utils.DelayShowTip (_itemId, transform,0, 0, 0);
  }

  public void OnReleaseItem()
  {
    Utils.StopShowItemTip ();
  }

  public bool Select
  {
    set
    {
      NGUITools.SetActive (selected, value);
    }
  }

  public void OnClick()
  {
    if(null != OnSelectedHandler)
    {
      OnSelectedHandler(this);
    }
  }
}

/// <summary>
/// Renders the emblem handbook content
/// </summary>
public class DragonEmblemHandbookContent : MonoBehaviour
{
  public UIScrollView scrollView;
  public UITable table;
  public GameObject groupTemplete;

  private List<DragonEmblemInfo> dataList;

  /// <summary>
  /// Emblems with a nonzero handbook ID; only these are shown.
  /// </summary>
  private List<DragonEmblemInfo> emblemHandbookDataList = new List<DragonEmblemInfo>();

  private List<DragonEmblemCategoryGroupRenderer> groupRenderList = new List<DragonEmblemCategoryGroupRenderer>();


  #region Private

  private void UpdateUI()
  {
    // Earlier tables and renderers are removed first, so Show rebuilds from scratch each time.
    ClearTable ();
    ClearData ();
    dataList = ConfigManager.inst.DB_DragonEmblem.GetInfoList ();
    for(int i=0,count = dataList.Count;i<count;i++)
    {
      if(dataList[i].handbookID != 0)
      {
        emblemHandbookDataList.Add (dataList [i]);
      }
    }

    // Sort emblem groups
    List<EquipmentGemHandbookSortInfo> sortedList =  ConfigManager.inst.DB_GemHandbookSort.GetDatas (GemConstant.SlotType.dragon_emblem);
    // Groups are ordered by descending priority. CompareGroup returns the sign of b minus a, so of
    // priorities 5 and 2, 5 comes first.
    sortedList.Sort (CompareGroup);

    for (int i = 0, count = sortedList.Count; i < count; i++) 
    {
      GameObject go = NGUITools.AddChild (table.gameObject, groupTemplete.gameObject);
      DragonEmblemCategoryGroupRenderer renderer = go.GetComponent<DragonEmblemCategoryGroupRenderer> ();
      NGUITools.SetActive (go, true);
      renderer.OnItemSelected += HandleOnItemSelected;
      groupRenderList.Add (renderer);

      List<DragonEmblemInfo> items = new List<DragonEmblemInfo> ();

      // Find the emblems that in the current group
      for (int j=0,count2 = emblemHandbookDataList.Count; j < count2;j++) 
      {
        EquipmentGemHandbookInfo info = ConfigManager.inst.DB_GemHandbook.Get (emblemHandbookDataList [j].handbookID);
        if (null != info) {
          long groupSortId = 0;
          // An emblem belongs to the group when the value UpdateData reads from its handbook
          // entry's sortId equals the group's internal ID. Emblems without a handbook entry are
          // skipped.
          DB.DatabaseTools.UpdateData (info.sortId, ref groupSortId);
          if (groupSortId == sortedList [i].internalId) {
            items.Add (emblemHandbookDataList [j]);
          }
        }
      }

      // Inside a group, emblems are ordered by ascending handbook priority, the reverse of the
      // group order.
      items.Sort (CompareEmblem);

      // Feed
      DragonEmblemCategoryGroupRenderer.Parameter param = new DragonEmblemCategoryGroupRenderer.Parameter ();
      param.groupName = sortedList [i].LocName;
      param.dataList = items;
      renderer.FeedData (param);
    }

    // The first group after sorting, the one with the highest priority, selects its first emblem,
    // so the detail panel opens filled.
    groupRenderList [0].SetFirstAsDefault ();

    table.Reposition ();
    scrollView.ResetPosition ();

  }

  /// <summary>
  /// Clears the highlight of every icon, in all groups, whose emblem ID differs from the selected
  /// one. Only one emblem stays highlighted across the whole handbook.
  /// </summary>
  private void HandleOnItemSelected(DragonEmblemHandbookComponent obj)
  {
    for (int i = 0; i < groupRenderList.Count; i++) 
    {
      List<DragonEmblemHandbookComponent> rendererList = groupRenderList [i].GetCompnents ();
      for (int j = 0; j < rendererList.Count; j++) 
      {
        if (obj.emblemInfo.ID != rendererList [j].emblemInfo.ID) {
          rendererList [j].Select = false;
        }
      }
    }
  }

  #endregion

  #region Public
  public void Show()
  {
    gameObject.SetActive (true);
    UpdateUI ();
  }

  public void Hide()
  {
    gameObject.SetActive (false);
    ClearData ();
  }

  #endregion

  private void ClearTable()
  {
    UIUtils.ClearTable (table);
  }

  private void ClearData()
  {
    if(null != dataList)
    {
      dataList.Clear ();
      dataList = null;
    }

    if(null != emblemHandbookDataList)
    {
      emblemHandbookDataList.Clear ();
    }

    for (int i = 0, count = groupRenderList.Count; i < count; i++) 
    {
      groupRenderList [i].ClearData ();
      groupRenderList [i].OnItemSelected -= HandleOnItemSelected;
      groupRenderList[i].gameObject.SetActive (false);
      groupRenderList [i].gameObject.transform.parent = null;
      Object.Destroy (groupRenderList [i].gameObject);
    }

    groupRenderList.Clear ();
  }

  private int CompareGroup(EquipmentGemHandbookSortInfo a,EquipmentGemHandbookSortInfo b)
  {
    return 	System.Math.Sign (b.priority - a.priority);
  }

  private int CompareEmblem(DragonEmblemInfo a,DragonEmblemInfo b)
  {
    EquipmentGemHandbookInfo aInfo = ConfigManager.inst.DB_GemHandbook.Get (a.handbookID);
    if (null == aInfo) {
      D.error (string.Format ("Can't get EquipmentGemHandbookInfo with id: {0}", a.handbookID));
    }

    EquipmentGemHandbookInfo bInfo = ConfigManager.inst.DB_GemHandbook.Get (b.handbookID);
    if (null == bInfo) {
      D.error (string.Format ("Can't get EquipmentGemHandbookInfo with id: {0}", b.handbookID));
    }

    // Ascending by priority: priorities 1 and 3 give Sign(-2) = -1, so 1 comes first.
    return System.Math.Sign (aInfo.priority - bInfo.priority);
  }
}
