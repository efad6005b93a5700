/*
 * Moral-camp player with a fixed PlayerId of 1 and six Moral guard states, which shows at most one
 * full-screen VFX at a time. PlayerVFX stops and deletes any running effect before it creates one
 * from a resource path and plays it under the battle HUD transform. Shutdown stops that effect and
 * disposes the state machine.
 */
using UnityEngine;

public class RoundPlayerMoral : RoundPlayer
{
	public const string SCREEN_EFFECT_UNDER_ATTACK = "Prefab/DragonKnight/Objects/VFX/fx_moral_under_attack";
	public const string SCREEN_EFFECT_ENHANCE = "Prefab/DragonKnight/Objects/VFX/fx_moral_enhance";
	/// <summary>
	/// Null while no effect is playing. StopVFX resets it, so repeated calls do nothing.
	/// </summary>
	IVfx _currentScreenVfx;

	public RoundPlayerMoral ()
	{
        PlayerId = 1;
    }
    
    public override void InitializeStateMachine ()
    {
        StateMacine.AddState (new GuardStateIdleMoral (this));
		StateMacine.AddState (new GuardStateDeathMoral (this));
        StateMacine.AddState (new GuardStateAttackMoral (this));
        StateMacine.AddState (new GuardStateUnderAttackMoral (this));
        StateMacine.AddState (new GuardStateSpellMoral (this));
        StateMacine.AddState (new GuardStateEnhanceMoral (this));
    }
	
    public override Camp PlayerCamp {
        get {
            return Camp.Moral;
        }
    }

	public override void Shutdown ()
	{
		StopVFX ();
		StateMacine.Dispose ();
	}

	/// <summary>
	/// The battle HUD must exist when this is called, because the effect is parented to its
	/// transform.
	/// </summary>
	public void PlayerVFX(string vfxPath){
		StopVFX ();
		_currentScreenVfx = VfxManager.Instance.Create (vfxPath);
		_currentScreenVfx.Play (DragonKnightSystem.Instance.Controller.BattleHud.transform);
	}

	public void StopVFX(){
		if (_currentScreenVfx != null) {
			_currentScreenVfx.Stop();
			VfxManager.Instance.Delete(_currentScreenVfx);
			_currentScreenVfx = null;
		}
	}
}
