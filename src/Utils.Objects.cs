using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>Scene objects, delayed calls (run on the Oscillator's object), math and layout.</summary>
public static partial class Utils
{
    public static void SetActive(GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
            go.SetActive(active);
    }

    /// <summary>
    /// A copy of the template under the parent (by default beside the template), keeping the
    /// template's local placement, shown; it keeps the copy's name ("Name(Clone)"), which callers
    /// look it up by.
    /// </summary>
    public static GameObject DuplicateGOB(GameObject template, Transform parent = null)
    {
        if (parent == null)
            parent = template.transform.parent;
        GameObject copy = Object.Instantiate(template);
        copy.transform.parent = parent;
        copy.transform.localPosition = template.transform.localPosition;
        copy.transform.localRotation = template.transform.localRotation;
        copy.transform.localScale = template.transform.localScale;
        copy.layer = parent != null ? parent.gameObject.layer : template.layer;
        copy.SetActive(true);
        return copy;
    }

    /// <summary>The first object of that name below root, at any depth (null if none).</summary>
    public static GameObject FindChild(GameObject root, string name)
    {
        if (root == null)
            return null;
        foreach (Transform child in root.transform)
        {
            if (child.name == name)
                return child.gameObject;
            GameObject found = FindChild(child.gameObject, name);
            if (found != null)
                return found;
        }
        return null;
    }

    /// <summary>Puts the object and everything below it on the layer.</summary>
    public static void SetLayer(GameObject go, int layer)
    {
        if (go == null)
            return;
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayer(child.gameObject, layer);
    }

    /// <summary>Sets the local position's y.</summary>
    public static void SetLPY(GameObject go, float y)
    {
        Vector3 p = go.transform.localPosition;
        go.transform.localPosition = new Vector3(p.x, y, p.z);
    }

    public static T FindClass<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    static MonoBehaviour CoroutineHost
    {
        get { return Oscillator.Instance; }
    }

    /// <summary>Runs the action once after the given seconds; stop it with Utils.StopCoroutine.</summary>
    public static Coroutine ExecuteInSecs(float seconds, Action action)
    {
        return CoroutineHost.StartCoroutine(DelayRoutine(new WaitForSeconds(seconds), action));
    }

    /// <summary>Runs the action at the end of the current frame.</summary>
    public static Coroutine ExecuteAtTheEndOfFrame(Action action)
    {
        return CoroutineHost.StartCoroutine(DelayRoutine(new WaitForEndOfFrame(), action));
    }

    /// <summary>Runs the action every interval seconds until stopped with Utils.StopCoroutine.</summary>
    public static Coroutine ExecuteInIntervalTime(float interval, Action action)
    {
        return CoroutineHost.StartCoroutine(RepeatRoutine(interval, action));
    }

    public static void StopCoroutine(Coroutine coroutine)
    {
        if (coroutine != null && Oscillator.IsAvailable)
            Oscillator.Instance.StopCoroutine(coroutine);
    }

    static IEnumerator DelayRoutine(object wait, Action action)
    {
        yield return wait;
        if (action != null)
            action();
    }

    static IEnumerator RepeatRoutine(float interval, Action action)
    {
        while (true)
        {
            yield return new WaitForSeconds(interval);
            if (action != null)
                action();
        }
    }

    /// <summary>Shows the object and plays every particle system in it.</summary>
    public static void PlayParticles(GameObject go)
    {
        if (go == null)
            return;
        SetActive(go, true);
        foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
            ps.Play();
    }

    /// <summary>Stops every particle system in the object, clearing the live particles when asked.</summary>
    public static void StopParticles(GameObject go, bool clear)
    {
        if (go == null)
            return;
        foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.Stop();
            if (clear)
                ps.Clear();
        }
    }

    /// <summary>Sizes the texture to its image (pixel perfect), then scales that size.</summary>
    public static void SnapAndScale(UITexture texture, float scale)
    {
        texture.MakePixelPerfect();
        texture.width = Mathf.RoundToInt(texture.width * scale);
        texture.height = Mathf.RoundToInt(texture.height * scale);
    }

    /// <summary>Darkens every widget under the object by the factor (alpha kept), as for a disabled button.</summary>
    public static void ColorFamily(GameObject go, float factor)
    {
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
        {
            Color c = w.color;
            w.color = new Color(c.r * factor, c.g * factor, c.b * factor, c.a);
        }
    }

    public static float RndRange(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// One frame of a damped slide: returns the move for this frame and lets the velocity decay
    /// (damping is the share kept per second, strength how fast it is lost).
    /// </summary>
    public static Vector3 Dampen(ref Vector3 velocity, float damping, float strength, float deltaTime)
    {
        Vector3 offset = velocity * deltaTime;
        velocity *= Mathf.Pow(damping, strength * deltaTime);
        return offset;
    }

    /// <summary>Width of the scroll view's visible area.</summary>
    public static float GetScrollViewSize(UIScrollView scroll)
    {
        return scroll.panel.finalClipRegion.z;
    }

    /// <summary>How far the content runs past the visible area: x on the left, y on the right.</summary>
    public static Vector2 GetScrollViewCurrentContentSize(UIScrollView scroll)
    {
        Vector4 clip = scroll.panel.finalClipRegion;
        Bounds b = scroll.bounds;
        float viewMin = clip.x - clip.z * 0.5f;
        float viewMax = clip.x + clip.z * 0.5f;
        return new Vector2(Mathf.Max(0f, viewMin - b.min.x), Mathf.Max(0f, b.max.x - viewMax));
    }

    /// <summary>
    /// count positions in a row centred on start, gapX apart (and shifted by gapY each). Callers
    /// pass the list by ref, or by out with a whole-number gapY: C# cannot overload on ref/out
    /// alone, so the out form takes an int.
    /// </summary>
    public static void ArrangePosition(Vector3 start, int count, float gapX, float gapY, ref List<Vector3> positions)
    {
        if (positions == null)
            positions = new List<Vector3>(count);
        positions.Clear();
        float mid = (count - 1) * 0.5f;
        for (int i = 0; i < count; i++)
            positions.Add(new Vector3(start.x + (i - mid) * gapX, start.y + (i - mid) * gapY, start.z));
    }

    public static void ArrangePosition(Vector3 start, int count, float gapX, int gapY, out List<Vector3> positions)
    {
        positions = new List<Vector3>(count);
        ArrangePosition(start, count, gapX, gapY, ref positions);
    }

    /// <summary>count positions in rows of at most perLine, each row centred on start.x, rows gapY apart going down from start.</summary>
    public static void ArrangePositionMode1(Vector3 start, int count, float gapX, float gapY, ref List<Vector3> positions, int perLine)
    {
        ArrangeRows(start, count, gapX, gapY, ref positions, perLine, false);
    }

    /// <summary>As Mode1, with the block of rows centred on start.y as well.</summary>
    public static void ArrangePositionMode2(Vector3 start, int count, float gapX, float gapY, ref List<Vector3> positions, int perLine)
    {
        ArrangeRows(start, count, gapX, gapY, ref positions, perLine, true);
    }

    static void ArrangeRows(Vector3 start, int count, float gapX, float gapY, ref List<Vector3> positions, int perLine, bool centreRows)
    {
        if (positions == null)
            positions = new List<Vector3>(count);
        positions.Clear();
        perLine = Mathf.Max(1, perLine);
        int rows = (count + perLine - 1) / perLine;
        float top = centreRows ? start.y + (rows - 1) * 0.5f * gapY : start.y;
        for (int i = 0; i < count; i++)
        {
            int row = i / perLine;
            int inRow = Mathf.Min(perLine, count - row * perLine);
            float mid = (inRow - 1) * 0.5f;
            positions.Add(new Vector3(start.x + (i % perLine - mid) * gapX, top - row * gapY, start.z));
        }
    }
}
