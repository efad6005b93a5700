/*
 * Holds an inspector-assigned Icon reference; the component has no behaviour of its own.
 */
using UnityEngine;

public class DecorationShopItem : MonoBehaviour
{
    public Icon icon;
}
