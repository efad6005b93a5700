/*
 * Base march model view. Init loads a troop prefab asynchronously once, parents and scales it
 * under this object, and caches its Animator and TweenAlpha. Visibility uses the fade tween when
 * one exists, and otherwise toggles the object. Animation uses the Animator's "x" and "y" integers
 * and the ACTION_COMMANDER bool, which Setup sets to "attack". Subclasses swap the prefab by
 * overriding CreateModelFromResource.
 */
using System;
using DB;
using UnityEngine;

public class MarchView : MonoBehaviour
{
	protected const string ROTATE_DIR_X = "x";

	protected const string ROTATE_DIR_Y = "y";

	protected Transform _trans;

	protected Animator animator;

	protected TweenAlpha fadeTween;

	protected MarchViewControler.Data data;

	public bool isInited
	{
		get;
		private set;
	}

	protected bool isLoading;

	protected string ACTION_COMMANDER = string.Empty;

	public void Init(Action callback)
	{
		// The first call starts the load and marks the view inited at once, before the asset
		// arrives. A second call during loading does not run its callback, so only the first
		// caller is notified.
		if (!this.isInited)
		{
			this.isLoading = true;
			this.CreateModel(delegate
			{
				this.isLoading = false;
				if (callback != null)
				{
					callback();
				}
			});
			this.isInited = true;
		}
		else
		{
			if (callback != null && !this.isLoading)
			{
				callback();
			}
		}
	}

	public virtual void CreateModel(Action callback)
	{
		this.CreateModelFromResource(delegate(GameObject go)
		{
			this._trans = base.transform;
			go.transform.parent = base.transform;
			go.transform.localPosition = Vector3.zero;
			// The model is scaled to 0.3 under this transform and drawn in the "March" sorting
			// layer at a high fixed order.
			go.transform.localScale = Vector3.one * 0.3f;
			this.animator = go.GetComponent<Animator>();
			this.fadeTween = go.GetComponent<TweenAlpha>();
			Renderer modelRenderer = go.GetComponentInChildren<Renderer>();
			if (modelRenderer != null)
			{
				modelRenderer.sortingOrder = 29999;
				modelRenderer.sortingLayerName = "March";
			}
			if (callback != null)
			{
				callback();
			}
		});
	}

	public virtual void CreateModelFromResource(Action<GameObject> callback)
	{
		if (callback != null)
		{
			AssetManager.Instance.LoadAsync("Prefab/TroopModels/Scout_Walk", delegate(UnityEngine.Object asset, bool ret)
			{
				// isLoading is checked so that a load finishing after Dispose creates no model.
				// The asset is unloaded in every case, after instantiation when it succeeded.
				if (ret && this.isLoading)
				{
					GameObject model = UnityEngine.Object.Instantiate(asset as GameObject);
					callback(model);
				}
				AssetManager.Instance.UnLoadAsset("Prefab/TroopModels/Scout_Walk", null, null);
			}, null);
		}
	}

	public virtual void Show()
	{
		this.FadeIn(Vector3.zero, 0f, true);
	}

	public virtual void Hide()
	{
		this.FadeOut(0f, true);
	}

	public virtual void FadeIn(Vector3 showPosition, float delayTime = 0f, bool isDisplayByLine = true)
	{
		if (this.fadeTween != null)
		{
			this.fadeTween.delay = 0f;
			this.fadeTween.PlayForward();
		}
		else
		{
			this._trans.gameObject.SetActive(true);
		}
	}

	public virtual void FadeOut(float delayTime = 0f, bool isDisplayByLine = true)
	{
		if (this.fadeTween != null)
		{
			this.fadeTween.delay = 0f;
			this.fadeTween.PlayReverse();
		}
		else
		{
			this._trans.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The base Setup runs the callback synchronously and reports a troop length of 1.
	/// </summary>
	public virtual float Setup(MarchViewControler.Data troopData, bool setImd, Action callback = null)
	{
		this.data = troopData;
		this.ACTION_COMMANDER = "attack";
		if (callback != null)
		{
			callback();
		}
		return 1f;
	}

	public virtual void Rotate(Vector3 dir)
	{
		Vector2 dirV = MarchViewControler.CalcVector3(dir);
		if (this.animator != null)
		{
			this._trans.gameObject.SetActive(true);
			// This mirrors the view horizontally while keeping the magnitude of its x scale: x
			// stays positive for dirV.x of 0 or less and turns negative for positive values. For
			// example, 0.3 with dirV.x 1 becomes -0.3.
			this._trans.localScale = new Vector3(Mathf.Abs(this._trans.localScale.x) * ((dirV.x <= 0f) ? 1 : -1), this._trans.localScale.y, this._trans.localScale.z);
			this.animator.SetInteger("x", (int)dirV.x);
			this.animator.SetInteger("y", (int)dirV.y);
		}
	}

	public virtual void Move()
	{
		this._trans.gameObject.SetActive(true);
		if (this.animator != null)
		{
			this.animator.SetBool(this.ACTION_COMMANDER, false);
		}
	}

	public virtual void EndMove()
	{
		this._trans.gameObject.SetActive(true);
		if (base.gameObject.activeSelf && this.animator != null)
		{
			this.animator.SetInteger("x", 0);
			this.animator.SetInteger("y", 0);
		}
	}

	/// <summary>
	/// The base ignores the parameters and only sets the action bool, and only while the object is
	/// active.
	/// </summary>
	public virtual void Action(int actionIndex, Vector3 deltaPos, float radius = 1f)
	{
		if (base.gameObject.activeSelf && this.animator != null)
		{
			this.animator.SetBool(this.ACTION_COMMANDER, true);
		}
	}

	public virtual void Dispose()
	{
		this.isLoading = false;
	}
}
