using UnityEngine;

/// <summary>
/// test skill effect
/// </summary>
public class SkillEffectEditor: MonoBehaviour,IVfxTarget
{
    public string			sourceVfxPath;
    public string			targetVfxPath;

    /// <summary>
    /// 3d environment
    /// </summary>
    public string           dragonAssetPath = "Prefab/Dragon/dragon/demo_dragon";
	public string			animtionName = "attack_common";
	public int				souurceEventId = 1;
	public int				targetEventId = 2;
	public float			effectTime = -1f;


    
    /// <summary>
    /// Set only by CreateEnviorment, so call it before either play method.
    /// </summary>
    private DragonView	_source;
    
    private SkillEffectPlayer				_player;
    
    

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}
	
	/// <summary>
	/// create enviorment with 3d dragon
	/// </summary>
	public void CreateEnviorment()
	{
		//create source
		DragonViewData viewData = new DragonViewData();
		viewData.mainAsset = dragonAssetPath;
		viewData.color = Color.white;
		_source = new DragonView();
		_source.Mount (this.transform);
		_source.Load(viewData, true);
	}

	/// <summary>
	/// play skill effect
	/// </summary>
	public void PlaySkillEffect()
	{
       
		SkillEffectData data = new SkillEffectData();
		data.animation    = animtionName;
		data.sourceVfx    = sourceVfxPath;
		data.sourceEventId= souurceEventId;
		data.targetVfx    = targetVfxPath;
		data.targetEventId= targetEventId;
		data.time		  = effectTime;
		data.faceTarget   = true;
		// Each call creates a new player. StopSkillEffect acts only on the most recent one.
		_player = new SkillEffectPlayer();
		_player.SetData(data);
		_player.Play(_source,this);
		// Attached after Play, so an event raised synchronously inside Play is not received here.
		_player.OnEvent += OnSkillEffectEvent;
	}
	
	/// <summary>
	/// play skill effect with vector3 point
	/// </summary>
	public void PlaySkillEffectWithVector3()
	{
		
		SkillEffectData data = new SkillEffectData();
		data.animation    = animtionName;
		data.sourceVfx    = sourceVfxPath;
		data.sourceEventId= souurceEventId;
		data.targetVfx    = targetVfxPath;
		data.targetEventId= targetEventId;
		data.time		  = effectTime;
		data.faceTarget   = true;

		_player = new SkillEffectPlayer();
		_player.SetData(data);
		_player.Play(_source,this.transform.position);//transform.position is Vector3
		_player.OnEvent += OnSkillEffectEvent;
	}

	/// <summary>
	/// stop skill effect
	/// </summary>
	public void StopSkillEffect()
	{
		// Requires an earlier play call, because _player is null until then.
		_player.OnEvent -= OnSkillEffectEvent;
		_player.Stop(true);
	}

	
	/// <summary>
	/// on skill effect event
	/// </summary>
	void OnSkillEffectEvent(SkillEffectEvent.Type type, object param)
	{
		if(type == SkillEffectEvent.Type.OnEnd)
		{
			Debug.Log("=====Skill Effect End=======");
		}
	}

	/// <summary>
	/// get the dummy Transform
	/// </summary>
	public Transform GetDummyPoint(string key)
	{
		// The key is ignored, so every dummy point, source or target, is this object's own
		// transform.
		return this.transform;
	}


    Transform IVfxTarget.transform
    {
        get { return this.transform; }
    }
}
