/*
 * Holds a wonder tile's id and coordinate as Vector2 values settable only inside the assembly.
 * NormalIdInString joins the id's x and y with an underscore, so (3, 7) gives "3_7".
 */
using UnityEngine;
public class WonderTile : MonoBehaviour {

    private Vector2 normalIdInVector;
    public string NormalIdInString { get {
            return NormalIdInVector.x + "_" + NormalIdInVector.y;
        } }
    public Vector2 NormalIdInVector
    {
        get
        {
            return normalIdInVector;
        }

        internal set
        {
            normalIdInVector = value;
        }
    }

    private Vector2 coord;
    public Vector2 Coord
    {
        get
        {
            return coord;
        }

        internal set
        {
            coord = value;
        }
    }
}
