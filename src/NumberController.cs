/*
 * Spawns one floating number from NumberPrefab under this object. It writes the text and color to
 * a TextMesh, to a UILabel, or to both, whichever the prefab has.
 */
using UnityEngine;

public class NumberController : MonoBehaviour 
{
    public GameObject NumberPrefab;
    public void Play(string text, Color color)
    {
        GameObject go = GameObject.Instantiate(NumberPrefab);
        go.SetActive(true);
        // Passing false keeps the prefab's local transform relative to this parent.
        go.transform.SetParent(transform, false);

        // 3D number
        TextMesh mesh = go.GetComponent<TextMesh>();
        // Neither component is required. A prefab with neither shows nothing.
        if(mesh)
        {
            mesh.text = text;
            mesh.color = color;
        }

        // NGUI
        UILabel label = go.GetComponent<UILabel>();
        if(label)
        {
            label.text = text;
            label.color = color;
        }
    }
}
