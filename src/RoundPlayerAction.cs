/*
 * Chooses the skill a round player uses by building a behaviour tree once from the owner's skills
 * and running it on each Play. A selector root holds one sequence per skill, in GetAllSkills
 * order, whose four condition nodes check targets, health, cooldown and mana before an action
 * stores that skill's id. A last action carrying null sets the id to zero. Callers read SkillId
 * after Play.
 */
using System.Collections.Generic;

public class RoundPlayerAction
{
    private RoundPlayer _owner;
    private BTNode _root;
    /// <summary>
    /// Skill picked by the latest Play; 0 stands for the null-parameter action.
    /// </summary>
    private long    _skillId;

    public RoundPlayerAction( RoundPlayer owner )
    {
        _owner = owner;
        CreateBTNode();
    }

    public void Play()
    {
        _root.Reset();
        _root.Execute();
    }

    public long SkillId
    {
        get
        {
            return _skillId;
        }
    }

    void CreateBTNode()
    {
        BTNodeSelector _rootNode = new BTNodeSelector();
        _rootNode.NodeName = "Root";

        List<long> allSkills = _owner.GetAllSkills();
        for ( int i = 0; i < allSkills.Count; ++i )
        { 
            BTNodeSequence seq = new BTNodeSequence();
            seq.NodeName = "SKILL_" + allSkills[i];
            seq.AddNode( new BTNodeCondition( CheckTarget, allSkills[i]) );
            seq.AddNode( new BTNodeCondition( CheckMyHP, allSkills[i]) );
            seq.AddNode(new BTNodeCondition(CheckCD, allSkills[i]));
            seq.AddNode(new BTNodeCondition(CheckMp, allSkills[i]));
            seq.AddNode( new BTNodeAction( ActionHandler, allSkills[i]) );

            _rootNode.AddNode( seq );
        }

        // Added after every skill sequence; its null parameter makes ActionHandler set the id to
        // 0.
        BTNodeAction action = new BTNodeAction( ActionHandler, null );
        action.NodeName = "NomalAttack";
        _rootNode.AddNode(action);
        _root = _rootNode;
    }

    void ActionHandler( object param )
    {
        // Cleared first so a null parameter leaves 0, not the previous round's skill.
        _skillId = 0;
        if ( param != null )
        {
            _skillId = (long)param;
        }
    }

    bool CheckTarget( object param )
    {
        long skillId = (long)param;
        DragonKnightTalentInfo DKInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(skillId);
        // Only multi-target skills need several targets; single-target skills pass.
        if ( DKInfo.IsSingleAttack() == false )
        {//群攻技能
            return BattleManager.Instance.TargetIsMultiple( _owner );
        }

        return true;
    }

    bool CheckMyHP( object param )
    {
        long skillId = (long)param;
        DragonKnightTalentInfo DKInfo = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo(skillId);
        if ( DKInfo.AutoTriggerCheck() == true)
        { //自动释放技能，检查血量
            // Auto-triggered skills pass only at or below half health: HealthMax 1000 gives 500,
            // so Health 500 passes and 501 fails; the cast truncates, so 999 gives 499.
            int hpLimit = (int)(_owner.HealthMax * 0.5f);
            if ( _owner.Health <= hpLimit )
            {
                return true;
            }
        }
        else
        {//手动释放技能，不检查血量
            return true;
        }

        return false;
    }

    bool CheckCD( object param )
    {
        long skillId = (long)param;
        // Passes only when the skill has no active cooldown.
        return (_owner.HasCd(skillId) == false);
    }

    bool CheckMp( object param )
    {
        long skillId = (long)param;
        return _owner.CheckMp(skillId);
    }
}
