/*
 * An empty component with no-op Start and Update and no state.
 */
using UnityEngine;
using UI;
using DB;
using I2.Loc;

public class MutualAidRequestItemRender : MonoBehaviour
{
    void Start()
    {
    }

	void Update()
	{
	}
}
