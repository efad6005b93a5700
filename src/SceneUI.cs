/*
 * Base for scene-attached UI. Open parents it under a target, places it at a depth chosen by game
 * mode, applies initScale and shows it; Close hides it.
 */
using UnityEngine;


public class SceneUI : MonoBehaviour {

	public enum UIOffset
	{
		CityTimerBarOffset = -1,
		CollectionUIOffset = -5,
		CityTouchCircleOffset = -10
	};
	
	public float farPos;
	public float nearPos;
	
	public float factor = 100;
	
	public float max = 1.0f;
	public float min = 0.8f;

	public float initScale = 1.7f;
	
	
	/// <summary>
	/// A null parent does nothing and the object stays as it was. Example: in city mode the local
	/// position is (0, 0, -2000), and the scale is (1.7, 1.7, 1) with the default initScale.
	/// </summary>
	public virtual void Open(Transform parent)
	{
		if(null != parent)
		{
			transform.parent = parent;
			transform.localPosition = Vector3.back;

			if(GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode)
			{
				transform.localPosition = new Vector3(0, 0, -2000);
			}
			else
			{
				transform.localPosition = new Vector3(0, 0, -100);
			}
			transform.localScale = new Vector3(initScale, initScale, 1);
			
			gameObject.SetActive(true);
		}
	}
	
	public virtual void Close()
	{	
		gameObject.SetActive(false);
	}

    /// <summary>
    /// Turns the parent's BoxCollider on or off; does nothing without a parent or a collider.
    /// </summary>
    protected void ChangeParentBCSts(bool enbale)
    {
        if (null != transform.parent)
        {
            BoxCollider bc = transform.parent.GetComponent<BoxCollider>();
            if (null != bc)
            {
                bc.enabled = enbale;
            }
        }
    }
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	protected void ScaleInCity()
	{

	}
	
	protected void ScaleInKingdom()
	{

	}
}
