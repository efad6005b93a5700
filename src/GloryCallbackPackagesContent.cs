/*
 * A tab that lists one package row per callback-number reward config entry, inside a view scrolled
 * by a draggable camera. The rows are built only on the first Show. Show turns the drag camera off
 * while it builds and back on afterwards, and Hide turns it off again.
 */
using System.Collections.Generic;
using UnityEngine;

public class GloryCallbackPackagesContent : MonoBehaviour, IContentView
{
    public UITable grid;

    public UIDraggableCamera m_DraggableCamera;

    public UIDragCamera m_DragCamera;

    public UIViewport m_Viewport;


    public GloryCallbackPackageItemRenderer itemPrefab;


    /// <summary>
    /// Rows are created once; later Shows only toggle visibility and the drag camera.
    /// </summary>
    bool _init = false;
    
    private List<GloryCallbackPackageItemRenderer> _totals = new List<GloryCallbackPackageItemRenderer>();


    public void Show()
    {
        m_DraggableCamera.gameObject.SetActive(false);
        m_DragCamera.enabled = false;

        gameObject.SetActive(true);
        UpdateUI();

        m_DraggableCamera.gameObject.SetActive(true);
        m_DragCamera.enabled = true;

    }

    void UpdateUI()
    {
        if(!_init)
        {
            _init = true;

            var list = ConfigManager.inst.DB_CallbackNumberReward.GetTotalData();

            for (int i = 0; i<list.Count;i++)
            {
                var temp = list[i];

                var item = GetItem();
                // Indexes start at 1; the row later sends this value in its claim analytics event.
                item.SetData(i+1, temp);
            }



            // The viewport takes the UI manager's 2D camera as its source before the table is laid
            // out.
            m_Viewport.sourceCamera = UI.UIManager.inst.ui2DCamera;

            grid.Reposition();

            m_DraggableCamera.gameObject.SetActive(true);
            m_DragCamera.enabled = true;
        }

        
    }

    /// <summary>
    /// The drag camera is turned off along with the tab so it stops taking drag input while hidden.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);

        m_DraggableCamera.gameObject.SetActive(false);
        m_DragCamera.enabled = false;

    }

    public void Clear()
    {

    }

    public void Dispose()
    {
    }
    /// <summary>
    /// Instantiates a new row under the table on every call and records it in _totals.
    /// </summary>
    private GloryCallbackPackageItemRenderer GetItem()
    {
        var item = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
        item.SetActive(true);

        var ui = item.GetComponent<GloryCallbackPackageItemRenderer>();
        _totals.Add(ui);

        return ui;
    }
}
