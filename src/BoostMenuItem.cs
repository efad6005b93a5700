/*
 * Shows one boost row with its icon, name, description, progress bar, remaining time and cooldown
 * label, all read from a BuffUIData. SetBoostItem stores the data, shows the arrow only when the
 * data accepts clicks and fills the row. It then subscribes OnProcess to the Oscillator's
 * per-second event so progress and cooldown keep updating. Clicks are handed to the data object,
 * which decides what to open. Clear drops the data, removes the subscription and releases the icon
 * texture.
 */
using UnityEngine;

public class BoostMenuItem : MonoBehaviour
{
    // UI相关
    public UISprite icon;//图片
    public UILabel boostName;//名称
    public UIProgressBar progressBar;//进度条
    public UILabel remainTime;//时间

    public BoostContainerData parent;//父级
    public BoostContainer ower;
    UIButton button;
    public GameObject line;//下划线

    public UITexture itemIcon;
    public UILabel boostDesc;

    public GameObject arrow;
    public GameObject rootCdTime;
    public UILabel labelCdTime;
    void Awake()
    {
        // Adds a button when the object lacks one; the click hookup is made once per component.
        button = NGUITools.AddMissingComponent<UIButton>(this.gameObject);
        EventDelegate.Add(button.onClick, OnClickHandler);
    }
    
    void OnClickHandler()
    {
        // Rows whose data refuses clicks do nothing.
        if(!_data.ListenerClick()) return;
        _data.OnMenuItemClick();
    }
    
    public void SetLineVisiable(bool canSee)
    {
        line.gameObject.SetActive(canSee);
    }

    BuffUIData _data;
    public void SetBoostItem(BuffUIData data, BoostContainerData parent)
    {
        _data = data;
        arrow.SetActive(_data.ListenerClick());

        this.parent = parent;
        UpateUI();
    }

    void AddEventHandler()
    {
        
    }

    void RefreshCdTime()
    {
        long cdTime = _data.GetLeftCdTime();
        // Cooldown shows only while the boost is not running; e.g. 300 left on an idle boost shows
        // the label, while the same value on a running boost hides it.
        if (cdTime > 0 && !_data.IsRunning())
        {
            rootCdTime.SetActive(true);
            labelCdTime.text = Utils.XLAT("id_cooldown") + " " + Utils.FormatTime(cdTime, false, false, true);
        }
        else
        {
            rootCdTime.SetActive(false);
        }
    }
    
    
    void RefreshEveryFrame()
    {
        //是否剩余时间为0
        float progressValue = _data.GetProgressValue();
        // A value of 0 or below hides the bar rather than showing it empty.
        if (progressValue <= 0f)
        {
            progressBar.gameObject.SetActive(false);
        }
        else
        {
            progressBar.gameObject.SetActive(true);
            progressBar.value = progressValue;
        }
        

        // The remaining-time text is rewritten on every refresh, including when the bar is hidden.
        remainTime.text = _data.GetRemainDesc();
    }
        
    public void Clear()
    {
        _data = null;
        parent = null;
        ower = null;

        // The Oscillator is only touched when IsAvailable reports true.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnProcess;

        BuilderFactory.Instance.Release(itemIcon);
    }

    void OnProcess(int time)
    {
        // Ticks that arrive after Clear find null fields and return.
        if (parent == null || _data == null)
            return;
     
        RefreshCdTime();//刷新冷却时间
        
         if (!_data.IsRunning())//是否在运行USING
         {
             progressBar.gameObject.SetActive(false);
             return;
         }
        
         RefreshEveryFrame();
    }

    void UpateUI()
    {
        boostName.text = _data.Name;
        boostDesc.text = _data.Desc;
        
        BuilderFactory.Instance.HandyBuild(itemIcon, _data.IconPath, null);
        
        RefreshEveryFrame();//刷新进度和获取时间

        RefreshCdTime();
        
        // Removing before adding keeps a single subscription when the same row is filled again.
        Oscillator.Instance.secondEvent -= OnProcess;
        Oscillator.Instance.secondEvent += OnProcess;
    }
}
