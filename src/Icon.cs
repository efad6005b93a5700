/*
 * Renders one icon widget from an IconData. Init writes the image path and text contents into the
 * texture and labels, fills the background and first label from the item id in IconData.Data, and
 * applies per-slot visibility. The item id is recovered the same way in every case:
 * Data.ToString() is parsed as a long, and a failed parse skips that step. The press, release and
 * click handlers first call the optional delegates. Once StartAutoTip has run, they also show,
 * delay or stop an item tip anchored at mBorder. Dispose releases the texture through
 * BuilderFactory and drops all three delegates.
 */
using UnityEngine;
using System;

public class Icon : ComponentRenderBase {

	public UILabel[] labels;
	public UITexture texture;
	public GameObject[] visibles;
	public Transform mBorder;
	public UITexture iconBackground;

	/// <summary>
	/// Off until StartAutoTip is called; while off, the three handlers only forward to the
	/// delegates.
	/// </summary>
	private bool autoShowTip = false;
	/// <summary>
	/// Cleared by StopAutoFillName, which makes LoadItemName leave labels[0] alone, so text from
	/// contents (for example a count) stays.
	/// </summary>
	private bool autoFillName = true;

	public Action<Icon> OnIconPressDelegate;		
	public Action<Icon> OnIconRelaseDelegate;		
	public Action<Icon> OnIconClickDelegate;

	/// <summary>
	/// 开启自动的ItemIcon的Tip功能
	/// </summary>
	public void StartAutoTip(){
		autoShowTip = true;
	}

	public void StopAutoFillName(){
		autoFillName = false;
	}

	public void OnClickHandler(){
		if (OnIconClickDelegate != null) {
			OnIconClickDelegate(this);
		}
		if(autoShowTip && (data as IconData)!= null){
			IconData iconData = data as IconData;
			if(iconData.Data != null){
				// Data may be an int, a long or a numeric string; ToString followed by TryParse
				// accepts each of them, and a non-numeric value simply shows no tip.
				string id = iconData.Data.ToString();
				long internalId = 0;
				if(long.TryParse(id,out internalId)){
					Utils.ShowItemTip(internalId, mBorder, 0L, 0L, 0);
				}
			}
		}
	}

	/// <summary>
	/// Overwrites labels[0] with the item name. Init calls it after SetData, so the name replaces
	/// contents[0] unless auto-fill has been stopped.
	/// </summary>
	protected virtual void LoadItemName(){
		if (!autoFillName) {
			return;
		}

		if (labels != null) {
			if (labels.Length > 0) {
				if ((data as IconData) != null) {
					IconData iconData = data as IconData;
					if (iconData.Data != null) {
						string id = iconData.Data.ToString();
						long internalId = 0;
						if (long.TryParse (id, out internalId)) {
							Utils.SetItemName (labels [0], internalId);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces the background only when Data parses as an id; otherwise the current background
	/// stays, such as the default one from LoadDefaultBackgroud.
	/// </summary>
	protected virtual void LoadBackground(){
		if (iconBackground != null) {
			if ((data as IconData) != null) {
				IconData iconData = data as IconData;
				if (iconData.Data != null) {
					string id = iconData.Data.ToString();
					long internalId = 0;
					if (long.TryParse (id, out internalId)) {
						Utils.SetItemBackground(iconBackground, internalId);
					}
				}
			}
		}
	}
	

	public void OnPressHandler(){
		if (OnIconPressDelegate != null) {
			OnIconPressDelegate(this);
		}
		if(autoShowTip && (data as IconData)!= null){
			IconData iconData = data as IconData;
			if(iconData.Data != null){
				string id = iconData.Data.ToString();
				long internalId = 0;
				if(long.TryParse(id,out internalId)){
					// Press schedules the tip through DelayShowTip, while click shows it at once;
					// release stops it.
					Utils.DelayShowTip(internalId, mBorder, 0L, 0L, 0);
				}
			}
		}
	}

	public void OnReleaseHandler(){
		if (OnIconRelaseDelegate != null) {
			OnIconRelaseDelegate(this);
		}
		// Stops a tip only when auto tips are on; handlers attached through the delegates manage
		// their own tips.
		if (autoShowTip) {
			Utils.StopShowItemTip();
		}
	}
	
	public void LoadDefaultBackgroud(){
		if (iconBackground != null) {
			Utils.SetItemNormalBackground(iconBackground, 0);
		}
		
	}

	/// <summary>
	/// 加载状态信息
	/// </summary>
	public override void Init ()
	{
		// The overload is chosen by seticon. A non-null custom icon URL loads through
		// CustomIconLoader and applies the lord title; otherwise BuilderFactory builds the plain
		// image path. Labels are set first, so LoadItemName can then overwrite labels[0].
		IconData iconData = data as IconData;
        if (iconData.seticon != null)
        {
            SetData(iconData.image, iconData.seticon, iconData.lordTitleId, iconData.contents);
        }
        else
        {
            SetData(iconData.image, iconData.contents);
        }
        LoadBackground();
        LoadItemName();
		// visibles is optional; when it is null, the current active states are left unchanged.
		if (iconData.visibles != null) {
			SetVisibles(iconData.visibles);
		}
	}


	public void Empty()
	{		
		// Hides the whole icon object but keeps its data and delegates.
		NGUITools.SetActive(gameObject, false);		
	}

	/// <summary>
	/// 释放
	/// </summary>
	public override void Dispose ()
	{
		if(texture != null){
			BuilderFactory.Instance.Release(texture);
		}
		OnIconPressDelegate = null;
		OnIconRelaseDelegate = null;
		OnIconClickDelegate = null;
	}

	public void SetSingleData(string content, string path){
		// labels[0] is indexed without a check, so at least one label must exist.
		labels[0].text = content;
		if(texture != null){
			BuilderFactory.Instance.HandyBuild(texture, path, null, false, false,string.Empty);
		}
	}

	/// <summary>
	/// 设置数据
	/// </summary>
	public void SetData(string path, params string[] contents){
		// Forwards with useWidgetSetting set to true.
		SetData(contents, path, true);
	}

	public void SetData(bool useWidgetSetting, string path, params string[] contents) {
		SetData(contents, path, useWidgetSetting);
	}

    public void SetData(string path, string customIconUrl, long lordTitleId, params string[] contents)
    {
        // Writes only the first min(labels.Length, contents.Length) labels and skips null label
        // slots. For example, three labels with two contents leave labels[2] holding its old text.
        for (int i = 0; i < labels.Length; i++)
        {
            if (i < contents.Length && labels[i])
            {
                labels[i].text = contents[i];
            }
        }
        if (texture != null)
        {
            CustomIconLoader.Instance.requestCustomIcon(texture, path, customIconUrl, false);
            LordTitlePayload.Instance.ApplyUserAvator(texture, lordTitleId, 1);
        }
    }

	public virtual void SetData(string[] contents, string path, bool useWidgetSetting = true) {
		// Same bounds as the overload above: extra contents are ignored and extra labels keep
		// their text.
		for (int i = 0; i < labels.Length; i++) {
			if (i < contents.Length && labels[i]) {
				labels[i].text = contents[i];
			}
		}
		if (texture != null) {
			BuilderFactory.Instance.HandyBuild(texture, path, null, false, useWidgetSetting, string.Empty);
		}
	}

	public void SetVisibles(bool[] allVisibleState){
		if (visibles != null) {
			// Walks the state array and ignores states beyond visibles.Length; objects past the
			// state array's length keep their current active state.
			for (int i = 0; i < allVisibleState.Length; i++) {
				if (i < visibles.Length) {
					visibles[i].SetActive (allVisibleState [i]);
				}
			}
		}
			
	}

    
}

/// <summary>
/// Data bag read by Icon.Init: image path, label texts, optional visibility flags, an optional
/// custom icon URL with lord title, and Data holding the item id that Icon parses from its string
/// form.
/// </summary>
public class IconData : IComponentData
{
    public string[] contents;
    public bool[] visibles;
    /// <summary>
    /// No constructor sets it; left null, Icon loads no item name, no id-based background and no
    /// tip.
    /// </summary>
    public object Data { get; set; }
    public string image;
    public string seticon;
    public int lordTitleId;

	public IconData(){

	}

    public IconData(string path, bool[] visibles, params string[] contents)
    {
        this.contents = contents;
        this.image = path;
		// A null seticon makes Icon.Init take the plain image path.
		this.seticon = null;
        this.visibles = visibles;
    }
    public IconData(string path, params string[] contents)
    {
        this.contents = contents;
        this.image = path;
        this.seticon = null;
        this.visibles = null;
    }

    public IconData(string path, string seticon, int lordTitleId, bool[] visibles, params string[] contents)
    {
        this.contents = contents;
        this.image = path;
        this.seticon = seticon;
        this.lordTitleId = lordTitleId;
        this.visibles = visibles;
    }

    public IconData(string path, string seticon, int lordTitleId, params string[] contents)
    {
        this.contents = contents;
        this.image = path;
        this.seticon = seticon;
        this.lordTitleId = lordTitleId;
        this.visibles = null;
    }
}
