/*
 * Drives the enhancement list and its detail pane. UpdateContent returns the old cells to a pool
 * and builds new ones, feeds each its data, and picks the cell matching the manager's pending
 * enhanced emblem, or else the first. It then selects that cell and centres the scroll view on it.
 * Selection flows through OnSelectedHandler, which refreshes the info pane and shows one of three
 * things: the max label, the not-enough-essence label, or the enhance button. The enhance click
 * repeats those checks and sends the request; on success it moves the pending data to the
 * next-level emblem, rebuilds the list and opens a success popup.
 */
using UI;
using UnityEngine;
using System.Collections.Generic;


public class DragonEmblemComposeContent : MonoBehaviour
{
    public GameObject empty;
    public GameObject template;
    public UIGrid grid;
    public UIScrollView scrollView;
    public DragonEmblemComposeInfo info;
    public UIButton buttonEnhance;
    public UILabel labelEnhanceDisable;
    public UILabel labelEnhanceMax;

    [HideInInspector]
    public long currentSelectInfoID;
    /// <summary>
    /// Kept from UpdateContent's target index and reused to fetch the list again after an enhance
    /// succeeds.
    /// </summary>
    [HideInInspector]
    public int currentSelectSlotIndex;
    [HideInInspector]
    public DragonEmblemComponent current;

    /// <summary>
    /// Created lazily on the first UpdateContent, cloning from template under the grid.
    /// </summary>
    private GameObjectPool poolContent;
    private List<DragonEmblemComponentData> dataList;
    private List<DragonEmblemComponent> componentList = new List<DragonEmblemComponent>();

    public void Init()
    {
        UIEventListener.Get(buttonEnhance.gameObject).onClick = OnEnhanceClick;
    }

    public void Dispose()
    {
        if (poolContent != null)
        {
            poolContent.Clear();
        }
        UIEventListener.Get(buttonEnhance.gameObject).onClick = null;

        info.Dispose();
    }

    public void UpdateContent(List<DragonEmblemComponentData> dataList, int targetEmblemSlotIndex = -1)
    {
        this.dataList = dataList;

        empty.SetActive(dataList.Count == 0);
        // Passing -1 keeps the previously stored slot index.
        if (targetEmblemSlotIndex != -1)
        {
            currentSelectSlotIndex = targetEmblemSlotIndex;
        }

        // Reset so that a cell from the previous list can never stay selected.
        current = null;
        if (poolContent == null)
        {
            poolContent = new GameObjectPool();
            poolContent.Initialize(template, grid.gameObject);
        }

        // release
        for (int i = 0; i < componentList.Count; i++)
        {
            DragonEmblemComponent component = componentList[i];
            // Old cells go back to the pool, and the list is replaced rather than cleared.
            poolContent.Release(component.gameObject);
        }
        componentList = new List<DragonEmblemComponent>();

        for (int i = 0; i < dataList.Count; i++)
        {
            GameObject go = poolContent.AddChild(grid.gameObject);
            Utils.SetActive(go, true);
            DragonEmblemComponent component = go.GetComponent<DragonEmblemComponent>();
            component.OnSelectedHandler = OnSelectedHandler;
            componentList.Add(component);
            DragonEmblemComponentData data = dataList[i];
            component.FeedData(data);
            // The pending enhanced data is compared with each cell; on several matches the last
            // one wins.
            DragonEmblemComponentData enhancedData = DragonEmblemManager.Instance.ToEnhanceEmblemData;
            if (enhancedData != null && enhancedData.IsEnhancedOne(component.componentData))
            {
                current = component;
            }
        }
        // The template itself stays hidden, so only the pooled copies show.
        Utils.SetActive(template, false);
        if (componentList.Count > 0)
        {
            if (current == null)
            {
                current = componentList[0];
            }

            // Selects the cell through the same path as a user click, which also runs
            // OnSelectedHandler and fills the info pane.
            current.OnItemClick(null);
            info.Init(current.componentData.EmblemID);
        }
        else
        {
            // ID 0 hides the info pane and shows its empty background.
            info.Init(0);
        }

        // Layout runs before the scroll reset and centring, so positions are current when CenterOn
        // measures them.
        grid.Reposition();
        scrollView.ResetPosition();
        if (current != null)
            CenterOn(current.transform);

        // Runs even when current is null, so an empty list leaves the enhance button shown but
        // disabled.
        OnSelectedHandler(current);
    }

    private void OnSelectedHandler(DragonEmblemComponent selected)
    {
        if (selected != null)
        {
            current = selected;
            info.Init(current.componentData.EmblemID);
            buttonEnhance.isEnabled = true;

            Utils.SetActive(labelEnhanceMax.gameObject, false);
            Utils.SetActive(labelEnhanceDisable.gameObject, false);
            Utils.SetActive(buttonEnhance.gameObject, false);

            // Checks run in order: max first, then essence. For example, with 40 essence and
            // essenceReqToNext of 50, the disabled label shows.
            if (DragonEmblemManager.Instance.IsEnhancedToMax(current.componentData.EmblemID))
            {
                Utils.SetActive(labelEnhanceMax.gameObject, true);
            }
            else if (PlayerData.inst.userData.EmblemEssence < current.componentData.emblemInfo.essenceReqToNext)
            {
                Utils.SetActive(labelEnhanceDisable.gameObject, true);
            }
            else
            {
                Utils.SetActive(buttonEnhance.gameObject, true);
            }
        }
        else
        {
            Utils.SetActive(labelEnhanceMax.gameObject, false);
            Utils.SetActive(labelEnhanceDisable.gameObject, false);
            Utils.SetActive(buttonEnhance.gameObject, true);
            buttonEnhance.isEnabled = false;
        }
    }

    private void OnEnhanceClick(GameObject go)
    {
        // These guards repeat the display rules, so a click that still gets through does nothing
        // when enhancing is not allowed.
        if (current == null)
        {
            return;
        }

        if (DragonEmblemManager.Instance.IsEnhancedToMax(current.componentData.EmblemID))
        {
            return;
        }

        long needed = current.componentData.emblemInfo.essenceReqToNext;
        if (PlayerData.inst.userData.EmblemEssence < needed)
        {
            return;
        }

        DragonEmblemManager.Instance.RequestEnhance(current.componentData, () =>
            {
                // suppose to have enhanced one
                DragonEmblemComponentData enhedData = DragonEmblemManager.Instance.ToEnhanceEmblemData;

                // When no next-level config is found, the pending data stays as it was.
                DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfo(enhedData.emblemInfo.nextLevelID);
                if (info != null)
                {
                    DragonEmblemManager.Instance.ToEnhanceEmblemData = new DragonEmblemComponentData(info.internalId, enhedData.slotIndex, false);
                }
                // The list is fetched again for the stored slot index, and that same index is
                // passed back so it survives the rebuild.
                var newDataList = DragonEmblemManager.Instance.GetComponentDataList(this.currentSelectSlotIndex);
                UpdateContent(newDataList, currentSelectSlotIndex);
                UIManager.inst.OpenPopup("DragonEmblem/DragonEmblemEnhanceSuccessPopup", new DragonEmblemEnhanceSuccessPopup.Parameter()
                    {
                        emblemInfo = info
                    });
            });
    }

    public void CenterOn(Transform target)
    {
        if (scrollView != null && scrollView.panel != null)
        {
            Vector3[] corners = scrollView.panel.worldCorners;
            // Averages two adjacent panel corners to get the centre of one panel edge, which
            // serves as the point to align to.
            Vector3 bottom = (corners[1] + corners[2]) * 0.5f;
            CenterOn(target, bottom);
        }
    }

    private void CenterOn(Transform target, Vector3 panelBottom)
    {
        // Skipped while the scroll view still has momentum, so it does not fight a drag in
        // progress.
        if (target != null && scrollView != null && scrollView.panel != null && scrollView.currentMomentum == Vector3.zero)
        {
            Transform panelTrans = scrollView.panel.cachedTransform;
            // The target and the reference point are both converted into panel-local space, so
            // delta is an offset inside the panel.
            Vector3 worldPos = panelTrans.InverseTransformPoint(target.position);
            Vector3 delta = worldPos - panelTrans.InverseTransformPoint(panelBottom);

            if (!scrollView.canMoveHorizontally) delta.x = 0f;
            if (!scrollView.canMoveVertically) delta.y = 0f;
            delta.z = 0f;
            // Shifts by half a row; for example, a cellHeight of 120 adds 60.
            delta.y += grid.cellHeight / 2;

            // The panel moves one way and its clip offset moves the same amount the other way,
            // which scrolls the content while the visible window stays in place.
            panelTrans.localPosition -= delta;
            Vector4 clip = scrollView.panel.clipOffset;
            clip.x += delta.x;
            clip.y += delta.y;

            scrollView.panel.clipOffset = clip;
            // Clamps at once so the centring cannot scroll past the content's edges.
            scrollView.RestrictWithinBounds(true);
        }
    }
}
