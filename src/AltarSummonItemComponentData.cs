/*
 * Carries the reward id that one orbit slot shows.
 */
using UnityEngine;

public class AltarSummonItemComponentData : IComponentData
{
	public long rewardId;
}
