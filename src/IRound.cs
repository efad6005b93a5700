using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One action of a dragon knight battle (a "small round"): who acts, with which skill, on whom and
/// with what results; it is played back through the players' animations and tells when it is done.
/// </summary>
public interface IRound
{
    int GUID { get; }
    int RoundID { get; }
    long SkillId { get; }
    RoundPlayer Trigger { get; }
    List<RoundPlayer> Targets { get; }
    List<RoundResult> Results { get; }
    bool IsFinish { get; }

    void SetData(string key, object value);
    Hashtable GetValidateData();
    void Play();
    void Process();
    void UnderAttack();
    void MarkFinish();
}
