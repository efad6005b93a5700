using UnityEngine;

public abstract class ToastDialog : MonoBehaviour
{
	/// <summary>
	/// Set by Play and cleared when the animation ends.
	/// </summary>
	[HideInInspector]
	public bool isplaying;//正在播放
	/// <summary>
	/// Set once the animation has fully ended; Init clears both flags for reuse.
	/// </summary>
	[HideInInspector]
	public bool played;//播放完毕

	public virtual void Init()
	{
		isplaying = false;
		played = false;
	}
	public abstract void SeedData(System.Object args);

	public abstract void Play();

	/// <summary>
	/// 打断后 应该快点展示  再立刻播放隐藏效果   完成后 应该播放完毕
	/// </summary>
	public virtual void Interrupted()
	{
		
	}

	/// <summary>
	/// Subclasses without a faster variant play normally.
	/// </summary>
	public virtual void FastPlay()
	{
		Play();
	}
}
