/*
 * Holds the tile X and Y that a minimap marker stands for.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MiniMapLandMark : MonoBehaviour
{
    public long X = 0;
    public long Y = 0;


}
