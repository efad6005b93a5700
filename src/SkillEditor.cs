/*
 * Test harness that looks up an Animation and a GuardEventReceiver in the scene each frame until
 * both exist. Once m_Play is ticked, it loads the skill text named by m_FileName from a fixed
 * folder, parses it, passes every event entry to the receiver and crossfades to the skill's
 * animation.
 */
using UnityEngine;

public class SkillEditor : MonoBehaviour
{
    public string m_FileName;

    public bool m_Play;

    private Animation m_Animation;
    private GuardEventReceiver m_Receiver;
    private void Update()
    {
        if(!m_Animation || !m_Receiver)
        {
            m_Animation = GameObject.FindObjectOfType<Animation>();
            m_Receiver = GameObject.FindObjectOfType<GuardEventReceiver>();
        }
        else
        {
            if(m_Play)
            {
                // Cleared first so one tick of the flag plays the skill exactly once.
                m_Play = false;
                string assetPath = "Prefab/DragonKnight/Objects/NPCSKills/" + m_FileName;
                TextAsset text = AssetManager.Instance.HandyLoad(assetPath, null) as TextAsset;
                GuardSkill skill = GuardSkillParser.Parse(m_Receiver.gameObject, text);
                if(skill != null)
                {
                    for(int i=0; i<skill.EventDataList.Count; ++i)
                    {
                        GuardEventData data = skill.EventDataList[i];
                        m_Receiver.SetEventData(data);
                    }
                    m_Animation.CrossFade(skill.Take);
                }
            }
        }
    }
}
