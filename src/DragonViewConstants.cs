/*
 * Holds the string names for dragon animation states, animator triggers and locator points,
 * together with integer animation event ids used alongside AnimationEventHandler.EndEventId.
 */
using UnityEngine;

public class DragonViewConstants
{
    // 动作名
    public class Animation
    {
        public const string Idle = "idle";
        public const string Fly = "fly";
        public const string Glide = "fly_glide";
        public const string Stretch = "stretch";
        public const string Attack = "attack_common";
        public const string Special0 = "special_00";
        public const string Special1 = "special_01";
    }

    public class AnimationParameter
    {
        public const string EnterCityTrigger = "EnterCity";
        public const string EnterKingdomTrigger = "EnterKingdom";
        public const string EnterUITrigger = "EnterUI";
        public const string ResetTrigger = "Reset";
    }

    public class DummyPoint
    {
        public const string Head = "heat_locator";
        public const string Tail = "tail_locator";
    }

    /// <summary>
    /// These ids are distinct from each other and from AnimationEventHandler.EndEventId.
    /// </summary>
    public const int SourceEventId = 1;
    public const int TargetEventId = 2;
}
