/*
 * Places requiredSize reward slots evenly on a circle and spins them every frame, re-sorting draw
 * depth by height. Init sizes and builds the slots. Setting Status to Animating runs a two-second
 * tween that ramps radius toward endRadius and speed from 0.5 to 20, then hides the orbit and
 * fires the end callback. ResetStatus restores the start values for the next summon.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

public class AltarSummonOrbitController : MonoBehaviour
{
    public enum OrbitStatus
    {
        None,
        Idle,
        Animating
    }

    public Transform _root;
    public Camera _camera;
    public AltarSummonItemComponent _template;

    public Action onItemClickHandler;

    public Action onAnimationStartHandler;
    public Action onAnimationEndHandler;

    /// <summary>
    /// Update does nothing while this is None, which lasts until SetupUI runs.
    /// </summary>
    private OrbitStatus status = OrbitStatus.None;

    /// <summary>
    /// Radius and angular speed (radians per second) in use; the tween moves them from the start
    /// values to the end values.
    /// </summary>
    private float radius = 800f;
    private float startRaduis = 800f;
    private float endRadius;
    private float angularSpeed = 0.5f;
    private float startAngularSpeed = 0.5f;
    private float endAngularSpeed = 20f;
    /// <summary>
    /// Slot count from the item config; every per-slot loop is bounded by it.
    /// </summary>
    private int requiredSize;

    /// <summary>
    /// items, angles and depthDict are all indexed by slot id 0 to requiredSize-1.
    /// </summary>
    private List<AltarSummonItemComponent> items = new List<AltarSummonItemComponent>();
    private List<float> angles = new List<float>();
    private GameObjectPool objectPool = new GameObjectPool();

    private class ItemDepthInfo
    {
        public int id;
        public float height;
        public int depth;

        public ItemDepthInfo(int id)
        {
            this.id = id;
            this.height = 0f;
            this.depth = 0;
        }
    }

    /// <summary>
    /// Static, so shared by all instances; ResetItems clears it before slots are re-added, since
    /// Add throws on a repeated key.
    /// </summary>
    private static Dictionary<int, ItemDepthInfo> depthDict = new Dictionary<int, ItemDepthInfo>();
    private static List<ItemDepthInfo> depthList = new List<ItemDepthInfo>();

    /// <summary>
    /// Assigning the current value does nothing, so the tween starts only on a change to Animating.
    /// </summary>
    public OrbitStatus Status 
    {
        get
        {
            return status;
        }
        set
        {
            if(status == value)
            {
                return;
            }
            status = value;
            if(status == OrbitStatus.Animating)
            {
                PlayAnimation();
            }
        }
    }

    /// <summary>
    /// Writes the field directly, so no animation starts; slot angles continue from where they
    /// stopped.
    /// </summary>
    public void ResetStatus()
    {
        this.gameObject.SetActive(true);
        status = OrbitStatus.Idle;
        radius = 800f;
        startRaduis = 800f;
        angularSpeed = 0.5f;
        startAngularSpeed = 0.5f;
    }

    /// <summary>
    /// At speed 0.5 a slot takes about 12.6 s per turn, at 20 about 0.31 s.
    /// </summary>
    private void Update()
    {
        if(status == OrbitStatus.None)
        {
            return;
        }
        UpdateDepth();
        for(int i=0; i<requiredSize; ++i)
        {
            angles[i] += Time.deltaTime * angularSpeed;
            AltarSummonItemComponent item = items[i];
            Vector3 newPosition = new Vector3();
            newPosition.x = radius * Mathf.Cos(angles[i]);
            newPosition.y = radius * Mathf.Sin(angles[i]);
            item.transform.localPosition = newPosition;
            int depth = depthDict[item.id].depth;
            UIPanel panel = item.gameObject.GetComponent<UIPanel>();
            panel.depth = depth;
        }
    }

    /// <summary>
    /// Sorts by y, highest first, and hands out depths from 10: slots at y 800, 0 and -800 get 10,
    /// 11 and 12, so the lowest draws on top.
    /// </summary>
    private void UpdateDepth()
    {
        depthList.Clear();
        for(int i=0; i<requiredSize; ++i)
        {
            ItemDepthInfo info = depthDict[items[i].id];
            info.height = items[i].transform.localPosition.y;
            depthList.Add(info);
        }
        depthList.Sort((ItemDepthInfo x, ItemDepthInfo y)=>
        {
            if(x.height < y.height)
            {
                return 1;
            }
            else if(x.height > y.height)
            {
                return -1;
            }
            return 0;
        });
        for(int i=0; i<requiredSize; ++i)
        {
            ItemDepthInfo info = depthList[i];
            info.depth = 10 + i;
        }
    }

    /// <summary>
    /// easeInExpo leaves the change tiny at first and packs most of it into the end of the 2 s;
    /// iTween calls the onupdate and oncomplete methods by name.
    /// </summary>
    private void PlayAnimation()
    {
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0f, "to", 1f, "easetype", iTween.EaseType.easeInExpo,
            "onupdate", "OnAnimationUpdate", "oncomplete", "OnAnimationComplete", "time", 2f));
        if (onAnimationStartHandler != null)
        {
            onAnimationStartHandler();
        }
    }

    private void OnAnimationUpdate(float percent)
    {
        // At percent 0.5 the speed is 0.5 + 19.5 × 0.5 = 10.25.
        radius = startRaduis + (endRadius - startRaduis) * percent;
        angularSpeed = startAngularSpeed + (endAngularSpeed - startAngularSpeed) * percent;
    }

    private void OnAnimationComplete()
    {
        // Hiding the object also stops Update until ResetStatus reactivates it.
        this.gameObject.SetActive(false);
        if (onAnimationEndHandler != null)
        {
            onAnimationEndHandler();
        }
    }

    public void Init(long itemId)
    {        
        requiredSize = AltarSummonHelper.GetRequiredSize(itemId);
        SetupUI();
    }
   
    /// <summary>
    /// Slot i sits at angle i·2π/requiredSize, so four slots start at 0, π/2, π and 3π/2 on a
    /// radius of 800.
    /// </summary>
    private void SetupUI()
    {        
        objectPool.Initialize(_template.gameObject, _root.gameObject);        
        ResetItems();
        for(int i=0; i<requiredSize; ++i)
        {
            GameObject go = objectPool.Allocate();
            go.transform.parent = _root;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);

            float angle = i * 2 * Mathf.PI / requiredSize;
            angles.Add(angle);
                        
            Vector3 pos = new Vector3();
            pos.x = radius * Mathf.Cos(angle);
            pos.y = radius * Mathf.Sin(angle);
            go.transform.localPosition = pos;
            AltarSummonItemComponent item = go.GetComponent<AltarSummonItemComponent>();
            item.id = i;
            item.onItemClick = OnItemClick;
            AltarSummonItemComponentData data = new AltarSummonItemComponentData();
            data.rewardId = 0;
            item.FeedData(data);
            items.Add(item);
            ItemDepthInfo depth = new ItemDepthInfo(i);
            depthDict.Add(i, depth);
        }
        status = OrbitStatus.Idle;
    }

    /// <summary>
    /// Slot i shows rewardIds[i].
    /// </summary>
    public void UpdateUI(List<long> rewardIds)
    {        
        for(int i=0; i<requiredSize; ++i)
        {
            AltarSummonItemComponent item = items[i];
            item.FeedData(new AltarSummonItemComponentData()
            {
                rewardId = rewardIds[i]
            });
        }
    }

    private void ResetItems()
    {
        for(int i=0, count=items.Count; i<count; ++i)
        {
            AltarSummonItemComponent item = items[i];
            objectPool.Release(item.gameObject);
        }
        items.Clear();
        angles.Clear();
        depthDict.Clear();
    }

    private void OnItemClick()
    {
        if(onItemClickHandler != null)
        {
            onItemClickHandler();
        }
    }
}
