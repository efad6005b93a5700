/*
 * Declares a component whose Start and Update are empty.
 */
using I2.Loc;
using UnityEngine;
using DB;
using UI;


public class ShopItemUIBase : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }

}
