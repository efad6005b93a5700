/*
 * Holds vault server requests and vault effects in one lazily created shared instance. The class
 * is not a MonoBehaviour, so its coroutines must be started by a component. Bank data comes from
 * player:loadUserBank and is written to DB_Treasury with the current server time, after which
 * ShowVault opens VaultDlg with the caller's callback. saveGold and drawGold send deposits and
 * withdrawals, the latter optionally playing the coin collection effect. The public float fields
 * tune the breathing fade and the coin burst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class VaultFunHelper
{
	public float timeInterval;
	public float minAlpha = 0.05f;
	public float randomMinAlpha = 0.9f;
	public float randomMaxAlpha = 0.99f;
	public float angle = 10f;
	public float animScale = 50;
	public float absorbBaseSpeedBCR = 1200;
	public float absorbAccelerationBCR = 1500;
	public float speedFactorBCR = 1000;
	public float reductionTimeBCR = 1;
	public float xPositionOffset = 350;

	private Matrix4x4 _offsetMatrix = new Matrix4x4();

	private static VaultFunHelper _instance = null;

	public static VaultFunHelper Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new VaultFunHelper();
			}

			return _instance;
		}
	}

	/// <summary>
	/// Waits one frame and picks one target alpha in the random range. It then fades between
	/// minAlpha and that target forever, each leg taking about one second at driftSpeed 1, and ends
	/// only when its runner stops it.
	/// </summary>
	public IEnumerator BreathingEffect(UIProgressBar progressSlider)
	{
		yield return null;

		float targetAlpha = Utils.RndRange(randomMinAlpha, randomMaxAlpha);
		const float driftSpeed = 1f;
		while (true)
		{
			for (float i = 0; i < 1f; i += Time.deltaTime * driftSpeed)
			{
				progressSlider.alpha = Mathf.Lerp(minAlpha, targetAlpha, i);
				yield return null;
			}

			for (float i = 0; i < 1f; i += Time.deltaTime * driftSpeed)
			{
				progressSlider.alpha = Mathf.Lerp(targetAlpha, minAlpha, i);
				yield return null;
			}
		}
	}

	public void RequestVaultData(Action<bool, object> callback)
	{
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		MessageHub.inst.GetPortByAction("player:loadUserBank").SendLoader(postData, delegate (bool ret, object data) 
		{
			// The callback fires only on success with data; failures are dropped silently.
			if (ret && data != null)
			{
				DBManager.inst.DB_Treasury.UpdateDatas(data as Hashtable, NetServerTime.inst.ServerTimestamp);

				if (callback != null)
				{
					callback(ret, data);
				}
			}
		});
	}

	public void ShowVault(Action callback)
	{
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		// Unlike RequestVaultData, this uses SendRequest, and the dialog opens only after the data
		// is stored.
		MessageHub.inst.GetPortByAction("player:loadUserBank").SendRequest(postData, delegate (bool ret, object data) {
			if (ret && data != null)
			{
				DBManager.inst.DB_Treasury.UpdateDatas(data as Hashtable, NetServerTime.inst.ServerTimestamp);
                UIManager.inst.OpenDlg("Vault/VaultDlg", new VaultDlg.Parameter()
                {
                    func = callback
                });
			}
		});
	}

	public void SaveGold(long slotId, int goldAmount)
	{
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		postData.Add("slot_id", slotId);
		postData.Add("gold_amount", goldAmount);
		MessageHub.inst.GetPortByAction("player:saveGold").SendRequest(postData, null);
	}

	public void DrawGold(bool showCollectEffect = true, Action callback = null)
	{
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		MessageHub.inst.GetPortByAction("player:drawGold").SendRequest(postData, delegate(bool ret, object data) 
		{
			// The effect and the callback run only on success.
			if (ret)
			{
				if (showCollectEffect)
				{
					ShowCoinCollectEffect();
				}

				if (callback != null)
				{
					callback();
				}
			}
		});
	}

	public void ShowCoinCollectEffect()
	{
		RewardsCollectionAnimator.Instance.CollectCoins();
	}

	/// <summary>
	/// Fans coinCount coins around the line to the target, alternating sides and widening by angle
	/// every pair. With angle 10 the offsets run -5, +5, -15, +15, -25 and so on, since i / 2 is
	/// integer division.
	/// </summary>
	public IEnumerator ShowCoinCollectEffect(GameObject go, Transform gt, int coinCount = 15)
	{
		Vector3 beginPos = new Vector3(0, 0, -1);
		Vector3 endPos = new Vector3(gt.localPosition.x - xPositionOffset, gt.localPosition.y, gt.localPosition.z);

		int count = coinCount;
		float shift = (count - 1) * angle / 2f;

		Vector3 direction = endPos - beginPos;

		// timeInterval is reset per burst and grows by 0.01 per coin, so the waits are 0.01, 0.02
		// and so on; 15 coins take about 1.2 seconds.
		timeInterval = 0;
		for (int i = 0; i < count; ++i)
		{
			float shift1 = i / 2 * angle;
			float shiftAngle;
			if (i % 2 == 0)
			{
				shiftAngle = -(angle / 2f + shift1);
			}
			else
			{
				shiftAngle = angle / 2f + shift1;
			}

			// Rotating about Z turns the direction within the UI plane.
			_offsetMatrix.SetTRS(Vector3.zero, Quaternion.Euler(0, 0, shiftAngle), Vector3.one);
			Vector3 finalDir = _offsetMatrix.MultiplyVector(direction);
			Shoot(beginPos, finalDir, go, gt, i);
			timeInterval += 0.01f;
			yield return new WaitForSeconds(timeInterval);
		}
	}

	private void Shoot(Vector3 beginPos, Vector3 finalDir, GameObject go, Transform gt, int index)
	{
		GameObject effect = Utils.DuplicateGOB(go);
		effect.transform.localScale = new Vector3(animScale, animScale, animScale);
		effect.transform.localPosition = beginPos;
		effect.name = "Shoot" + index;
		Vector3 endPos = new Vector3(gt.localPosition.x - xPositionOffset, gt.localPosition.y, gt.localPosition.z);
		// Each coin adds its own Shooter to the target's object. The coin and its Shooter are both
		// destroyed when it finishes.
		Shooter st = gt.gameObject.AddComponent<Shooter>();
		Shooter.ShooterPara para = new Shooter.ShooterPara();
		para.go = effect;
		para.begin = beginPos;
		para.end = endPos;
		para.initspeed = finalDir.normalized;
		para.onFinished = delegate {
			UnityEngine.Object.Destroy(effect);
			UnityEngine.Object.Destroy(st);
		};
		para.absorbBaseSpeed = absorbBaseSpeedBCR;
		para.absorbAcceleration = absorbAccelerationBCR;
		para.speedFactor = speedFactorBCR;
		para.reductionTime = reductionTimeBCR;
		st.Shoot(para);

		// One sound plays per coin.
		AudioManager.Instance.PlaySound("sfx_city_vault_withdraw", false);
	}
}
