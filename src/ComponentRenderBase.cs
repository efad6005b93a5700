/*
 * Base class for data-driven UI components. FeedData stores an IComponentData, either given
 * directly or built by serializing a Hashtable to JSON and deserializing it as T, and then calls
 * Init, which subclasses override to build their UI.
 */
using UnityEngine;
using System.Collections;

public abstract class ComponentRenderBase : MonoBehaviour, IComponentRender
{
    public IComponentData data;

    /// <summary>
    /// T must be a type implementing IComponentData whose public fields match the table keys;
    /// otherwise the cast throws.
    /// </summary>
    public virtual void FeedData<T>(Hashtable source)
    {
        string json = Utils.Object2Json(source);
        data = (IComponentData)Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<T>(json);

        Init();
    }

    public virtual void FeedData(IComponentData data)
    {
        this.data = data;
        Init();
    }

    public virtual void Init()
    {

    }

    public virtual void Dispose()
    {
       
    }



}
