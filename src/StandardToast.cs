/*
 * Slides a titled, localized toast down from just above the top edge of the UI root, holds it,
 * then slides it back up. ToastArgs carries the ToastData keys and optional localization
 * parameters. Init must run before SeedData: SeedData may shift the content label down and
 * remember its earlier position in oldPos, and Init puts the label back there on the next reuse.
 * Play and FastPlay differ only in hold time. Interrupted may restart a running show with the fast
 * hold; it relies on the begintime that Animation records.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UI;

public class ToastArgs
{
	public ToastData data;
	public System.Collections.Generic.Dictionary<string, string> para;
	public ToastArgs(ToastData data, System.Collections.Generic.Dictionary<string, string> para)
	{
		this.data = data;
		this.para = para;
	}

}

public class StandardToast : ToastDialog
{
	public UITexture icon;
	public UILabel title;
	public UILabel content;
	public UISprite bg;
	private float height;

	public float movetime = 0.5f;
	public float showtime = 3;
	public float fastshowtime = 1f;

	private Vector3 initPos;
	private Vector3 tarPos;

	private float begintime;

	private Vector3 oldPos = Vector3.zero;

	public override void Init()
	{
		base.Init();
		height = bg.height;
		UIRoot Root = UIManager.inst.uiRoot;
		float half_h = Root.manualHeight / 2;
		// The start position sits one background height above the top edge, which is half the root
		// height after integer halving, so the toast starts fully off-screen. For example,
		// manualHeight 1080 and bg height 100 give start y 640 and target y 540 + 35 = 575.
		initPos = new Vector3(0, half_h + height);
		tarPos = new Vector3(0, half_h + 35);
		transform.localPosition = initPos;
		if (oldPos != Vector3.zero)
		{
			content.transform.localPosition = oldPos;
		}
	}

	public override void SeedData(System.Object args)
	{
		ToastArgs args1 = args as ToastArgs;
		title.text = ScriptLocalization.Get(args1.data.title, true);

		string word = ScriptLocalization.Get(args1.data.content, false);

		// When parameters are given, the content is fetched again through GetWithPara so its
		// placeholders are filled; otherwise the plain lookup stands.
		if (args1.para != null)
		{
			word = ScriptLocalization.GetWithPara(args1.data.content, args1.para);
		}

		content.text = word;

		//标题和内容的距离是 字号 / 2 如果字号小于一行  那么他们的距离就要改变
		if (content.height <= content.fontSize)
		{
			// Content that fits in one line (height no more than one font size) moves down by half
			// the font size, using integer division: fontSize 24 moves it 12 units, and 25 also
			// moves it 12. The position before the shift goes to oldPos so that Init can undo it.
			oldPos = content.transform.localPosition;
			Vector3 newPos = oldPos;
			newPos.y = newPos.y - content.fontSize / 2;
			content.transform.localPosition = newPos;
		}
	}

	public override void Play()
	{
		isplaying = true;
		StartCoroutine(Animation(showtime));

	}

	public override void FastPlay()
	{
		isplaying = true;
		StartCoroutine(Animation(fastshowtime));
	}

	/// <summary>
	/// The lerp factor 1 - (movetime - t) / movetime equals t / movetime, so movetime 0.5 at t 0.25
	/// gives 0.5, halfway. Each slide ends by snapping to its exact endpoint because frame steps
	/// rarely land on movetime. begintime is stored for Interrupted.
	/// </summary>
	IEnumerator Animation(float time)
	{
		begintime = Time.time;

		for (float t = 0; t < movetime; t += Time.deltaTime)
		{
			transform.localPosition = Vector3.Lerp(initPos, tarPos, Mathf.Clamp01(1f - (movetime - t) / movetime));
			yield return 0;
		}
		transform.localPosition = tarPos;

		yield return new WaitForSeconds(time);

		for (float t = 0; t < movetime; t += Time.deltaTime)
		{
			transform.localPosition = Vector3.Lerp(tarPos, initPos, Mathf.Clamp01(1f - (movetime - t) / movetime));
			yield return 0;
		}
		transform.localPosition = initPos;

		isplaying = false;
		played = true;
	}

	public override void Interrupted()
	{
		float playtime = Time.time - begintime;
		// The toast restarts only if more time remains than a fast run would need. With the
		// defaults the limit is 3 + 0.5 - 1 = 2.5 s. A toast interrupted at 2.5 s or later would
		// begin sliding out within 1 s anyway, so it keeps its normal course.
		if (playtime < showtime + movetime - fastshowtime)
		{
			StopAllCoroutines();

			StartCoroutine(InterruptedAnimation(fastshowtime));
		}
	}

	/// <summary>
	/// begintime is not reset, so playtime still counts from the original start. A slide-in that
	/// was still under way resumes from the current position and covers only the movetime left.
	/// Then the fast hold and a full slide-out follow.
	/// </summary>
	IEnumerator InterruptedAnimation(float time)
	{
		float playtime = Time.time - begintime;

		if (playtime < movetime)
		{
			float tempmovetime = movetime - playtime;
			Vector3 tempinitpos = transform.localPosition;
			for (float t = 0; t < tempmovetime; t += Time.deltaTime)
			{
				transform.localPosition = Vector3.Lerp(tempinitpos, tarPos, Mathf.Clamp01(1f - (tempmovetime - t) / tempmovetime));
				yield return 0;
			}
			transform.localPosition = tarPos;
		}

		yield return new WaitForSeconds(time);

		for (float t = 0; t < movetime; t += Time.deltaTime)
		{
			transform.localPosition = Vector3.Lerp(tarPos, initPos, Mathf.Clamp01(1f - (movetime - t) / movetime));
			yield return 0;
		}
		transform.localPosition = initPos;

		isplaying = false;
		played = true;
	}
}
