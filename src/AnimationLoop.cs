/*
 * Replays an Animator state a set number of times, then moves on through a chain of states named
 * State1, State2 and so on. Once normalized time passes backTime, GetNextStateName picks the next
 * state, and the animator stops only when the current state has none of those names.
 */
using UnityEngine;

public class AnimationLoop : StateMachineBehaviour
{
    public int loopTime;    //该状态下的动画循环次数
    private int curLoopTime;
    private float backTime = 0.9999f;   //当前动画状态播放结束时，time的临界值

    // OnStateUpdate is called right after Animator.OnAnimatorMove()
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float curTime = stateInfo.normalizedTime;
        if (curTime > backTime)
        {
            // With loopTime 3, the counter reaches 1 and 2 at the first two ends, which replay the
            // state, and 3 at the third end, which moves on. A loopTime of 1 or less moves on at
            // the first end.
            ++curLoopTime;
            if (curLoopTime <= loopTime - 1)    //播放当前状态
            {
                animator.Play(stateInfo.nameHash, layerIndex, 0);
            }

            else    //达到播放次数，跳到下一个state或者结束动画
            {
                curLoopTime = 0;   //恢复计数
                string nextStateName = GetNextStateName(animator,  stateInfo, layerIndex);
                if (nextStateName != null)
                {
                    animator.Play(nextStateName, layerIndex, 0);
                }

                else    //已经播放完所有state
                {
                    animator.Stop();
                }
            }
        }
    }

    private string GetNextStateName(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Only State1 to State29 are recognised. From State i the next state is State i+1 if the
        // layer has it, otherwise State1.
        for (int i = 1; i < 30; i++)
        {
            string curState = "State" + i;
            if (stateInfo.IsName(curState))
            {
                string nextStateName = "State" + (i + 1).ToString();
                int nextStateHash = Animator.StringToHash(nextStateName);
                bool isNextStateExisted = animator.HasState(layerIndex, nextStateHash);
                
                if (isNextStateExisted)
                {
                    return nextStateName;
                }
                return "State1";
            }
        }
        return null;
    }
}
