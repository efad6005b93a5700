/*
 * Declares a building controller that adds nothing to BuildingControllerNew.
 */
using UnityEngine;

public class BuildingControllerAltar : BuildingControllerNew 
{
}
