using UnityEngine;
using UI;

/// <summary>
/// A plot instruction popup type with simple title, text and a closing button.
/// </summary>
public class GeneralPlotInstructionPopup : Popup 
{
    public class Parameter:PopupParameter
    {
        public string tile;
        public string bgPath;
        public string description;
    }

    private Parameter param = null;
    public UILabel title;
    public UILabel plotDes;
    
    public UITexture background;
    
    
    public GeneralPlotInstructionPopup()
    {

    }

	/// <summary>
    /// Called after this instance has been instantiated.
    /// </summary>
    /// <param name='orgParam'>
    /// Org parameter.
    /// </param>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
		// Any other parameter type leaves the popup unfilled, because UpdateUI reads param without
		// a null check.
		param = orgParam as Parameter;
		if (param == null)
			return;

        UpdateUI ();
	}

    /// <summary>
    /// Updates the UI.
    /// </summary>
    void UpdateUI()
    {
        // The title comes from the field spelled tile in Parameter.
        title.text = param.tile;
        plotDes.text = param.description;

        // The background texture is loaded by path through the builder factory rather than
        // assigned directly.
        BuilderFactory.Instance.HandyBuild (background, param.bgPath);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    /// <summary>
    /// Called after this instance has been closed.
    /// </summary>
    /// <param name='orgParam'>
    /// Org parameter.
    /// </param>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
		
	}
}
