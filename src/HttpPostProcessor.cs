using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Posts one form to a web service (payment order requests) and hands the JSON reply to a
/// callback: success, the reply as a table, and the caller's own table. The component lives on a
/// GameObject made for the one post and destroys that object when done.
/// </summary>
public class HttpPostProcessor : MonoBehaviour
{
    public const double TIME_OUT = 30;

    public void DoPost(string url, Hashtable postData, Hashtable userData, Action<bool, Hashtable, Hashtable> callback)
    {
        StartCoroutine(Post(url, postData, userData, callback));
    }

    private IEnumerator Post(string url, Hashtable postData, Hashtable userData, Action<bool, Hashtable, Hashtable> callback)
    {
        WWWForm form = new WWWForm();
        if (postData != null)
        {
            foreach (DictionaryEntry field in postData)
            {
                form.AddField(field.Key.ToString(), field.Value == null ? string.Empty : field.Value.ToString());
            }
        }
        WWW www = new WWW(url, form);
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        while (!www.isDone && clock.Elapsed.TotalSeconds < TIME_OUT)
        {
            yield return null;
        }

        bool success = false;
        Hashtable data = null;
        if (!www.isDone)
        {
            D.error("[HttpPostProcessor] {0} timed out", url);
        }
        else if (!string.IsNullOrEmpty(www.error))
        {
            D.error("[HttpPostProcessor] {0} failed: {1}", url, www.error);
        }
        else
        {
            data = Utils.Json2Object(www.text, true) as Hashtable;
            success = data != null;
        }

        try
        {
            if (callback != null)
            {
                callback(success, data, userData);
            }
        }
        finally
        {
            Destroy(gameObject);
        }
    }
}
