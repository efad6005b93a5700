/*
 * Builds the boost menu as a vertical table of category containers, one for each category that has
 * content. OnOpen clears old containers and picks either the single category from the parameter or
 * all of them. For an alliance member it first requests alliance magic data, so the alliance
 * temple container is filled after the reply arrives. Each container reports through
 * OnRePositionHandler once it has laid itself out. When as many reports as expected containers
 * have come in, the table repositions and the scroll view may reset. Clear destroys the containers
 * and clears their data, and runs both on open and on close.
 */
using Logs;
using UnityEngine;
using UI;

/// <summary>
/// 数据初始化
/// 加载联盟法术数据
/// 创建第一组数据
/// 创建第二组数据
/// 创建第三组数据
/// 数据刷新
/// </summary>

public class BoostMenuDlg : UI.Dialog
{
    public class BoostMenuDlgParameter : UI.Dialog.DialogParameter
    {
        public BoostCategory DisplayCategory = BoostCategory.none;
        public bool IsResetPosition = true;
    }
    
    // 创建UI，添加组件
    public BoostContainer containerPrefab;//容器预制体
    public UIScrollView scrollView;
    public UITable container;//BoostContainer容器

    /// <summary>
    /// Parallel lists of each created container and the data it shows; both are cleared together in
    /// Clear.
    /// </summary>
    private BetterList<BoostContainer> _containers = new BetterList<BoostContainer>();
    private BetterList<BoostContainerData> _totalData = new BetterList<BoostContainerData>();//数据源
  
    private BoostMenuDlgParameter param;

    /// <summary>
    /// Set in OnDestroy so a request reply arriving after the dialog is gone does not build UI.
    /// </summary>
    private bool _isDestroy = false;

    public void OnBackBtPress()
    {
        UIManager.inst.BackToPreDlg();
    }
    
    void LoadMagic()
    {
        // The reply goes to LoadDataCallBack, which builds the UI whatever the success flag says.
        RequestManager.inst.SendRequest("AllianceTemple:loadMagicBenefit", Utils.Hash("alliance_id", PlayerData.inst.allianceId), LoadDataCallBack);
    }

    void OnDestroy()
    {
        _isDestroy = true;
    }

    //最后加载数据的一个回调
    void LoadDataCallBack(bool success, object result)
    {
        if (!_isDestroy)
            UpdateUI();
    }
    
    BoostCategory DisplayCategory = BoostCategory.none;
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // A parameter of another type, or none, gives null here, which selects the full menu
        // below.
        param = orgParam as BoostMenuDlgParameter;

        Clear();

        if (param != null)//显示特定内容
        {
            DisplayCategory = param.DisplayCategory;
        }
        else//显示所有内容
        {
            DisplayCategory = BoostCategory.none;
        }
        
        // Alliance members build only after the magic request replies, so the temple container
        // sees that data; others build straight away.
        if (PlayerData.inst.allianceId > 0)
        {
            LoadMagic();
        }
        else
        {
            UpdateUI();
        }     
    }
    
    /// <summary>
    /// 显示三类加速内容
    /// </summary>
    int count = 3;//重置滚动时，需要的判断条件
    void UpdateUI()
    {
        if (DisplayCategory == BoostCategory.none)//是否是单独显示某一个面板
        {
            // A player in an alliance also sees its altar spells, whose data LoadMagic fetched.
            count = PlayerData.inst.allianceId > 0 ? 4 : 3;
            AddBoostContainer(BoostCategory.battle);//战斗
            AddBoostContainer(BoostCategory.economy);//经济
            AddBoostContainer(BoostCategory.general);//综合
            if (PlayerData.inst.allianceId > 0)
                AddBoostContainer(BoostCategory.alliancetemple);
        }
        else 
        {
            // A single category means only one container report is awaited before repositioning.
            count = 1;
            AddBoostContainer(DisplayCategory);
        }
    }
    
    void RestScrollView()
    {
        
        // The scroll position is reset when no parameter was given, or when the parameter asks for
        // it; the back button in BoostsItemsDlg passes IsResetPosition false so the menu keeps its
        // scroll.
        if (param == null)
        {
            scrollView.ResetPosition();
        }

        if (param != null && param.IsResetPosition)
        {
            scrollView.ResetPosition();
        }
    }
    
    int index = 0;//重置scrollView需要的标志
    void OnRePositionHandler()
    {
        // Counts container reports; with count 4, the fourth call repositions the table and sets
        // index back to 0 for the next build.
        ++index;
        if (index == count)
        {
            index = 0;
            container.repositionNow = true;
            container.Reposition();
         
            RestScrollView();
        }
    }
    
    void OnRestComplete()
    {
        container.onReposition -= OnRestComplete;
        NGUITools.AddWidgetCollider(container.gameObject, true);
    }
    
    void AddBoostContainer(BoostCategory category)
    {
        BoostContainerData dataScoure = new BoostContainerData(category);
        if (dataScoure.IsEmpty())
        {
            // An empty category gets no container and so never reports; lowering count keeps the
            // expected total in step, e.g. 4 expected with general empty becomes 3.
            count--;
            return;
        }

        // The prefab is briefly activated so its clone starts active, then deactivated again at
        // the end so the template itself stays hidden.
        containerPrefab.gameObject.SetActive(true);
        GameObject itemObj = NGUITools.AddChild(container.gameObject, containerPrefab.gameObject);
        BoostContainer boostContainer = NGUITools.AddMissingComponent<BoostContainer>(itemObj);
        boostContainer.OnRepositionHandler = OnRePositionHandler;
        boostContainer.SetData(dataScoure);

        _totalData.Add(dataScoure);
        _containers.Add(boostContainer);
        
        containerPrefab.gameObject.SetActive(false);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        Clear();
    }
    
    void Clear()
    {
        // Each data source is cleared before the containers are hidden, cleared and destroyed,
        // then both lists are emptied.
        foreach (BoostContainerData data in _totalData)
        {
            data.Clear();
        }
        
        foreach (BoostContainer container in _containers)
        {
            container.gameObject.SetActive(false);
            container.Clear();
            NGUITools.Destroy(container.gameObject);
        }

        _totalData.Clear();
        _containers.Clear();
    }
}
