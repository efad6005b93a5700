/*
 * Scout march view that uses the base class's scout walk model and behavior unchanged.
 */
using DB;
using UnityEngine;

public class ScoutView : MarchView
{
}
